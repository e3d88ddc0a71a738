/*
 * Implements one RS-232 battery-management protocol variant. It supplies the temperature rows and
 * parameter pack for the settings pages, queues the sixteen requests that read or write every
 * protection parameter, and encodes the equalization and warning-recovery frames. Replies come
 * back through AnalyseData, which switches on the command byte and updates the shared BmsInstance:
 * live monitoring data, alarm and switch states, configuration rows, info strings and board
 * history. For most codes it also calls GlobalMaster.RestoreStatus to end the exchange. Each
 * writer and its matching reader share field order and scaling, so a change to one side must be
 * mirrored in the other.
 */
using System;
using System.IO.Ports;
using System.Text;
using Autofac;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.Service;
using System.Collections.ObjectModel;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace LorlaTec.Protocols
{
    public partial class BS_PACE_232_LS_V10 : RS232Protocal
    {
        /// <summary>
        /// 温度行：AnalyseData 的注释：0xDD 为放电高温、放电低温，0xDF 为充电高温、充电低温，0xE7 为高温、低温；0xE1 未注明，按命令码称呼。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The seven pairs are positional. AnalyseData fills FormCfg2[0] to FormCfg2[6] in this
            // order: discharge high, charge high, discharge low, charge low, the 0xE1 row, then
            // the 0xE7 low row at index 5 and the 0xE7 high row at index 6. SetMileage reads them
            // back by the same indexes, so moving a pair here changes which frame field lands in
            // which row. The boolean is true on rows 2, 3 and 5, which are the rows filled from
            // the second group of a two-group temperature frame.
            return TemperatureRows((Text("CELL_DISCHARGE_HIGH_TEMP_GUARD"), false), (Text("CELL_CHARGE_HIGH_TEMP_GUARD"), false),
                (Text("CELL_DISCHARGE_LOW_TEMP_GUARD"), true), (Text("CELL_CHARGE_LOW_TEMP_GUARD"), true), (GroupTitle(0xE1, 0), false),
                (GroupTitle(0xE7, 2, "UTP"), true), (GroupTitle(0xE7, 1, "OTP"), false));
        }

        /// <summary>
        /// 参数页：告警恢复帧 0xE8/0xE9 的充电、放电过流告警恢复值（BmsCfgs[0] 的 3 项、[2] 的 6 项），均衡参数 0xB6 的第三个值（[3] 的 4 项），告警恢复帧末尾的 4 个值（BmsCfgs[4]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base pack is wrapped twice, innermost first, so the current-recovery items are
            // added before the tail group. The literal 4 matches both the BmsCfgs[4] group that
            // the 0xE9 reply fills and the four values that reply writes into it. The 0xE9 parser
            // and SetMileage index BmsCfgs[0].Configs[3], BmsCfgs[2].Configs[6] and
            // BmsCfgs[4].Configs[0] to [3], so those slots must exist once this pack is built.
            return WithRecoveryTail(WithCurrentWarningRecovery(base.GenSettingPack()), 4);
        }

        /// <summary>
        /// 读、写全部参数按应答报的 16 步：读时 0xD7、0xD5 为 3、4；第 16 步为告警恢复帧，读 0xE9、写 0xE8，其应答清进度。
        /// </summary>
        public override void GetParamSetting()
        {
            // Read once, so all sixteen requests below are built with the same address.
            byte adr = BmsInstance.Adr;
            // The position of each request fixes its progress label. The reply handlers in
            // AnalyseData print hard-coded step numbers (0xD1 gives 1/16, 0xD3 gives 2/16, and so
            // on up to 0xE7 at 15/16). Reordering this list without editing those strings makes
            // the counter jump around. GetSpecialPara must stay last because its 0xE9 reply is the
            // one that clears ReadStatu.
            EnqueueParamSetting("Reading", 16, ReadSingleOverChargeParameters(adr), ReadSingleOverDisChargeParameters(adr), ReadTotalOverChargeParameters(adr),
                ReadTotalOverDisChargeParameters(adr), ReadChargeOverCurrentParameters(adr), ReadDisChargeOverCurrent1Parameters(adr), ReadDisChargeOverCurrent2Parameters(adr),
                ReadFullParametersAndBatteryAlarm(adr), ReadBatteryHighTemperatureParameters(adr), ReadBatteryLowTemperatureParameters(adr),
                ReadShortCircuitDelayParameters(adr), GetEqualizationParameters(adr), ReadSingleHibernateParameter(adr), ReadMOSFETHighTemperatureParameters(adr),
                ReadAmbientTemperatureParameters(adr), GetSpecialPara(adr));
        }

        /// <summary>
        /// The write-side mirror of GetParamSetting. Sixteen set-frames are built from the current
        /// BmsInstance values and queued under the "Writing" key. Each acknowledgement in
        /// AnalyseData advances a fixed counter: 0xD0 gives 1/16, then 0xD2, 0xD6, 0xD4 and so on
        /// up to 0xE6 at 15/16.
        /// </summary>
        public override void SetParamSetting()
        {
            BMS bms = BmsInstance;
            // SetEqualizationParameters sits twelfth because the 0xB5 acknowledgement reports
            // 12/16. SetMileage goes last because its 0xE8 acknowledgement clears ReadStatu
            // instead of showing a step.
            EnqueueParamSetting("Writing", 16, SetSingleOverChargeParameters(bms), SetSingleOverDisChargeParameters(bms), SetTotalOverChargeParameters(bms),
                SetTotalOverDisChargeParameters(bms), SetChargeOverCurrentParameters(bms), SetDisChargeOverCurrent1Parameters(bms), SetDisChargeOverCurrent2Parameters(bms),
                SetFullParametersAndBatteryAlarm(bms), SetBatteryHighTemperatureParameters(bms), SetBatteryLowTemperatureParameters(bms),
                SetShortCircuitDelayParameters(bms), SetEqualizationParameters(bms), SetSingleHibernateParameter(bms), SetMOSFETHighTemperatureParameters(bms),
                SetAmbientTemperatureParameters(bms), SetMileage(bms));
        }

        /// <summary>
        /// 均衡参数 0xB5 同 0xB6 应答，带第三个值（BmsCfgs[3] 的 4 项，两字节）。
        /// </summary>
        public override SendPack SetEqualizationParameters(BMS bms)
        {
            // Group 3 holds the equalization values. Its indexes 2 and 3 come from the 0xA0 reply
            // and are not part of this frame.
            var configs = bms.BmsCfgs[3].Configs;
            // The payload order mirrors the 0xB6 parser. Configs[0] is multiplied by 1000 because
            // the reader divides it by 1000, so 3.2 goes out as 3200. Configs[1] and Configs[4]
            // are sent as stored because the reader keeps them raw. Each value is converted by
            // GlobalMaster.Int2ByteArray, and SelectMany joins the pieces in sequence.
            return GenSendPack(0xB5, bms.Adr, new[] { configs[0].DoubleValue * 1000, configs[1].DoubleValue, configs[4].DoubleValue }.SelectMany(value => GlobalMaster.Int2ByteArray(value)).ToArray());
        }

        /// <summary>
        /// Sends 0xE9 with no payload. The reply is decoded by the 0xE9 case of AnalyseData, which
        /// fills the warning-recovery fields that SetMileage later writes back with 0xE8.
        /// </summary>
        public override SendPack GetSpecialPara(byte adr) { return GenSendPack(0xE9, adr); }

        /// <summary>
        /// 告警恢复帧 0xE8：0xE9 应答的 17 个值依次各两字节（电压乘 1000，温度为 (摄氏度 + 273) × 10），同 BS_PACE_485_FD_V10 的 SetMileage。
        /// </summary>
        public override SendPack SetMileage(BMS bms)
        {
            // The value order follows the 0xE9 parser field by field. FormCfg1 is visited as 0, 2,
            // 1, 3 because the reply lists those rows in that order. Each recovery string is
            // parsed by Number and scaled to thousandths, so "3.450" becomes 3450. The two config
            // values that follow are sent unscaled, because the reader stores them raw; it stores
            // the current value as an absolute value.
            var values = new[] { 0, 2, 1, 3 }.Select(i => Number(bms.FormCfg1[i].WarnningRecoveryValue) * 1000)
                .Concat(new[] { bms.BmsCfgs[0].Configs[3].DoubleValue, bms.BmsCfgs[2].Configs[6].DoubleValue })
                .Concat(new[] { 4, 0, 2, 1, 3, 5, 6 }.Select(i => (Number(bms.FormCfg2[i].WarnningRecoveryValue) + 273) * 10))
                .Concat(bms.BmsCfgs[4].Configs.Select(config => config.DoubleValue));
            // The seven temperature rows follow the parser order 4, 0, 2, 1, 3, 5, 6 and are
            // converted with (°C + 273) × 10. So 45 becomes 3180, which the reader turns back into
            // 3180 / 10 − 273 = 45. The four BmsCfgs[4] values close the frame, giving 4 + 2 + 7 +
            // 4 = 17 values in all.
            return GenSendPack(0xE8, bms.Adr, values.SelectMany(value => GlobalMaster.Int2ByteArray(value)).ToArray());
        }

        /// <summary>
        /// Nearly every case checks that Bytes is non-null and does nothing at all otherwise. The
        /// exception is 0xA1, where a null payload also stops board-record reading. Multi-byte
        /// fields are big-endian: in each (bytes[index++] &lt;&lt; 8) + bytes[index++], C#
        /// evaluates the operands left to right, so the first byte consumed is the high byte. A
        /// payload shorter than a case expects throws IndexOutOfRangeException, and only the 0x44
        /// and 0xA1 cases catch it.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x00:
                    // Payloads under 20 bytes are dropped, and the exchange is not ended for them.
                    if (_rpack.Bytes != null)//旧机型
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII with NUL and space characters
                            // removed, so a padded "AB 12\0\0" is stored as "AB12".
                            BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)//检查连接
                    {
                        // The first payload byte is handed to InitPACKS. The connection check then
                        // zeroes the communication counter and the timeout counter that
                        // TaskManager keeps for the pack selected in SerialConnectViewModel, and
                        // sets Analysed. This case does not call RestoreStatus.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;                       
                    }
                    break;
                case 0x42://解析模拟数据
                    if (_rpack.Bytes != null)
                    {
                        //解析
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0XFF, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            double cellsum = 0.0;
                            // CurrentAdr is updated before the plausibility check, so a frame that
                            // is then discarded still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                cellsum += item;
                            }
                            // The summed cell values must lie between 80 % and 120 % of the
                            // reported pack voltage, compared as raw numbers. For a pack reading
                            // of 52000, sums from 41600 to 62400 pass: 16 cells at 3250 sum to
                            // 52000 and are kept. A frame whose cells sum to 40000 is discarded
                            // and counted in errIndex, and because of the return it never reaches
                            // RestoreStatus.
                            if (cellsum < analog.packs[0].PackAllVoltage * 0.8 || cellsum > analog.packs[0].PackAllVoltage * 1.2) //总电压与单体电压差别过大，丢弃数据
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            //更新数据
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            //单体电压数据
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt through DispatcherHelper so the
                                // collection changes on the UI thread. The lambda may run later,
                                // which is why the extremes below are computed from analog's array
                                // and not from this list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Each cell's alarm and balance flags are set by the 0x44
                                    // reply and would be lost by Clear. They are saved first and
                                    // reapplied by position.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        //把报警状态和均衡状态记录下
                                        ObservableCollection<Interface.PACKData.AlarmEnum> AlarmStates = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        ObservableCollection<bool> AlarmBalances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            AlarmStates.Add(item.Alarm);
                                            AlarmBalances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the new cell count is
                                        // no larger than the old list. Otherwise every cell starts
                                        // at 不报警 and unbalanced. With 16 old cells, a 16-cell
                                        // frame keeps every flag, while a 17-cell frame resets
                                        // them all until the next 0x44 reply.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                (analog.packs[0].BatteryNum <= AlarmStates.Count) ? (Interface.PACKData.AlarmEnum)AlarmStates[i] : Interface.PACKData.AlarmEnum.不报警, analog.packs[0].BatteryNum <= AlarmBalances.Count ? AlarmBalances[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min come from the raw array. Array.IndexOf returns the
                                // first match, so ties point to the lowest-numbered cell. For
                                // voltages 3300, 3350, 3350 the maximum is 3350, found at array
                                // index 1 and reported as cell 2 after the + 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread stays in the same raw unit as the cell values; it is
                                // not scaled like AllVoltage.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            //温度数据
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Temperature alarms are saved and reapplied like cell alarms,
                                    // but per slot. Slot i keeps its old alarm whenever i is below
                                    // the old count, so a longer list keeps the existing alarms
                                    // and gives only the new slots 不报警.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        //把报警状态记录下
                                        ObservableCollection<Interface.PACKData.AlarmEnum> AlarmStates = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            AlarmStates.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // When there is only one sensor, TemperatureNum − 2 is
                                            // −1. Index 0 then fails the first two tests and is
                                            // labelled as the ambient sensor. With two sensors
                                            // they become MOS and ambient, with no numbered
                                            // entries.
                                            if (i < analog.packs[0].TemperatureNum - 2)//最后两个分别是MOS温度和环境温度
                                            {
                                                // Raw values are tenths of a kelvin offset by 2730.
                                                // A raw 2980 gives (2980 − 2730) × 0.1 = 25.0,
                                                // rounded to one decimal.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < AlarmStates.Count() ? (Interface.PACKData.AlarmEnum)AlarmStates[i] : Interface.PACKData.AlarmEnum.不报警));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < AlarmStates.Count() ? (Interface.PACKData.AlarmEnum)AlarmStates[i] : Interface.PACKData.AlarmEnum.不报警));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < AlarmStates.Count() ? (Interface.PACKData.AlarmEnum)AlarmStates[i] : Interface.PACKData.AlarmEnum.不报警));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill, when the list is empty: same labelling and
                                        // conversion, with no alarms to carry over.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)//最后两个分别是MOS温度和环境温度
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
                                    }
                                });
                            }
                            // Done after both UI updates are queued; the lambdas above may still
                            // be pending when this runs.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            //结束通讯
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // A null packs[0] counts as a parse error. The exchange is not ended
                            // here, just as for the plausibility failure above.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44://解析警报信息
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while decoding or applying the alarm frame is logged when
                        // logging is enabled and counted in errIndex. RestoreStatus is then
                        // skipped.
                        try
                        {
                            //解析
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0XFF, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                //更新数据
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;//总压告警放入总压中
                                //处理均衡
                                bool[] Balances = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Alarm and balance flags are copied only when the cell list from
                                // the last 0x42 reply has exactly as many entries as the alarm
                                // array. An alarm frame that arrives before any analog frame
                                // therefore leaves the cells untouched.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Balances[i];
                                    }
                                }
                                // The same count check applies to temperatures. The list built by
                                // 0x42 includes the MOS and ambient entries, so the alarm array
                                // must cover those too.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                //处理开关
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;//完全充电状态
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Direction comes from the sign of the current stored by the last
                                // 0x42 reply. A current of exactly zero sets both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates, bits 0x20 and 0x10 are inverted, meaning a set
                                // bit disables the LED alarm or the limit. Bit 0x01 is direct and
                                // enables the beep. So ControlStates 0x21 gives LED alarm off,
                                // limit on and beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                                //更新告警提示
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                //刷新标题栏告警
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];


                                //第一次进入软件将入机声音设置初始化为BMS的当前状态
                                if (DefaultStatus)
                                {
                                    // Runs only for the first successful alarm frame while
                                    // DefaultStatus is true. The local setting "0x99_0809" gets
                                    // the inverse of ControlStates bit 0x08, so a set bit stores
                                    // false. Clearing DefaultStatus means later frames leave the
                                    // setting alone.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                //结束通讯
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        //软件版本
                        var str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        //电池组信息
                        int PACKInfoLen = _rpack.InfoLen / 2;
                        byte[] BMSInfoByte = new byte[20];
                        bool hasPACK = false;
                        int leftPACKInfoLeng = PACKInfoLen - 20;
                        byte[] PACKInfoByte = new byte[Math.Max(leftPACKInfoLeng, 0)];
                        string in1 = string.Empty;
                        string in2 = string.Empty;

                        for (int i = 0; i < PACKInfoLen; i++)
                        {
                            if (i <= 19)
                            {
                                string c = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                in1 += c;
                            }
                            else
                            {
                                hasPACK = true;
                                if (i - 20 < leftPACKInfoLeng)
                                {
                                    string c = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    in2 += c;
                                }
                            }
                        }
                        // Both parts are stripped of NUL and space characters like the other info
                        // strings. BMSInfo is always assigned, even when it ends up empty.
                        string bmsinfo = in1.Replace("\0", "").Replace(" ", "");
                        if (hasPACK)
                        {
                            string packinfo = in2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packinfo;
                        }
                        BmsInstance.BMSInfo = bmsinfo;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();

                        //没有更多数据了
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            //解析
                            var bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // Every record is stored as pack 1, whatever address replied.
                            data.PackNo = 1;
                            int index = 0;
                            string str = string.Empty;
                            // The timestamp is six bytes joined as year-month-day
                            // hour:minute:second, with 2000 added to the first byte. Unlike 0xB1
                            // there is no zero padding, so a byte value of 3 prints as "3", not
                            // "03".
                            str += (bytes[index++] + 2000).ToString();
                            str += "-";
                            str += bytes[index++].ToString();
                            str += "-";
                            str += bytes[index++].ToString();
                            str += " ";
                            str += bytes[index++].ToString();
                            str += ":";
                            str += bytes[index++].ToString();
                            str += ":";
                            str += bytes[index++].ToString();
                            data.DataTime = str;
                            // The 1-based position is taken from the current BoardData count. The
                            // record itself is appended later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体电压
                            int svc = bytes[index++];
                            for (int i = 0; i < svc; i++)
                            {
                                data.SingleBMSVoltages.Add((UInt16)(((bytes[index++] << 8)) + (bytes[index++])));
                            }
                            //温度
                            int s7c1c = bytes[index++];
                            for (int i = 0; i < s7c1c; i++)
                            {
                                // Temperatures use the same 2730 offset as the live data: a raw
                                // 2980 becomes (2980 − 2730) / 10 = 25.
                                double t = (double)((UInt16)((bytes[index++] << 8)) + (bytes[index++]) - 2730) / 10d;
                                data.Temperatures.Add(t);
                            }
                            //总电流
                            data.Current = (Int16)((((bytes[index++] << 8)) + (bytes[index++]))) / 100.00d;
                            //电压
                            data.TotalVoltage = (UInt16)((((bytes[index++] << 8)) + (bytes[index++]))) / 1000.00d;
                            //剩余容量
                            data.RemainingCapacity = ((double)((UInt16)((bytes[index++] << 8)) + (bytes[index++])) * 10);
                            data.FullCapacity = ((double)((UInt16)((bytes[index++] << 8)) + (bytes[index++])) * 10);
                            //SOC
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            data.SOC = soc;
                            //告警
                            byte fault = bytes[index++];
                            byte protect1 = bytes[index++];
                            byte protect2 = bytes[index++];
                            byte alarm1 = bytes[index++];
                            byte alarm2 = bytes[index++];
                            byte protect3 = 0;
                            // A sixth status byte is optional and only read when at least one byte
                            // remains. Otherwise protect3 stays 0 and is passed to GetProtectStr
                            // in the slot that 0x44 fills with InstructionsStates.
                            if (bytes.Count() >= index + 1)
                            {
                                protect3 = bytes[index++];
                            }
                            //重新计算差值
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            //更新告警提示信息
                            data.ErrMsg = GetFaultStr(fault);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, protect3);
                            data.WarnningMsg = GetAlarmStr(alarm1, alarm2);

                            // While the record columns are not generated, each record sends
                            // "GenBoardColumn" with its cell and temperature counts. This code
                            // does not set isGenedSaveRecordsCloumn itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //判断是否需要刷新列表
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }


                            // The record is added on the UI thread, followed by the "ScrollLast1"
                            // message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding error drops this record and stops reading further
                            // records.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        //时间
                        var bytes = _rpack.Bytes;
                        string str = string.Empty;
                        // Expects six bytes. Unlike 0xA1, every field after the year is padded to
                        // two digits, so 9 prints as "09".
                        str += (bytes[0] + 2000).ToString();
                        str += "-";
                        str += bytes[1].ToString("D2");
                        str += "-";
                        str += bytes[2].ToString("D2");

                        str += " ";
                        str += bytes[3].ToString("D2");
                        str += ":";
                        str += bytes[4].ToString("D2");
                        str += ":";
                        str += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = str;
                        //写入提示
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
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        // Acknowledgement pattern shared by the write replies: end the exchange,
                        // and if num is non-zero show the error flag for 2000 ms while clearing
                        // ShowExecuting. The progress text advances whether or not the write
                        // failed.
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/16)";
                    }
                    break;
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        // Read replies run the same num check as write acknowledgements before
                        // their payload is parsed.
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/16)";
                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //高压侧总压
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)(V1 / 1000.0), 3).ToString("F3"));
                        var V2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)(V2 / 1000.0), 3).ToString("F3"));
                        var V3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)(V3 / 1000.0), 3).ToString("F3"));
                        var V4 = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((V4 * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/16)";
                    }
                    break;
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //低压测总压
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)(V1 / 1000.0), 3).ToString("F3"));
                        var V2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)(V2 / 1000.0), 3).ToString("F3"));
                        var V3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)(V3 / 1000.0), 3).ToString("F3"));
                        var V4 = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((V4 * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/16)";
                    }
                    break;
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/16)";
                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //低压侧电池1欠压
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)(V1 / 1000.0), 3).ToString("F3"));
                        var V2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)(V2 / 1000.0), 3).ToString("F3"));
                        var V3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)(V3 / 1000.0), 3).ToString("F3"));
                        var V4 = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((V4 * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/16)";
                    }
                    break;
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //高压侧电池5过压
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)(V1 / 1000.0), 3).ToString("F3"));
                        var V2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)(V2 / 1000.0), 3).ToString("F3"));
                        var V3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)(V3 / 1000.0), 3).ToString("F3"));
                        var V4 = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((V4 * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/16)";
                    }
                    break;
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //电池欠压保护开关
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var Vp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Vp);
                        var Vr = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Vr);
                        var T = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(T * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/16)";
                    }
                    break;
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //充电过流
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        // Both currents are read as signed 16-bit values and stored as absolute
                        // values, so bytes 0xFF 0x38 (−200) are stored as 200. The delay byte is
                        // multiplied by 100.
                        var Cp = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Cp));
                        var Cr = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Cr));
                        var Cd = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Cd * 100);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/16)";
                    }
                    break;
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //放电高温
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        var p1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        var p2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(p2 / 10.0, 2) - 273).ToString("F2"));
                        var p3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(p3 / 10.0, 2) - 273).ToString("F2"));
                        //放电低温
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;//以高温使能为准
                        var q1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(q1 / 10.0, 2) - 273).ToString("F2"));
                        var q2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(q2 / 10.0, 2) - 273).ToString("F2"));
                        var q3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(q3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/16)";
                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //充电高温
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        var p1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        var p2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(p2 / 10.0, 2) - 273).ToString("F2"));
                        var p3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(p3 / 10.0, 2) - 273).ToString("F2"));
                        //充电低温
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var q1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(q1 / 10.0, 2) - 273).ToString("F2"));
                        var q2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(q2 / 10.0, 2) - 273).ToString("F2"));
                        var q3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(q3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/16)";
                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //放电过流
                        var Cp = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Cp));
                        var Cd = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Cd * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/16)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //短路恢复
                        var Sc = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Sc * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/16)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/16)";
                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //油门故障1、2
                        var OL = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(OL / 1000.0);
                        var OR = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(OR);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/16)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //档位电压欠压保护
                        var Lp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Lp / 1000.0);
                        var Lr = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(Lr);

                        var U2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[4].SetValue(U2);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/16)";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //静置电压、压差、时间
                        var U1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(U1 / 1000.0);
                        var V = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(V);
                        var T = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(T);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/16)";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Seven bytes: one enable byte and a single group of three temperatures,
                        // using the same conversion as 0xDD, for FormCfg2[4] only.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        var p12 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(p12 / 10.0, 2) - 273).ToString("F2"));
                        var p22 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(p22 / 10.0, 2) - 273).ToString("F2"));
                        var p32 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(p32 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        // From 0xE6 on, ShowExecuting is cleared on every acknowledgement, not
                        // only inside the failure task.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(15/16)";
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(15/16)";

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //高温
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        var p1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(p1 / 10.0, 2) - 273).ToString("F2"));
                        var p2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(p2 / 10.0, 2) - 273).ToString("F2"));
                        var p3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(p3 / 10.0, 2) - 273).ToString("F2"));
                        //低温
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var q1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(q1 / 10.0, 2) - 273).ToString("F2"));
                        var q2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(q2 / 10.0, 2) - 273).ToString("F2"));
                        var q3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(q3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE8:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The final write step: the progress text is cleared instead of showing
                        // 16/16.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE9:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {//写入失败
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The final read step also clears the progress text. The payload then
                        // holds 34 bytes, 17 values in the order SetMileage writes them.
                        BmsInstance.ReadStatu = string.Empty;

                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        //总体
                        //1
                        var cellOverchargeWarningRecovery = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Voltage recovery values are divided by 1000. Only FormCfg1[1] is
                        // formatted with "F3"; the others use default formatting, so 3400 is
                        // stored as "3.4".
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(Math.Round(cellOverchargeWarningRecovery / 1000.0, 3), 3).ToString());
                        //3
                        var packOverdischargeWarningRecovery = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(Math.Round(packOverdischargeWarningRecovery / 1000.0, 3), 3).ToString());
                        //2
                        var cellOverdischargeWarningRecovery = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue((Math.Round(Math.Round(cellOverdischargeWarningRecovery / 1000.0, 3), 3)).ToString("F3"));
                        //4
                        var packOverchargeWarningRecovery = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(Math.Round(packOverchargeWarningRecovery / 1000.0, 3), 3).ToString());
                        //电池欠压
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // The undervoltage recovery is stored raw, and the charge current as the
                        // absolute value of a signed 16-bit field.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(V1);
                        //充电过流
                        var C2 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(Math.Abs(C2));
                        //放电高温
                        var S5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Temperature recovery values use the same 273 offset but default
                        // formatting, so a raw 3180 is stored as "45". The read order 4, 0, 2, 1,
                        // 3, 5, 6 is the order SetMileage writes back.
                        BmsInstance.FormCfg2[4].SetWarnningRecoveryValue((Math.Round((double)(S5 / 10.0), 2) - 273).ToString());
                        var S6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue((Math.Round((double)(S6 / 10.0), 2) - 273).ToString());
                        var S3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue((Math.Round((double)(S3 / 10.0), 2) - 273).ToString());
                        var S4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue((Math.Round((double)(S4 / 10.0), 2) - 273).ToString());
                        var S7 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue((Math.Round((double)(S7 / 10.0), 2) - 273).ToString());
                        var S8 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningRecoveryValue((Math.Round((double)(S8 / 10.0), 2) - 273).ToString());
                        var S9 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningRecoveryValue((Math.Round((double)(S9 / 10.0), 2) - 273).ToString());
                        //放电过流
                        var A1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // The four closing values are stored raw in BmsCfgs[4] and sent back
                        // unchanged by SetMileage.
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(A1);
                        var B1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(B1);
                        var C1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue(C1);
                        var D1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[4].Configs[3].SetValue(D1);
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Each of the three values is multiplied by 10, so 500 becomes 5000. Here
                        // SetValue is assigned as a property, not called. The reply always shows
                        // the success flag, with no num check.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = V1 * 10;
                        var V2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = V2 * 10;
                        var V3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = V3 * 10;
                        //写入提示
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
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var V1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // A single raw 16-bit value goes into SystemCfgs[3], followed by the
                        // success flag.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = V1;
                        //写入提示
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
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        //解析
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Only a three-byte reply is decoded, as CAN code, RS485 code and mode.
                        // The code lists are searched by their Code value, so a later duplicate
                        // wins, and an unmatched code leaves the previous selection. Any other
                        // length sets all three settings to −1.
                        if (bytes.Length == 3)
                        {
                            //查找协议
                            var c1 = bytes[index++];
                            var c2 = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == c1)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == c2)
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
                    if (_rpack.Bytes != null)
                    {
                        //结束通讯
                        GlobalMaster.RestoreStatus();
                        // Only a zero num is considered. The payload must be longer than 25 bytes
                        // and start with 0xE5; its first 25 bytes are then compared with the fixed
                        // table below. A match shows success for 1000 ms and a mismatch shows the
                        // error flag for 2000 ms. A non-zero num or a payload that fails the
                        // length or first-byte test shows nothing, though the exchange is still
                        // ended.
                        if (_rpack.num == 0)
                        {
                            byte[] ReonlybBytes = _rpack.Bytes;
                            if (ReonlybBytes.Length > 25 && ReonlybBytes[0] == 0xE5)
                            {
                                byte[] sub = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (ReonlybBytes.Take(25).SequenceEqual(sub))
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
                default:
                    // Codes without their own case are treated as plain acknowledgements. A
                    // non-zero num shows the error flag for 2000 ms, and zero shows success for
                    // 1000 ms. Both end the exchange, and neither touches ShowExecuting or the
                    // progress text.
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
                    break;
            }
        }
    }
}
