/*
 * Decodes reply frames from a battery management system on a serial link and writes the values
 * into the shared BmsInstance state that the monitoring and settings views bind to. AnalyseData is
 * the single entry point: it switches on the reply's command byte, reads big-endian fields from
 * the payload at a running offset, scales them and stores them in monitoring data or in settings
 * rows. Changes to bound collections are queued to the UI dispatcher, while scalar properties are
 * set on the calling thread; short success and error flags are raised and lowered on background
 * tasks. The parameter-page exchange reports progress as "n/15" text in ReadStatu, and the
 * 0xE6/0xE7 replies end it. GenSettingPack builds alarm-recovery rows whose keys the 0xE9 reply
 * later looks up by name, so the two must stay in step.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static LorlaTec.Common.GlobalMaster;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Common;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel;
using GalaSoft.MvvmLight.Messaging;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 合作232协议
    /// </summary>
    public class BS_PACE_232_BP_ZT_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// 参数页：告警恢复值按名称读写，另成一组（AlarmRecovery 加各行键）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The fifteen row keys are the exact names the 0xE9 branch of AnalyseData passes to
            // GetBmsConfig, listed in the same order in which that branch reads its 16-bit words,
            // so renaming or reordering a row here means changing 0xE9 as well. The seven
            // ParaConfig temperature rows pass an extra false argument; 0xE9 fills exactly those
            // rows with values divided by 10 and reduced by 273. The group is built on top of the
            // collection that base.GenSettingPack returns.
            return AddBmsGroup(base.GenSettingPack(), Text("AlarmRecovery"), false,
                BmsRow("AlarmRecoveryCellOVPAlarmRecovery", Text("DT_OVERCHARGE_RECOVER")),
                BmsRow("AlarmRecoveryPackOVPAlarmRecovery", Text("ZT_OVERCHARGE_RECOVER")),
                BmsRow("AlarmRecoveryCellUVPAlarmRecovery", Text("DT_OVERDISCHARGE_RECOVER")),
                BmsRow("AlarmRecoveryPackUVPAlarmRecovery", Text("ZT_OVERDISCHARGE_RECOVER")),
                BmsRow("AlarmRecoveryCHGOCPAlarmRecovery", Text("CHGOC", "Recovery")),
                BmsRow("AlarmRecoveryDSGOCPAlarmRecovery", Text("DSGOC", "Recovery")),
                BmsRow("AlarmRecoveryParaConfig_MosHighAlarmRecovery", Text("MOS_HIGH_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryParaConfig_ChargeHighAlarmRecovery", Text("CELL_CHARGE_HIGH_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryParaConfig_DisChargeHighAlarmRecovery", Text("CELL_DISCHARGE_HIGH_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryParaConfig_ChargeLowAlarmRecovery", Text("CELL_CHARGE_LOW_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryParaConfig_DisChargeLowAlarmRecovery", Text("CELL_DISCHARGE_LOW_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryParaConfig_AmbientHighTemperatureAlarmRecovery", Text("ENVIR_HIGH_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryParaConfig_AmbientLowTemperatureAlarmRecovery", Text("ENVIR_LOW_TEMP_RECOVER"), false),
                BmsRow("AlarmRecoveryVolDiffOVAlarm", Text("VolDiffWarning")),
                BmsRow("AlarmRecoveryVolDiffOVAlarmRecovery", Text("VolDiffWarning", "Recovery")));
        }

        /// <summary>
        /// Runs the base monitoring initialisation first and only then turns on
        /// ShowPassiveEnableLimitCurrent1, so this protocol shows the passive-mode current-limit
        /// control whose state the 0x44 branch reads from bit 0x40 of ControlStates.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowPassiveEnableLimitCurrent1 = true;
        }

        /// <summary>
        /// Handles one decoded reply frame: the switch on _rpack.cmd picks a decoder, which reads
        /// its payload from _rpack.Bytes, the status from _rpack.num (a nonzero num is treated as a
        /// failed request) and, in some cases, _rpack.adr or _rpack.InfoLen. Every case except 0xA1
        /// does nothing when the payload is null. Only 0x44 and 0xA1 catch exceptions, so a
        /// fixed-offset read on a payload shorter than the layout a case expects throws out of this
        /// method.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Identification reply stored in OldProtocol: payloads shorter than 20 bytes are
                // ignored, and longer ones are decoded in full rather than only their first 20
                // bytes as 0xC1 does.
                case 0x00:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            string recivedStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length);
                            // Removes NUL padding and every space, inner ones included, so the
                            // text "AB C" followed by two NUL bytes is stored as "ABC".
                            recivedStr = (recivedStr ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = recivedStr;
                        }
                    }
                    break;
                // Needs at least one payload byte: byte 0 is passed to InitPACKS, then the
                // selected port's communication counter and timeout counter in TaskManager are
                // reset to 0 and Analysed is set to true.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These two TaskManager arrays are indexed by
                        // SerialConnectViewModel.SelectPack as it stands, whereas the per-pack
                        // monitoring arrays in the other cases use BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }

                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the analog block; its second argument is true when the
                        // first PACKCOMMAND byte is 0xFF. Only pack 0 is used afterwards, because
                        // index is fixed at 0.
                        var data = new PACKAnalog(_rpack.Bytes, (_rpack.PACKCOMMAND[0] == 0xFF), _rpack.adr, _rpack.InfoLen);
                        int index = (0); //临时
                        // Continues only when parsing produced at least one non-null pack.
                        // Otherwise the else branch writes a log entry when logging is on and
                        // counts the frame in errIndex, leaving the monitoring data untouched.
                        if (data != null && data.packs != null && data.packs.Length > index && data.packs[index] != null)
                        {
                            // The sender address is recorded before the voltage check, so a frame
                            // that is rejected below still updates CurrentAdr.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            //校验总电压
                            double cellVoltage = 0;
                            //校验单体电压
                            foreach (var item in data.packs[index].SingleBatteryVoltages)
                            {
                                cellVoltage += item;
                            }

                            // Plausibility check: the summed cell voltages must lie within 80% to
                            // 120% of the reported pack total. Example: sixteen cells at 3300 sum
                            // to 52800, and a total of 53000 gives the window 42400 to 63600, so
                            // the frame passes. A total of 0 makes the window 0 to 0, and any
                            // positive sum rejects the frame.
                            if (cellVoltage < data.packs[index].PackAllVoltage * 0.8 || cellVoltage > data.packs[index].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // errIndex counts discarded frames. The break leaves the whole
                                // case, so nothing from this frame is stored and RestoreStatus is
                                // not called.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // Values go into the slot of the 1-based selected pack (SelectPack -
                            // 1). Raw voltages are divided by 1000 and currents by 100, so raw
                            // 53120 becomes 53.12 and raw -1550 becomes -15.5. SOH, SOC, cycles
                            // and the capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[index].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[index].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[index].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[index].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[index].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[index].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[index].PackFullyCapacity;
                            // The independent voltage and current use the same 1000 and 100
                            // divisors as the pack totals above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[index].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[index].IndependentCurrent / 100.0;
                            // Cell rows and the min/max statistics are refreshed only when the
                            // frame reports at least one cell; with zero cells the previous list
                            // and statistics stay as they were.
                            if (data.packs[index].BatteryNum > 0)
                            {
                                // The bound collection is rebuilt through the dispatcher, and the
                                // call may return before the rebuild runs. The statistics computed
                                // below read the parsed array, not this collection, so they do not
                                // wait for it.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    //由于下面这种方式赋值当界面刷新完之后会出现闪烁，故先存储原有警告信息和均衡信息再赋值
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Copies each existing row's alarm and balance flag by
                                        // position, so the rebuilt rows can start with them until
                                        // the next 0x44 frame sets fresh values.
                                        var lastAlarms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        var lastIsBalanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            lastAlarms.Add(item.Alarm);
                                            lastIsBalanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[index].BatteryNum; i++)
                                        {
                                            // Previous flags are reused only when the new cell
                                            // count is not larger than the old row count. For
                                            // example, 16 old rows and 16 new cells keep their
                                            // flags, but 17 new cells start every row with alarm 0
                                            // and not balanced. Cell numbers are 1-based (i + 1).
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i],
                                                (PACKData.AlarmEnum)(data.packs[0].BatteryNum <= lastAlarms.Count ? (int)lastAlarms[i] : 0), data.packs[0].BatteryNum <= lastIsBalanceds.Count ? lastIsBalanceds[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill of an empty list: rows use the two-argument
                                        // constructor, so they carry no alarm or balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[index].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[index].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Max and Min run over the whole parsed voltage array, and
                                // Array.IndexOf returns the first match, turned into a 1-based
                                // cell number. Example: voltages 3300, 3350, 3290, 3350 give max
                                // 3350 at cell 2, min 3290 at cell 3 and a difference of 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[index].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[index].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[index].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperature rows follow a fixed layout: every sensor except the last
                            // two gets a numbered TemperatureHeader label, the second-to-last is
                            // the MOS row and the last is the ambient row. With TemperatureNum 6
                            // the labels are header 1 to 4, MOS, then ENV. With TemperatureNum 1
                            // the only row is labelled ENV, because 0 equals TemperatureNum - 1.
                            if (data.packs[index].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell rows, old temperature alarms are carried
                                        // over for every index that existed before. Growing from 4
                                        // to 6 sensors therefore keeps the alarms of the first
                                        // four positions and starts the rest at 0.
                                        var lastTempAlarms = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            lastTempAlarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[index].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[index].TemperatureNum - 2)
                                            {
                                                // Conversion is raw minus 2730, times 0.1, rounded
                                                // to one decimal: raw 2981 becomes 25.1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((data.packs[index].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < lastTempAlarms.Count() ? (int)lastTempAlarms[i] : 0)));
                                            }
                                            else if (i == data.packs[index].TemperatureNum - 2)
                                            {
                                                // The second-to-last sensor is labelled
                                                // MOSTemperatureHeader without a number and uses the
                                                // same conversion.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((data.packs[index].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < lastTempAlarms.Count() ? (int)lastTempAlarms[i] : 0)));
                                            }
                                            else if (i == data.packs[index].TemperatureNum - 1)
                                            {
                                                // The last sensor is labelled ENVTemperatureHeader
                                                // and uses the same conversion.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((data.packs[index].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < lastTempAlarms.Count() ? (int)lastTempAlarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill of an empty list: same labels and conversion
                                        // as above, but the rows start without an alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[index].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[index].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((data.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[index].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((data.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[index].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((data.packs[index].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is set to the selected pack's slot after the
                            // scalar updates; the queued UI rebuilds of cells and temperatures may
                            // still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Status is restored only for frames that pass both checks; rejected
                            // frames skip this call.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }

                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while parsing or applying the alarm frame, such as a short
                        // payload or a parsed pack array with no element 0, is caught below,
                        // logged when logging is on and counted in errIndex.
                        try
                        {
                            // PACKAlarms parses the alarm and status block; as in 0x42, only pack
                            // 0 is read.
                            var data = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            int index = (0); //临时
                            if (data != null && data.packs[index] != null)
                            {
                                // The flag updates below read these bits. InstructionsStates: 0x01
                                // limit, 0x02 charge MOS, 0x04 discharge MOS, 0x20 AC input, 0x80
                                // heater. ControlStates: 0x01 buzzer alarm enable, 0x40
                                // passive-mode limit, and 0x10 and 0x20 inverted into limit enable
                                // and LED alarm enable. ProtectStates2 0x80 is fully charged, and
                                // EqualisationStates2 0x80 is system lock. The charge and
                                // discharge current flags come from the sign of the SelectCurrent
                                // stored by the last 0x42 frame, so a current of exactly 0 clears
                                // both.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                BmsInstance.VAlarm = data.packs[index].PACKAllVoltage;
                                // Both equalisation bytes go to BalancedStatus2Array.
                                // EqualisationStates2 is also the byte whose bit 0x80 sets the
                                // system-lock flag further down.
                                bool[] balancedStatus = BalancedStatus2Array(new byte[] { data.packs[index].EqualisationStates1, data.packs[index].EqualisationStates2 });
                                // Cell alarms are applied only when the current row count equals
                                // the number of alarms. A 0x44 frame that arrives before the first
                                // 0x42 rebuild, or after a change in cell count, leaves the cell
                                // rows untouched. balancedStatus must hold at least that many
                                // entries, otherwise the index throws and the catch counts the
                                // frame.
                                if (data.packs[index].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[index].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < data.packs[index].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[index].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStatus[i];
                                    }
                                }

                                // Temperature alarms follow the same equal-count rule; there is no
                                // balance data for temperatures.
                                if (data.packs[index].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[index].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < data.packs[index].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[index].TemperatureAlarms[i];
                                    }
                                }

                                //更新充满电状态
                                BmsInstance.PackStates.FullyCharge = (data.packs[index].ProtectStates2 & 0x80) == 0x80 ? true : false;
                                //更新充电MOS开关机状态
                                BmsInstance.PackStates.UpdateChargeMOSState(((data.packs[index].InstructionsStates & 0x02) == 0x02 ? true : false));
                                //更新放电MOS开关机状态
                                BmsInstance.PackStates.UpdateDisChargeMOSState(((data.packs[index].InstructionsStates & 0x04) == 0x04 ? true : false));
                                //加热指令
                                BmsInstance.PackStates.Heater = (data.packs[index].InstructionsStates & 0x80) == 0x80 ? true : false;
                                //系统锁定
                                BmsInstance.PackStates.UpdateSystemLockEnable((data.packs[0].EqualisationStates2 & 0x80) == 0x80 ? true : false);
                                //交流输入
                                BmsInstance.PackStates.ACin = (data.packs[index].InstructionsStates & 0x20) == 0x20 ? true : false;
                                //限流指令
                                BmsInstance.PackStates.Limit = ((data.packs[index].InstructionsStates & 0x01) == 0x01 ? true : false);
                                //正常工作充电电流
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false;
                                //正常工作放电电流
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;
                                //被动模式下的限流控制
                                BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1(((data.packs[index].ControlStates & 0x40) == 0x40 ? true : false));
                                //报警类使能
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((data.packs[index].ControlStates & 0x20) == 0x20 ? true : false));
                                //限流使能
                                BmsInstance.PackStates.UpdateLimitEnable(!((data.packs[index].ControlStates & 0x10) == 0x10 ? true : false));
                                //蜂鸣器报警使能
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(((data.packs[index].ControlStates & 0x01) == 0x01 ? true : false));

                                // Fault, protection and warning texts are stored per pack
                                // (SelectPack - 1) and then copied into the Current* properties.
                                // The protection text also uses InstructionsStates.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[index].ErrStates, data.packs[index].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[index].ProtectStates1, data.packs[index].ProtectStates2, data.packs[index].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[index].AlarmStates1, data.packs[index].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus is a one-shot flag. The first alarm frame after it
                                // is set copies ControlStates bit 0x08 into system config
                                // 0x99_0809, inverted (a set bit gives false), and then clears the
                                // flag so later frames leave that setting alone.
                                if (DefaultStatus)
                                {
                                    //由于Gs007启动时设置了Setting信息，如果上次退出界面时关闭了蜂鸣器报警，则此时不需要开启蜂鸣器
                                    GetSystemConfig("0x99_0809").BValue = (data.packs[0].ControlStates & 0x08) == 0x08 ? false : true;
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only for a fully applied frame; the failure
                                // paths below skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when pack 0 was parsed as null; the frame is logged and
                                // counted in the same way as a parse exception.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                case 0xC1:
                    // The version reply must be exactly 20 bytes, and any other length is ignored
                    // without logging. NULs and spaces are stripped as in case 0x00, and the
                    // sender address is recorded.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string recivedStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20);
                        recivedStr = (recivedStr ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = recivedStr;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }

                    break;
                case 0xC2:
                    // Splits an ASCII payload of InfoLen / 2 characters: the first 20 go to
                    // BMSInfo and the rest to PACKInfo. Example: InfoLen 80 gives 40 characters, 0
                    // to 19 for the BMS and 20 to 39 for the pack. Bytes must hold at least that
                    // many characters, or Substring throws.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        int infoLength = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        // packInfoLength is the number of characters left after the first 20, so
                        // the check inside the loop always holds once i reaches 20.
                        int packInfoLength = (infoLength - 20);
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < infoLength; i++)
                        {
                            if (i <= 19)
                            {
                                // Each pass decodes the whole payload again and takes the single
                                // character at position i.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                                continue;
                            }
                            hasPackInfo = true;
                            if (i - 20 < packInfoLength)
                            {
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packInfo += character;
                            }
                        }
                        //BMS
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // hasPackInfo is set only when the loop got past index 19. With 20 or
                        // fewer characters PACKInfo keeps its previous value, while BMSInfo is
                        // always replaced.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = (packInfo);
                        }
                        BmsInstance.BMSInfo = (bmsInfo);
                    }

                    break;
                case 0xA1:
                    // Each board-record reply adds one history row to BoardData. An empty payload
                    // marks the end of the records and clears IsReadBoardRecords, and so do a null
                    // payload and any parse exception. These paths return instead of breaking.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            byte[] datas = _rpack.Bytes;
                            var item = new SinglePackData();
                            item.PackNo = 1;
                            int i = 0;
                            string str = string.Empty;
                            // Timestamp bytes: the year as an offset from 2000, then month, day,
                            // hour, minute and second, written without zero padding (5 prints as
                            // 5), unlike the padded format in 0xB1.
                            str = str + (datas[i++] + 2000).ToString();
                            str = str + "-";
                            str = str + datas[i++].ToString();
                            str = str + "-";
                            str = str + datas[i++].ToString();
                            str = str + " ";
                            str = str + datas[i++].ToString();
                            str = str + ":";
                            str = str + datas[i++].ToString();
                            str = str + ":";
                            str = str + datas[i++].ToString();
                            item.DataTime = str;
                            // The row number is 1-based and taken from the BoardData count at
                            // parse time.
                            item.Index = BmsInstance.BoardData.Count() + 1;
                            // Variable part: a cell-count byte followed by two bytes per cell,
                            // then a temperature-count byte followed by two bytes per sensor.
                            int cellNum = datas[i++];
                            for (int celli = 0; celli < cellNum; celli++)
                            {
                                // Pairs are big-endian because the left operand is read first:
                                // bytes 0x0C, 0xE4 give 12 * 256 + 228 = 3300.
                                item.SingleBMSVoltages.Add((int)(datas[i++] << 8) + datas[i++]);
                            }

                            int tempNum = datas[i++];
                            for (int templ = 0; templ < tempNum; templ++)
                            {
                                // Temperatures are raw minus 2730, divided by 10: raw 2981 gives
                                // 25.1.
                                double t = (((int)(datas[i++] << 8) + datas[i++]) - 2730) / 10d;
                                item.Temperatures.Add(t);
                            }

                            // Current is read as a signed 16-bit value, so bytes 0xFF, 0x9C give
                            // -100, which becomes -1.0 after division by 100. Voltage and both
                            // capacities are read as unsigned.
                            short curr = (short)((datas[i++] << 8) + datas[i++]);
                            ushort p = (ushort)((datas[i++] << 8) + datas[i++]);
                            ushort rc = (ushort)((datas[i++] << 8) + datas[i++]);
                            ushort fc = (ushort)((datas[i++] << 8) + datas[i++]);

                            item.Current = curr / 100.0;
                            item.TotalVoltage = p / 1000.0;
                            item.RemainingCapacity = rc * 10;
                            item.FullCapacity = fc * 10;
                            // Capacities are multiplied by 10, and SOC is derived from them,
                            // rounded to a whole percent and clamped to 0..100. Example: raw
                            // remaining 1000 and full 2000 give 10000 and 20000, so SOC is 50. A
                            // full capacity of 0 gives Infinity for a nonzero remaining value,
                            // which is clamped to 100, and NaN for 0/0, which passes both checks
                            // unchanged.
                            double soc = Math.Round((double)item.RemainingCapacity / (double)item.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }

                            item.SOC = soc;
                            // Fixed tail after the measurements: two protection bytes, a byte
                            // named addr that GetFaultStr receives as its first fault byte, two
                            // bytes for GetAlarmStr, and an optional instruction byte. With 16
                            // cells and 4 sensors the required part is 6 + 1 + 32 + 1 + 8 + 8 + 5
                            // = 61 bytes.
                            byte protectStates1 = datas[i++]; //低字节
                            byte protectStates2 = datas[i++]; //高字节
                            byte addr = datas[i++];
                            byte INFOBMS = datas[i++];
                            byte INFOPACK = datas[i++];
                            byte instructionsStates = 0;
                            // The instruction byte is read only when at least one more byte
                            // remains (a 62-byte payload in the example above); otherwise
                            // GetProtectStr receives 0.
                            if ((datas).Count() >= i + 1)
                            {
                                instructionsStates = datas[i++];
                            }

                            // Max and Min throw on an empty list, so a record with a cell count of
                            // 0 ends the reading through the catch below.
                            item.SingleMaxVoltage = item.SingleBMSVoltages.Max();
                            item.SingleMinVoltage = item.SingleBMSVoltages.Min();
                            item.SingleVoltageDiff = item.SingleMaxVoltage - item.SingleMinVoltage;
                            item.ErrMsg = GetFaultStr(addr, 0);
                            item.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
                            item.WarnningMsg = GetAlarmStr(INFOBMS, INFOPACK);
                            // While isGenedSaveRecordsCloumn is false, asks the view to build
                            // record columns sized to this row's cell and temperature counts; that
                            // flag is not set here.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(item.SingleBMSVoltages.Count(), item.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is added and the list scrolled on the UI thread,
                            // asynchronously, so this may happen after the method has returned.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(item);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    else
                    {
                        // A null payload also ends board-record reading.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    break;
                case 0xB1:
                    // Clock reply: six bytes formatted as the year (offset 2000) and zero-padded
                    // month, day, hour, minute and second, so the values 5 and 7 print as 05 and
                    // 07. The result is stored in BMSTime, and a payload under six bytes throws.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int i = 0;
                        string str = string.Empty;
                        str = str + (datas[i++] + 2000).ToString();
                        str = str + "-";
                        str = str + datas[i++].ToString("D2");
                        str = str + "-";
                        str = str + datas[i++].ToString("D2");
                        str = str + " ";
                        str = str + datas[i++].ToString("D2");
                        str = str + ":";
                        str = str + datas[i++].ToString("D2");
                        str = str + ":";
                        str = str + datas[i++].ToString("D2");
                        BmsInstance.BMSTime = str;
                        // The success flag is raised for one second on a background task;
                        // Thread.Sleep blocks only that task's thread, not the caller.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xD0:
                    // Write acknowledgements for the parameter page only update the progress text.
                    // A nonzero num clears ShowExecuting and raises the error flag for two
                    // seconds, while on success ShowExecuting stays set until the final 0xE6
                    // reply. Ordered by step number, the writes are 0xD0, 0xD2, 0xD6, 0xD4, 0xD8,
                    // 0xDA, 0xE2, 0xAE, 0xDC, 0xDE, 0xE4, 0xB5, 0xA8, 0xE0, then 0xE6.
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)"; //"正在写入(1/15)...";
                    }

                    break;
                case 0xD1:
                    // Read replies follow the same scheme. Ordered by step they are 0xD1, 0xD3,
                    // 0xD7, 0xD5, 0xD9, 0xDB, 0xE3, 0xAF, 0xDD, 0xDF, 0xE5, 0xB6, 0xA0, 0xE1, then
                    // 0xE7. Each one parses its payload whatever num is, so an error reply with a
                    // short payload throws here.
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)"; //"正在读取(1/15)...";
                        // Eight-byte layout for FormCfg1[0]: an enable byte (any nonzero value
                        // means enabled), then warning, protect and recovery values as big-endian
                        // 16-bit integers divided by 1000 and shown with three decimals, then a
                        // delay byte times 100. Example: raw 3650 shows as 3.650, and delay byte
                        // 20 as 2000.
                        byte[] datas = _rpack.Bytes;
                        var hex = 0;
                        BmsInstance.FormCfg1[0].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)wVoltage / 1000, 3)).ToString("F3"));
                        var pVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)pVoltage / 1000, 3)).ToString("F3"));
                        var rVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)rVoltage / 1000, 3)).ToString("F3"));
                        var dValue = (datas[hex++]);
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((dValue * 100).ToString());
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)"; //"正在写入(2/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)"; //"正在读取(2/15)...";
                        // Same eight-byte layout as 0xD1, written to FormCfg1[1].
                        byte[] datas = _rpack.Bytes;
                        var hex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)wVoltage / 1000, 3)).ToString("F3"));
                        var pVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)pVoltage / 1000, 3)).ToString("F3"));
                        var rVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)rVoltage / 1000, 3)).ToString("F3"));
                        var dValue = (datas[hex++]);
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((dValue * 100).ToString());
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)"; //"正在写入(4/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)"; //"正在读取(4/15)...";
                        // Same eight-byte layout as 0xD1, written to FormCfg1[2].
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)wVoltage / 1000, 3)).ToString("F3"));
                        var pVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)pVoltage / 1000, 3)).ToString("F3"));
                        var rVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)rVoltage / 1000, 3)).ToString("F3"));
                        var dValue = (datas[hex++]);
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((dValue * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)"; //"正在写入(3/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)"; //"正在读取(3/15)...";
                        // Same eight-byte layout as 0xD1, written to FormCfg1[3].
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)wVoltage / 1000, 3)).ToString("F3"));
                        var pVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)pVoltage / 1000, 3)).ToString("F3"));
                        var rVoltage = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)rVoltage / 1000, 3)).ToString("F3"));
                        var dValue = (datas[hex++]);
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((dValue * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)"; //"正在写入(5/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)"; //"正在读取(5/15)...";
                        // Five-byte layout: an enable byte for BmsCfgs[0], two unsigned 16-bit
                        // values stored unscaled in Configs[0] and Configs[1], and a byte times
                        // 100 in Configs[2].
                        byte[] datas = _rpack.Bytes;
                        var hex = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wcc = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(wcc);
                        var wdc = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(wdc);
                        var s = (datas[hex++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(s * 100);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)"; //"正在写入(6/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)"; //"正在读取(6/15)...";
                        // Same layout as 0xD9, but for BmsCfgs[2], and the two 16-bit values are
                        // read as signed and stored as absolute values: bytes 0xFF, 0x9C are -100
                        // and are stored as 100. A raw 0x8000 (-32768) makes Math.Abs throw
                        // OverflowException.
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wcc = (short)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(wcc));
                        var wdc = (short)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(wdc));
                        var s = (datas[hex++]);
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(s * 100);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)"; //"正在写入(9/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)"; //"正在读取(9/15)...";
                        // Thirteen bytes: one enable byte shared by FormCfg2[0] and FormCfg2[2],
                        // then three big-endian temperature words for each. Each word is divided
                        // by 10, rounded to two decimals, reduced by 273 and shown with two
                        // decimals: raw 3231 becomes 50.10.
                        byte[] datas = _rpack.Bytes;
                        var hex = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wCHGTSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((double)wCHGTSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pCHGTSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((double)pCHGTSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rCHGTSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((double)rCHGTSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own; it copies the one just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var wDSGTSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round((double)wDSGTSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pDSGTSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round((double)pDSGTSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rDSGTSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round((double)rDSGTSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)"; //"正在写入(10/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)"; //"正在读取(10/15)...";
                        // Same thirteen-byte layout as 0xDD, for FormCfg2[1] and FormCfg2[3], the
                        // second sharing the first one's enable byte.
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wLCHGTSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((double)wLCHGTSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pLCHGTSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((double)pLCHGTSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rLCHGTSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((double)rLCHGTSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var wLDSGTSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round((double)wLDSGTSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pLDSGTSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round((double)pLDSGTSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rLDSGTSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round((double)rLDSGTSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)"; //"正在写入(7/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)"; //"正在读取(7/15)...";
                        // Three bytes: a signed 16-bit value stored as its absolute value in
                        // BmsCfgs[2].Configs[3], then a byte times 25 in Configs[4], so 4 becomes
                        // 100.
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        var wDIC = (short)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(wDIC));
                        var wDs = (datas[hex++]);
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(wDs * 25);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)"; //"正在写入(11/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)"; //"正在读取(11/15)...";
                        byte[] datas = _rpack.Bytes;
                        var hex = 0;
                        // A single byte times 25 goes into BmsCfgs[2].Configs[5]; hex is not
                        // advanced because nothing follows.
                        var wDs = (datas[hex]);
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(wDs * 25);
                    }

                    break;
                case 0xE9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Alarm-recovery read reply: values are parsed only when num is 0, and
                        // MessageWindowInfo then reports success or failure in either case. The
                        // 30-byte payload holds fifteen 16-bit words in the same order as the rows
                        // built in GenSettingPack.
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        if (_rpack.num == 0)
                        {
                            GetBmsConfig("AlarmRecoveryCellOVPAlarmRecovery").SetValue(ByteArray2Int(new byte[] { datas[hex++], datas[hex++] }));
                            GetBmsConfig("AlarmRecoveryPackOVPAlarmRecovery").SetValue(ByteArray2Int(new byte[] { datas[hex++], datas[hex++] }));
                            GetBmsConfig("AlarmRecoveryCellUVPAlarmRecovery").SetValue(ByteArray2Int(new byte[] { datas[hex++], datas[hex++] }));
                            GetBmsConfig("AlarmRecoveryPackUVPAlarmRecovery").SetValue(ByteArray2Int(new byte[] { datas[hex++], datas[hex++] }));
                            // The two over-current recoveries are read as signed big-endian values
                            // and stored as absolute values; the other words go through
                            // ByteArray2Int.
                            GetBmsConfig("AlarmRecoveryCHGOCPAlarmRecovery").SetValue(Math.Abs((short)((datas[hex++] << 8) + datas[hex++])));
                            GetBmsConfig("AlarmRecoveryDSGOCPAlarmRecovery").SetValue(Math.Abs((short)((datas[hex++] << 8) + datas[hex++])));
                            // Temperature recoveries are divided by 10 and reduced by 273 without
                            // rounding, so a word of 3231 becomes 50.1.
                            GetBmsConfig("AlarmRecoveryParaConfig_MosHighAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryParaConfig_ChargeHighAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryParaConfig_DisChargeHighAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryParaConfig_ChargeLowAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryParaConfig_DisChargeLowAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryParaConfig_AmbientHighTemperatureAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryParaConfig_AmbientLowTemperatureAlarmRecovery").SetValue((ByteArray2Int(new byte[] { datas[hex++], datas[hex++] })) / 10d - 273);
                            GetBmsConfig("AlarmRecoveryVolDiffOVAlarm").SetValue(ByteArray2Int(new byte[] { datas[hex++], datas[hex++] }));
                            GetBmsConfig("AlarmRecoveryVolDiffOVAlarmRecovery").SetValue(ByteArray2Int(new byte[] { datas[hex++], datas[hex++] }));
                        }

                        // Receives true only when num is 0, and it is called even when the reply
                        // reports a failure.
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)"; //"正在写入(13/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)"; //"正在读取(13/15)...";
                        // Four bytes: two unsigned 16-bit values, the first divided by 1000 into
                        // BmsCfgs[3].Configs[2] (1500 becomes 1.5), the second unscaled into
                        // Configs[3].
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        var wChargeZeroDriftResistance = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(wChargeZeroDriftResistance / 1000.0);
                        var wChargeZeroDriftTime = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(wChargeZeroDriftTime);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)"; //"正在写入(12/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)"; //"正在读取(12/15)...";
                        // Same four-byte layout as 0xA0, but into Configs[0] and Configs[1] of
                        // BmsCfgs[3].
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        var wDisChargeZeroDriftResistance = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((wDisChargeZeroDriftResistance / 1000.0));
                        var wDisChargeZeroDriftTime = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue((wDisChargeZeroDriftTime));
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)"; //"正在写入(8/15)...";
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)"; //"正在读取(8/15)...";
                        // Five bytes: a 16-bit value divided by 1000 into BmsCfgs[1].Configs[0], a
                        // 16-bit value unscaled into Configs[1], then one byte stored as it is in
                        // Configs[2].
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        var wZeroDriftResistance = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((wZeroDriftResistance / 1000.0));
                        var wZeroDriftTime = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue((wZeroDriftTime));
                        var wZeroDriftLife = (datas[hex++]);
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue((wZeroDriftLife));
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)"; //"正在写入(14/15)...";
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)"; //"正在读取(14/15)...";
                        // Seven bytes in the 0xDD format, an enable byte and three temperature
                        // words, for FormCfg2[4] only.
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        BmsInstance.FormCfg2[4].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wTEMPSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((double)wTEMPSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pTEMPSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((double)pTEMPSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rTEMPSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((double)rTEMPSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));
                    }

                    break;
                case 0xE6:
                    // Last write step: ShowExecuting is cleared whatever num is, and the empty
                    // ReadStatu ends the progress text.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        // Last read step, in the 0xDD format. The enable byte and the first three
                        // words go to FormCfg2[6], and the next three words go to FormCfg2[5],
                        // which copies FormCfg2[6]'s enable state.
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (datas[hex++] == 0x00 ? false : true);
                        var wTEMPSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((double)wTEMPSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pTEMPSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((double)pTEMPSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rTEMPSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((double)rTEMPSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var wDSGTSetWarning = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round((double)wDSGTSetWarning / 10, 2)) - 273).ToString("F2"));
                        var pDSGTSetWProtect = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round((double)pDSGTSetWProtect / 10, 2)) - 273).ToString("F2"));
                        var rDSGTSetWProtectRecovery = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round((double)rDSGTSetWProtectRecovery / 10, 2)) - 273).ToString("F2"));
                    }

                    break;
                case 0xA6:
                    // Six bytes: three unsigned 16-bit values multiplied by 10 and assigned to
                    // Configs[0] to Configs[2] of SystemCfgs[5], so raw 30 gives 300. Success is
                    // shown without looking at num.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        var wChargeDelayRecoveryTime = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = wChargeDelayRecoveryTime * 10;
                        var wStandbyDelayRecoveryTime = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = wStandbyDelayRecoveryTime * 10;
                        var wDischargeDelayRecoveryTime = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = wDischargeDelayRecoveryTime * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xED:
                    // Two bytes: one unsigned 16-bit value assigned unscaled to
                    // SystemCfgs[3].Configs[0]; success is shown without looking at num.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        var wDelayTimeSetting = (ushort)((datas[hex++] << 8) + datas[hex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = wDelayTimeSetting;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xEB:
                    // Protocol reply: exactly three bytes hold the CAN protocol code, the RS485
                    // protocol code and the mode; any other length sets all three settings to -1.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int hex = 0;
                        if (datas.Length == 3)
                        {
                            var wCanProtocolTypeSetting = datas[hex++];
                            var wRs485ProtocolTypeSetting = datas[hex++];
                            // The mode is stored as the raw byte, while both protocol codes are
                            // looked up in the tables below.
                            BmsInstance.ProtocolSetting.Mode = datas[hex++];
                            // CanProtocol receives the table position of the matching code, not
                            // the code itself. The loop runs to the end, so a duplicated code
                            // gives the last match, and a code with no match leaves the previous
                            // value in place; the RS485 loop works the same way.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == wCanProtocolTypeSetting)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == wRs485ProtocolTypeSetting)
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
                case 0xFF:
                    // Generic reply whose meaning depends on its first payload byte; nothing
                    // happens unless num is 0 and the payload is non-empty.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var datas = _rpack.Bytes;
                            switch (datas[0])
                            {
                                case 0xE5:
                                    // Payloads of 25 bytes or fewer are ignored. Longer ones raise
                                    // the success flag when their first 25 bytes equal the fixed
                                    // batch sequence, and the error flag otherwise.
                                    if (datas.Length > 25)
                                    {
                                        var batch = new byte[]
                                                { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                        if (datas.Take(25).SequenceEqual(batch))
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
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
                                case 0xEF:
                                    // Bytes 1 and 2 form a big-endian threshold (0x01, 0x2C gives
                                    // 300), and bytes 3 and 4 read as Enable only when they are
                                    // exactly 0x01. This needs at least five bytes.
                                    CommunicationAntiTheftThreshold = (datas[1] << 8) + datas[2];
                                    CommunicationAntiTheftEnableState = datas[3] == 0x01 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = datas[4] == 0x01 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // Any other first byte is used only for a payload of exactly
                                    // six bytes, which is passed whole to GlobalMaster.Jiami and
                                    // stored in RandomChar.
                                    if (datas.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(datas).ToArray();
                                    }

                                    break;
                            }
                        }
                    }

                    break;
                default:
                    // Every other command with a payload is treated as a plain acknowledgement. A
                    // nonzero num raises the error flag for two seconds, zero raises the success
                    // flag for one second, and status is restored in both cases.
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
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }

                    break;
            }
        }
    }
}
