/*
 * Decodes reply packets from a battery management board on a serial link and writes the results
 * into the shared BmsInstance state that the monitoring and settings screens read. AnalyseData
 * switches on the reply's command byte. The realtime analog (0x42) and alarm/status (0x44) replies
 * update the selected pack's MonitoringData slot and PackStates. Version, history, clock and
 * protocol replies fill text fields and records, and the paired threshold write/read codes report
 * "n/15" progress while the read replies load FormCfg1, FormCfg2, BmsCfgs and SystemCfgs.
 * Collections bound to the UI are rebuilt through DispatcherHelper on the UI thread, and the
 * ShowSuccess and ShowErr flags are pulsed from background tasks.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Threading;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using LorlaTec.Model.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_V10_40240 : RS232Protocal
    {
        /// <summary>
        /// Entry point for each decoded reply; the caller has already split the frame into cmd,
        /// adr, InfoLen, num and the payload in Bytes. Nearly every branch does nothing when Bytes
        /// is null. Decode failures in the realtime branches increment TaskManager.errIndex and
        /// return before GlobalMaster.RestoreStatus is reached. The 0x44 branch only applies
        /// per-cell and per-probe alarms once a 0x42 reply has built lists of the same length, so
        /// the realtime poll must ask for 0x42 before 0x44.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Shared by the 0x42 and 0x44 branches; it is set to 0 in both, so only the first pack
            // record in a reply is ever read.
            int _packIndex;
            double tempTotal;
            // Filled in the 0x44 branch from the two equalisation status bytes and indexed per
            // cell when balance flags are copied onto the cell list.
            bool[] IsBalanced;
            switch (_rpack.cmd)
            {
                // Protocol version reply. Payloads shorter than 20 bytes are ignored completely
                // and do not even reach RestoreStatus.
                case 0x00:
                    #region 协议版本
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII, and every NUL and every space
                            // is removed, including inner spaces. For example "BP V10\0\0" becomes
                            // "BPV10".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes,0,_rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    #endregion
                    break;
                // Group count reply. Its first byte sizes the pack data through InitPACKS, and the
                // remaining steps mark the link as healthy for the pack chosen in the serial
                // connection view.
                case 0x90:
                    #region 组数
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These counters are indexed by SerialConnectViewModel.SelectPack, not by
                        // BmsInstance.SelectPack as elsewhere in this method. Zeroing the
                        // communication counter and the timeout count tells the task manager that
                        // this pack answered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;//标记已经成功解析数据
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    #endregion
                    break;
                // Realtime analog reply holding totals, capacities, cycle count, cell voltages and
                // temperature probes. Results go into MonitoringData[SelectPack - 1], so
                // SelectPack is treated as 1-based.
                case 0x42:
                    #region 模拟量
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true when the first PACKCOMMAND byte is 0xFF. The
                        // address and InfoLen are passed on so the record layout can be sized.
                        PACKAnalog pack = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr,_rpack.InfoLen);

                        //系统号默认为1
                        _packIndex = 0;
                        // Each link of the chain is checked before packs[0] is read. If any link
                        // is missing, the else branch logs the failure and counts a communication
                        // error, and nothing in MonitoringData changes.
                        if (pack != null && pack.packs != null && pack.packs.Length > _packIndex && pack.packs[_packIndex] != null)
                        {
                            // The reply's address becomes the current address only after the pack
                            // record is known to exist.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // The cell-sum cross-check below must pass before any scaled total is
                            // written. Voltages are then stored as raw/1000 and currents as
                            // raw/100, so raw 52000 becomes 52.0 and raw -1500 becomes -15.0.
                            tempTotal = 0;

                            #region 单体均压
                            // Sums the raw cell voltages in the same units as PackAllVoltage so
                            // the two can be compared directly.
                            foreach (var item in pack.packs[_packIndex].SingleBatteryVoltages)
                            {
                                tempTotal += item;
                            }

                            //判断总电压是否正确
                            if (tempTotal < pack.packs[_packIndex].PackAllVoltage * 0.8 || tempTotal > pack.packs[_packIndex].PackAllVoltage * 1.2)
                            {
                                // Reached when the cell sum falls outside 80%–120% of the reported
                                // total. With a total of 52000 the accepted window is
                                // 41600..62400, so a sum of 40000 is rejected as a corrupt frame.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // The frame is dropped whole: the early return skips every
                                // MonitoringData write and RestoreStatus, and errIndex records the
                                // failure for the task manager.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;//通讯错误,当前指令发送取消
                                return;
                            }
                            #endregion

                            //总压/1000
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[_packIndex].PackAllVoltage / 1000.0;
                            //总流/100
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[_packIndex].PackCurrent / 100.0;
                            //总SOH
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[_packIndex].SOH;
                            //总SOC
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[_packIndex].SOC;
                            //循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[_packIndex].Cycles;
                            //剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[_packIndex].PackRemainingCapacity;
                            //满充容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[_packIndex].PackFullyCapacity;
                            //总压独立
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[_packIndex].IndependentVoltage / 1000.0;
                            //总流独立
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[_packIndex].IndependentCurrent / 100.0;

                            #region 单体电压
                            // A reply with no cells leaves the cell list and the max/min
                            // statistics exactly as they were.
                            if (pack.packs[_packIndex].BatteryNum > 0)
                            {
                                // The cell list is bound to the view, so it is rebuilt on the UI
                                // thread. The lambda runs later and reads the captured pack
                                // object, while the max/min lines after it run at once on this
                                // thread from the decoded array and do not wait for the list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => { 
                                    // If a list already exists, the alarm and balance flags set by
                                    // earlier 0x44 replies are copied out first. Without this,
                                    // every 0x42 refresh would reset them to defaults until the
                                    // next 0x44 arrived.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<Boolean> oldBoolean = new ObservableCollection<Boolean>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                            oldBoolean.Add(item.IsBalanced);
                                        }

                                        // The list is cleared and refilled rather than updated in
                                        // place, so the bound view sees one Clear followed by one
                                        // Add per cell.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        //设置数据
                                        for (int i = 0; i < pack.packs[_packIndex].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // no larger than the old one. With 16 old and 16 new
                                            // entries every alarm and balance flag carries over.
                                            // With 15 old and 16 new, every cell falls back to
                                            // alarm 0 and balance false. packs[0] here is the same
                                            // record as packs[_packIndex].
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i],
                                                (PACKData.AlarmEnum)(pack.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0),
                                                pack.packs[0].BatteryNum <= oldBoolean.Count ? oldBoolean[i] : false, false));
                                        }
                                        // Leaves only the UI lambda, so the first-fill code below
                                        // is skipped; AnalyseData itself has already moved on.
                                        return;
                                    }

                                    // First fill, when the list is empty. The two-argument
                                    // constructor is used, so alarm and balance keep their
                                    // constructor defaults.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    //设置数据
                                    for (int i = 0; i < pack.packs[_packIndex].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pack.packs[_packIndex].SingleBatteryVoltages[i]));
                                    }
                                 });
                               
                                // Max and Min are taken over the raw decoded array, in the same
                                // units as the cell list.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[_packIndex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[_packIndex].SingleBatteryVoltages.Min();

                                //计算最高最低单体索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[_packIndex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                // Array.IndexOf returns the first match, and 1 is added to make a
                                // cell number. For [3300, 3310, 3310] the maximum 3310 is first
                                // found at index 1, so MaxSingleIndex is 2. The minimum 3300 is at
                                // index 0, so MinSingleIndex is 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[_packIndex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                // The spread between the highest and lowest cell, in raw units.
                                // The example above gives 10.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #endregion

                            #region 温度
                            // Probe layout in this reply: the last entry is the environment probe,
                            // the one before it is the MOS probe, and all earlier entries are
                            // numbered cell probes. With TemperatureNum 6, indices 0–3 become the
                            // cell-probe header plus 1..4, index 4 is MOS and index 5 is the
                            // environment probe.
                            if (pack.packs[_packIndex].TemperatureNum > 0)
                            {
                                //向UI线程抛数据
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm states from earlier 0x44 replies are kept here too,
                                    // but per index rather than all-or-nothing. If the old list
                                    // had 4 entries and the new one has 6, the first 4 keep their
                                    // alarms and the last 2 start at 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(item.Alarm);
                                        }

                                        // The list is cleared only after the old alarms have been
                                        // copied out; reversing these steps would lose every
                                        // stored alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        //设置数据
                                        for (int i = 0; i < pack.packs[_packIndex].TemperatureNum; i++)
                                        {
                                            // Raw readings are offset by 2730 and scaled by 0.1,
                                            // then rounded to one decimal. Raw 2980 gives (2980 -
                                            // 2730) * 0.1 = 25.0, and raw 2700 gives -3.0.
                                            if (i < pack.packs[_packIndex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[_packIndex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }else if(i == pack.packs[_packIndex].TemperatureNum - 2)
                                            {
                                                // The second-to-last reading is labelled with the
                                                // MOS header and no number.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[_packIndex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }else if(i == pack.packs[_packIndex].TemperatureNum - 1)
                                            {
                                                // The last reading is labelled with the environment
                                                // header.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[_packIndex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < oldAlarms.Count() ? oldAlarms[i] : 0)));
                                            }
                                        }
                                        // Stops the UI lambda so the first-fill loop below does
                                        // not add the probes a second time.
                                        return;
                                    }

                                    // Used only when no probes were shown before; entries are
                                    // created without an alarm argument.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    //设置数据
                                    for (int i = 0; i < pack.packs[_packIndex].TemperatureNum; i++)
                                    {
                                        if (i < pack.packs[_packIndex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[_packIndex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }else if(i == pack.packs[_packIndex].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[_packIndex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }else if(i == pack.packs[_packIndex].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[_packIndex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            #endregion

                            // The selected slot becomes the current view data, and RestoreStatus
                            // runs only after a frame has been fully accepted.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the reply decoded to no usable first pack record, which
                            // is treated as a length problem.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            // Counted like the voltage check failure, but the branch falls through
                            // to break rather than returning; nothing else runs after it either
                            // way.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;//通讯错误
                        }
                    }
                    #endregion
                    break;
                // Alarm and status reply for the selected pack. All of the decoding is inside the
                // try, so an index or decode exception is logged and counted instead of escaping
                // to the caller.
                case 0x44:
                    #region 告警和状态
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The payload is decoded together with the reply's address and
                            // InfoLen.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr,_rpack.InfoLen);

                            _packIndex = 0;
                            // If the first pack record is missing, the reply is discarded and
                            // counted as a communication error before any state is touched.
                            if (alarms == null || alarms.packs[_packIndex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;//通讯错误
                                return;
                            }

                            BmsInstance.CurrentAdr = _rpack.adr;

                            // The whole-pack voltage alarm is stored separately. The two
                            // equalisation bytes are then turned into per-cell balance flags that
                            // the loop below uses.
                            BmsInstance.VAlarm = alarms.packs[_packIndex].PACKAllVoltage;
                            //info
                            IsBalanced = BalancedStatus2Array(new byte[] { alarms.packs[_packIndex].EqualisationStates1, alarms.packs[_packIndex].EqualisationStates2 });

                            //单体告警
                            if (alarms.packs[_packIndex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[_packIndex].SingleBatteryAlarms.Length)
                            {
                                //先获取当前单体告警
                                for (int i = 0; i < alarms.packs[_packIndex].SingleBatteryAlarms.Length; i++)
                                {
                                    // Alarms and balance flags are copied only when the cell list
                                    // from the last 0x42 has exactly as many entries as this
                                    // reply's alarm array. Sixteen cells and sixteen alarms are
                                    // copied one to one; on any mismatch the whole block is
                                    // skipped and the old flags stay.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[_packIndex].SingleBatteryAlarms[i];
                                    // These are the same flags the 0x42 rebuild carries over, so
                                    // they survive the next realtime refresh.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = IsBalanced[i];
                                }
                            }

                            //温度告警
                            if (alarms.packs[_packIndex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[_packIndex].TemperatureAlarms.Length)
                            {
                                // Probe alarms follow the same rule: they are applied only when
                                // the temperature list length equals the alarm array length. This
                                // includes the MOS and environment entries at the end.
                                for (int i = 0; i < alarms.packs[_packIndex].TemperatureAlarms.Length; i++)
                                {
                                    // Written in place on the existing TemperatureInfo objects
                                    // rather than by rebuilding the list, so no UI dispatch is
                                    // used here.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[_packIndex].TemperatureAlarms[i];
                                }
                            }

                            #region 更新BMS状态
                            //UI界面
                            //满电状态
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[_packIndex].ProtectStates2 & 0x80) == 0x80;
                            //2 充电MOS管
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[_packIndex].InstructionsStates & 0x02) == 0x02);
                            // 4 放电MOS管
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[_packIndex].InstructionsStates & 0x04) == 0x04);
                            // 128 加热 
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[_packIndex].InstructionsStates & 0x80) == 0x80);
                            // 充电在位 32
                            BmsInstance.PackStates.ACin = (alarms.packs[_packIndex].InstructionsStates & 0x20) == 0x20;
                            // 限流 1
                            BmsInstance.PackStates.Limit = (alarms.packs[_packIndex].InstructionsStates & 0x01) == 0x01;
                            //当前电流
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            // Charge and discharge are judged from the sign of the current stored
                            // by the last accepted 0x42. Positive means charging and negative
                            // means discharging; exactly zero clears both flags. The status bits
                            // decoded above it each test one mask against InstructionsStates,
                            // ProtectStates2 or ControlStates.
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            //LED 灯  32 告警的反相
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[_packIndex].ControlStates & 32) == 32));
                            //限流告警
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[_packIndex].ControlStates & 16) == 16));
                            //蜂鸣器 1
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[_packIndex].ControlStates & 1) == 1);

                            //界面上的1-6
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[_packIndex].ErrStates, alarms.packs[_packIndex].ErrStates2);
                            // Each text is stored per pack at SelectPack - 1. The protection text
                            // is built from both protection bytes plus InstructionsStates, and the
                            // fault and warning texts each come from a pair of bytes.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[_packIndex].ProtectStates1, alarms.packs[_packIndex].ProtectStates2, alarms.packs[_packIndex].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[_packIndex].AlarmStates1, alarms.packs[_packIndex].AlarmStates2);

                            // The Current copies mirror the selected pack's entries so the status
                            // panel always shows the pack being polled.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            #endregion

                            //有的话改一下默认配置
                            if (DefaultStatus)
                            {
                                //激励灯
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 8) == 8);

                                // Runs only while DefaultStatus is true. The first accepted 0x44
                                // sets the "0x99_0809" system setting from the inverse of
                                // ControlStates bit 8 (a set bit gives false). Clearing
                                // DefaultStatus keeps later replies from rewriting it.
                                DefaultStatus = false;
                            }

                            // RestoreStatus is reached only when every step above succeeded.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Catches every failure in this branch, including a missing packs
                            // array or too few balance flags. The failure is logged only when
                            // logging is enabled in the system configuration.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            // Counted the same way as the null-record case before returning.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                    }
                    #endregion
                    break;
                // Board manufacturer and software version reply. Only a payload of exactly 20
                // bytes is used; any other length is ignored without RestoreStatus.
                case 0xC1:
                    #region 得到厂家的信息
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length == 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Decoded as ASCII with every NUL and every space removed, in the same
                            // way as the protocol version.
                            string _boardVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            //解析主板软件版本号
                            BmsInstance.SoftWareVersion = _boardVersion;

                            // The address is recorded only after a valid version has been stored.
                            BmsInstance.CurrentAdr = _rpack.adr;
                        }
                    }
                    #endregion
                    break;
                // Secondary software version reply. The first 20 characters become BMSInfo and any
                // characters after them become PACKInfo.
                case 0xC2:
                    #region 从机软件版本
                    if (_rpack.Bytes != null)
                    {
                        //当前地址
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen is used as the character count. With InfoLen 80 the
                        // count is 40, giving 20 characters for BMSInfo and 20 for PACKInfo.
                        int _vCount = _rpack.InfoLen / 2;
                        byte[] _rVersion = new byte[20];

                        bool _isMore = false;
                        // The number of characters beyond the first 20. It is negative when the
                        // count is below 20, which is why the array size is clamped to zero with
                        // Math.Max.
                        int _vLen = _vCount - 20;
                        byte[] _pVersion = new byte[Math.Max(_vLen, 0)];
                        string strVersion = string.Empty;
                        string strpackVersion = string.Empty;
                        // Builds both strings one character at a time. Positions 0–19 feed the
                        // first string and later positions feed the second.
                        for (int i = 0; i < _vCount; i++)
                        {
                            if (i <= 19)
                            {
                                // The full payload is decoded on each pass and one character is
                                // taken. ASCII maps one byte to one character, so position i is
                                // byte i.
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strVersion += s;
                            }
                            else
                            {
                                // Set as soon as any position past 19 is seen; it decides whether
                                // PACKInfo is written at all.
                                _isMore = true;
                                if (i - 20 < _vLen)
                                {
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strpackVersion += s;
                                }
                            }
                        }
                        // NULs and spaces are removed, so padding and inner spaces both disappear.
                        strVersion = strVersion.Replace("\0", "").Replace(" ", "");
                        // With 20 or fewer characters, PACKInfo keeps whatever value it held
                        // before.
                        if (_isMore)
                        {
                            strpackVersion = strpackVersion.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strpackVersion;
                        }
                        BmsInstance.BMSInfo = strVersion;
                    }
                    #endregion
                    break;
                // One board history record per reply. Each accepted record is added as a row to
                // BoardData.
                case 0xA1:
                    #region 板子历史
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload means the filter found no more records, so reading ends
                        // here while RestoreStatus has still run.
                        if (_rpack.Bytes.Length == 0)
                        {
                            //说明筛选后无数据
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        // The record is read by advancing a cursor. Any read past the end of a
                        // short payload throws, and the catch below ends the record read.
                        try
                        {
                            byte[] _recivePack = _rpack.Bytes;
                            SinglePackData spData = new SinglePackData();
                            spData.PackNo = 1;
                            int index = 0;
                            string strDate = string.Empty;
                            // The year byte is offset by 2000, and month through second are
                            // written without zero padding. This differs from the clock reply
                            // 0xB1, which pads them to two digits.
                            strDate += (_recivePack[index++] + 2000);
                            strDate += "-";
                            strDate += (_recivePack[index++].ToString());
                            strDate += "-";
                            strDate += (_recivePack[index++].ToString());
                            strDate += " ";//年月日时分秒
                            strDate += (_recivePack[index++].ToString());
                            strDate += ":";
                            strDate += (_recivePack[index++].ToString());
                            strDate += ":";
                            strDate += (_recivePack[index++]).ToString();
                            spData.DataTime = strDate;
                            // A 1-based row number taken from the row count when the record is
                            // decoded, before the UI thread adds it.
                            spData.Index = BmsInstance.BoardData.Count + 1;

                            #region 单体电压
                            // A count byte is followed by that many big-endian 16-bit cell
                            // voltages. C# evaluates the two index++ reads left to right, so the
                            // high byte comes first: 0x0C 0xE4 gives 3300.
                            int len1 = _recivePack[index++];
                            for (int i = 0; i < len1; i++)
                            {
                                spData.SingleBMSVoltages.Add((_recivePack[index++] << 8) + _recivePack[index++]);
                            }
                            #endregion

                            #region 温度
                            // Probes use the same layout, and each reading is offset by 2730 and
                            // divided by 10. Bytes 0x0B 0xA4 give 2980, which becomes 25.0.
                            int len2 = _recivePack[index++];
                            for (int i = 0; i < len2; i++)
                            {
                                var tt = ((_recivePack[index++] << 8) + _recivePack[index++] - 2730) / 10.0;
                                spData.Temperatures.Add(tt);
                            }
                            #endregion

                            // The current is cast to short so that it can be negative before
                            // scaling by 1/100. Bytes 0xFF 0x9C are 65436, which becomes -100 and
                            // then -1.0.
                            spData.Current = (short)((_recivePack[index++] << 8) + _recivePack[index++]) / 100.0;
                            // Total voltage is big-endian and divided by 1000; raw 52000 becomes
                            // 52.0.
                            spData.TotalVoltage = ((_recivePack[index++] << 8) + _recivePack[index++]) / 1000.0;
                            // Both capacities are stored as the raw value times 10.
                            spData.RemainingCapacity = ((_recivePack[index++] << 8) + _recivePack[index++]) * 10;
                            spData.FullCapacity = ((_recivePack[index++] << 8) + _recivePack[index++]) * 10;
                            // SOC is the remaining-to-full ratio as a rounded percentage. The
                            // checks below clamp it to 0..100, so a ratio above 100 is stored as
                            // 100.
                            double _soc = Math.Round((spData.RemainingCapacity / spData.FullCapacity) * 100d, 0);
                            if (_soc > 100)
                            {
                                _soc = 100;
                            }
                            if (_soc < 0)
                            {
                                _soc = 0;
                            }
                            spData.SOC = _soc;

                            #region 告警信息
                            // Five status bytes always follow: two cell bytes, two pack bytes and
                            // one board byte.
                            byte _cell1 = _recivePack[index++];
                            byte _cell2 = _recivePack[index++];

                            byte _pack1 = _recivePack[index++];
                            byte _pack2 = _recivePack[index++];

                            byte _bms = _recivePack[index++];
                            byte _bms2 = 0;
                            // A sixth status byte is read only if at least one byte is left;
                            // shorter records leave it at 0.
                            if (_recivePack.Count() >= index + 1)
                            {
                                _bms2 = _recivePack[index++];
                            }
                            #endregion

                            // Max and Min throw on an empty cell list, so a record with no cells
                            // ends in the catch and stops the read.
                            spData.SingleMaxVoltage = spData.SingleBMSVoltages.Max();
                            spData.SingleMinVoltage = spData.SingleBMSVoltages.Min();

                            spData.SingleVoltageDiff = spData.SingleMaxVoltage - spData.SingleMinVoltage;

                            //消息
                            spData.ErrMsg = GetFaultStr(_pack1, 0);
                            // The byte roles differ from the 0x44 reply. The cell bytes and the
                            // optional sixth byte feed the protection text, and the second pack
                            // byte with the board byte feeds the warning text. The fault text
                            // above uses the first pack byte with 0 as its second argument.
                            spData.ProtectMsg = GetProtectStr(_cell1, _cell2, _bms2);
                            spData.WarnningMsg = GetAlarmStr(_pack2, _bms);

                            // While the column flag is unset, a "GenBoardColumn" message carries
                            // this record's cell and probe counts so the history grid can build
                            // its columns. The flag is not changed in this branch.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //发消息
                                Messenger.Default.Send(new DynamicBMSTEM(spData.SingleBMSVoltages.Count(), spData.Temperatures.Count()), "GenBoardColumn");
                            }
                            //向UI线程抛数据
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // BmsInstance.BoardData is bound to the view, so the row is added
                                // on the UI thread.
                                BmsInstance.BoardData.Add(spData);

                                // "ScrollLast1" is sent after the add so the view can move to the
                                // newest row.
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            //退出筛选
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        //退出筛选
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    #endregion
                    break;
                // Clock reply with six bytes: year offset by 2000, then month, day, hour, minute
                // and second.
                case 0xB1:
                    //同步时钟
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] res_date = _rpack.Bytes;
                        string _time = string.Empty;
                        // Each part after the year is formatted "D2", so a byte of 9 becomes "09"
                        // and the text has a fixed width.
                        _time += (res_date[0] + 2000).ToString();
                        _time += "-";
                        _time += (res_date[1].ToString("D2"));
                        _time += "-";
                        _time += (res_date[2].ToString("D2"));
                        _time += " ";//年月日时分秒
                        _time += (res_date[3].ToString("D2"));
                        _time += ":";
                        _time += (res_date[4].ToString("D2"));
                        _time += ":";
                        _time += (res_date[5].ToString("D2"));
                        BmsInstance.BMSTime = _time;
                        // ShowSuccess stays true for about one second on a background task, so the
                        // decoding thread does not block.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else
                    {
                        // Returning here has the same effect as break, because nothing follows the
                        // switch.
                        return;
                    }
                    break;
                // Threshold write acknowledgement, step 1 of 15. Every write code below follows
                // this pattern: a non-zero status num clears ShowExecuting and shows ShowErr for
                // about two seconds, and ReadStatu shows "Writing" with the step number. The steps
                // are not in code order. D0 is 1, D2 is 2, D6 is 3, D4 is 4, D8 is 5, DA is 6, E2
                // is 7, AE is 8, DC is 9, DE is 10, E4 is 11, B5 is 12, A8 is 13 and E0 is 14.
                case 0xD0:
                    //门限值设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The device's status byte; anything other than 0 counts as a rejected
                        // request.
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
                        // Set even when the error pulse was started, so the progress text still
                        // advances.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Threshold read reply for FormCfg1[0], step 1. Read replies show "Reading" with
                // the same step numbers as the paired write, and they still decode the payload
                // after a non-zero status.
                case 0xD1:
                    //门限值读取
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        // Layout: an enable byte, three big-endian 16-bit values, then a delay
                        // byte.
                        BmsInstance.FormCfg1[0].IsEnable = pack[idx++] != 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        // The value is divided by 1000 and formatted with three decimals, so raw
                        // 3650 becomes "3.650". The protection and recovery values use the same
                        // scaling.
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(val / 1000d, 3)).ToString("F3"));
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(val1 / 1000d, 3)).ToString("F3"));
                        var val3 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(val3 / 1000d, 3)).ToString("F3"));
                        var num = pack[idx++];
                        // The delay byte is multiplied by 100, so 5 becomes "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((num * 100).ToString());
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 2; it pairs with the 0xD3 read.
                case 0xD2:
                    //门限值设置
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
                // Read reply for FormCfg1[1]. The layout and scaling are the same as 0xD1, and
                // progress shows step 2.
                case 0xD3:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        // The enable byte is true for any non-zero value.
                        BmsInstance.FormCfg1[1].IsEnable = pack[idx++] != 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(val / 1000d, 3)).ToString("F3"));
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(val1 / 1000d, 3)).ToString("F3"));
                        var val3 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(val3 / 1000d, 3)).ToString("F3"));
                        var num = pack[idx++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((num * 100).ToString());
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 4 (not 3); it pairs with the 0xD5 read.
                case 0xD4:
                    //门限值设置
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
                // Read reply for FormCfg1[2], step 4. It has the same enable, three-value and
                // delay layout as 0xD1.
                case 0xD5:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        BmsInstance.FormCfg1[2].IsEnable = pack[idx++] != 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(val / 1000d, 3)).ToString("F3"));
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(val1 / 1000d, 3)).ToString("F3"));
                        var val3 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(val3 / 1000d, 3)).ToString("F3"));
                        var num = pack[idx++];
                        // Delay byte times 100, as in the other FormCfg1 reads.
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((num * 100).ToString());
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 3; it pairs with the 0xD7 read.
                case 0xD6:
                    //门限值设置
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
                // Read reply for FormCfg1[3], step 3. This is the last of the four FormCfg1
                // groups, all decoded the same way.
                case 0xD7:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        BmsInstance.FormCfg1[3].IsEnable = pack[idx++] != 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(val / 1000d, 3)).ToString("F3"));
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(val1 / 1000d, 3)).ToString("F3"));
                        var val3 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(val3 / 1000d, 3)).ToString("F3"));
                        var num = pack[idx++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((num * 100).ToString());
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 5; it pairs with the 0xD9 read.
                case 0xD8:
                    //门限值设置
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
                // Read reply for BmsCfgs[0], step 5. Unlike the FormCfg1 reads, the two 16-bit
                // values are passed to SetValue unscaled.
                case 0xD9:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = pack[idx++] != 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val1);
                        var num = pack[idx++];
                        // The delay byte is multiplied by 100, so 3 is stored as 300.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(num * 100);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 6; it pairs with the 0xDB read.
                case 0xDA:
                    //门限值设置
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
                // Read reply for BmsCfgs[2], step 6. These values are signed, and only their
                // magnitude is stored.
                case 0xDB:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = pack[idx++] != 0;
                        // The cast applies to the shifted high byte, which makes it signed before
                        // the low byte is added. Bytes 0xFF 0x38 give -256 + 56 = -200, and
                        // Math.Abs stores 200.
                        var val = (short)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val));
                        var val1 = (short)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val1));
                        var num = pack[idx++];
                        // The delay byte is multiplied by 100 for the third config.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(num * 100);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 9; it pairs with the 0xDD read.
                case 0xDC:
                    //门限值设置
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
                // Read reply for two FormCfg2 groups, step 9. One enable byte is followed by six
                // big-endian temperatures, with no delay byte.
                case 0xDD:
                    //温度读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        BmsInstance.FormCfg2[0].IsEnable = pack[idx++] != 0;
                        var val = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        // Each temperature is divided by 10 and then 273 is subtracted, formatted
                        // with two decimals. Raw 3280 gives 328.0 - 273 = "55.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(val / 10d, 2)) - 273).ToString("F2"));
                        var val1 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(val1 / 10d, 2)) - 273).ToString("F2"));
                        var val2 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(val2 / 10d, 2)) - 273).ToString("F2"));

                        // The second group has no enable byte of its own and copies the first
                        // group's, so both groups switch on and off together.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var val3 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(val3 / 10d, 2)) - 273).ToString("F2"));
                        var val4 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(val4 / 10d, 2)) - 273).ToString("F2"));
                        var val5 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(val5 / 10d, 2)) - 273).ToString("F2"));
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 10; it pairs with the 0xDF read.
                case 0xDE:
                    //门限值设置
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
                // Read reply for FormCfg2[1] and FormCfg2[3], step 10. The layout is the same as
                // 0xDD: one shared enable byte followed by two sets of three temperatures.
                case 0xDF:
                    //温度读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        BmsInstance.FormCfg2[1].IsEnable = pack[idx++] != 0;
                        var val = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(val / 10d, 2)) - 273).ToString("F2"));
                        var val1 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(val1 / 10d, 2)) - 273).ToString("F2"));
                        var val2 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(val2 / 10d, 2)) - 273).ToString("F2"));

                        // The second group takes the first group's enable flag.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var val3 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(val3 / 10d, 2)) - 273).ToString("F2"));
                        var val4 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(val4 / 10d, 2)) - 273).ToString("F2"));
                        var val5 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(val5 / 10d, 2)) - 273).ToString("F2"));
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 7; it pairs with the 0xE3 read.
                case 0xE2:
                    //门限值设置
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
                // Read reply filling two more BmsCfgs[2] entries, step 7. There is no enable byte,
                // so the payload starts directly with a signed value.
                case 0xE3:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var val = (short)(pack[idx++] << 8) + pack[idx++];
                        // Signed value stored as a magnitude, decoded the same way as in 0xDB.
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val));
                        var num = pack[idx++];
                        // This byte is multiplied by 25, not 100, so 4 is stored as 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(num * 25);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 11; it pairs with the 0xE5 read.
                case 0xE4:
                    //门限值设置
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
                // Read reply holding a single byte, step 11.
                case 0xE5:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var num = pack[idx];
                        // Scaled by 25 like the byte in 0xE3; 2 is stored as 50.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(num * 25);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 13; it pairs with the 0xA0 read.
                case 0xA8:
                    //门限值设置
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
                // Read reply for entries 2 and 3 of BmsCfgs[3], step 13. There is no enable byte.
                case 0xA0:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        // The first value is divided by 1000 as a double, so raw 3450 is stored as
                        // 3.45. The second value is stored unscaled.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val / 1000.0);
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val1);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 12; it pairs with the 0xB6 read.
                case 0xB5:
                    //门限值设置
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
                // Read reply for entries 0 and 1 of BmsCfgs[3], step 12. The layout matches 0xA0:
                // a scaled value followed by a raw value.
                case 0xB6:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        // Divided by 1000, so raw 2800 becomes 2.8.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(val / 1000.0);
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val1);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 8; it pairs with the 0xAF read.
                case 0xAE:
                    //门限值设置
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
                // Read reply for BmsCfgs[1], step 8. It has two 16-bit values and one byte, and no
                // enable byte.
                case 0xAF:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        // The first value is divided by 1000 and the second is stored raw.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(val / 1000.0);
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val1);
                        var num = pack[idx++];
                        // Unlike the delay bytes in 0xD9 and 0xDB, this byte is stored unscaled.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(num);
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement, step 14; it pairs with the 0xE1 read.
                case 0xE0:
                    //门限值设置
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
                // Read reply for FormCfg2[4], step 14: one enable byte and three temperatures.
                case 0xE1:
                    //门限值读取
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        BmsInstance.FormCfg2[4].IsEnable = pack[idx++] != 0;
                        var val = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        // Uses the same divide-by-10 and subtract-273 conversion as the other
                        // FormCfg2 reads.
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(val / 10d, 2)) - 273).ToString("F2"));
                        var val1 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(val1 / 10d, 2)) - 273).ToString("F2"));
                        var val2 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(val2 / 10d, 2)) - 273).ToString("F2"));
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Write acknowledgement with no step number. ShowExecuting is cleared whether or
                // not an error came back, and ReadStatu is blanked, so the progress text ends
                // here.
                case 0xE6:
                    //读取环境温度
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
                    }
                    break;
                // Read reply for FormCfg2[6] and FormCfg2[5]. Like 0xE6, it ends the sequence by
                // clearing ShowExecuting and blanking ReadStatu.
                case 0xE7:
                    //读取MOS温度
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

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        // The first group in this payload goes to index 6 and the second to index
                        // 5, the reverse of the order used in 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].IsEnable = pack[idx++] != 0;
                        var val = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(val / 10d, 2)) - 273).ToString("F2"));
                        var val1 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(val1 / 10d, 2)) - 273).ToString("F2"));
                        var val2 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(val2 / 10d, 2)) - 273).ToString("F2"));

                        // Index 5 copies index 6's enable flag, because only one enable byte is
                        // sent.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var val3 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(val3 / 10d, 2)) - 273).ToString("F2"));
                        var val4 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(val4 / 10d, 2)) - 273).ToString("F2"));
                        var val5 = (ushort)((pack[idx++] << 8) + pack[idx++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(val5 / 10d, 2)) - 273).ToString("F2"));
                    }
                    else
                    {
                        return;
                    }
                    break;
                // Three big-endian 16-bit values, each multiplied by 10 and assigned to the
                // SetValue members of SystemCfgs[5]. Raw 500 is stored as 5000. A success pulse
                // follows.
                case 0xA6:
                    //U阈值 - 电流比例 - 软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        // For SystemCfgs, SetValue is assigned as a member, whereas the BmsCfgs
                        // configs call SetValue as a method.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val * 10;
                        var val1 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val1 * 10;
                        var val2 = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val2 * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A single big-endian 16-bit value stored unscaled in SystemCfgs[3]; bytes 0x00
                // 0x10 give 16.
                case 0xED:
                    //单体个数  临时 - 单体个数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;
                        var val = (ushort)(pack[idx++] << 8) + pack[idx++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol selection reply. A 3-byte payload holds the CAN protocol code, the
                // RS485 protocol code and the mode.
                case 0xEB:
                    //物理和通讯地址
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] pack = _rpack.Bytes;
                        var idx = 0;

                        if (pack.Length == 3)
                        {
                            var canPro = pack[idx++];
                            var rs485Pro = pack[idx++];
                            BmsInstance.ProtocolSetting.Mode = pack[idx++];

                            // Each code is turned into a list position by scanning the code table.
                            // If nothing matches, the previous position stays; if several entries
                            // match, the last one wins.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canPro)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485Pro)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            // Any payload length other than 3 sets all three settings to -1, so
                            // the view can tell they are unknown.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = - 1;
                        }
                    }
                    break;
                // Any other command code is treated as a write acknowledgement. A non-zero status
                // shows ShowErr for about two seconds and returns; status 0 shows ShowSuccess for
                // about one second. Cases match by value, so 0xFF below still has its own branch
                // even though it follows default.
                default://设置参数
                    if (_rpack.Bytes != null)
                    {
                        // RestoreStatus runs on both paths; on the error path it is called before
                        // returning.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }

                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Register read-back reply. A visible result comes only when the status is 0 and
                // the payload is longer than 25 bytes with 0xE5 as its first byte. Anything else
                // only reaches RestoreStatus.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var vvv = _rpack.Bytes;
                            if (vvv.Length > 25 && vvv[0] == 0xE5)
                            {
                                // The first 25 payload bytes are compared with this fixed 25-byte
                                // table. An exact match shows ShowSuccess, and any difference
                                // shows ShowErr.
                                var resArr = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Take(25) is safe here because the length check above already
                                // guarantees more than 25 bytes.
                                var resArr1 = vvv.Take(25);
                                if (resArr.SequenceEqual(resArr1) == true)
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
            }
        }

    }
}
