/*
 * Decodes reply frames from the battery management system over RS485 and copies their fields into
 * the shared BmsInstance state. AnalyseData switches on the reply's command byte. The live 0x42
 * and alarm 0x44 replies fill the selected pack's entry in MonitoringData, the settings read
 * replies fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs, and the 0x43 reply fills SummaryData.
 * Bound collections are rebuilt through CheckBeginInvokeOnUI, while short status flashes run on
 * background tasks that set a flag, sleep and clear it. Multi-byte fields are read big-endian with
 * a running offset, so each field's position depends on every read before it.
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
using Panuon.UI.Silver;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_QY_V10 : RS485Protocal
    {
        /// <summary>
        /// The summary of all packs is the 0x43 reply AnalyseData reads into SummaryData; the request
        /// carries no data, as TALREBEX_485_QY_V11 sends it.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            return GenSendPack(0x43, adr);
        }

        /// <summary>
        /// Handles one decoded reply frame. Nearly every branch calls GlobalMaster.RestoreStatus
        /// once it accepts the frame, then writes into BmsInstance. A null Bytes is ignored by
        /// every branch except the heartbeat 0x63, which looks only at num, and 0xA1, which treats
        /// null as the end of record reading. Per-pack fields are indexed by BmsInstance.SelectPack
        /// - 1, so SelectPack counts from 1: pack 1 writes MonitoringData[0]. TaskManager counters
        /// are indexed by the view model's SelectPack instead.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                #region 心跳
                case 0x63://心跳数据 
                    // A num of exactly 9 produces a warning notice built from the Toggle/Fault and
                    // SoftwareSetting strings. Any other num flashes ShowSuccess for one second.
                    // RestoreStatus runs in both cases, before the feedback.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();

                        // CheckBeginInvokeOnUI runs the call at once when already on the UI thread
                        // and otherwise queues it to the dispatcher, so Notice.Show always runs on
                        // the UI thread; 3.00 is passed as its duration argument.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.00, MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();

                        // The flash runs on its own task so that the one-second Sleep never blocks
                        // the thread that is parsing frames; the same pattern recurs in the
                        // handlers below.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 获取软件版本
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        // Replies shorter than 20 bytes are ignored entirely, RestoreStatus
                        // included. The whole payload, not just 20 bytes, is decoded as ASCII and
                        // every NUL and space is stripped, so a version text followed by NUL
                        // padding is stored without the padding, and spaces inside the text are
                        // removed too.
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();

                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace(char.MinValue.ToString(), "").Replace(" ", "");
                        }
                    }
                    break;
                #endregion

                #region PackNum检测
                case 0x90:
                    // Only the first payload byte is used; it is passed to InitPACKS. An empty
                    // payload does nothing, and this branch does not call RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication slot of the view model's selected pack is reset to 0
                        // and Analysed is set to true, the same bookkeeping a successful 0x44
                        // reply does.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                #endregion

                #region 解析0x42
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // Only packs[0] of the parsed result is read below; every other entry is
                        // ignored.
                        PACKAnalog pACKData = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null packs[0] goes to the else branch, which logs a length error,
                        // writes nothing and counts the frame in errIndex.
                        if (pACKData != null && pACKData.packs[0] != null)
                        {
                            double voltageSum = 0;
                            // CurrentAdr is set before the voltage check, so it changes even when
                            // this frame is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double volvalue in pACKData.packs[0].SingleBatteryVoltages)
                            {
                                voltageSum += volvalue;
                            }

                            // Sanity check: the sum of the cell voltages must lie within 80% to
                            // 120% of the reported pack total, or the frame is dropped before any
                            // monitoring field is written. With PackAllVoltage 52000, sums from
                            // 41600 to 62400 pass; a sum of 40000 is logged when SysConfig.Log is
                            // on, counted in errIndex, and the method returns.
                            if (voltageSum < pACKData.packs[0].PackAllVoltage * 0.8 || voltageSum > pACKData.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，总电压:" + pACKData.packs[0].PackAllVoltage + "单体电压:" + voltageSum + ",丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Voltages are divided by 1000 and currents by 100, so a
                            // PackAllVoltage of 52000 is stored as 52 and a PackCurrent of 1500 as
                            // 15. SOH, SOC, cycles and both capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKData.packs[0].PackAllVoltage / 1000.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKData.packs[0].PackCurrent / 100.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKData.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKData.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKData.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKData.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKData.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same /1000 and /100
                            // scaling as the pack totals.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pACKData.packs[0].IndependentVoltage / 1000.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pACKData.packs[0].IndependentCurrent / 100.00;

                            //单体电压
                            if (pACKData.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt on the UI thread. Alarm and balance
                                // flags are not in this frame; they come from the 0x44 reply. They
                                // are therefore saved from the old entries and copied back by
                                // position. Without this step each 0x42 refresh would clear them
                                // until the next 0x44 arrives.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> oAlarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> oBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oAlarms.Add(item.Alarm);
                                            oBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pACKData.packs[0].BatteryNum; i++)
                                        {
                                            // The carry-over test compares BatteryNum with the old
                                            // count, so any i below BatteryNum is a valid index
                                            // into oAlarms and oBalanced. Cells are numbered from
                                            // 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKData.packs[0].SingleBatteryVoltages[i],
                                                 (AlarmEnum)(pACKData.packs[0].BatteryNum <= oAlarms.Count ? (int)oAlarms[i] : 0), pACKData.packs[0].BatteryNum <= oBalanced.Count ? oBalanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous entries there is nothing to carry over,
                                        // so cells are created with the two-argument
                                        // SingleBatteryVoltage constructor.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pACKData.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKData.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // These run on the parsing thread right after the UI rebuild is
                                // queued. They read pACKData directly, not the collection, so they
                                // do not depend on when the dispatcher runs the rebuild.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKData.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKData.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so on ties the lowest
                                // cell wins; +1 makes the index match the cell numbering. Example:
                                // voltages 3301, 3350, 3350 give a max index of 2, a min index of
                                // 1 and a difference of 49.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            //温度
                            if (pACKData.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the UI thread the same way, carrying
                                // only the alarm state over. The last two sensors get the MOS and
                                // environment labels and the rest are numbered. With
                                // TemperatureNum 6, indices 0 to 3 show as header 1 to 4, index 4
                                // as MOS and index 5 as environment. With TemperatureNum 1 the
                                // single reading falls to the last branch and is labelled
                                // environment.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> oAlarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pACKData.packs[0].TemperatureNum; i++)

                                        {
                                            // Raw readings have 2730 subtracted, are scaled by 0.1
                                            // and are rounded to one decimal: raw 2980 gives 25.0
                                            // and raw 2650 gives -8.0.
                                            if (i < pACKData.packs[0].TemperatureNum - 2)
                                            {
                                                // Unlike the cell list, an alarm is carried over
                                                // whenever the old list had an entry at this index,
                                                // whatever the two counts are; new indices start
                                                // with alarm 0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pACKData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (AlarmEnum)(i < oAlarms.Count() ? (int)oAlarms[i] : 0)));
                                            }
                                            else if (i == pACKData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (AlarmEnum)(i < oAlarms.Count() ? (int)oAlarms[i] : 0)));
                                            }
                                            else if (i == pACKData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKData.packs[0].Temperatures[i] - 2730) * 0.1, 1), (AlarmEnum)(i < oAlarms.Count() ? (int)oAlarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: there are no alarms to keep, so the
                                        // two-argument TemperatureInfo constructor is used with
                                        // the same labelling and scaling.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pACKData.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < pACKData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pACKData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pACKData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), System.Math.Round((pACKData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pACKData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), System.Math.Round((pACKData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });

                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry only
                            // after all fields above are written. RestoreStatus is reached only by
                            // frames that passed both checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Nothing is written for this frame; it only counts toward errIndex,
                            // and it is logged when logging is enabled.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion

                #region 解析0x44            	
                case 0x44://state  
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm handler runs inside try, so any exception from parsing
                        // or indexing is logged if enabled, counted in errIndex, and the rest of
                        // the frame is dropped. Fields assigned before the exception keep their
                        // new values.
                        try
                        {
                            PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // Rejected frames leave the TaskManager communication and timeout
                            // counters untouched; only a parse that reaches the end of this block
                            // resets them.
                            if (pACKAlarms == null || pACKAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // VAlarm takes the pack total-voltage alarm field unchanged.
                            BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;

                            // The two equalisation bytes are expanded into per-cell flags by
                            // BalancedStatus2Array, and the loop below indexes that array by cell
                            // position.
                            bool[] balanceds = BalancedStatus2Array(new byte[] { pACKAlarms.packs[0].EqualisationStates1, pACKAlarms.packs[0].EqualisationStates2 });
                            //更新均衡、单体告警
                            if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int index = 0; index < pACKAlarms.packs[0].SingleBatteryAlarms.Length; index++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[index];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].IsBalanced = balanceds[index];
                                }
                            }

                            //更新温度的告警
                            if (pACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int index = 0; index < pACKAlarms.packs[0].TemperatureAlarms.Length; index++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[index].Alarm = pACKAlarms.packs[0].TemperatureAlarms[index];
                                }
                            }

                            //更新控制状态
                            //满充状态
                            BmsInstance.PackStates.FullyCharge = (pACKAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            //充放电MOS开关状态
                            BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            // The MOS, heater, AC and limit states are single bits of
                            // InstructionsStates: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 AC input, 0x01 limit. A value of 0x86 sets both MOS
                            // bits and the heater. FullyCharge is bit 0x80 of ProtectStates2. The
                            // enable flags below read ErrStates2 bit 0x40 and ControlStates bits
                            // 0x20, 0x10 and 0x01; LED alarm and limit count as enabled when their
                            // bit is clear. The charge and discharge current flags follow the sign
                            // of SelectCurrent from the last 0x42 reply.
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            //加热状态
                            BmsInstance.PackStates.Heater = (pACKAlarms.packs[0].InstructionsStates & 0x80) == 0x80;
                            //交流状态
                            BmsInstance.PackStates.ACin = (pACKAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            //限流状态
                            BmsInstance.PackStates.Limit = (pACKAlarms.packs[0].InstructionsStates & 0x01) == 0x01;


                            //更新控制的使能状态
                            //系统锁定功能使能
                            BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ErrStates2 & 0x40) == 0x40);
                            //正常充电电流
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            //放电电流
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            //LED告警使能
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(((pACKAlarms.packs[0].ControlStates & 0x20) != 0x20));
                            //限流使能
                            BmsInstance.PackStates.UpdateLimitEnable(((pACKAlarms.packs[0].ControlStates & 0x10) != 0x10));
                            //蜂鸣器
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 0x01) == 0x01);


                            //故障信息
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates, pACKAlarms.packs[0].ErrStates2);

                            //保护信息：告警+保护+控制
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].ProtectStates3, pACKAlarms.packs[0].InstructionsStates);
                            // Fault, protection and warning texts are built from the raw status
                            // bytes and stored per pack at SelectPack - 1. Protection combines the
                            // three protect bytes with InstructionsStates.
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);

                            // The Current* properties are copied from the selected pack's entries,
                            // so they always hold the texts of the pack just parsed.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // One-shot: while DefaultStatus is set, the first successful 0x44
                            // stores the inverse of ControlStates bit 0x08 in the 0x99_0809 system
                            // config. It then clears the flag, so later frames leave that config
                            // alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pACKAlarms.packs[0].ControlStates & 0x08) != 0x08;
                                DefaultStatus = false;
                            }

                            // After a successful parse, the view model's selected pack slot is
                            // reset to 0 in both communication and TimeOutTimes, and Analysed is
                            // set to true.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;

                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion

                #region UI读取类
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // At most the first 20 bytes are decoded as ASCII, with NULs and spaces
                        // dropped. Bytes past 20 are ignored, and a shorter payload is decoded
                        // whole.
                        string _boardno = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace(char.MinValue.ToString(), "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = _boardno; //x.x
                    }
                    break;
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The payload ends with a 10-byte hardware field, and everything before it
                        // is the software field. A 30-byte reply gives software from bytes 0 to 19
                        // and hardware from 20 to 29; exactly 10 bytes gives an empty software
                        // string. Below 10 bytes nothing is stored, although RestoreStatus has
                        // already run.
                        if (_rpack.Bytes.Length < 10)
                            break;
                        int softwareLength = _rpack.Bytes.Length - 10;
                        string _PACEboardno = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareLength).Replace(char.MinValue.ToString(), "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = _PACEboardno; //x.x

                        string _hardversion = Encoding.ASCII.GetString(_rpack.Bytes, softwareLength, 10).Replace(char.MinValue.ToString(), "").Replace(" ", "");
                        BmsInstance.HardwareVersion = _hardversion; // x.x
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // byteCount is the smaller of InfoLen / 2 and the payload length. The
                        // first 20 characters form BMSInfo and the rest form PACKInfo. With
                        // byteCount 45, characters 0 to 19 go to BMSInfo and 20 to 44 to PACKInfo.
                        // With byteCount 20 or less, PACKInfo keeps its previous value.
                        int byteCount = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        bool _hasPackInfo = false;
                        int packInfoLength = Math.Max(byteCount - 20, 0);
                        string _bmsInfo = String.Empty;
                        string _packInfo = String.Empty;
                        for (int i = 0; i < byteCount; i++)
                        {
                            if (i <= 19)
                            {
                                // Decodes the whole buffer on every character and takes index i.
                                // Index i must therefore exist in the decoded string, which holds
                                // because byteCount never exceeds Bytes.Length.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _bmsInfo += character;
                            }
                            else
                            {
                                _hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _packInfo += character;
                                }
                            }
                        }
                        // NULs and spaces are stripped only after both strings are assembled, so
                        // padding inside the first 20 characters does not move the point where
                        // BMSInfo ends and PACKInfo begins.
                        _bmsInfo = _bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (_hasPackInfo)
                        {
                            _packInfo = _packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _packInfo;
                        }
                        BmsInstance.BMSInfo = _bmsInfo;
                    }
                    break;
                case 0xA1://0xA1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //为0数据，意味如果长度为0的话，返回值也可能为一个byte[0]数据，不为null
                        if (_rpack.Bytes.Length == 0)
                        {
                            // An empty payload ends record reading by clearing IsReadBoardRecords.
                            // A null payload does the same in the outer else branch.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            // Each non-empty 0xA1 reply carries one stored record. Read with
                            // _mOffset, it holds 6 time bytes, a cell count with 2 bytes per cell,
                            // and a temperature count with 2 bytes per sensor. Then come 2 bytes
                            // each of current, total voltage, remaining and full capacity, 5
                            // status bytes, an optional instruction byte, 2 skipped bytes and an
                            // optional second fault byte. A record shorter than its counts
                            // announce throws, which ends reading in the catch below.
                            try
                            {
                                SinglePackData _pda = new SinglePackData();
                                _pda.PackNo = BmsInstance.SelectPack;
                                int _mOffset = 0;
                                string _dTime = String.Empty;
                                // The first byte is the year offset from 2000. The other fields
                                // are appended without zero padding, so a minute byte of 5 prints
                                // as 5, not 05 as in the 0xB1 handler.
                                _dTime += (_rpack.Bytes[_mOffset++] + 2000).ToString();
                                _dTime += "-";
                                _dTime += _rpack.Bytes[_mOffset++];
                                _dTime += "-";
                                _dTime += _rpack.Bytes[_mOffset++];
                                _dTime += " ";
                                _dTime += _rpack.Bytes[_mOffset++];
                                _dTime += ":";
                                _dTime += _rpack.Bytes[_mOffset++];
                                _dTime += ":";
                                _dTime += _rpack.Bytes[_mOffset++];
                                _pda.DataTime = _dTime;
                                // Index is one more than the number of records already in
                                // BoardData. It is read here on the parsing thread, while the add
                                // itself is queued to the UI thread further down.
                                _pda.Index = BmsInstance.BoardData.Count() + 1;

                                int _mCellCount = _rpack.Bytes[_mOffset++];
                                for (int i = 0; i < _mCellCount; i++)
                                {
                                    // Each cell voltage is a big-endian 16-bit value: bytes 0x0C
                                    // 0xE4 give 3300. C# evaluates the two operands left to right,
                                    // so the high byte is consumed first.
                                    _pda.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++])));
                                }
                                int _mTempCount = _rpack.Bytes[_mOffset++];
                                for (int i = 0; i < _mTempCount; i++)
                                {
                                    // Temperatures use the same 2730 offset and tenth scaling as
                                    // the live data, but without rounding: raw 2985 gives 25.5.
                                    double _mTemperature = ((UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++])) - 2730) / 10.0;
                                    _pda.Temperatures.Add(_mTemperature);
                                }
                                // Only the shifted high byte is cast to Int16, so a high byte of
                                // 0x80 or more makes the result negative: 0xFC 0x18 gives -1024 +
                                // 24 = -1000, which becomes -10 after dividing by 100.
                                _pda.Current = (Int16)(_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]);
                                _pda.Current /= 100.0;
                                // Total voltage is divided by 1000, and both capacities are
                                // multiplied by 10, so a raw capacity of 500 stores 5000.
                                _pda.TotalVoltage = (UInt16)(_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]);
                                _pda.TotalVoltage /= 1000.0;
                                _pda.RemainingCapacity = (UInt16)(_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]);
                                _pda.RemainingCapacity *= 10;
                                _pda.FullCapacity = (UInt16)(_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]);
                                _pda.FullCapacity *= 10;
                                // SOC is worked out from the two capacities, rounded to a whole
                                // percent and clamped to 0 to 100: remaining 5000 and full 10000
                                // give 50, and remaining 11000 with full 10000 is capped at 100.
                                double _mSoc = Math.Round(_pda.RemainingCapacity / _pda.FullCapacity * 100, 0);
                                if (_mSoc > 100)
                                {
                                    _mSoc = 100;
                                }
                                if (_mSoc < 0)
                                {
                                    _mSoc = 0;
                                }
                                _pda.SOC = _mSoc;
                                byte _mProtect1 = _rpack.Bytes[_mOffset++];
                                byte _mProtect2 = _rpack.Bytes[_mOffset++];
                                byte _mFault1 = _rpack.Bytes[_mOffset++];
                                byte _mAlarm1 = _rpack.Bytes[_mOffset++];
                                byte _mAlarm2 = _rpack.Bytes[_mOffset++];
                                byte _mInstruction = 0x00;
                                // The instruction byte is read only if a byte still exists at
                                // _mOffset; otherwise it stays 0x00. The next two bytes are
                                // skipped whether or not they exist. The second fault byte is
                                // likewise read only if it is present.
                                if ((_rpack.Bytes.Count() >= _mOffset + 1))
                                {
                                    _mInstruction = _rpack.Bytes[_mOffset++];
                                }
                                _mOffset++;
                                _mOffset++;
                                byte _mFault2 = 0x00;
                                if ((_rpack.Bytes.Count() >= _mOffset + 1))
                                {
                                    _mFault2 = _rpack.Bytes[_mOffset++];
                                }

                                // Maximum, minimum and spread come from the cell list just parsed,
                                // in the same way as the live 0x42 values.
                                _pda.SingleMaxVoltage = _pda.SingleBMSVoltages.Max();
                                _pda.SingleMinVoltage = _pda.SingleBMSVoltages.Min();
                                _pda.SingleVoltageDiff = _pda.SingleMaxVoltage - _pda.SingleMinVoltage;
                                _pda.ErrMsg = GetFaultStr(_mFault1, _mFault2);
                                // A record has no third protect byte, so 0x00 is passed in its
                                // place.
                                _pda.ProtectMsg = GetProtectStr(_mProtect1, _mProtect2, 0x00, _mInstruction);
                                _pda.WarnningMsg = GetAlarmStr(_mAlarm1, _mAlarm2);
                                // While isGenedSaveRecordsCloumn is false, this record's cell and
                                // temperature counts are sent with the GenBoardColumn message;
                                // this handler does not change that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(_pda.SingleBMSVoltages.Count(),_pda.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added and ScrollLast1 is sent on the UI thread, in
                                // that order.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(_pda);
                                    Messenger.Default.Send((object)new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception while parsing a record, such as an index past the
                                // payload end, stops record reading; the partly built record is
                                // not added.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // At least six bytes are required. The year byte is offset from 2000, and
                        // month, day, hour, minute and second are padded to two digits, so a month
                        // byte of 3 prints as 03.
                        if (_rpack.Bytes.Length < 6)
                            break;
                        string _dateTime = string.Empty;
                        _dateTime += (_rpack.Bytes[0] + 2000);
                        _dateTime += "-";
                        _dateTime += _rpack.Bytes[1].ToString("D2");
                        _dateTime += "-";
                        _dateTime += _rpack.Bytes[2].ToString("D2");
                        _dateTime += " ";
                        _dateTime += _rpack.Bytes[3].ToString("D2");
                        _dateTime += ":";
                        _dateTime += _rpack.Bytes[4].ToString("D2");
                        _dateTime += ":";
                        _dateTime += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = _dateTime;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Write acknowledgement for the step shown as (1/15). A non-zero num hides
                        // the executing indicator and flashes ShowErr for two seconds. In both
                        // cases ReadStatu moves on to that step's Writing text. The other write
                        // acknowledgements below follow the same pattern with their own step
                        // number.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";//写入中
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)"; //读取中

                        // ReadStatu is set before the length check, so a short or failed reply
                        // still moves the progress text on. The 8 bytes are an enable flag, three
                        // big-endian thresholds and a delay byte, and they fill FormCfg1[0].
                        if (_rpack.Bytes.Length < 8)
                            break;
                        int _mOffset = 0;

                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        // Thresholds are divided by 1000 and formatted with three decimals: raw
                        // 3650 becomes 3.650. Warning, protection and recovery values all use this
                        // scaling.
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warn / 1000.0, 3)).ToString("F3"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protc / 1000.0, 3)).ToString("F3"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(revc / 1000.0, 3)).ToString("F3"));
                        var delay = _rpack.Bytes[_mOffset++];
                        // The delay byte counts in steps of 100, so a byte of 20 is passed on as
                        // 2000.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement for step 2, handled like 0xD0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";//写入中                    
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)"; //读取中
                        // Same 8-byte layout and scaling as 0xD1, stored in FormCfg1[1].
                        if (_rpack.Bytes.Length < 8)
                            break;
                        int _mOffset = 0;

                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warn / 1000.0, 3)).ToString("F3"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protc / 1000.0, 3)).ToString("F3"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(revc / 1000.0, 3)).ToString("F3"));
                        var delay = _rpack.Bytes[_mOffset++];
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The 0xD4/0xD5 pair reports step 4 and the 0xD6/0xD7 pair step 3, so step
                        // numbers do not follow command order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";//写入中                  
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";//读取中
                        // Same layout and scaling as 0xD1, stored in FormCfg1[2].
                        if (_rpack.Bytes.Length < 8)
                            break;
                        int _mOffset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warn / 1000.0, 3)).ToString("F3"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protc / 1000.0, 3)).ToString("F3"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(revc / 1000.0, 3)).ToString("F3"));
                        var delay = _rpack.Bytes[_mOffset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";//写入中                    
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";//读取中
                        // Same layout and scaling as 0xD1, stored in FormCfg1[3].
                        if (_rpack.Bytes.Length < 8)
                            break;
                        int _mOffset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warn / 1000.0, 3)).ToString("F3"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protc / 1000.0, 3)).ToString("F3"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(revc / 1000.0, 3)).ToString("F3"));
                        var delay = _rpack.Bytes[_mOffset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";//写入中                 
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";//读取中
                        // Six bytes: an enable flag, two unsigned thresholds and a delay byte. The
                        // thresholds go to BmsCfgs[0] unscaled, and the delay is multiplied by
                        // 100.
                        if (_rpack.Bytes.Length < 6)
                            break;
                        int _mOffset = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[_mOffset++] != 0;

                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warn);

                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protc);

                        var delay = _rpack.Bytes[_mOffset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";//写入中                   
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";//读取中
                        // Same layout as 0xD9, but the thresholds are signed 16-bit and only their
                        // size is kept: bytes 0xFF 0x38 read as -200 and store 200. The results go
                        // to the first three entries of BmsCfgs[2].
                        if (_rpack.Bytes.Length < 6)
                            break;
                        int _mOffset = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[_mOffset++] != 0;

                        Int16 warn = (Int16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warn));

                        Int16 protc = (Int16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protc));

                        var delay = _rpack.Bytes[_mOffset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";//写入中                 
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";//读取中

                        // Thirteen bytes: one enable flag shared by two groups of three
                        // thresholds. The first group fills FormCfg2[0], and the second fills
                        // FormCfg2[2], which copies the same enable flag.
                        if (_rpack.Bytes.Length < 13)
                            break;
                        int _mOffset = 00;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        // Temperature thresholds are divided by 10 and rounded to two decimals,
                        // then 273 is subtracted and the result is formatted with two decimals:
                        // raw 3230 becomes 50.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protc / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(revc / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 warn2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warn2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protc2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(revc2 / 10.0, 2) - 273).ToString("F2"));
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";//写入中                 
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";//读取中

                        // Same layout and scaling as 0xDD; the two groups go to FormCfg2[1] and
                        // FormCfg2[3].
                        if (_rpack.Bytes.Length < 13)
                            break;
                        int _mOffset = 00;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protc / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(revc / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 warn2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warn2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protc2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(revc2 / 10.0, 2) - 273).ToString("F2"));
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";//写入中                   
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)"; //读取中
                        // Three bytes: a signed threshold stored as its size, and a delay byte
                        // counted in steps of 25, so 8 becomes 200. Both go to BmsCfgs[2] entries
                        // 3 and 4, after the three entries 0xDB fills.
                        if (_rpack.Bytes.Length < 3)
                            break;
                        int _mOffset = 0;

                        Int16 protect2 = (Int16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));

                        var delay2 = _rpack.Bytes[_mOffset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay2 * 25);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";//写入中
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)"; //读取中
                        // One byte, a delay in steps of 25, stored in BmsCfgs[2].Configs[5]; any
                        // bytes after it are ignored.
                        if (_rpack.Bytes.Length < 1)
                            break;
                        int _mOffset = 0;

                        byte shortCircuitDelay = _rpack.Bytes[_mOffset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);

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
                        // Steps 13, 12 and 8 are acknowledged by 0xA8, 0xB5 and 0xAE, each handled
                        // like 0xD0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";//写入中                  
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";//读取中
                        // Four bytes: a voltage divided by 1000 and a delay stored unscaled, into
                        // BmsCfgs[3] entries 2 and 3. The 0xB6 reply fills entries 0 and 1 of the
                        // same group.
                        if (_rpack.Bytes.Length < 4)
                            break;
                        int _mOffset = 0;

                        UInt16 sleepVoltage = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);

                        UInt16 sleepDelay = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";//写入中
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";//读取中
                        // Four bytes: a voltage divided by 1000, so raw 3400 gives 3.4, and a
                        // voltage difference stored unscaled.
                        if (_rpack.Bytes.Length < 4)
                            break;
                        int _mOffset = 0;
                        UInt16 balanceVoltage = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                        UInt16 balanceVoltageDiff = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";//写入中                   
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";//读取中
                        // Five bytes: a voltage divided by 1000, a current stored unscaled and a
                        // single warning byte, all written into BmsCfgs[1].
                        if (_rpack.Bytes.Length < 5)
                            break;
                        int _mOffset = 0;

                        UInt16 cutOffVoltage = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);

                        UInt16 cutOffCurrent = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);

                        var lowWarning = _rpack.Bytes[_mOffset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";//写入中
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";//读取中
                        // Seven bytes: an enable flag and one group of three temperature
                        // thresholds for FormCfg2[4], scaled like 0xDD.
                        if (_rpack.Bytes.Length < 7)
                            break;
                        int _mOffset = 0;

                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protc / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(revc / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final write step: the executing indicator is cleared at once and
                        // ReadStatu is emptied, ending the progress text whether or not num
                        // reports an error.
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
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read step: the indicator and progress text are cleared before
                        // decoding. Here the first threshold group goes to FormCfg2[6] and the
                        // second to FormCfg2[5], which copies the enable flag of [6].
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
                        BmsInstance.ReadStatu = String.Empty;
                        if (_rpack.Bytes.Length < 13)
                            break;
                        int _mOffset = 0;

                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[_mOffset++] != 0;
                        UInt16 warn = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warn / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protc / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(revc / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 warn2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warn2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protc2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protc2 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 revc2 = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(revc2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Six bytes: remaining, full and design capacity, each multiplied by 10
                        // before being assigned to SystemCfgs[5], so raw 500 stores 5000. A
                        // one-second ShowSuccess flash follows; a short reply shows nothing.
                        if (_rpack.Bytes.Length < 6)
                            break;
                        int _mOffset = 0;
                        UInt16 _mRemainingCapacity = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = _mRemainingCapacity * 10;
                        UInt16 _mFullCapacity = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = _mFullCapacity * 10;
                        UInt16 _mDesignCapacity = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = _mDesignCapacity * 10;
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

                        // Two bytes holding one unsigned value, stored unscaled in
                        // SystemCfgs[3].Configs[0], followed by a ShowSuccess flash.
                        if (_rpack.Bytes.Length < 2)
                            break;
                        int _mOffset = 00;
                        UInt16 _mStartUpCurrent = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = _mStartUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        int _mOffset = 0;
                        // Only a payload of exactly three bytes is accepted, giving the CAN
                        // protocol, the 485 protocol and the mode in that order.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[_mOffset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[_mOffset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[_mOffset++];
                        }
                        else
                        {
                            // Any other length marks all three settings as -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                //协议名称和个数
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _mOffset = 0;

                        //can的
                        if (_rpack.Bytes.Length < 1)
                            break;
                        // The payload is a CAN count and that many protocol IDs, then a 485 count
                        // and its IDs. Each loop stops at the end of the buffer, so a short
                        // payload adds fewer items than the count stored in CANProtocolNumber or
                        // RS485ProtocolNumber. Items are appended to the existing lists, which
                        // this handler never clears.
                        byte canNumber = _rpack.Bytes[_mOffset++];
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int i = 0; i < canNumber && _mOffset < _rpack.Bytes.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(Convert.ToByte(_rpack.Bytes[_mOffset++])));
                        }
                        //485个数
                        if (_mOffset >= _rpack.Bytes.Length)
                            break;
                        // This point is reached only if the CAN section left at least one byte;
                        // otherwise the 485 count and list are not touched.
                        byte rs485Number = _rpack.Bytes[_mOffset++];
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (int i = 0; i < rs485Number && _mOffset < _rpack.Bytes.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(Convert.ToByte(_rpack.Bytes[_mOffset++])));
                        }
                    }
                    break;
                //协议名称
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _mOffset = 0;

                        if (_rpack.Bytes.Length < 1)
                            break;
                        byte count = _rpack.Bytes[_mOffset++];
                        // When PACKCOMMAND[0] is 0, names are read as ASCII. When PACKCOMMAND[1]
                        // is 1, the 485 list is chosen, and any other value chooses the CAN list.
                        // The reply's count byte must equal PACKCOMMAND[2], otherwise the whole
                        // reply is ignored.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; ++i)
                            {
                                if (_mOffset >= _rpack.Bytes.Length)
                                    break;
                                // Each entry is an ID byte followed by a name ending in NUL. A
                                // name that runs to the end of the payload ends without a NUL, and
                                // the outer loop stops once the payload is used up.
                                byte ID = _rpack.Bytes[_mOffset++];
                                string name = "";
                                if (isAscii == true)
                                {
                                    while (_mOffset < _rpack.Bytes.Length)
                                    {
                                        string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, _mOffset++, 1);
                                        if (character == '\0'.ToString())//结束
                                        {
                                            break;
                                        }
                                        name += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (_mOffset < _rpack.Bytes.Length)
                                    {
                                        byte character = _rpack.Bytes[_mOffset++];
                                        if (character == '\0')//结束
                                        {
                                            break;
                                        }
                                        nameBytes.Add(character);
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the first byte is
                                    // 0xE0 to 0xEF, which the hex string starting with E tests,
                                    // and as GB2312 otherwise. An empty name gives an empty hex
                                    // string and falls to GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))//utf8
                                    {
                                        name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else//尝试gb2312
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are matched by ProtocolSerial, so the 0x60 reply must have
                                // filled the list first; names for unknown IDs are dropped.
                                var protocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == ID);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                //协议
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int _mOffset = 0;

                        // Exactly two bytes: the active CAN and 485 protocol IDs. Each ID is
                        // turned into its position in the matching list, so ID 7 found at position
                        // 2 sets CanProtocol to 2. An ID not in the list leaves the previous
                        // setting.
                        if (_rpack.Bytes.Length == 2)
                        {
                            byte can = _rpack.Bytes[_mOffset++];
                            for (int count = 0; count < BmsInstance.CANProtocolList.Count(); count++)
                            {
                                if (BmsInstance.CANProtocolList[count].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = count;
                                    break;
                                }
                            }
                            byte rs = _rpack.Bytes[_mOffset++];
                            for (int count = 0; count < BmsInstance.RS485ProtocolList.Count(); count++)
                            {
                                if (BmsInstance.RS485ProtocolList[count].ProtocolSerial == rs)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = count;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches; any other payload length also
                            // sets both protocols to -1.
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
                #endregion
                #region 汇总
                case 0x43:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        int _mOffset = 0;
                        // The fixed layout is exactly 79 bytes; shorter replies are ignored after
                        // RestoreStatus. Byte 0 is the count and bytes 1 to 2 the system voltage.
                        // Bytes 3 to 18 are four 32-bit values, 19 to 26 the four request values
                        // and 27 to 28 the charge command bytes. Bytes 29 to 36 hold the SOC and
                        // SOH extremes, 37 to 42 the cycle extremes, 43 to 54 the MOS and
                        // environment extremes, and 55 to 70 the cell extremes. Averages use 71 to
                        // 74, and status bytes 75 to 78.
                        if (_rpack.Bytes.Length < 79)
                            break;

                        byte _mNum = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.ModuleNum = _mNum;
                        // The pack count is passed to the view model on the first summary and
                        // whenever it differs from PACKNum. IsInitPack is set first, so later
                        // summaries with an unchanged count skip the update.
                        if (BootStrapper.Resolve<TaskManager>().IsInitPack == false || BmsInstance.PACKNum != _mNum)
                        {
                            BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                            BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(_mNum);
                        }
                        UInt16 _mVSum = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.SystemVoltage = _mVSum;
                        // Each 32-bit big-endian value is assembled in an int, so a top byte of
                        // 0x80 or more gives a negative result: 0xFF 0xFF 0xFC 0x18 is -1000,
                        // stored as a current of -10.
                        Int32 _mCurr = ((_rpack.Bytes[_mOffset++] << 24) + (_rpack.Bytes[_mOffset++] << 16) + (_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.SystemCurrent = _mCurr / 100.0;
                        Int32 _mCapacity = ((_rpack.Bytes[_mOffset++] << 24) + (_rpack.Bytes[_mOffset++] << 16) + (_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        // The remaining, full and design capacities are all multiplied by 10.
                        BmsInstance.SummaryData.SystemRemainCapacity = _mCapacity * 10;
                        Int32 _mFullCapacity = ((_rpack.Bytes[_mOffset++] << 24) + (_rpack.Bytes[_mOffset++] << 16) + (_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.SystemFullyCapacity = _mFullCapacity * 10;
                        Int32 _mDesignCapacity = ((_rpack.Bytes[_mOffset++] << 24) + (_rpack.Bytes[_mOffset++] << 16) + (_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.SystemDesignCapacity = _mDesignCapacity * 10;
                        // Requested currents are signed 16-bit divided by 10, so raw 500 gives 50.
                        // Requested voltages are unsigned and multiplied by 100.
                        Int16 _mCCur = (Int16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.RequestCHGCurrent = _mCCur / 10.0;
                        UInt16 _mCV = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.RequestCHGVoltage = _mCV * 100;
                        Int16 _mDCur = (Int16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.RequestDSGCurrent = _mDCur / 10.0;
                        UInt16 _mDV = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.RequestDSGVoltage = _mDV * 100;
                        // C# evaluates the arguments left to right, so the first byte passed is at
                        // offset 27 and the second at 28.
                        BmsInstance.SummaryData.InscByte = GetChargeCMDStr(_rpack.Bytes[_mOffset++], _rpack.Bytes[_mOffset++]);
                        // These four bytes are the SOC extremes and their
                        // addresses. The next four are the SOH extremes.
                        byte _mMaxSOC = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXSOC = _mMaxSOC;
                        byte _mMaxSOCAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXSOCAdr = _mMaxSOCAdr;
                        byte _mMinSOC = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINSOC = _mMinSOC;
                        byte _mMinSOCAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINSOCAdr = _mMinSOCAdr;
                        byte _mMaxSOH = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXSOH = _mMaxSOH;
                        byte _mMaxSOHAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXSOHAdr = _mMaxSOHAdr;
                        byte _mMinSOH = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINSOH = _mMinSOH;
                        byte _mMinSOHAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINSOHAdr = _mMinSOHAdr;
                        UInt16 _mMaxCycles = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MAXCycles = _mMaxCycles;
                        byte _mMaxCycleAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXCyclesAdr = _mMaxCycleAdr;
                        UInt16 _mMinCycles = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINCycles = _mMinCycles;
                        byte _mMinCycleAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINCyclesAdr = _mMinCycleAdr;
                        UInt16 _mMaxMOSTemp = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        // MOS, environment, cell and average temperatures are divided by 10,
                        // rounded to one decimal and then reduced by 273, so raw 2980 gives 25.
                        BmsInstance.SummaryData.MAXMOSTemp = Math.Round(_mMaxMOSTemp / 10.0, 1) - 273;
                        byte _mMaxMOSTempAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXMOSTempAdr = _mMaxMOSTempAdr;
                        UInt16 _mMinMOSTemp = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINMOSTemp = Math.Round(_mMinMOSTemp / 10.0, 1) - 273;
                        byte _mMinMOSTempAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINMOSTempAdr = _mMinMOSTempAdr;
                        UInt16 _mMaxENVTemp = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MAXENVTemp = Math.Round(_mMaxENVTemp / 10.0, 1) - 273;
                        byte _mMaxENVTempAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MAXENVTempAdr = _mMaxENVTempAdr;
                        UInt16 _mMinENVTemp = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINENVTemp = Math.Round(_mMinENVTemp / 10.0, 1) - 273;
                        byte _mMinENVTempAdr = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.MINENVTempAdr = _mMinENVTempAdr;
                        // Cell voltage extremes and their addresses are 16-bit, as are the cell
                        // temperature addresses, unlike the single-byte addresses above. Voltages
                        // are stored unscaled.
                        UInt16 _mMaxSCells = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MAXVoltage = _mMaxSCells;
                        UInt16 _mMaxSCellAdr = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MAXVoltageAdr = _mMaxSCellAdr;
                        UInt16 _mMinSCells = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINVoltage = _mMinSCells;
                        UInt16 _mMinSCellAdr = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINVoltageAdr = _mMinSCellAdr;
                        UInt16 _mMaxCCell = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MAXCellTemp = Math.Round(_mMaxCCell / 10.0, 1) - 273;
                        UInt16 _mMaxCCellAdr = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MAXCellTempAdr = _mMaxCCellAdr;
                        UInt16 _mMinCCell = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINCellTemp = Math.Round(_mMinCCell / 10.0, 1) - 273;
                        UInt16 _mMinCCellAdr = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));
                        BmsInstance.SummaryData.MINCellTempAdr = _mMinCCellAdr;
                        byte _mAverageSOC = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.AverageSOC = _mAverageSOC;
                        byte _mAverageSOH = _rpack.Bytes[_mOffset++];
                        BmsInstance.SummaryData.AverageSOH = _mAverageSOH;
                        UInt16 _mAverageCellTemp = (UInt16)((_rpack.Bytes[_mOffset++] << 8) + (_rpack.Bytes[_mOffset++]));//平均电芯温度
                        BmsInstance.SummaryData.AverageCellTemp = Math.Round(_mAverageCellTemp / 10.0, 1) - 273;
                        // The last four bytes are converted to text one byte each by the
                        // GetProtect and GetWarning helpers.
                        BmsInstance.SummaryData.Protect1 = GetProtect1Str(_rpack.Bytes[_mOffset++]);
                        BmsInstance.SummaryData.Protect2 = GetProtect2Str(_rpack.Bytes[_mOffset++]);
                        BmsInstance.SummaryData.Warning1 = GetWarning1Str(_rpack.Bytes[_mOffset++]);
                        BmsInstance.SummaryData.Warning2 = GetWarning2Str(_rpack.Bytes[_mOffset++]);
                    }
                    break;
                #endregion

                #region 远程升级反馈
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            // Feedback appears only when num is 0, the payload is longer than 25
                            // bytes and it begins with 0xE5. A match of the first 25 bytes against
                            // the fixed sequence flashes ShowSuccess for one second, and any other
                            // content flashes ShowErr for two. Other replies to this command show
                            // nothing.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                byte[] PreResidDevice = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // "复位寄存器的值是:"
                                if (_rpack.Bytes.Take(25).SequenceEqual(PreResidDevice))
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

                #region 其他读，写，切换	
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other command with a payload is treated as a plain acknowledgement:
                        // num 0 flashes ShowSuccess for one second, and any other value flashes
                        // ShowErr for two. A null payload shows nothing, and RestoreStatus is not
                        // called.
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
                    #endregion
            }
        }
    }

}
