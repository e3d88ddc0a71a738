/*
 * Decodes one BMS reply received over RS-232 and writes its contents into the shared BmsInstance
 * state that the monitoring and settings views read. AnalyseData switches on the reply's command
 * byte. The 0x42 and 0x44 monitoring replies fill MonitoringData, the per-pack state arrays and
 * PackStates for the pack at BmsInstance.SelectPack - 1. The parameter replies decode big-endian
 * fields into FormCfg1, FormCfg2, BmsCfgs and SystemCfgs, and their set acknowledgements advance a
 * "(n/15)" progress text. Rebuilds of UI-bound collections go through DispatcherHelper, and status
 * flags flash on thread-pool tasks. A 0x44 reply attaches its alarms only after a 0x42 reply has
 * built cell and sensor lists of matching length.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_GX_V10 : RS232Protocal
    {
        /// <summary>
        /// Command codes of the replies AnalyseData handles: the standard PACE requests of CommunicationLink.
        /// The handlers match those the other BS_PACE_232 versions give these codes (same order, same bodies,
        /// same "(n/15)" steps of the parameter transfer).
        /// </summary>
        public enum Command : byte
        {
            /// <summary>
            /// 0x00 is handled as an identification reply, which is decoded as ASCII text into
            /// BmsInstance.OldProtocol.
            /// </summary>
            主机信息 = 0x00,
            /// <summary>
            /// 0x90 carries the pack count in its first payload byte and also resets the
            /// TaskManager retry counters for the selected pack.
            /// </summary>
            获取PACK数量 = 0x90,
            /// <summary>
            /// 0x42 and 0x44 are the periodic monitoring replies, with analog values and with alarm
            /// and state bits. Alarm bits from 0x44 are attached to the lists that 0x42 builds.
            /// </summary>
            模拟量 = 0x42,
            报警保护状态 = 0x44,
            获取BMS软件版本 = 0xC1,
            主机与PACK信息 = 0xC2,
            /// <summary>
            /// 0xA1 returns one history record per reply, and an empty payload marks the end of the
            /// record stream.
            /// </summary>
            BMS保护板历史数据 = 0xA1,
            Timezone获取 = 0xB1,
            /// <summary>
            /// From here to 0xE7, each parameter group has a set code, whose reply only advances
            /// the progress text, and a read code, whose reply carries the values. Most pairs are
            /// adjacent codes, but a few are not.
            /// </summary>
            设置充电单体电压 = 0xD0,
            读取充电单体电压 = 0xD1,
            设置充电均衡压差 = 0xD2,
            读取充电均衡压差 = 0xD3,
            设置充电压差 = 0xD4,
            读取充电压差 = 0xD5,
            设置充电总压 = 0xD6,
            读取充电总压 = 0xD7,
            设置充电均衡温度 = 0xD8,
            读取充电均衡温度 = 0xD9,
            设置放电单体电压 = 0xDA,
            读取放电单体电压 = 0xDB,
            设置放电充电温度 = 0xDC,
            读取放电充电温度 = 0xDD,
            设置放电放电温度 = 0xDE,
            读取放电放电温度 = 0xDF,
            设置功率板放电均衡温度 = 0xE2,
            读取功率板放电均衡温度 = 0xE3,
            设置功率板均衡断开延时 = 0xE4,
            读取功率板均衡断开延时 = 0xE5,
            /// <summary>
            /// This pair is not adjacent (0xA8 to set, 0xA0 to read), unlike the D0 to DF pairs, so
            /// the set and read codes cannot be derived from each other by adding one.
            /// </summary>
            设置放电充电电流 = 0xA8,
            读取放电充电电流 = 0xA0,
            /// <summary>
            /// 0xB5/0xB6 and 0xAE/0xAF are set/read pairs whose reads decode milli-scaled 16-bit
            /// values into BmsCfgs[3] and BmsCfgs[1].
            /// </summary>
            设置功率板放电充电断开电流 = 0xB5,
            读取功率板放电充电断开电流 = 0xB6,
            设置功率板放电充电电流 = 0xAE,
            读取功率板放电充电电流 = 0xAF,
            设置MOS温度 = 0xE0,
            读取MOS温度 = 0xE1,
            设置环境温度 = 0xE6,
            读取环境温度 = 0xE7,
            /// <summary>
            /// 0xA6, 0xED and 0xEB are read-only system configuration replies. Their handlers fill
            /// SystemCfgs and ProtocolSetting without touching the progress text.
            /// </summary>
            读取单体 = 0xA6,
            读取温感 = 0xED,
            读取CAN通信协议和产品类型 = 0xEB,
            /// <summary>
            /// Every value in this enum is distinct, which the switch in AnalyseData requires,
            /// because two case labels with the same constant do not compile.
            /// </summary>
            恢复出厂设置 = 0xFF,
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // cmd is the raw command byte of the reply. Each case casts a Command member back to
            // byte so the switch compares bytes. Codes not listed in Command fall through to
            // default.
            var cmd = _rpack.cmd;

            // Each case first checks that _rpack.Bytes is non-null. A null payload leaves all
            // state untouched, except in the 0xA1 case, which treats it as the end of history
            // reading.
            switch (cmd)
            {
                #region 主机信息
                case (byte)Command.主机信息:
                    {
                        // The identification string needs at least 20 payload bytes. The whole
                        // payload is decoded, not just 20 bytes, and every NUL and space is
                        // stripped, so "AB 12\0\0" becomes "AB12". Shorter replies skip
                        // RestoreStatus as well.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }

                    }
                    break;
                #endregion

                #region 获取PACK数量
                // The payload must hold at least one byte, because Bytes[0] is read without a
                // length check. That byte is the pack count handed to InitPACKS. This case never
                // calls GlobalMaster.RestoreStatus.
                case (byte)Command.获取PACK数量:

                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The pack index here comes from SerialConnectViewModel.SelectPack, not
                        // BmsInstance.SelectPack. Resetting communication and TimeOutTimes for
                        // that slot and raising Analysed tells TaskManager that the pack-count
                        // exchange succeeded.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }

                    break;
                #endregion

                #region 模拟量
                case (byte)Command.模拟量:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog receives the payload, a flag that is true when the first
                            // PACKCOMMAND byte was 255, the reply address and InfoLen, and splits
                            // the payload into per-pack records.
                            PACKAnalog PACKAnalogInfo = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == (byte)255, _rpack.adr, _rpack.InfoLen);

                            if (PACKAnalogInfo != null)
                            {
                                // Only the first decoded record is used. Whatever address the
                                // reply came from, its values are stored in
                                // MonitoringData[SelectPack - 1], so SelectPack is 1-based and
                                // must not be 0.
                                int packIndex = 0;

                                if (PACKAnalogInfo.packs != null && PACKAnalogInfo.packs.Length > packIndex && PACKAnalogInfo.packs[packIndex] != null)
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    // The cell voltages are summed for a plausibility check
                                    // against the reported pack voltage. Both are in the same raw
                                    // unit, since they are compared without scaling.
                                    var totalVoltage = 0d;

                                    foreach (var item in PACKAnalogInfo.packs[packIndex].SingleBatteryVoltages)
                                    {
                                        totalVoltage += item;
                                    }

                                    // The frame is accepted only if the cell sum lies within 80 %
                                    // to 120 % of PackAllVoltage. With PackAllVoltage 52000, sums
                                    // from 41600 to 62400 pass, so 16 cells at 3250 (sum 52000)
                                    // pass, while a sum of 30000 is dropped.
                                    if (totalVoltage < PACKAnalogInfo.packs[packIndex].PackAllVoltage * 0.8 || totalVoltage > PACKAnalogInfo.packs[packIndex].PackAllVoltage * 1.2)
                                    {
                                        // Logging happens only when SysConfig.Log is true. The
                                        // errIndex increment below happens regardless of logging.
                                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        {
                                            LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                        }

                                        // A rejected frame leaves MonitoringData untouched and
                                        // skips RestoreStatus. The only trace is this increment of
                                        // the shared TaskManager.errIndex counter.
                                        BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                    }
                                    else
                                    {
                                        // The pack voltage is raw/1000 and the current raw/100, so
                                        // a raw 52000 gives 52.0 and a raw current of 1250 gives
                                        // 12.5. The sign of SelectCurrent is used later by the
                                        // 0x44 handler to tell charging from discharging.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = PACKAnalogInfo.packs[packIndex].PackAllVoltage / 1000d;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = PACKAnalogInfo.packs[packIndex].PackCurrent / 100d;

                                        // SOH, SOC, cycle count and both capacities are copied
                                        // without scaling.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = PACKAnalogInfo.packs[packIndex].SOH;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = PACKAnalogInfo.packs[packIndex].SOC;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = PACKAnalogInfo.packs[packIndex].Cycles;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = PACKAnalogInfo.packs[packIndex].PackRemainingCapacity;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = PACKAnalogInfo.packs[packIndex].PackFullyCapacity;

                                        // The independent voltage and current use the same /1000
                                        // and /100 scaling as the pack values above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = PACKAnalogInfo.packs[packIndex].IndependentVoltage / 1000d;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = PACKAnalogInfo.packs[packIndex].IndependentCurrent / 100d;

                                        //单体电压
                                        if (PACKAnalogInfo.packs[packIndex].BatteryNum > 0)
                                        {
                                            // CheckBeginInvokeOnUI runs the lambda at once on the
                                            // UI thread, or queues it otherwise. A queued rebuild
                                            // may run after this method has returned and after the
                                            // max/min lines below. It reads BmsInstance.SelectPack
                                            // when it runs, not when it is queued.
                                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                            {
                                                // The 0x42 reply carries no alarm or balance bits;
                                                // those come from 0x44. The existing cells are
                                                // scanned first so their Alarm and IsBalanced values
                                                // survive the Clear below.
                                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                                {
                                                    var oldAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                                    var oldBalance = new ObservableCollection<bool>();

                                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                    {
                                                        oldAlarm.Add(item.Alarm);
                                                        oldBalance.Add(item.IsBalanced);
                                                    }

                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                                    for (int index = 0; index < PACKAnalogInfo.packs[packIndex].BatteryNum; index++)
                                                    {
                                                        // The old alarm and balance values are reused only
                                                        // when the old list had at least BatteryNum entries.
                                                        // With 16 old and 16 new cells each cell keeps its
                                                        // flags; with 15 old and 16 new every cell restarts
                                                        // at alarm 0 and not balanced. Cells are numbered
                                                        // from 1.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, PACKAnalogInfo.packs[0].SingleBatteryVoltages[index], oldAlarm.Count >= PACKAnalogInfo.packs[0].BatteryNum ? oldAlarm[index] : 0, oldBalance.Count >= PACKAnalogInfo.packs[0].BatteryNum ? oldBalance[index] : false, false));
                                                    }
                                                }
                                                else
                                                {
                                                    // With no earlier cells there is nothing to carry
                                                    // over, so the two-argument constructor is used.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                                    for (int index = 0; index < PACKAnalogInfo.packs[packIndex].BatteryNum; index++)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, PACKAnalogInfo.packs[packIndex].SingleBatteryVoltages[index]));
                                                    }
                                                }

                                            }));

                                            // The extremes are taken from the raw voltage array on
                                            // the calling thread, not from the rebuilt collection.
                                            // So they are current even if the UI rebuild is still
                                            // queued.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = PACKAnalogInfo.packs[packIndex].SingleBatteryVoltages.Max();

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = PACKAnalogInfo.packs[packIndex].SingleBatteryVoltages.Min();

                                            // Array.IndexOf finds the first cell holding the
                                            // extreme, and 1 is added to match the 1-based cell
                                            // numbering. For voltages {3300, 3350, 3350}, the
                                            // maximum 3350 is first at index 1, so MaxSingleIndex
                                            // is 2.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(PACKAnalogInfo.packs[packIndex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(PACKAnalogInfo.packs[packIndex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                            // The difference stays in the raw cell unit, with no
                                            // /1000 scaling as AllVoltage has. For the example
                                            // above it is 3350 - 3300 = 50.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                        }
                                        //多组温度
                                        if (PACKAnalogInfo.packs[0].TemperatureNum > 0)
                                        {
                                            // The last two sensors are labelled as the MOS and
                                            // environment readings, and the rest are numbered
                                            // after the TemperatureHeader text. Raw values are
                                            // tenths of a kelvin offset by 2730, so 2980 gives
                                            // (2980 - 2730) * 0.1 = 25.0 and 2700 gives -3.0.
                                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                            {
                                                // Sensor alarms, like cell alarms, come only from
                                                // 0x44 replies. They are saved before the Clear so
                                                // the rebuilt list can keep them.
                                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                                {
                                                    // Unlike the cell case, alarms carry over by
                                                    // position: entry index keeps its old alarm whenever
                                                    // index < oldAlarm.Count. With 4 old and 6 new
                                                    // sensors, the first 4 keep theirs and the last 2
                                                    // start at 0.
                                                    var oldAlarm = new ObservableCollection<PACKData.AlarmEnum>();

                                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                                    {
                                                        oldAlarm.Add(item.Alarm);
                                                    }

                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                                    for (int index = 0; index < PACKAnalogInfo.packs[packIndex].TemperatureNum; index++)
                                                    {
                                                        // The three-way split depends only on
                                                        // TemperatureNum. With 6 sensors, indices 0 to 3
                                                        // become header 1 to 4, index 4 is MOS and index 5
                                                        // is the environment. With a single sensor, index 0
                                                        // equals TemperatureNum - 1 and is labelled as the
                                                        // environment.
                                                        if (index < PACKAnalogInfo.packs[packIndex].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((PACKAnalogInfo.packs[packIndex].Temperatures[index] - 2730) * 0.1, 1), index < oldAlarm.Count() ? oldAlarm[index] : 0));
                                                        }
                                                        else if (index == PACKAnalogInfo.packs[packIndex].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PACKAnalogInfo.packs[packIndex].Temperatures[index] - 2730) * 0.1, 1), index < oldAlarm.Count() ? oldAlarm[index] : 0));
                                                        }
                                                        else if (index == PACKAnalogInfo.packs[packIndex].TemperatureNum - 1)
                                                        {
                                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PACKAnalogInfo.packs[packIndex].Temperatures[index] - 2730) * 0.1, 1), index < oldAlarm.Count() ? oldAlarm[index] : 0));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // First fill: same labelling and conversion, but no
                                                    // alarm argument.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                    for (int index = 0; index < PACKAnalogInfo.packs[packIndex].TemperatureNum; index++)
                                                    {
                                                        if (index < PACKAnalogInfo.packs[packIndex].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (index + 1).ToString(), Math.Round((PACKAnalogInfo.packs[packIndex].Temperatures[index] - 2730) * 0.1, 1)));
                                                        }
                                                        else if (index == PACKAnalogInfo.packs[packIndex].TemperatureNum - 2)
                                                        {
                                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PACKAnalogInfo.packs[packIndex].Temperatures[index] - 2730) * 0.1, 1)));
                                                        }
                                                        else if (index == PACKAnalogInfo.packs[packIndex].TemperatureNum - 1)
                                                        {
                                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PACKAnalogInfo.packs[packIndex].Temperatures[index] - 2730) * 0.1, 1)));
                                                        }
                                                    }
                                                }
                                            }));
                                        }

                                        // CurrentMonitoringData is assigned on the calling thread,
                                        // possibly before the queued collection rebuilds above
                                        // have run.
                                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                        // RestoreStatus runs only for a frame that passed both the
                                        // length check and the voltage plausibility check.
                                        GlobalMaster.RestoreStatus();
                                    }
                                }
                                else
                                {

                                    // This branch is reached when PACKAnalog yields no packs
                                    // array, an empty one, or a null first record. It is counted
                                    // in errIndex like a rejected voltage.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                    }

                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                }


                            }
                        }

                        break;
                    }

                #endregion

                #region 报警,保护状态信息
                // Every step of the 0x44 handler sits inside the try. Any exception while parsing
                // or applying the reply is logged when logging is on, and is counted in errIndex.
                case (byte)Command.报警保护状态:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // PACKAlarms splits the payload into per-pack alarm records using
                                // the reply address and InfoLen.
                                PACKAlarms PACKAlarmsInfo = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                                int packIndex = 0;

                                // packs[packIndex] is indexed without a length check. A null or
                                // empty packs array throws, and the catch below counts the frame.
                                if (PACKAlarmsInfo != null && PACKAlarmsInfo.packs[packIndex] != null)
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;

                                    BmsInstance.VAlarm = PACKAlarmsInfo.packs[packIndex].PACKAllVoltage;

                                    // The two equalisation bytes are passed in order,
                                    // EqualisationStates1 then EqualisationStates2. The resulting
                                    // flags are read by cell index in the loop below, so there
                                    // must be at least one flag per cell.
                                    bool[] balancedStatus = BalancedStatus2Array(new byte[] { PACKAlarmsInfo.packs[packIndex].EqualisationStates1, PACKAlarmsInfo.packs[packIndex].EqualisationStates2 });

                                    #region 单体自身报警

                                    if (PACKAlarmsInfo.packs[packIndex].SingleBatteryAlarms != null)
                                    {
                                        // Alarms are applied only when the cell list built by the
                                        // last 0x42 reply has exactly as many entries as this
                                        // reply has alarms. Before any 0x42 reply, or while a
                                        // rebuild of a different size is still queued, cell alarms
                                        // are skipped.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == PACKAlarmsInfo.packs[packIndex].SingleBatteryAlarms.Length)
                                        {
                                            for (int index = 0; index < PACKAlarmsInfo.packs[packIndex].SingleBatteryAlarms.Length; index++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].Alarm = PACKAlarmsInfo.packs[packIndex].SingleBatteryAlarms[index];
                                                // IsBalanced is set from the decoded equalisation
                                                // bits, and the 0x42 handler carries it over when it
                                                // rebuilds the list.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[index].IsBalanced = balancedStatus[index];
                                            }
                                        }
                                    }

                                    #endregion

                                    #region 温度报警

                                    if (PACKAlarmsInfo.packs[packIndex].TemperatureAlarms != null)
                                    {
                                        // The sensor list holds the numbered sensors followed by
                                        // MOS and environment, so TemperatureAlarms must use the
                                        // same order. When the lengths differ, no sensor alarm is
                                        // applied.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == PACKAlarmsInfo.packs[packIndex].TemperatureAlarms.Length)
                                        {
                                            for (int index = 0; index < PACKAlarmsInfo.packs[packIndex].TemperatureAlarms.Length; index++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[index].Alarm = PACKAlarmsInfo.packs[packIndex].TemperatureAlarms[index];
                                            }
                                        }
                                    }

                                    #endregion

                                    #region 状态信息

                                    // These are single-bit tests. For example, InstructionsStates
                                    // 0x26 (bits 1, 2 and 5) sets charge MOS, discharge MOS and
                                    // ACin true, and heater (bit 7) and Limit (bit 0) false.
                                    // FullyCharge is bit 7 of ProtectStates2.
                                    BmsInstance.PackStates.FullyCharge = (PACKAlarmsInfo.packs[packIndex].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.UpdateChargeMOSState((PACKAlarmsInfo.packs[packIndex].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((PACKAlarmsInfo.packs[packIndex].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((PACKAlarmsInfo.packs[packIndex].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (PACKAlarmsInfo.packs[packIndex].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (PACKAlarmsInfo.packs[packIndex].InstructionsStates & 0x01) == 0x01;
                                    // The current direction comes from the SelectCurrent stored by
                                    // the last accepted 0x42 reply, not from this frame. Positive
                                    // means charging, negative means discharging, and zero leaves
                                    // both false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // Bits 0x20 and 0x10 are inverted: a set bit disables the LED
                                    // alarm or the limit. Bits 0x40 and 0x01 are taken as they
                                    // are. ControlStates 0x21 therefore gives LED alarm off, limit
                                    // on, beep on and passive current limiting off.
                                    BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent((PACKAlarmsInfo.packs[packIndex].ControlStates & 0x40) == 0x40);
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((PACKAlarmsInfo.packs[packIndex].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((PACKAlarmsInfo.packs[packIndex].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((PACKAlarmsInfo.packs[packIndex].ControlStates & 0x01) == 0x01);

                                    #endregion

                                    #region 信息

                                    // The fault, protection and warning texts are kept per pack
                                    // (index SelectPack - 1). They are then copied into the
                                    // Current* properties, which show the selected pack. Fault
                                    // text here uses three error bytes.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(PACKAlarmsInfo.packs[packIndex].ErrStates, PACKAlarmsInfo.packs[packIndex].ErrStates2, PACKAlarmsInfo.packs[packIndex].ErrStates3);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(PACKAlarmsInfo.packs[packIndex].ProtectStates1, PACKAlarmsInfo.packs[packIndex].ProtectStates2, PACKAlarmsInfo.packs[packIndex].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(PACKAlarmsInfo.packs[packIndex].AlarmStates1, PACKAlarmsInfo.packs[packIndex].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // DefaultStatus acts as a one-shot. The first 0x44 reply after
                                    // it becomes true copies the inverted bit 3 of ControlStates
                                    // into system config "0x99_0809". Clearing it here means later
                                    // replies leave that value alone until DefaultStatus is set
                                    // true again.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((PACKAlarmsInfo.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }

                                    #endregion

                                    // RestoreStatus is reached only when the alarm record was
                                    // applied without an exception.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析44命令失败,丢弃");

                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                #endregion

                #region 获取BMS软件版本
                // The software version must be exactly 20 bytes. Any other length leaves
                // SoftWareVersion, CurrentAdr and the status unchanged.
                case (byte)Command.获取BMS软件版本:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Decoding 20 ASCII bytes and stripping every NUL and space turns a
                            // padded field into a compact version string.
                            var str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                            BmsInstance.SoftWareVersion = str;

                            BmsInstance.CurrentAdr = _rpack.adr;

                        }
                    }
                    break;
                #endregion

                #region 主机与PACK信息
                // The reply holds a 20-byte BMS text optionally followed by a pack text. It is
                // split by position, and both parts are stripped of NULs and spaces.
                case (byte)Command.主机与PACK信息:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            // InfoLen is halved to give a byte count. InfoLen 80 gives 40 bytes:
                            // characters 0 to 19 form bmsInfo and characters 20 to 39 form
                            // packInfo. Bytes must hold at least that many bytes, or Substring
                            // throws.
                            var ldalen = _rpack.InfoLen / 2;
                            byte[] ld = new byte[20];
                            bool isPack = false;
                            var plen = ldalen - 20;
                            var pack = new byte[Math.Max(plen, 0)];
                            string bmsInfo = string.Empty;
                            string packInfo = string.Empty;

                            // Each pass takes character i of the ASCII-decoded payload, one
                            // character per byte. The first 20 go to the BMS text and the rest to
                            // the pack text.
                            for (int i = 0; i < ldalen; i++)
                            {
                                if (i <= 19)
                                {
                                    string c_str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsInfo += c_str;
                                }
                                else
                                {
                                    isPack = true;
                                    if (i - 20 < plen)
                                    {
                                        string p_str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packInfo += p_str;
                                    }
                                }
                            }

                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");

                            // PACKInfo is replaced only when the reply ran past 20 bytes. A reply
                            // of 20 bytes or fewer keeps the previous pack text, while BMSInfo is
                            // always overwritten.
                            if (isPack)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }

                            BmsInstance.BMSInfo = bmsInfo;
                        }
                    }
                    break;
                #endregion

                #region bms保护板信息
                // Each non-empty reply is one history record appended to BoardData. An empty
                // payload, a null payload or a parse exception ends the reading by clearing
                // IsReadBoardRecords.
                case (byte)Command.BMS保护板历史数据:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // The empty payload is the end-of-records marker. It returns at once,
                            // after RestoreStatus has already run.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }

                            try
                            {
                                byte[] _Content = _rpack.Bytes;
                                SinglePackData pack_data = new SinglePackData();
                                // n is the read cursor shared by all the blocks below. Fields must
                                // be read in exactly this order, because each block advances n by
                                // its own length.
                                pack_data.PackNo = 1;
                                int n = 0;

                                //日期时间
                                {
                                    string date = string.Empty;
                                    // Six bytes hold year offset from 2000, month, day, hour,
                                    // minute and second. Unlike the 0xB1 handler, none are
                                    // zero-padded.
                                    date += (2000 + _Content[n++]).ToString();
                                    date += "-";
                                    date += _Content[n++].ToString();
                                    date += "-";
                                    date += _Content[n++].ToString();
                                    date += " ";
                                    date += _Content[n++].ToString();
                                    date += ":";
                                    date += _Content[n++].ToString();
                                    date += ":";
                                    date += _Content[n++].ToString();
                                    pack_data.DataTime = date;
                                }
                                // Records are numbered from 1 by counting BoardData now. The
                                // actual Add happens later on the UI thread.
                                pack_data.Index = BmsInstance.BoardData.Count() + 1;

                                //保护板单体电压(mV)
                                {
                                    // A count byte is followed by that many big-endian 16-bit cell
                                    // voltages. The bytes 0x0C 0xE4 give (12 << 8) + 228 = 3300.
                                    var dLen = _Content[n++];

                                    for (int i = 0; i < dLen; i++)
                                    {
                                        var dVoltage = (ushort)((_Content[n++] << 8) + _Content[n++]);
                                        pack_data.SingleBMSVoltages.Add(dVoltage);
                                    }
                                }
                                //保护板温度(K / 10)
                                {
                                    // A count byte is followed by big-endian values in tenths of a
                                    // kelvin. 0x0B 0xA4 = 2980 gives (2980 - 2730) / 10.0 = 25.0.
                                    var cTLen = _Content[n++];

                                    for (int i = 0; i < cTLen; i++)
                                    {
                                        var value = (((_Content[n++] << 8) + _Content[n++]) - 2730) / 10.0;
                                        pack_data.Temperatures.Add(value);

                                    }
                                }
                                //保护板电流(0.01A, 实际值=原始值*0.01)：2byte
                                {
                                    // The two n++ reads in the condition consume the pair, and n -
                                    // 2 and n - 1 re-read the same bytes to build the value. Raw
                                    // values of 32768 and above are two's-complement negatives, so
                                    // 0xFB 0x1E = 64286 becomes -1250, i.e. -12.5 A, while 0x04
                                    // 0xE2 gives 12.5 A.
                                    var current = (double)(((_Content[n++] << 8) + _Content[n++]) >= 32768 ? ((_Content[n - 2] << 8) + _Content[n - 1]) - 65536 : ((_Content[n - 2] << 8) + _Content[n - 1])) / 100;
                                    pack_data.Current = current;
                                }
                                //保护板总电压(v):2byte
                                {
                                    // The total voltage is raw/1000, so 52000 gives 52.0.
                                    var totalV = (double)((_Content[n++] << 8) + _Content[n++]) / 1000;
                                    pack_data.TotalVoltage = totalV;
                                }
                                //剩余容量：2byte 
                                {
                                    // Both capacities are stored in units of ten, so a raw 2600
                                    // becomes 26000.
                                    var balanceCurrent = (double)((_Content[n++] << 8) + _Content[n++]) * 10;
                                    pack_data.RemainingCapacity = balanceCurrent;
                                }
                                //保护板满容量：2byte
                                {
                                    var selCap = (double)((_Content[n++] << 8) + _Content[n++]) * 10;
                                    pack_data.FullCapacity = selCap;
                                }

                                // SOC is remaining/full * 100, rounded to a whole number and
                                // clamped to 0 to 100; 26000 of 50000 gives 52. A full capacity of
                                // 0 yields infinity, clamped to 100, or NaN when both are 0, which
                                // passes both clamps unchanged.
                                var soc = Math.Round(pack_data.RemainingCapacity / pack_data.FullCapacity * 100.0, 0);

                                if (soc > 100)
                                    soc = 100;

                                if (soc < 0)
                                    soc = 0;

                                pack_data.SOC = soc;

                                //保护状态
                                byte _ProtectState1 = _Content[n++];

                                //保护状态2
                                byte _ProtectState2 = _Content[n++];

                                //故障状态  
                                byte _ErrState1 = _Content[n++];

                                //报警状态1
                                byte _AlarmState1 = _Content[n++];
                                //报警状态2
                                byte _AlarmState2 = _Content[n++];

                                // The operation-state byte is optional. It is read only if at
                                // least one byte remains after the five state bytes; otherwise 0
                                // is passed to GetProtectStr.
                                var _InstructionsStates = (byte)0;
                                //操作状态
                                if (_Content.Count() >= n + 1)
                                {
                                    _InstructionsStates = _Content[n++];
                                }

                                // Max and Min need at least one cell. A record with a cell count
                                // of 0 throws here, and the catch ends history reading.
                                pack_data.SingleMaxVoltage = pack_data.SingleBMSVoltages.Max();
                                pack_data.SingleMinVoltage = pack_data.SingleBMSVoltages.Min();
                                pack_data.SingleVoltageDiff = pack_data.SingleMaxVoltage - pack_data.SingleMinVoltage;

                                // Only one fault byte is in the record, so GetFaultStr gets it
                                // with a zero second byte, whereas the 0x44 handler passes three
                                // fault bytes.
                                pack_data.ErrMsg = GetFaultStr(_ErrState1, (byte)0);
                                pack_data.ProtectMsg = GetProtectStr(_ProtectState1, _ProtectState2, _InstructionsStates);
                                pack_data.WarnningMsg = GetAlarmStr(_AlarmState1, _AlarmState2);

                                // The column-generation message carries this record's cell and
                                // sensor counts, so the grid is shaped by the first record read.
                                // The flag is read here but not set in AnalyseData.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                    Messenger.Default.Send(new DynamicBMSTEM(pack_data.SingleBMSVoltages.Count(), pack_data.Temperatures.Count()), "GenBoardColumn");

                                // BoardData is bound to the UI, so the Add and the scroll-to-last
                                // message are marshalled through the dispatcher, like the
                                // collection rebuilds in the 0x42 handler.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(pack_data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                }));
                            }
                            catch (Exception ex)
                            {
                                // Any exception, such as a record shorter than its counts claim,
                                // stops history reading without logging or counting in errIndex.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        break;
                    }
                #endregion

                #region Timezone获取

                // The time reply needs at least six bytes: year offset from 2000, month, day,
                // hour, minute and second. Each field after the year is padded to two digits with
                // "D2", so 3 becomes "03".
                case (byte)Command.Timezone获取:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] _Content = _rpack.Bytes;


                        string TimeInfo = string.Empty;
                        TimeInfo += (2000 + _Content[0]).ToString();
                        TimeInfo += "-";
                        TimeInfo += _Content[1].ToString("D2");
                        TimeInfo += "-";
                        TimeInfo += _Content[2].ToString("D2");
                        TimeInfo += " ";
                        TimeInfo += _Content[3].ToString("D2");
                        TimeInfo += ":";
                        TimeInfo += _Content[4].ToString("D2");
                        TimeInfo += ":";
                        TimeInfo += _Content[5].ToString("D2");
                        BmsInstance.BMSTime = TimeInfo;

                        // Flashes work the same way throughout this switch. A thread-pool task
                        // raises the flag, sleeps and lowers it: one second for ShowSuccess, two
                        // seconds for ShowErr. The flag is therefore changed off the UI thread.
                        Task.Factory.StartNew(() =>
                        {

                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                #endregion

                #region 充电

                #region 单体电压

                // Set acknowledgements share one shape. A nonzero num counts as failure, stops
                // ShowExecuting and flashes ShowErr. The progress text then names this step
                // whatever num was. Steps 1 to 14 are D0, D2, D6, D4, D8, DA, E2, AE, DC, DE, E4,
                // B5, A8 and E0; E6 clears the text.
                case (byte)Command.设置充电单体电压:
                    {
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

                            // The step number comes from the "(n/15)" suffix, so the order of a
                            // multi-write sequence shows up only in this text, not in any counter.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;

                // Read replies for FormCfg1 need eight bytes. They hold an enable byte, warning,
                // protect and recovery values as big-endian 16-bit thousandths, and a delay byte
                // in units of 100.
                case (byte)Command.读取充电单体电压:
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

                        byte[] Content0 = _rpack.Bytes;
                        var nIndex0 = 0;


                        // Any nonzero byte counts as enabled, not just 1.
                        BmsInstance.FormCfg1[0].IsEnable = Content0[nIndex0++] != 0 ? true : false;



                        // Shift binds tighter than |, and the two n++ reads run left to right, so
                        // the first byte is the high byte. 0x0E 0x42 = 3650 is shown as "3.650".
                        UInt16 alarm0 = (ushort)(Content0[nIndex0++] << 8 | Content0[nIndex0++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)alarm0 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 protect0 = (ushort)(Content0[nIndex0++] << 8 | Content0[nIndex0++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)protect0 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 recover0 = (ushort)(Content0[nIndex0++] << 8 | Content0[nIndex0++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)recover0 / 1000.0,
                            3)).ToString("F3"));

                        // The delay byte is multiplied by 100, so 10 is shown as "1000".
                        byte dealy0 = Content0[nIndex0++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((dealy0 * 100).ToString());

                    }

                    break;

                // Step 2 of the write sequence. The acknowledgement handling is the same as for
                // 0xD0.
                case (byte)Command.设置充电均衡压差:
                    {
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
                    }
                    break;

                // Same eight-byte layout and scaling as 0xD1, written into FormCfg1[1] as step 2
                // of reading.
                case (byte)Command.读取充电均衡压差:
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

                        byte[] Content1 = _rpack.Bytes;
                        var nIndex1 = 0;


                        BmsInstance.FormCfg1[1].IsEnable = Content1[nIndex1++] != 0 ? true : false;



                        UInt16 alarm1 = (ushort)(Content1[nIndex1++] << 8 | Content1[nIndex1++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)alarm1 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 protect1 = (ushort)(Content1[nIndex1++] << 8 | Content1[nIndex1++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)protect1 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 recover1 = (ushort)(Content1[nIndex1++] << 8 | Content1[nIndex1++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)recover1 / 1000.0,
                            3)).ToString("F3"));

                        byte dealy1 = Content1[nIndex1++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((dealy1 * 100).ToString());


                    }

                    break;

                #endregion



                #region 压差

                // Step 4 of the write sequence, although the code comes before 0xD6, which is step
                // 3.
                case (byte)Command.设置充电压差:
                    {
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
                    }
                    break;

                // Same eight-byte layout as 0xD1, into FormCfg1[2] as reading step 4.
                case (byte)Command.读取充电压差:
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

                        byte[] Content2 = _rpack.Bytes;
                        var nIndex2 = 0;


                        BmsInstance.FormCfg1[2].IsEnable = Content2[nIndex2++] != 0 ? true : false;



                        UInt16 alarm2 = (ushort)(Content2[nIndex2++] << 8 | Content2[nIndex2++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)alarm2 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 protect2 = (ushort)(Content2[nIndex2++] << 8 | Content2[nIndex2++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)protect2 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 recover2 = (ushort)(Content2[nIndex2++] << 8 | Content2[nIndex2++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)recover2 / 1000.0,
                            3)).ToString("F3"));

                        byte dealy2 = Content2[nIndex2++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((dealy2 * 100).ToString());


                    }

                    break;

                #endregion


                #region 组压
                // Step 3 of the write sequence.
                case (byte)Command.设置充电总压:
                    {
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
                    }
                    break;

                // Same eight-byte layout as 0xD1, into FormCfg1[3] as reading step 3.
                case (byte)Command.读取充电总压:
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

                        byte[] Content3 = _rpack.Bytes;
                        var nIndex3 = 0;

                        BmsInstance.FormCfg1[3].IsEnable = Content3[nIndex3++] != 0 ? true : false;



                        UInt16 alarm3 = (ushort)(Content3[nIndex3++] << 8 | Content3[nIndex3++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)alarm3 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 protect3 = (ushort)(Content3[nIndex3++] << 8 | Content3[nIndex3++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)protect3 / 1000.0,
                            3)).ToString("F3"));

                        UInt16 recover3 = (ushort)(Content3[nIndex3++] << 8 | Content3[nIndex3++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)recover3 / 1000.0,
                            3)).ToString("F3"));

                        byte dealy3 = Content3[nIndex3++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((dealy3 * 100).ToString());
                    }

                    break;
                #endregion



                #region 均衡温度
                // Step 5 of the write sequence.
                case (byte)Command.设置充电均衡温度:
                    {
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
                    }
                    break;

                // Seven bytes go into BmsCfgs[0]. An enable byte is followed by two big-endian
                // values passed through raw, with no /1000 as in FormCfg1, and a delay byte times
                // 100, so 5 becomes 500.
                case (byte)Command.读取充电均衡温度:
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

                        byte[] Content5 = _rpack.Bytes;
                        var nIndex5 = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = Content5[nIndex5++] != 0 ? true : false;

                        ushort h_temp5 = (ushort)(Content5[nIndex5++] << 8 | Content5[nIndex5++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(h_temp5);
                        ushort l_temp5 = (ushort)(Content5[nIndex5++] << 8 | Content5[nIndex5++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(l_temp5);
                        byte delay5 = Content5[nIndex5++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay5 * 100);
                    }

                    break;
                #endregion





                #endregion

                #region 放电

                #region 单体电压

                // Step 6 of the write sequence.
                case (byte)Command.设置放电单体电压:
                    {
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
                    }
                    break;

                // Seven bytes go into BmsCfgs[2]. An enable byte is followed by two values read as
                // signed 16-bit and stored as their magnitude, and a delay byte times 100.
                case (byte)Command.读取放电单体电压:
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

                        byte[] Content6 = _rpack.Bytes;
                        var nIndex6 = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = Content6[nIndex6++] != 0 ? true : false;

                        // Casting to short makes 0xFF 0x38 equal -200, and Math.Abs stores 200.
                        // Raw 0x8000 is the one value for which Math.Abs(short) throws
                        // OverflowException.
                        short highValue6 = (short)(Content6[nIndex6++] << 8 | Content6[nIndex6++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(highValue6));
                        short lowValue6 = (short)(Content6[nIndex6++] << 8 | Content6[nIndex6++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(lowValue6));
                        byte delay6 = Content6[nIndex6++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay6 * 100);
                    }

                    break;

                #endregion

                #region 温度

                // Step 9 of the write sequence.
                case (byte)Command.设置放电充电温度:
                    {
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
                    }
                    break;

                // Thirteen bytes: one enable byte, then two triples of warning, protect and
                // recovery temperatures, with no delay byte. The first triple goes to FormCfg2[0]
                // and the second to FormCfg2[2].
                case (byte)Command.读取放电充电温度:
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

                        byte[] Content9 = _rpack.Bytes;
                        var nIndex9 = 0;

                        BmsInstance.FormCfg2[0].IsEnable = Content9[nIndex9++] != 0 ? true : false;

                        // Temperatures are tenths of a kelvin, rounded to two places, with 273
                        // subtracted. 2980 gives 298.0 - 273 = "25.00".
                        UInt16 alarm9 = ((ushort)(Content9[nIndex9++] << 8 | Content9[nIndex9++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)alarm9 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect9 = ((ushort)(Content9[nIndex9++] << 8 | Content9[nIndex9++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protect9 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover9 = ((ushort)(Content9[nIndex9++] << 8 | Content9[nIndex9++]));

                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)recover9 / 10.0, 2) - 273).ToString("F2"));
                        // The reply has a single enable byte for both triples, so FormCfg2[2]
                        // takes the flag just decoded for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        UInt16 alarm21 = ((ushort)(Content9[nIndex9++] << 8 | Content9[nIndex9++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)alarm21 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect21 = ((ushort)(Content9[nIndex9++] << 8 | Content9[nIndex9++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)protect21 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover21 = ((ushort)(Content9[nIndex9++] << 8 | Content9[nIndex9++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)recover21 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                // Step 10 of the write sequence.
                case (byte)Command.设置放电放电温度:
                    {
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
                    }
                    break;

                // Same 13-byte, two-triple layout as 0xDD, into FormCfg2[1] and FormCfg2[3], which
                // share the first enable byte.
                case (byte)Command.读取放电放电温度:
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

                        byte[] Content10 = _rpack.Bytes;
                        var nIndex10 = 0;

                        BmsInstance.FormCfg2[1].IsEnable = Content10[nIndex10++] != 0 ? true : false;

                        UInt16 alarm10 = ((ushort)(Content10[nIndex10++] << 8 | Content10[nIndex10++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)alarm10 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect10 = ((ushort)(Content10[nIndex10++] << 8 | Content10[nIndex10++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protect10 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover10 = ((ushort)(Content10[nIndex10++] << 8 | Content10[nIndex10++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)recover10 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 alarm23 = ((ushort)(Content10[nIndex10++] << 8 | Content10[nIndex10++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)alarm23 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect23 = ((ushort)(Content10[nIndex10++] << 8 | Content10[nIndex10++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)protect23 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover23 = ((ushort)(Content10[nIndex10++] << 8 | Content10[nIndex10++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)recover23 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                #endregion

                #region
                // Step 7 of the write sequence.
                case (byte)Command.设置功率板放电均衡温度:
                    {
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
                    }
                    break;

                // Three bytes with no enable byte. A signed 16-bit value is stored as its
                // magnitude in BmsCfgs[2].Configs[3], and a delay byte is multiplied by 25, so 4
                // becomes 100.
                case (byte)Command.读取功率板放电均衡温度:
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

                        byte[] Content7 = _rpack.Bytes;
                        var nIndex7 = 0;

                        short highValue7 = (short)(Content7[nIndex7++] << 8 | Content7[nIndex7++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(highValue7));
                        byte delay7 = Content7[nIndex7++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay7 * 25);
                    }

                    break;

                // Step 11 of the write sequence.
                case (byte)Command.设置功率板均衡断开延时:
                    {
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
                    }
                    break;

                // A single byte, multiplied by 25 like the delay in 0xE3, goes to
                // BmsCfgs[2].Configs[5]. The cursor is not advanced because nothing follows.
                case (byte)Command.读取功率板均衡断开延时:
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

                        byte[] Content11 = _rpack.Bytes;
                        var nIndex11 = 0;

                        byte delay11 = Content11[nIndex11];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay11 * 25);
                    }

                    break;

                #endregion

                #region
                // Step 13 of the write sequence.
                case (byte)Command.设置放电充电电流:
                    {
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
                    }
                    break;

                // Four bytes go into BmsCfgs[3]. A big-endian value in thousandths (0x27 0x10 =
                // 10000 gives 10.0) is followed by a raw 16-bit delay.
                case (byte)Command.读取放电充电电流:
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

                        byte[] Content13 = _rpack.Bytes;
                        var nIndex13 = 0;

                        UInt16 value13 = (ushort)(Content13[nIndex13++] << 8 | Content13[nIndex13++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value13 / 1000.0);

                        UInt16 delay13 = (ushort)(Content13[nIndex13++] << 8 | Content13[nIndex13++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay13);
                    }

                    break;

                #endregion

                #region
                // Step 12 of the write sequence.
                case (byte)Command.设置功率板放电充电断开电流:
                    {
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
                    }
                    break;

                // Same four-byte layout as 0xA0, but into BmsCfgs[3].Configs[0] and Configs[1].
                case (byte)Command.读取功率板放电充电断开电流:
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

                        byte[] Content12 = _rpack.Bytes;
                        var nIndex12 = 0;

                        UInt16 value12 = (ushort)(Content12[nIndex12++] << 8 | Content12[nIndex12++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)value12 / 1000.0);

                        UInt16 delay12 = (ushort)(Content12[nIndex12++] << 8 | Content12[nIndex12++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(delay12);
                    }

                    break;
                #endregion

                #region

                #region 功率板充电电流

                // Step 8 of the write sequence.
                case (byte)Command.设置功率板放电充电电流:
                    {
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
                    }
                    break;

                // Five bytes go into BmsCfgs[1]. A value in thousandths and a raw 16-bit delay are
                // followed by a raw delay byte.
                case (byte)Command.读取功率板放电充电电流:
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

                        byte[] Content8 = _rpack.Bytes;
                        var nIndex8 = 0;

                        UInt16 value8 = (ushort)(Content8[nIndex8++] << 8 | Content8[nIndex8++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)value8 / 1000.0);

                        UInt16 delay8 = (ushort)(Content8[nIndex8++] << 8 | Content8[nIndex8++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(delay8);

                        byte lDelay8 = Content8[nIndex8++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lDelay8);

                    }

                    break;

                #endregion

                #region 温度

                // Step 14, the last numbered step of the write sequence.
                case (byte)Command.设置MOS温度:
                    {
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
                    }
                    break;

                // Seven bytes, one enable byte and one temperature triple, into FormCfg2[4], with
                // the same kelvin conversion as 0xDD.
                case (byte)Command.读取MOS温度:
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

                        byte[] Content14 = _rpack.Bytes;
                        var nIndex14 = 0;

                        BmsInstance.FormCfg2[4].IsEnable = Content14[nIndex14++] != 0 ? true : false;

                        UInt16 alarm14 = ((ushort)(Content14[nIndex14++] << 8 | Content14[nIndex14++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)alarm14 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect14 = ((ushort)(Content14[nIndex14++] << 8 | Content14[nIndex14++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect14 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover14 = ((ushort)(Content14[nIndex14++] << 8 | Content14[nIndex14++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recover14 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                // The final step. ShowExecuting is cleared at once on this thread, whatever num
                // is, and ReadStatu is emptied instead of showing a "(15/15)" step. A nonzero num
                // still flashes ShowErr.
                case (byte)Command.设置环境温度:
                    {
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
                    }
                    break;

                // Thirteen bytes: one enable byte, a triple into FormCfg2[6], and a second triple
                // into FormCfg2[5], which copies the enable flag. As with 0xE6, ShowExecuting and
                // ReadStatu are cleared here.
                case (byte)Command.读取环境温度:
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

                        byte[] Content15 = _rpack.Bytes;
                        var nIndex15 = 0;

                        //加热
                        BmsInstance.FormCfg2[6].IsEnable = Content15[nIndex15++] != 0 ? true : false;

                        UInt16 alarm15 = ((ushort)(Content15[nIndex15++] << 8 | Content15[nIndex15++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)alarm15 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect15 = ((ushort)(Content15[nIndex15++] << 8 | Content15[nIndex15++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protect15 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover15 = ((ushort)(Content15[nIndex15++] << 8 | Content15[nIndex15++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)recover15 / 10.0, 2) - 273).ToString("F2"));

                        //风扇
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        UInt16 alarm24 = ((ushort)(Content15[nIndex15++] << 8 | Content15[nIndex15++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)alarm24 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 protect24 = ((ushort)(Content15[nIndex15++] << 8 | Content15[nIndex15++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)protect24 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 recover24 = ((ushort)(Content15[nIndex15++] << 8 | Content15[nIndex15++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)recover24 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                #endregion

                #endregion

                #endregion

                #region 系统配置

                #region 单体

                // Six bytes of three big-endian values, each multiplied by 10, so 330 becomes
                // 3300. SetValue is assigned here rather than called, unlike BmsCfgs. No num check
                // is made, so every non-null reply ends in a success flash.
                case (byte)Command.读取单体:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] Content16 = _rpack.Bytes;
                        var nIndex16 = 0;

                        UInt16 over16 = (ushort)(Content16[nIndex16++] << 8 | Content16[nIndex16++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = over16 * 10;

                        UInt16 less16 = (ushort)(Content16[nIndex16++] << 8 | Content16[nIndex16++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = less16 * 10;

                        UInt16 balance16 = (ushort)(Content16[nIndex16++] << 8 | Content16[nIndex16++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = balance16 * 10;

                        Task.Factory.StartNew(() =>
                        {

                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                #endregion

                #region 温感

                // Two bytes, stored raw in SystemCfgs[3].Configs[0] and followed by a success
                // flash, with no num check.
                case (byte)Command.读取温感:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] ContentFD = _rpack.Bytes;
                        var nIndexFD = 0;

                        //后背
                        UInt16 backTemp = (ushort)(ContentFD[nIndexFD++] << 8 | ContentFD[nIndexFD++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = backTemp;

                        Task.Factory.StartNew(() =>
                        {

                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                #endregion

                #region Can通信协议和产品类型读取

                // The payload must be exactly three bytes: a CAN code, an RS-485 code and a mode
                // byte. Any other length sets all three ProtocolSetting fields to -1.
                case (byte)Command.读取CAN通信协议和产品类型:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] ContentEB = _rpack.Bytes;
                        var nIndexEB = 0;

                        if (ContentEB.Length == 3)
                        {
                            byte can_code = ContentEB[nIndexEB++];
                            byte rs485_code = ContentEB[nIndexEB++];
                            BmsInstance.ProtocolSetting.Mode = ContentEB[nIndexEB++];

                            // Each code is turned into its position in the code list by a linear
                            // search, and the last match wins. With CAN codes {5, 9, 12} and
                            // can_code 9, CanProtocol becomes 1. If no code matches, the previous
                            // CanProtocol is kept.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can_code)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485_code)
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
                #endregion

                #region 恢复出厂设置

                // Success is decided by the payload text, not by num alone. num must be 0, and the
                // payload must be longer than 25 bytes and start with the fixed 25-byte prefix
                // below.
                case (byte)Command.恢复出厂设置:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num, or a payload of 25 bytes or fewer or not starting with
                        // 0xE5, gives no flash at all, only RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            byte[] Content12 = _rpack.Bytes;

                            if (Content12.Length > 25 && Content12[0] == (byte)0xE5)
                            {
                                var succ = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };

                                // Take(25) compares the first 25 bytes exactly against the prefix.
                                // A match flashes ShowSuccess for one second and any difference
                                // flashes ShowErr for two.
                                if (Content12.Take(25).SequenceEqual(succ))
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

                // Any code without its own case, for example another write acknowledgement, gets
                // generic handling. num 0 flashes success, anything else flashes an error, and
                // both paths call RestoreStatus. A null payload does nothing.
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
