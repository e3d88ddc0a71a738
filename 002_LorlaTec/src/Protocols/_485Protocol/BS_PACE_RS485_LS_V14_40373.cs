/*
 * Decodes replies from a battery management system over RS485 and pushes the results into the
 * shared BmsInstance model and the status flags that the UI binds to. AnalyseData switches on the
 * reply command code. Live monitoring replies (0x42 analog values, 0x44 alarm and state bits)
 * update the selected pack's MonitoringData entry, while version, clock, history-record and
 * network replies fill single properties. A chain of paired write and read acknowledgements walks
 * a fifteen-step parameter sequence, updating the ReadStatu progress text and the FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs rows. The form and settings generators and the two temperature
 * setters use the same row indices as the parser, so the rows a read fills are the rows a write
 * sends back.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// V14.40373储能 通讯协议(24年新增完整的报警和故障位结构)
    /// </summary>
    public partial class BS_PACE_RS485_LS_V14_40373 : RS485Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 把 0xE1 的两组放在 [4]、[5]，0xE7 的两组放在 [7]、[6]。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The rows returned here are indexed directly by AnalyseData (0xDD, 0xDF, 0xE1, 0xE7)
            // and by the two temperature setters below, so the order of rows [4] to [7] produced
            // from the base list must not change without changing those indices too.
            return WithTwoGroupE1(base.GenFormConfig2());
        }

        /// <summary>
        /// 写温度时用同样的位置：0xE0 为 [4]、[5] 两组，0xE6 为 [7]、[6]。
        /// </summary>
        public override SendPack SetMOSFETHighTemperatureParameters(BMS bms) { return GenSendPack(0xE0, bms.Adr, TemperatureGroups(bms.FormCfg2[4], bms.FormCfg2[5])); }
        /// <summary>
        /// The group order [7] then [6] mirrors the 0xE7 parse, which puts the first threshold
        /// group of the reply into row [7] and the second into row [6]; writing [6] first would
        /// send each group's values into the other group's slot on the device.
        /// </summary>
        public override SendPack SetAmbientTemperatureParameters(BMS bms) { return GenSendPack(0xE6, bms.Adr, TemperatureGroups(bms.FormCfg2[7], bms.FormCfg2[6])); }

        /// <summary>
        /// 系统设定页：以太网服务端、客户端两页（SystemCfgs[8]、[9]，应答 0xF3 填）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // SystemCfgs[8] and [9] must exist after this call, because the 0xF3 reply writes its
            // fields straight into Configs[0] to Configs[5] of page [8] and Configs[0] and
            // Configs[1] of page [9] without any bounds check.
            return WithEthernetPages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Entry point for every decoded reply frame: it branches on the command byte, reads the
        /// payload in _rpack.Bytes (the cases index it as big-endian fields), and writes into
        /// BmsInstance and TaskManager. Per-pack arrays are indexed with BmsInstance.SelectPack -
        /// 1, so SelectPack is treated as 1-based and must be at least 1 before any monitoring
        /// reply arrives. Apart from a few cases, a null payload makes the case do nothing at all.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The same code numbers are used for both sides of each request and reply pair; in the
            // parameter sequence below, one code of a pair only acknowledges a write and the other
            // carries the read-back values.
            switch (_rpack.cmd)
            {
                // A reply of fewer than 20 bytes is ignored completely; it neither restores the
                // global status nor touches OldProtocol.
                case 0:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and then every NUL and every
                        // space is removed, so padding at either end and gaps inside the text all
                        // disappear from the stored string.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Only the first payload byte is used; it is handed to InitPACKS before the
                // communication counters are cleared, so the pack collections are ready before the
                // task manager treats the link as answered.
                case 0x90:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length != 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // TaskManager.communication and TimeOutTimes are indexed by
                        // SerialConnectViewModel.SelectPack as it stands, not minus one as
                        // MonitoringData is. Zeroing both and setting Analysed tells the polling
                        // loop that a valid reply arrived for that pack.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    #region 解析42命令
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true only when the first PACKCOMMAND byte is 255.
                        // Of the result, only packs[0] is used below; a null there means the
                        // payload could not be split into a pack.
                        var analog = SumPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 255, _rpack.InfoLen);
                        if (analog.packs[0] != null)
                        {
                            //电压校验
                            var sum = 0.0;
                            // CurrentAdr is updated before the voltage check, so a frame that the
                            // check then rejects still changes the current address.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums every entry of the cell voltage array, so the check below
                            // compares the cells against the pack total in the same raw units.
                            foreach (var vv in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += vv;
                            }
                            // Sanity check: the cell sum must lie within 80% to 120% of the
                            // reported pack voltage. For example, with PackAllVoltage 52000 the
                            // sum must lie between 41600 and 62400. A frame outside that range is
                            // logged when logging is on, counted in errIndex, and dropped by the
                            // return. In that case no monitoring value changes and RestoreStatus
                            // is not called.
                            if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // Raw values are scaled by fixed divisors: a pack voltage of 52340
                            // becomes 52.34 and a current of -1250 becomes -12.5. The sign of the
                            // current is kept, and the 0x44 handler later reads that sign to set
                            // the charge and discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            // The four accumulated totals are scaled by 0.001 each, so a raw
                            // 125000 is stored as 125.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = analog.packs[0].TotalDischargeCapacity * 0.001;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeElectronic = analog.packs[0].TotalDischargeElectronic * 0.001;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = analog.packs[0].TotalChargeCapacity * 0.001;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeElectronic = analog.packs[0].TotalChargeElectronic * 0.001;
                            //电压
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is rebuilt on the UI thread because it is an
                                // ObservableCollection bound to the view. The lambda runs later,
                                // while the max, min and difference lines after it run at once on
                                // the calling thread, so those summary values can change before
                                // the list does.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's alarm and balance
                                    // flag, which were last set by a 0x44 reply, is saved so that
                                    // a 0x42 refresh does not wipe them until the next 0x44
                                    // arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> olda = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> isBala = new ObservableCollection<bool>();
                                        foreach (var item2 in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            olda.Add(item2.Alarm);
                                            isBala.Add(item2.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the new cell count
                                            // is not larger than the old one. For example, 16 old
                                            // cells and 16 new cells keep their flags, but 16 old
                                            // cells and 17 new cells reset every cell to NORM and
                                            // not balanced, not just the added cell.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= olda.Count ? olda[i] : AlarmEnum.NORM, analog.packs[0].BatteryNum <= isBala.Count ? isBala[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill with no earlier list: cells use the
                                        // constructor's defaults for alarm and balance. Numbering
                                        // is 1-based, so array index 0 becomes cell 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min run over the whole voltage array that SumPackAnalog
                                // returned, not just the first BatteryNum entries used to build
                                // the list above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // IndexOf returns the first match, so equal voltages resolve to
                                // the lowest cell. For example, with voltages [3300, 3350, 3350]
                                // the maximum is 3350 at index 1, reported as cell 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is computed from the two properties just set, so it
                                // is in the same raw units as the cell voltages; for example, 3350
                                // - 3300 gives 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //温度
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures end up with TemperatureNum + 1 rows: the cell
                                // probes, then a MOS row and an ENV row taken from the last two
                                // readings, then an average row appended after the loop. The 0x44
                                // handler depends on this count when it matches temperature alarms
                                // by position.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> tempAlarms = new ObservableCollection<AlarmEnum>();
                                        foreach (TemperatureInfo info in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tempAlarms.Add(info.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Position decides the label. For example, with
                                            // TemperatureNum 6, indices 0 to 3 become
                                            // TemperatureHeader1 to TemperatureHeader4, index 4
                                            // becomes the MOS row and index 5 the ENV row, and the
                                            // average makes a seventh row.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Conversion from raw: subtract 2730, multiply by
                                                // 0.1, and round to one decimal, so a raw 2980 shows
                                                // as 25.0. Only these cell rows carry over their
                                                // earlier alarm, and only where an earlier row
                                                // existed at the same position.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1), i < tempAlarms.Count() ? tempAlarms[i] : AlarmEnum.NORM));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The MOS and ENV rows are built without an alarm
                                                // argument, so after each rebuild they hold whatever
                                                // default the constructor gives until a 0x44 reply
                                                // sets them.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }
                                        // AverageCellTemp uses the same conversion and is always
                                        // the last row, so it lines up with the last entry of a
                                        // 0x44 temperature alarm array of matching length.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round(((analog.packs[0].AverageCellTemp - 2730) * 0.1), 1)));
                                    }
                                    else
                                    {
                                        // First fill: the same row layout as above, but no earlier
                                        // alarms exist, so every row starts with the constructor
                                        // default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round(((analog.packs[0].AverageCellTemp - 2730) * 0.1), 1)));
                                    }
                                });
                            }
                            // The selected pack's entry becomes the current view model data only
                            // after a frame passes the voltage check; rejected frames leave the
                            // previous selection shown.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Status is restored only on the success path; the rejection paths
                            // above and below only count the error.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when SumPackAnalog produced no first pack, which is treated
                            // as a length problem: it is logged when enabled and counted in
                            // errIndex, and nothing else changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    #endregion
                    break;
                case 0x44:
                    #region 解析44命令
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsing happens inside the try, so a short or malformed payload that
                            // throws while being split is counted as an error in the catch below,
                            // instead of escaping AnalyseData.
                            var opa = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (opa != null && opa.packs[0] != null)
                            {
                                //总压告警
                                BmsInstance.VAlarm = opa.packs[0].PACKAllVoltage;
                                //均衡状态
                                bool[] balStates = BalancedStatus2Array(new byte[] { opa.packs[0].EqualisationStates1, opa.packs[0].EqualisationStates2 });
                                //单板告警
                                if (opa.packs[0].SingleBatteryAlarms != null)
                                {
                                    // Cell alarms and balance flags are applied only when the
                                    // alarm array has exactly as many entries as the list built by
                                    // the last 0x42. A count mismatch, such as a 0x44 arriving
                                    // before any 0x42, silently skips the whole cell update.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == opa.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < opa.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = opa.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balStates[i];
                                        }
                                    }

                                }
                                //温度告警
                                if (opa.packs[0].TemperatureAlarms != null)
                                {
                                    // The expected length includes the MOS, ENV and average rows
                                    // that 0x42 adds, so for six probes the alarm array must have
                                    // seven entries, or no temperature alarm is applied.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == opa.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < opa.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = opa.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                }

                                // State bits: bit 0x80 of ProtectStates2 means fully charged. In
                                // InstructionsStates, 0x02 is the charge MOS, 0x04 the discharge
                                // MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit. Each flag is
                                // true only when its bit is set.
                                BmsInstance.PackStates.FullyCharge = (opa.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((opa.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((opa.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((opa.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (opa.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (opa.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Charge and discharge current flags come from the sign of the
                                // current stored by the last 0x42, not from this frame; a current
                                // of exactly zero leaves both false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates, bits 0x20 and 0x10 are inverted: a set bit
                                // means the LED alarm or the limit is disabled. Bit 0x01 is
                                // direct: set means the beeper alarm is enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((opa.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((opa.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((opa.packs[0].ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning texts are kept per pack at
                                // SelectPack - 1. Protection also takes AlarmStates[10] and
                                // warning takes AlarmStates[9], so AlarmStates must have at least
                                // 11 entries, or the catch below counts an error.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(opa.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(opa.packs[0].ProtectStates1, opa.packs[0].ProtectStates2, opa.packs[0].InstructionsStates, opa.packs[0].AlarmStates[10]);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(opa.packs[0].AlarmStates1, opa.packs[0].AlarmStates2, opa.packs[0].AlarmStates[9]);

                                // The Current* properties mirror the selected pack's texts just
                                // stored, so the view shows this pack's states and not those of
                                // the pack polled last.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus lets the system config "0x99_0809" be seeded only
                                // once from ControlStates bit 0x08, inverted, so a set bit gives
                                // false. Clearing the flag stops later frames from overwriting any
                                // value chosen after that.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((opa.packs[0].ControlStates & 0x8) == 0x8);
                                    DefaultStatus = false;
                                }
                                // Same counter reset as for 0x90, done only after a frame whose
                                // first pack decoded; the failure paths only increase errIndex.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // PACKAlarms gave no first pack: the frame is discarded and
                                // counted, and every pack state stays as it was.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception during decoding or assignment ends up here, so a
                            // partly applied frame may already have changed some alarms before the
                            // error is counted.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    #endregion
                    break;
                // The software version is the first 20 payload bytes as ASCII, with NULs and
                // spaces removed.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                // Half of InfoLen is used as the byte count. The first 20 bytes are the board
                // string, and any bytes after them form the pack string. For example, InfoLen 80
                // gives 40 bytes: 20 for BMSInfo and 20 for PACKInfo. InfoLen 40 gives only
                // BMSInfo and leaves PACKInfo unchanged.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var length = _rpack.InfoLen / 2;
                        var hardwareVersion = new byte[20];
                        bool hasPackInfo = false;
                        var packInfoLen = length - 20;
                        var packInfo = new byte[Math.Max(packInfoLen, 0)];
                        var _hardwareVersion = string.Empty;
                        var _packInfo = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by position from the ASCII decoding of
                                // the whole payload, so byte i of the payload becomes character i.
                                _hardwareVersion += Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLen)
                                {
                                    _packInfo += Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                }
                            }
                        }
                        _hardwareVersion = _hardwareVersion.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when at least one byte past the first 20 was
                        // seen; otherwise the value from an earlier reply is kept.
                        if (hasPackInfo)
                        {
                            _packInfo = _packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _packInfo;
                        }
                        BmsInstance.BMSInfo = _hardwareVersion;
                    }
                    break;
                // History record reply: each frame carries one stored record. An empty payload
                // marks the end of the records and turns IsReadBoardRecords off, which ends the
                // read.
                case 0xA1:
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
                            var memory = _rpack.Bytes;
                            var data = new SinglePackData() { PackNo = BmsInstance.SelectPack };
                            int indexer = 0;
                            string timeInfo = string.Empty;
                            // The timestamp is six bytes: the year offset from 2000, then month,
                            // day, hour, minute and second. They are joined without zero padding,
                            // unlike the 0xB1 clock, so single-digit fields print as one digit.
                            timeInfo += (memory[indexer++] + 2000);
                            timeInfo += "-";
                            timeInfo += (memory[indexer++]);
                            timeInfo += "-";
                            timeInfo += (memory[indexer++]);
                            timeInfo += " ";
                            timeInfo += (memory[indexer++]);
                            timeInfo += ":";
                            timeInfo += (memory[indexer++]);
                            timeInfo += ":";
                            timeInfo += (memory[indexer++]);
                            data.DataTime = timeInfo;
                            // Index is 1-based, computed as the number of records already in
                            // BoardData plus one.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            //单板电压个数
                            int bbv = memory[indexer++];
                            // The first byte gave the number of cell voltages; each voltage is two
                            // bytes, high byte first.
                            for (int i = 0; i < bbv; i++)
                            {
                                // Big-endian pair: for example, 0x0C then 0xE4 gives 3084 + 228 =
                                // 3300. The left operand is evaluated first, so the high byte is
                                // read before the low byte.
                                data.SingleBMSVoltages.Add((memory[indexer++] << 8) + memory[indexer++]);
                            }

                            //温度个数
                            int tc = memory[indexer++];
                            // A count byte gives the number of temperatures that follow, each two
                            // bytes, high byte first.
                            for (int i = 0; i < tc; i++)
                            {
                                // For example, the bytes 0x0B 0xA4 give 2980, and (2980 - 2730) /
                                // 10.0 gives 25.0.
                                double temp = ((memory[indexer++] << 8) + memory[indexer++] - 2730) / 10.0;
                                data.Temperatures.Add(temp);
                            }
                            // The average covers only the first four temperatures, or all of them
                            // if there are fewer. With no temperatures, Average throws, and the
                            // catch below ends the record read.
                            data.AverageCellTemp = data.Temperatures.Take(4).Average();
                            //电流
                            data.Current = (short)((memory[indexer++] << 8) + memory[indexer++]) / 100.0;
                            //总压
                            data.TotalVoltage = ((memory[indexer++] << 8) + memory[indexer++]) / 1000.0;
                            //剩余容量
                            data.RemainingCapacity = ((memory[indexer++] << 8) + memory[indexer++]) * 10;
                            //满荷容量
                            data.FullCapacity = ((memory[indexer++] << 8) + memory[indexer++]) * 10;
                            // SOC is the remaining capacity as a share of the full capacity,
                            // rounded to a whole percent and then clamped into 0 to 100, so a
                            // value such as 103 is stored as 100.
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            data.SOC = soc;

                            byte protect1 = 0, protect2 = 0, err = 0, status1 = 0, status2 = 0, ctrl = 0;
                            double tdcap = 0, tdel = 0, tccap = 0, tcel = 0;
                            // Five one-byte status fields follow in this fixed order: protect1,
                            // protect2, err, status1 and status2.
                            protect1 = memory[indexer++]; protect2 = memory[indexer++]; err = memory[indexer++]; status1 = memory[indexer++]; status2 = memory[indexer++];
                            // The control byte is optional; when the payload ends here, ctrl stays
                            // 0 and is passed to the protection decoder as 0.
                            if (memory.Count() >= indexer + 1)
                                ctrl = memory[indexer++];
                            // Two bytes after the control byte are skipped without being read.
                            indexer += 2;
                            // Each of the four totals is a 32-bit big-endian value scaled by
                            // 0.001. For example, 00 01 86 A0 is 100000 and is stored as 100. All
                            // four are read unconditionally, so a payload that ends earlier throws
                            // into the catch below.
                            tdcap = (memory[indexer++] << 24) + (memory[indexer++] << 16) + (memory[indexer++] << 8) + memory[indexer++];
                            data.MO_TotalDSGCapacity = tdcap * 0.001;
                            tdel = (memory[indexer++] << 24) + (memory[indexer++] << 16) + (memory[indexer++] << 8) + memory[indexer++];
                            data.MO_TotalDSGElectronic = tdel * 0.001;
                            tccap = (memory[indexer++] << 24) + (memory[indexer++] << 16) + (memory[indexer++] << 8) + memory[indexer++];
                            data.MO_TotalCHGCapacity = tccap * 0.001;
                            tcel = (memory[indexer++] << 24) + (memory[indexer++] << 16) + (memory[indexer++] << 8) + memory[indexer++];
                            data.MO_TotalCHGElectronic = tcel * 0.001;

                            //检测是否有后续数据
                            byte ext1 = 0, ext2 = 0;

                            // Two trailing bytes are read only if present. They feed the same
                            // positions that AlarmStates[9] and AlarmStates[10] feed in the 0x44
                            // handler, and they stay 0 when missing.
                            if (memory.Count() >= indexer + 1)
                                ext1 = memory[indexer++];

                            if (memory.Count() >= indexer + 1)
                                ext2 = memory[indexer++];

                            // Max and Min on an empty voltage list throw, which also ends the
                            // record read through the catch below.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The record's bytes go through the same decoders as the live 0x44
                            // reply: err goes to the fault decoder with a second argument of 0;
                            // ctrl takes the place of InstructionsStates and ext2 the place of
                            // AlarmStates[10] in the protection decoder; ext1 takes the place of
                            // AlarmStates[9] in the warning decoder.
                            data.ErrMsg = GetFaultStr(err, 0);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, ctrl, ext2);
                            data.WarnningMsg = GetAlarmStr(status1, status2, ext1);

                            // The GenBoardColumn message carries the cell and temperature counts
                            // of this record so the grid can build matching columns. The flag is
                            // not changed here, so the message is sent for every record until
                            // something else sets it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count), "GenBoardColumn");
                            }

                            // The record is added on the UI thread because BoardData is bound to
                            // the view. ScrollLast1 is sent inside the same lambda so the scroll
                            // runs after the row exists.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any failure while parsing a record stops the history read instead of
                            // retrying the record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the history read, the same as an empty one.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Clock reply: the same six-byte layout as the record timestamp, but each field
                // after the year is padded to two digits with D2, so 5 prints as 05.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bt = _rpack.Bytes;
                        string timeInfo = string.Empty;
                        timeInfo += (bt[0] + 2000);
                        timeInfo += "-";
                        timeInfo += (bt[1].ToString("D2"));
                        timeInfo += "-";
                        timeInfo += (bt[2].ToString("D2"));
                        timeInfo += " ";
                        timeInfo += (bt[3].ToString("D2"));
                        timeInfo += ":";
                        timeInfo += (bt[4].ToString("D2"));
                        timeInfo += ":";
                        timeInfo += (bt[5].ToString("D2"));
                        BmsInstance.BMSTime = timeInfo;
                        // The success flag is set for one second on a pool thread that sleeps;
                        // this pattern recurs below for success with one second and for errors
                        // with two seconds.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #region 一体柜
                // Write acknowledgement for step 1 of the fifteen-step parameter sequence. A
                // nonzero num flashes the error flag, but the progress text below is set in either
                // case. Every code pair in this region follows the same pattern.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // On error, ShowExecuting is cleared before ShowErr is raised, so the
                            // busy indicator disappears when the error appears.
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
                // Read-back for FormCfg1[0]: one enable byte, then three 16-bit big-endian
                // thresholds scaled by 1/1000 and printed with three decimals, then one delay byte
                // multiplied by 100. For example, 0x0E 0x10 is 3600 and shows as 3.600, and a
                // delay byte of 30 shows as 3000.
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
                        // The values are parsed and stored even when num reports an error, so a
                        // failed read can still overwrite the form with whatever payload came
                        // back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg1[0].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(val3 / 1000.0, 3).ToString("F3"));
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((bt1 * 100).ToString());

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Read-back for FormCfg1[1], with the same byte layout and scaling as 0xD1 and
                // progress step 2.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg1[1].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(val3 / 1000.0, 3).ToString("F3"));
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((bt1 * 100).ToString());

                    }
                    break;
                // Write acknowledgement reported as step 4, while 0xD6 and 0xD7 report step 3, so
                // the progress numbers follow the sequence order and not the order of the command
                // codes.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read-back for FormCfg1[2], with the same layout as 0xD1.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg1[2].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(val3 / 1000.0, 3).ToString("F3"));
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((bt1 * 100).ToString());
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Read-back for FormCfg1[3], with the same layout as 0xD1, reported as step 3.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg1[3].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(val1 / 1000.0, 3).ToString("F3"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(val2 / 1000.0, 3).ToString("F3"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(val3 / 1000.0, 3).ToString("F3"));
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((bt1 * 100).ToString());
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read-back into BmsCfgs[0]: the enable byte, two unsigned 16-bit values passed
                // unscaled, and a delay byte multiplied by 100. For example, 0x03 0xE8 is stored
                // as 1000.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.BmsCfgs[0].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(bt1 * 100);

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read-back into BmsCfgs[2]: each threshold is read as a signed 16-bit value and
                // stored as its magnitude. For example, 0xFF 0x38 is -200, stored as 200.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.BmsCfgs[2].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (short)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val1));
                        //保护阈值
                        var val2 = (short)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val2));
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(bt1 * 100);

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read-back filling two rows from one reply: FormCfg2[0] gets the enable byte and
                // the first three thresholds, and FormCfg2[2] shares that enable flag and gets the
                // next three.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg2[0].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        // Temperature thresholds are divided by 10, have 273 subtracted and are
                        // printed with two decimals. For example, a raw 3231 becomes 323.1 - 273
                        // and shows as 50.10.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        // Row [2] has no enable byte of its own in the reply; it copies row [0]'s
                        // flag, so both rows are switched on and off together.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var val4 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        var val5 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        var val6 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read-back for the FormCfg2[1] and FormCfg2[3] pair, with the same layout and
                // temperature scaling as 0xDD; row [3] copies row [1]'s enable flag.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg2[1].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var val4 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        var val5 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        var val6 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read-back with no enable byte: one signed 16-bit threshold stored as its
                // magnitude in BmsCfgs[2].Configs[3], then one byte multiplied by 25 in
                // Configs[4]. For example, 8 is stored as 200.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //告警阈值
                        var val1 = (short)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val1));
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(bt1 * 25);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // The reply carries one byte, multiplied by 25 into BmsCfgs[2].Configs[5]. For
                // example, 4 is stored as 100.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        byte bt1 = bt[indexer];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(bt1 * 25);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read-back for step 13, which pairs with the 0xA8 write acknowledgement: the
                // first 16-bit value is divided by 1000 into BmsCfgs[3].Configs[2], and the second
                // is stored raw in Configs[3]. For example, 2500 becomes 2.5.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //保护阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val1 / 1000.0);
                        //保护恢复联动时间
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read-back for step 12, which pairs with 0xB5: it fills BmsCfgs[3].Configs[0] and
                // Configs[1] with the same scaling as 0xA0.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //保护阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(val1 / 1000.0);
                        //保护恢复联动时间
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read-back into BmsCfgs[1]: the first value is divided by 1000, the second is
                // raw, and the trailing byte is stored unscaled, unlike the multipliers of 100 or
                // 25 used for the delay bytes above.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(val1 / 1000.0);
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                        //保护恢复联动时间
                        byte bt1 = bt[indexer++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(bt1);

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read-back for the FormCfg2[4] and FormCfg2[5] pair, with the same layout and
                // scaling as 0xDD. These are the rows that SetMOSFETHighTemperatureParameters
                // sends back with 0xE0.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg2[4].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[4].IsEnable;
                        var val4 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        var val5 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        var val6 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement: ShowExecuting is cleared here whatever num is, and
                // ReadStatu is emptied, which ends the progress display.
                case 0xE6:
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
                // Final read-back, which also ends the progress display. The first threshold group
                // goes to FormCfg2[7] and the second to FormCfg2[6], the reverse of the other
                // pairs, matching the order that SetAmbientTemperatureParameters writes.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        //启用通道告警
                        BmsInstance.FormCfg2[7].IsEnable = bt[indexer++] != 0 ? true : false;
                        //告警阈值
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[7].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //保护阈值
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[7].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[7].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[6].IsEnable = BmsInstance.FormCfg2[7].IsEnable;
                        var val4 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        var val5 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        var val6 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;

                // Three unsigned 16-bit values, each multiplied by 10, go into SystemCfgs[5]; for
                // example, 500 becomes 5000. This case assigns a SetValue property, not the
                // SetValue method used on BmsCfgs.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
                        var val2 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
                        var val3 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One unsigned 16-bit value goes unscaled into SystemCfgs[3].Configs[0], followed
                // by a success flash.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bt = _rpack.Bytes;
                        int indexer = 0;
                        var val1 = (ushort)((bt[indexer++] << 8) + bt[indexer++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;

                // Network reply of 30 bytes: bytes 0–3, 10–13, 14–17 and 18–21 become
                // dotted-decimal fields, bytes 4–9 a colon-separated hex string, and bytes 22–23 a
                // big-endian port. Bytes 24–29 fill page [9] in the same way.
                case 0xF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var ip = data[0].ToString() + "." + data[1].ToString() + "." + data[2].ToString() + "." + data[3].ToString();
                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ip;
                        // The hex format with X2 pads to two uppercase digits, so a byte of 10
                        // shows as 0A here but as 10 in the dotted fields.
                        var mac = data[4].ToString("X2") + ":" + data[5].ToString("X2") + ":" + data[6].ToString("X2") + ":" + data[7].ToString("X2") + ":" + data[8].ToString("X2") + ":" + data[9].ToString("X2");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                        var netmask = data[10].ToString() + "." + data[11].ToString() + "." + data[12].ToString() + "." + data[13].ToString();
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = netmask;
                        var gateway = data[14].ToString() + "." + data[15].ToString() + "." + data[16].ToString() + "." + data[17].ToString();
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = gateway;
                        var dns = data[18].ToString() + "." + data[19].ToString() + "." + data[20].ToString() + "." + data[21].ToString();
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = dns;
                        // For example, 0x01 then 0xF6 gives 256 + 246 = 502, stored as the text
                        // "502".
                        ushort port = (ushort)((data[22] << 8) + data[23]);
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = port.ToString();
                        // The variable named dhcp is built in the same dotted form as the fields
                        // above, and is written to the first entry of page [9].
                        var dhcp = data[24] + "." + data[25] + "." + data[26] + "." + data[27];
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = dhcp;
                        ushort lport = (ushort)((data[28] << 8) + data[29]);
                        BmsInstance.SystemCfgs[9].Configs[1].SetStrValue = lport.ToString();

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // For this code, feedback is shown only when num is zero and the payload is longer
                // than 25 bytes and starts with 0xE5. Otherwise only RestoreStatus runs, with
                // neither a success nor an error flash.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bt = _rpack.Bytes;
                            if (bt.Length > 25 && bt[0] == 0xE5)
                            {
                                var resetReplyHead = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes must match the fixed header byte for byte; a
                                // match gives the success flash, and any difference gives the
                                // error flash.
                                if (bt.Take(25).SequenceEqual(resetReplyHead))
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
                // Any other reply code with a payload acts as a plain acknowledgement: a nonzero
                // num flashes the error flag for two seconds, zero flashes success for one second,
                // and a null payload does nothing, not even RestoreStatus.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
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
                    }
                    break;
                    #endregion
            }
        }
    }
}
