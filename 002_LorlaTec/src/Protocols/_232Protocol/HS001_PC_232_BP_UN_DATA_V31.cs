/*
 * AnalyseData takes one decoded reply packet, picks a branch by its command byte and writes the
 * decoded values into the shared BmsInstance state that the screens bind to. That state covers
 * live analog and alarm data for the selected pack, stored history records, version and info
 * strings, protection parameter groups, protocol lists, system settings and wireless module
 * status. Most branches call GlobalMaster.RestoreStatus first, then read big-endian fields from
 * _rpack.Bytes with a running index. They report the outcome by pulsing ShowSuccess, ShowErr or
 * ShowUnSup from a background task. UI-bound collections are rebuilt through DispatcherHelper,
 * while scalar properties are set directly on the calling thread. Rejected analog or alarm replies
 * raise TaskManager.errIndex and return early, and the parameter transfer steps write a "(n/15)"
 * progress label into ReadStatu.
 */
namespace LorlaTec.Protocols._232Protocol
{
    using GalaSoft.MvvmLight.Threading;
    using Interface;
    using Panuon.UI.Silver;
    using LorlaTec.Abstract;
    using LorlaTec.Common;
    using LorlaTec.Model;
    using LorlaTec.Model.Monitoring;
    using LorlaTec.Model.Setting;
    using LorlaTec.Service;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

    public partial class HS001_PC_232_BP_UN_DATA_V31 : RS232Protocal
    {
        /// <summary>
        /// Command codes of the replies AnalyseData handles. The handlers match those of
        /// HS001_PC_232_BP_UN_DATA_V31_41814 one for one (same order, same bodies, same "(n/15)" steps of the
        /// parameter transfer): the values are the codes that version gives them.
        /// </summary>
        public static class SendCMD
        {
            /// <summary>
            /// These values are the wire command bytes compared against _rpack.cmd in the switch
            /// below. They must stay distinct, because C# rejects duplicate constant case labels at
            /// compile time; a new command needs both a constant here and a case in AnalyseData, or
            /// its replies fall to the default branch.
            /// </summary>
            public const byte 复位 = 0x63;
            public const byte 获取简版协议 = 0x00;
            public const byte 获取保存的数据记录 = 0x90;
            public const byte 获取实时模拟量 = 0x42;
            public const byte 获取告警信息 = 0x44;
            public const byte 获取软件版本 = 0xC1;
            public const byte 获取软硬件版本信息 = 0xC6;
            public const byte 获取BMS信息 = 0xC2;
            public const byte 获取存储数据 = 0xA1;
            public const byte 读取BMS的实时时间 = 0xB1;
            /// <summary>
            /// Most set/read pairs from here on use consecutive codes, with the read code one above
            /// the set code (0xD0/0xD1 up to 0xE6/0xE7). The numeric suffixes do not follow code
            /// order: _4 sits at 0xD4 ahead of _3 at 0xD6.
            /// </summary>
            public const byte 设置常规保护告警参数_1 = 0xD0;
            public const byte 读取常规保护告警参数_1 = 0xD1;
            public const byte 设置常规保护告警参数_2 = 0xD2;
            public const byte 读取常规保护告警参数_2 = 0xD3;
            public const byte 设置常规保护告警参数_4 = 0xD4;
            public const byte 读取常规保护告警参数_4 = 0xD5;
            public const byte 设置常规保护告警参数_3 = 0xD6;
            public const byte 读取常规保护告警参数_3 = 0xD7;
            public const byte 设置常规保护告警参数_5 = 0xD8;
            public const byte 读取常规保护告警参数_5 = 0xD9;
            public const byte 设置核心告警参数_6 = 0xDA;
            public const byte 读取核心告警参数_6 = 0xDB;
            public const byte 设置常规保护告警参数_9 = 0xDC;
            public const byte 读取常规保护告警参数_9 = 0xDD;
            public const byte 设置常规保护告警参数_10 = 0xDE;
            public const byte 读取常规保护告警参数_10 = 0xDF;
            /// <summary>
            /// The replies to this pair report progress step 7 of 15, not 12; the step labels are
            /// fixed in each handler and do not come from these suffixes.
            /// </summary>
            public const byte 设置核心告警参数_12 = 0xE2;
            public const byte 读取核心告警参数_12 = 0xE3;
            public const byte 设置保护告警参数一体机1219 = 0xE4;
            public const byte 读取保护告警参数一体机1219 = 0xE5;
            /// <summary>
            /// This pair does not follow the consecutive set/read pattern: the set code is 0xA8 and
            /// the read code is 0xA0.
            /// </summary>
            public const byte 设置绝缘电阻保护1219 = 0xA8;
            public const byte 读取绝缘电阻保护1219 = 0xA0;
            public const byte 设置SOC保护1219 = 0xB5;
            public const byte 读取SOC保护1219 = 0xB6;
            public const byte 设置SOH保护1219 = 0xAE;
            public const byte 读取SOH保护1219 = 0xAF;
            public const byte 设置常规保护告警参数_13 = 0xE0;
            public const byte 读取常规保护告警参数_13 = 0xE1;
            public const byte 设置常规保护告警参数_14 = 0xE6;
            public const byte 读取常规保护告警参数_14 = 0xE7;
            /// <summary>
            /// The reply carries three 16-bit limits that the handler scales by ten into
            /// SystemCfgs[5].
            /// </summary>
            public const byte 读取系统参数上下限 = 0xA6;
            public const byte 建盛设置BMS的时钟 = 0xED;
            public const byte 读取CAN_485协议和模式 = 0xEB;
            public const byte 建盛读取固件升级的提示信息 = 0xF2;
            public const byte 读取CAN_232_485的协议映射关系 = 0x60;
            public const byte 读取协议名 = 0x61;
            public const byte 读取CAN_RS232_485的当前协议 = 0x62;
            public const byte 蓝牙当前设备的MAC和环境信号强度 = 0x64;
            public const byte 蓝牙当前IPM地址 = 0x66;
            public const byte 读取主机当前版本蓝牙和WIFI的信号强度 = 0x67;
            public const byte 蓝牙模式获取主板信息 = 0x80;
            /// <summary>
            /// The reply's first byte decides the boolean written to SystemCfgs[13].Configs[0].
            /// </summary>
            public const byte 电池包运输模式 = 0x6B;
            /// <summary>
            /// 0xFF is handled like any other command; the reply is accepted only when its leading
            /// bytes match a fixed 25-byte table in the handler.
            /// </summary>
            public const byte 获取模组信息 = 0xFF;
        }

        /// <summary>
        /// Called with one reply packet that already has its command, address, status number,
        /// payload and InfoLen filled in. Nothing is returned; all results go into BmsInstance,
        /// GlobalMaster or TaskManager. A nonzero num is treated as failure by the parameter,
        /// wireless and default branches, while the 复位 branch treats exactly 9 as failure. Most
        /// branches do nothing at all when Bytes is null.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Codes with no case land in default, which reports success or failure from num alone.
            // A new reply type therefore needs its own case only if it carries data to decode.
            switch (_rpack.cmd)
            {
                case SendCMD.复位:
                    // A num of 9 shows a fault notice; any other value, including 0, gives a
                    // one-second success pulse. Both paths call RestoreStatus before the feedback,
                    // so the busy state is released either way.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is queued through CheckBeginInvokeOnUI because AnalyseData
                        // can run off the UI thread. The title comes from GlobalMaster's two-key
                        // lookup and the caption from ResourceManager; the notice stays for 3
                        // seconds.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the pulse pattern used throughout: a pool task sets the flag,
                        // sleeps one second and clears it again. AnalyseData does not wait for the
                        // task, so parsing continues at once.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case SendCMD.获取简版协议:
                    // Payloads shorter than 20 bytes are ignored completely, without
                    // RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is read as ASCII, then NUL bytes and spaces are
                        // removed, e.g. "V1 .0\0\0" becomes "V1.0".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case SendCMD.获取保存的数据记录:
                    // This is the reply to the saved-record request. Its first byte is passed to
                    // InitPACKS, so the payload is expected to hold at least one byte.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // The communication counter and the timeout count are reset for the pack
                        // index that SerialConnectViewModel.SelectPack selects. That is a
                        // different source from BmsInstance.SelectPack, which the analog branch
                        // uses. Analysed is also set to true.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case SendCMD.获取实时模拟量:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the packet address and InfoLen;
                        // only packs[0] is used below.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A constructor result cannot be null, so packs[0] decides the outcome. A
                        // null first pack goes to the else branch, which logs the rejection and
                        // counts an error.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double total = 0;
                            // CurrentAdr is taken from the packet before the voltage check, so a
                            // reply rejected just below still updates it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var i in analog.packs[0].SingleBatteryVoltages)
                            {
                                total += i;
                            }

                            // Plausibility check: the sum of the cell voltages must lie within
                            // 80%–120% of the reported pack voltage, both in the same raw units.
                            // Example: 16 cells at 3300 sum to 52800; with PackAllVoltage 53000
                            // the window is 42400–63600, so the reply passes. With PackAllVoltage
                            // 0 the window collapses to 0, and any positive sum is rejected.
                            if (total < analog.packs[0].PackAllVoltage * 0.8 || total > analog.packs[0].PackAllVoltage * 1.2)//总电压不一致则不显示
                            {
                                if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex is raised and the method returns before RestoreStatus,
                                // so a rejected frame leaves the busy state as it was and changes
                                // no displayed value.
                                BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex += 1;
                                return;
                            }

                            // MonitoringData is indexed with SelectPack - 1, so SelectPack is
                            // treated as 1-based. Voltages are divided by 1000 and currents by
                            // 100: a raw 53000 becomes 53.0 and a raw -1520 becomes -15.2. The
                            // sign of SelectCurrent is later read by the alarm branch to set the
                            // charge and discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same /1000 and /100
                            // scaling as the pack values; the capacities above and below are
                            // copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                            // The cell rows are rebuilt only when the reply reports at least one
                            // cell. With zero cells the previous rows and the max/min figures stay
                            // as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The rebuild is queued to the UI thread because SingleBatteries
                                // is a bound collection. The max/min lines after this block run at
                                // once on the calling thread and read the decoded array, not the
                                // collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When rows already exist, their Alarm, IsBalanced and
                                    // IsActiveBalanced values are copied out before Clear. This
                                    // keeps the state written by the last 0x44 reply through the
                                    // rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> itembalanced = new ObservableCollection<bool>();
                                        ObservableCollection<bool> iteactive = new ObservableCollection<bool>();

                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            itembalanced.Add(item.IsBalanced);
                                            iteactive.Add(item.IsActiveBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        // Saved alarm and balance values are reused only when the
                                        // new cell count is no larger than the saved row count.
                                        // Example: 15 old rows and 16 new cells reset every row to
                                        // Normal/false; 16 old rows and 16 new cells keep each
                                        // row's state by position.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                                                                                                                 analog.packs[0].BatteryNum <= alarms.Count ? (AlarmEnum)alarms[i] : AlarmEnum.Normal,
                                                                                                                                                 analog.packs[0].BatteryNum <= itembalanced.Count ? itembalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // With no prior rows, the rows are created with the
                                        // two-argument constructor, carrying only the number
                                        // (1-based) and the voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // The extremes are taken over the whole decoded voltage array.
                                // Array.IndexOf returns the first match, made 1-based. Example:
                                // [3300, 3310, 3295] gives max 3310 at index 2, min 3295 at index
                                // 3, and a difference of 15, all in raw units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }

                            // The temperature list is rebuilt with the same save-and-restore
                            // pattern. The last two entries are labelled MOS and ENV; the rest are
                            // numbered probes. Example: TemperatureNum 6 gives probes 1–4, then
                            // MOS, then ENV. TemperatureNum 1 gives only ENV, and 2 gives MOS and
                            // ENV.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell rows, temperature alarms are restored
                                        // per index whenever i is within the saved count. A list
                                        // that grows keeps the alarms of the entries that already
                                        // existed.
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();

                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw values are tenths of a kelvin offset by 2730:
                                                // (2980 - 2730) * 0.1 = 25.0, rounded to one
                                                // decimal. A raw value below 2730 yields a negative
                                                // temperature.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1), (AlarmEnum)(i < alarms.Count() ? alarms[i] : AlarmEnum.Normal)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1), (AlarmEnum)(i < alarms.Count() ? alarms[i] : AlarmEnum.Normal)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1), (AlarmEnum)(i < alarms.Count() ? alarms[i] : AlarmEnum.Normal)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1,1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData points at the same object as the selected
                            // pack's entry, so views bound to it see the fields written above.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // RestoreStatus runs only once the frame has been accepted; both
                            // rejection paths return without it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This path is reached when packs[0] is null. Like the voltage
                            // rejection, it only logs (when logging is enabled) and raises
                            // errIndex.
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                case SendCMD.获取告警信息:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any exception while decoding or applying the alarm frame, such as an
                            // index outside the balance arrays, is caught below. It is logged with
                            // its details and counted in errIndex, so one bad frame does not
                            // escape AnalyseData.
                            try
                            {
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarms == null || alarms.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex += 1;
                                    return;
                                }

                                // VAlarm takes the pack-total-voltage alarm value as decoded by
                                // PACKAlarms.
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                                // The two equalisation words and the two active-equalisation words
                                // are each turned into a sequence indexed by cell position. The
                                // loop below reads them with the same i as SingleBatteryAlarms, so
                                // they need at least as many entries.
                                var eqVol = BalancedStatus2Array(new[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                var eqActiveVol = BalancedStatus2Array(new[] { alarms.packs[0].ActiveEqualisationStates1, alarms.packs[0].ActiveEqualisationStates2 });

                                if (alarms.packs[0].SingleBatteryAlarms != null)
                                {
                                    // Alarms and balance flags are applied only when the row count
                                    // equals the number of alarm entries. This depends on a 0x42
                                    // reply having built the rows first; on a mismatch the whole
                                    // block is skipped and no error is counted.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = eqVol[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = eqActiveVol[i];
                                        }
                                    }
                                }

                                if (alarms.packs[0].TemperatureAlarms != null)
                                {
                                    // The same count match is required for temperatures. The row
                                    // count here includes the MOS and ENV entries added by the
                                    // analog branch.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                }

                                // Single-bit flags: bit 0x80 of ProtectStates2 means fully
                                // charged, and bits 0x01 and 0x02 of ProtectStates3 report
                                // Bluetooth and Wi-Fi. Example: ProtectStates3 = 0x03 sets both to
                                // true.
                                BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0x80) == 0x80) ? true : false;
                                BmsInstance.PackStates.BTStatus = ((alarms.packs[0].ProtectStates3 & 0x01) == 0x01) ? true : false;
                                BmsInstance.PackStates.WIFIStatus = ((alarms.packs[0].ProtectStates3 & 0x02) == 0x02) ? true : false;
                                // InstructionsStates bits: 0x01 Limit, 0x02 charge MOS, 0x04
                                // discharge MOS, 0x20 ACin and 0x80 heater. Example: 0x06 turns on
                                // both MOS states and leaves Limit, ACin and heater off.
                                BmsInstance.PackStates.UpdateChargeMOSState(((alarms.packs[0].InstructionsStates & 0x02) == 0x02) ? true : false);
                                BmsInstance.PackStates.UpdateDisChargeMOSState(((alarms.packs[0].InstructionsStates & 0x04) == 0x04) ? true : false);
                                BmsInstance.PackStates.UpdateHeaterEnable(((alarms.packs[0].InstructionsStates & 0x80) == 0x80) ? true : false);
                                BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20) ? true : false;
                                BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01) ? true : false;

                                // ControlStates bits: 0x40 is system lock, 0x01 is beep alarm, and
                                // 0x20 and 0x10 are inverted into the LED-alarm and limit enables.
                                // Example: ControlStates 0x21 enables the beep and disables the
                                // LED alarm.
                                BmsInstance.PackStates.UpdateSystemLockEnable(((alarms.packs[0].ControlStates & 0x40) == 0x40) ? true : false);
                                // The charge and discharge flags come from the current stored by
                                // the last 0x42 reply, not from this frame. A current of exactly
                                // zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                                BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!(((alarms.packs[0].ControlStates & 0x20) == 0x20) ? true : false));
                                BmsInstance.PackStates.UpdateLimitEnable(!(((alarms.packs[0].ControlStates & 0x10) == 0x10) ? true : false));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(((alarms.packs[0].ControlStates & 0x01) == 0x01) ? true : false);

                                // The fault, protection and warning texts are stored per pack at
                                // SelectPack - 1 and then copied into the Current* properties that
                                // show the selected pack. The protection text also receives
                                // ProtectStates3, which the stored-record branch replaces with
                                // null.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2, alarms.packs[0].ErrStates3);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus works as a one-shot. The first alarm frame after
                                // it is set copies the inverted 0x08 bit of ControlStates into
                                // system config "0x99_0809", then clears it, so later frames leave
                                // that setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !(((alarms.packs[0].ControlStates & 0x08) == 0x08) ? true : false);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            catch (Exception ex)
                            {
                                // The log line includes the exception text; whether it is logged
                                // depends on SysConfig.Log, but the error is counted either way.
                                if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex += 1;
                                return;
                            }
                        }
                    }
                    break;
                case SendCMD.获取软件版本:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded, so the reply must carry at least
                        // 20; bytes beyond them are not read.
                        var temp = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                        BmsInstance.SoftWareVersion = temp;
                    }
                    break;
                case SendCMD.获取软硬件版本信息:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The last 10 bytes hold the hardware version and everything before them
                        // holds the software version. Example: a 30-byte payload splits into 20 +
                        // 10. The payload must hold at least 10 bytes.
                        int len = _rpack.Bytes.Length - 10;

                        string spcaeSW = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = spcaeSW;

                        string spaceHW = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = spaceHW;
                    }
                    break;
                case SendCMD.获取BMS信息:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Half of InfoLen gives the number of payload characters walked.
                        // Characters 0–19 form BMSInfo and the rest form PACKInfo. Example:
                        // InfoLen 80 gives len 40, so 20 characters go to each.
                        int len = _rpack.InfoLen / 2;
                        bool hasPackProtocol = false;
                        int packprotocolLen = len - 20;

                        string BMSInfo = string.Empty;
                        string PACKInfo = string.Empty;

                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding maps one byte to one character, so Substring(i,
                                // 1) picks the character for byte i.
                                string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfo += temp;
                            }
                            else
                            {
                                hasPackProtocol = true;
                                int index1 = i - 20;
                                // index1 runs from 0 to len - 21 while packprotocolLen is len -
                                // 20, so this test holds for every i that reaches it.
                                if (index1 < packprotocolLen)
                                {
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);

                                    PACKInfo += temp;
                                }
                            }
                        }

                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");

                        // PACKInfo is written only when the reply is longer than 20 characters;
                        // shorter replies leave the previous PACKInfo in place.
                        if (hasPackProtocol == true)
                        {
                            PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKInfo;
                        }

                        BmsInstance.BMSInfo = BMSInfo;
                    }
                    break;
                case SendCMD.获取存储数据:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // An empty payload marks the end of the stored-record transfer.
                        // IsReadBoardRecords is cleared and nothing is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            // Record layout: six time bytes; a cell count followed by that many
                            // 16-bit voltages; a temperature count followed by its values; signed
                            // current; total voltage; remaining and full capacity; five status
                            // bytes; then optional bytes with two skipped in between. Reading past
                            // the end of arr throws into the catch below, which also ends the
                            // transfer.
                            byte[] arr = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();

                            data.PackNo = 1;
                            int index = 0;

                            string time = string.Empty;
                            // The year is stored as an offset from 2000. The other fields are
                            // appended without zero padding, so a minute byte of 5 gives ":5"
                            // rather than ":05", unlike the 0xB1 clock reply.
                            time += (arr[index++] + 2000).ToString();
                            time += "-";
                            time += arr[index++];
                            time += "-";
                            time += arr[index++];
                            time += " ";
                            time += arr[index++];
                            time += ":";
                            time += arr[index++];
                            time += ":";
                            time += arr[index++];

                            data.DataTime = time;

                            // The row number is one more than the rows held when this packet is
                            // parsed; the row itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            int vnum = arr[index++];

                            for (int i = 0; i < vnum; i++)
                            {
                                // Big-endian 16-bit read: C# evaluates operands left to right, so
                                // the first index++ supplies the high byte. Example: 0x0C, 0xE4
                                // gives 3300.
                                data.SingleBMSVoltages.Add(((ushort)((arr[index++] << 8) + arr[index++])));
                            }

                            int tnum = arr[index++];

                            for (int i = 0; i < tnum; i++)
                            {
                                int temp = (ushort)((arr[index++] << 8) + arr[index++]);
                                // This uses the same 2730 offset in tenths as the live data, but
                                // the result is not rounded: 2985 gives 25.5.
                                var t = (temp - 2730) * 1.0 / 10;

                                data.Temperatures.Add(t);
                            }

                            // The short cast makes the current signed: 0xFF, 0x9C gives -100,
                            // which becomes -1.00. Total voltage is unsigned and divided by 1000.
                            data.Current = (short)((arr[index++] << 8) + arr[index++]) * 1.0 / 100;
                            data.TotalVoltage = (ushort)((arr[index++] << 8) + arr[index++]) * 1.0 / 1000;
                            // The capacities are stored in units of ten: a raw 500 becomes 5000.
                            data.RemainingCapacity = (ushort)((arr[index++] << 8) + arr[index++]) * 10;
                            data.FullCapacity = (ushort)((arr[index++] << 8) + arr[index++]) * 10;

                            // SOC is the rounded percentage of remaining over full capacity,
                            // clamped to 0–100. Example: 5000 / 10000 gives 50. With a full
                            // capacity of 0 the division yields Infinity, clamped to 100, or NaN
                            // when both are 0, which passes neither clamp and is stored as NaN.
                            double soc = Math.Round((data.RemainingCapacity / (data.FullCapacity * 1.0) * 100), 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }

                            data.SOC = soc;

                            // Five status bytes are always present: err1 and err2 feed the
                            // protection text, err3 the fault text, and err4 and err5 the warning
                            // text.
                            byte err1 = arr[index++];
                            byte err2 = arr[index++];
                            byte err3 = arr[index++];
                            byte err4 = arr[index++];
                            byte err5 = arr[index++];

                            byte err6 = 0;

                            // The test asks whether a byte exists at index; when it does not, err6
                            // stays 0.
                            if (arr.Count() >= index + 1)
                            {
                                err6 = arr[index++];
                            }
                            // These two bytes are skipped even when err6 was missing. On a short
                            // record index then runs further past the end, and err7–err10 all stay
                            // 0.
                            index++;
                            index++;

                            byte err7 = 0;
                            if (arr.Count() >= index + 1)
                            {
                                err7 = arr[index++];
                            }

                            byte err8 = 0;
                            if (arr.Count() >= index + 1)
                            {
                                err8 = arr[index++];
                            }

                            byte err9 = 0;
                            if (arr.Count() >= index + 1)
                            {
                                err9 = arr[index++];
                            }

                            byte err10 = 0;
                            if (arr.Count() >= index + 1)
                            {
                                err10 = arr[index++];
                            }

                            // Max and Min use the decoded cell list, so a record with no cells
                            // makes them throw and ends the transfer through the catch.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(err3, err7, err8);
                            // Stored records carry no counterpart of ProtectStates3, so null is
                            // passed in its place. err6 takes the slot that the live alarm branch
                            // fills with InstructionsStates.
                            data.ProtectMsg = GetProtectStr(err1, err2, err6,null);
                            data.WarnningMsg = GetAlarmStr(err4, err5);
                            // GetStatusStr turns err9 and err10 into the text shown as the reason
                            // the record was saved.
                            data.RecordReason = GetStatusStr(err9, err10);

                            // This flag is only read here. The message sent under the
                            // "GenBoardColumn" token carries this record's cell and temperature
                            // counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The add runs on the UI thread because BoardData is bound. The
                            // "ScrollLast1" message follows in the same queued call, so it is sent
                            // after the new row is in the collection.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);

                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse failure stops the transfer quietly; no error pulse is
                            // shown and errIndex is not raised.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the transfer, but unlike the empty-payload case
                        // RestoreStatus is not called.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case SendCMD.读取BMS的实时时间:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;
                        string time = string.Empty;

                        // The clock reply needs six bytes. The year is an offset from 2000 and the
                        // other fields are padded to two digits with "D2", e.g. an hour byte of 9
                        // gives "09".
                        time += (arr[0] + 2000).ToString();
                        time += "-";
                        time += arr[1].ToString("D2");
                        time += "-";
                        time += arr[2].ToString("D2");
                        time += " ";
                        time += arr[3].ToString("D2");
                        time += ":";
                        time += arr[4].ToString("D2");
                        time += ":";
                        time += arr[5].ToString("D2");

                        BmsInstance.BMSTime = time;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case SendCMD.设置常规保护告警参数_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // For a write acknowledgement a nonzero num hides the executing indicator
                        // and shows a two-second error pulse. The progress label below is set
                        // either way, so a failed step still advances to "(1/15)".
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

                        // The step labels across the write handlers run 1–14, and the last group
                        // clears the label instead of setting one. The UI progress therefore
                        // depends on the order in which the groups are written.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case SendCMD.读取常规保护告警参数_1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // A read reply with a nonzero num still reaches the decoding below, so the
                        // payload is parsed even when the device reported an error.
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

                        // Group layout: an enable byte (any nonzero value means enabled), three
                        // big-endian 16-bit thresholds divided by 1000 and shown with three
                        // decimals, and a delay byte multiplied by 100. That is 9 bytes in all.
                        // Example: 0x0E, 0x10 gives 3600, shown as "3.600"; a delay byte of 20
                        // gives "2000".
                        byte[] arr = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[0].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(tmp * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(tmp1 * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(tmp2 * 1.0 / 1000, 3).ToString("F3"));
                        byte temp = arr[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((temp * 100).ToString());
                    }
                    break;
                case SendCMD.设置常规保护告警参数_2:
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
                case SendCMD.读取常规保护告警参数_2:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // This group uses the same 9-byte layout as group 1 and fills FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tmp * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(tmp1 * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(tmp2 * 1.0 / 1000, 3).ToString("F3"));
                        byte temp = arr[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((temp * 100).ToString());
                    }
                    break;
                case SendCMD.设置常规保护告警参数_4:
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
                case SendCMD.读取常规保护告警参数_4:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // The read code of group _4 fills FormCfg1[2] and reports step 4, while
                        // group _3 below fills FormCfg1[3] and reports step 3. The array slot
                        // follows these handlers, not the suffix order.
                        BmsInstance.FormCfg1[2].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(tmp * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(tmp1 * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(tmp2 * 1.0 / 1000, 3).ToString("F3"));
                        byte temp = arr[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((temp * 100).ToString());
                    }
                    break;
                case SendCMD.设置常规保护告警参数_3:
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
                case SendCMD.读取常规保护告警参数_3:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // This group uses the same 9-byte layout, written into FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(tmp * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(tmp1 * 1.0 / 1000, 3).ToString("F3"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(tmp2 * 1.0 / 1000, 3).ToString("F3"));
                        byte temp = arr[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((temp * 100).ToString());
                    }
                    break;
                case SendCMD.设置常规保护告警参数_5:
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
                case SendCMD.读取常规保护告警参数_5:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Group 5 stores both thresholds unscaled through SetValue, and only the
                        // delay byte is multiplied by 100. Example: 0x00, 0x64 stores 100.
                        BmsInstance.BmsCfgs[0].IsEnable = arr[index++] != 0;
                        ushort val1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                        ushort val2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                        byte val3 = arr[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                case SendCMD.设置核心告警参数_6:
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
                case SendCMD.读取核心告警参数_6:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Group 6 reads signed values and stores their absolute value: 0xFF, 0x38
                        // gives -200, which is stored as 200. Math.Abs on a short throws
                        // OverflowException for -32768, and that exception is not caught in this
                        // branch.
                        BmsInstance.BmsCfgs[2].IsEnable = arr[index++] != 0;
                        short val1 = ((short)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val1));
                        short val2 = ((short)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val2));
                        byte val3 = arr[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                case SendCMD.设置常规保护告警参数_9:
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
                case SendCMD.读取常规保护告警参数_9:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Temperature thresholds are divided by 10, rounded to two places, and
                        // have 273 subtracted. Example: 3230 gives 323.0 - 273 = "50.00". One
                        // enable byte serves two entries: FormCfg2[0] gets the first three values
                        // and FormCfg2[2] the next three, 13 bytes in all.
                        BmsInstance.FormCfg2[0].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(tmp * 1.0 / 10, 2) - 273).ToString("F2")));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tmp1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tmp2 * 1.0 / 10, 2) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own; it copies the flag just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort tmp3 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tmp3 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp4 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tmp4 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp5 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tmp5 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case SendCMD.设置常规保护告警参数_10:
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
                case SendCMD.读取常规保护告警参数_10:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Group 10 uses the same 13-byte layout, filling FormCfg2[1] and
                        // FormCfg2[3], with the second entry sharing the first entry's enable
                        // flag.
                        BmsInstance.FormCfg2[1].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(tmp * 1.0 / 10, 2) - 273).ToString("F2")));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tmp1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tmp2 * 1.0 / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort tmp3 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tmp3 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp4 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tmp4 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp5 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tmp5 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case SendCMD.设置核心告警参数_12:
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

                        // This write acknowledgement reports step 7 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;

                case SendCMD.读取核心告警参数_12:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // This reply has no enable byte. It holds a signed 16-bit value stored as
                        // its absolute value in BmsCfgs[2].Configs[3], then a byte multiplied by
                        // 25 for Configs[4]. Example: a byte of 8 gives 200.
                        short val1 = ((short)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val1));
                        byte val2 = arr[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val2 * 25);
                    }
                    break;
                case SendCMD.设置保护告警参数一体机1219:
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
                case SendCMD.读取保护告警参数一体机1219:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Only the first byte is read (the index is not advanced), multiplied by
                        // 25 and stored in BmsCfgs[2].Configs[5]. Example: 4 gives 100.
                        byte tmp1 = arr[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmp1 * 25);
                    }
                    break;
                case SendCMD.设置绝缘电阻保护1219:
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
                case SendCMD.读取绝缘电阻保护1219:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // The first 16-bit value is divided by 1000 and the second is stored raw,
                        // both into BmsCfgs[3]. Example: 1500 becomes 1.5.
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((tmp1 * 1.0 / 1000));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tmp2);
                    }
                    break;
                case SendCMD.设置SOC保护1219:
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
                case SendCMD.读取SOC保护1219:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // This reply shares BmsCfgs[3] with the group above it but fills
                        // Configs[0] and [1]. The same split applies: /1000 first, raw second.
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((tmp1 * 1.0 / 1000));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tmp2);
                    }
                    break;
                case SendCMD.设置SOH保护1219:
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
                case SendCMD.读取SOH保护1219:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // These values go into BmsCfgs[1]: a 16-bit value divided by 1000, a raw
                        // 16-bit value, and a raw byte, 5 bytes in all.
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((tmp1 * 1.0 / 1000));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tmp2);
                        byte tmp3 = arr[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp3);
                    }
                    break;
                case SendCMD.设置常规保护告警参数_13:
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
                case SendCMD.读取常规保护告警参数_13:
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Group _13 has a single temperature entry: an enable byte plus three
                        // 16-bit values with the same /10 - 273 scaling, written into FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(tmp * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(tmp1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(tmp2 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case SendCMD.设置常规保护告警参数_14:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // This is the last write step. The executing indicator is cleared right
                        // away, whatever num is, and the progress label is emptied below instead
                        // of advancing.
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

                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case SendCMD.读取常规保护告警参数_14:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // This is the last read step. It clears the executing indicator and the
                        // progress label, then decodes the group even if num reported an error.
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

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // FormCfg2[6] is filled before FormCfg2[5] here, and the second entry
                        // copies the first one's enable flag, using the 13-byte layout of groups 9
                        // and 10.
                        BmsInstance.FormCfg2[6].IsEnable = arr[index++] != 0;
                        ushort tmp = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(tmp * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(tmp1 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(tmp2 * 1.0 / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort tmp3 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(tmp3 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp4 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(tmp4 * 1.0 / 10, 2) - 273).ToString("F2"));
                        ushort tmp5 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(tmp5 * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case SendCMD.读取系统参数上下限:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Three 16-bit limits are each multiplied by 10 and stored through the
                        // SetValue property of SystemCfgs[5]. Example: 350 becomes 3500.
                        ushort val1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
                        ushort val2 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
                        ushort val3 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                        // _emsSendData is cleared once the limits have been stored; the pulse task
                        // started above may still be running.
                        _emsSendData = false;
                    }
                    break;
                case SendCMD.建盛设置BMS的时钟:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Only the first 16-bit value of this reply is read; it is stored unscaled
                        // in SystemCfgs[3].Configs[0].
                        ushort val1 = ((ushort)((arr[index++] << 8) + arr[index++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val1;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case SendCMD.读取CAN_485协议和模式:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // A reply of exactly three bytes supplies the CAN protocol, RS485 protocol
                        // and mode. Any other length sets all three to -1.
                        if (arr.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = arr[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = arr[index++];
                            BmsInstance.ProtocolSetting.Mode = arr[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                case SendCMD.建盛读取固件升级的提示信息:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;

                        int index = 0;
                        // Two six-byte time stamps follow each other, each with the year as an
                        // offset from 2000, so the payload needs at least 12 bytes.
                        int year = arr[index++] + 2000;
                        int month = arr[index++];
                        int day = arr[index++];
                        int hour = arr[index++];
                        int min = arr[index++];
                        int sec = arr[index++];

                        int year1 = arr[index++] + 2000;
                        int month1 = arr[index++];
                        int day1 = arr[index++];
                        int hour1 = arr[index++];
                        int min1 = arr[index++];
                        int sec1 = arr[index];

                        // Both stamps are written in day/month/year order without zero padding.
                        BmsInstance.RentalDateStart = string.Format("{0}/{1}/{2} {3}:{4}:{5}", day, month, year, hour, min, sec);

                        BmsInstance.RentalDateEnd = string.Format("{0}/{1}/{2} {3}:{4}:{5}", day1, month1, year1, hour1, min1, sec1);

                        if (BmsInstance.IsCheckRental)
                        {
                            // Convert.ToDateTime parses the end string using the current culture's
                            // date order. The check compares the result with the local clock.
                            DateTime temp = Convert.ToDateTime(BmsInstance.RentalDateEnd);
                            DateTime xw = DateTime.Now;
                            // A remaining time of three days or less shows the notice for 10
                            // seconds; an end that has already passed gives a negative span and
                            // also shows it. IsCheckRental is cleared whether or not the notice
                            // appears, so the check runs once per request.
                            TimeSpan minus = temp - xw;
                            //计算剩余天数
                            if (minus <= new TimeSpan(3, 0, 0, 0))
                            {
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, MessageBoxIcon.Question);
                            }
                            BmsInstance.IsCheckRental = false;
                        }
                    }
                    break;
                case SendCMD.读取CAN_232_485的协议映射关系:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // Layout: a CAN count and that many protocol serials, then an RS485 count
                        // and its serials. Example: 2, 5, 7, 1, 3 gives CAN serials 5 and 7 and
                        // RS485 serial 3. Entries are appended without clearing, so a repeated
                        // reply adds duplicates.
                        byte CANCount = arr[index++];
                        BmsInstance.CANProtocolNumber = CANCount;

                        for (int i = 0; i < CANCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(arr[index++]));
                        }

                        byte _485Count = arr[index++];
                        BmsInstance.RS485ProtocolNumber = _485Count;

                        for (int i = 0; i < _485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(arr[index++]));
                        }
                    }
                    break;
                case SendCMD.读取协议名:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            byte[] arr = _rpack.Bytes;

                            int i = 0;
                            byte cnt = arr[i++];
                            // The request bytes kept in PACKCOMMAND steer the decoding. [0] == 0
                            // selects plain byte-by-byte ASCII, [1] == 1 picks the RS485 list (any
                            // other value picks CAN), and the reply's count must equal [2], or the
                            // reply is ignored.
                            bool utf8 = _rpack.PACKCOMMAND[0] == 0x00 ? true : false;

                            if (cnt == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> pro = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;

                                for (int j = 0; j < cnt; j++)
                                {
                                    // Each entry is a serial byte followed by a name that ends at
                                    // a zero byte or at the end of the payload.
                                    byte pnum = arr[i++];
                                    string tempname = "";

                                    if (utf8)
                                    {
                                        while (i < arr.Length)
                                        {
                                            // One ASCII character is taken per byte until a NUL;
                                            // the terminator is consumed but not added to the
                                            // name.
                                            string temp = Encoding.ASCII.GetString(arr, i++, 1);
                                            if (temp == "\0")
                                            {
                                                break;
                                            }
                                            tempname += temp;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> ww = new List<byte>();
                                        while (i < arr.Length)
                                        {
                                            byte temp = arr[i++];
                                            if (temp == 0)
                                            {
                                                break;
                                            }
                                            ww.Add(temp);
                                        }
                                        // The bytes are rendered as hex only to test the first
                                        // digit. A first byte from 0xE0 to 0xEF (hex starting with
                                        // "E") is read as UTF-8, and anything else as GB2312.
                                        // Example: a leading 0xC4 selects GB2312. An empty name
                                        // produces "" and takes the GB2312 path.
                                        var xx = BitConverter.ToString(ww.ToArray()).Replace("-", "");

                                        if (xx.StartsWith("E"))
                                        {
                                            tempname = Encoding.UTF8.GetString(ww.ToArray());
                                        }
                                        else
                                        {
                                            tempname = Encoding.GetEncoding("GB2312").GetString(ww.ToArray());
                                        }
                                    }
                                    // Names are attached by serial number to entries added earlier
                                    // by the 0x60 reply. A serial with no entry is skipped, and
                                    // with duplicate serials only the first match gets the name.
                                    var item = pro.FirstOrDefault(n => n.ProtocolSerial == pnum);

                                    if (item != null)
                                    {
                                        item.ProtocolName = tempname;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case SendCMD.读取CAN_RS232_485的当前协议:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] arr = _rpack.Bytes;

                        int index = 0;

                        // A two-byte reply carries the current CAN and RS485 serials, which are
                        // turned into list positions. Example: CAN serials [5, 7] and a byte of 7
                        // give CanProtocol 1. A serial not in the list leaves the previous index.
                        // Mode is set to -2 in both outcomes.
                        if (arr.Length == 2)
                        {
                            byte val1 = arr[index++];

                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == val1)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            byte val2 = arr[index++];

                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == val2)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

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
                case SendCMD.蓝牙当前设备的MAC和环境信号强度:
                    if (_rpack.Bytes != null)
                    {
                        // The wireless replies reset the selected pack's communication counter and
                        // set Analysed, but do not call RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;

                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] arr = _rpack.Bytes;
                            int index = 0;

                            // The first byte is a result code: 0x01 means data follows, 0x00 shows
                            // the unsupported pulse, and any other value shows an error pulse.
                            if (arr[index++] == 0x01)
                            {
                                byte val1 = arr[index++];

                                // The state byte maps 0x00–0x04 to localized texts; any other
                                // value is stored as the literal "Unknown".
                                switch (val1)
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

                                byte[] macbytes = new byte[6];

                                // The six raw bytes after the state byte are shown as twelve hex
                                // digits with the dashes that BitConverter inserts removed.
                                Array.Copy(_rpack.Bytes, index, macbytes, 0, 6);

                                var mac = BitConverter.ToString(macbytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                index += 6;
                                // Next come length-prefixed ASCII fields: name, password, a
                                // one-byte band, address text and a second MAC text. Each length
                                // byte is followed by exactly that many bytes, and index moves
                                // past them, so a wrong length shifts every field after it.
                                byte wifiNamLen = arr[index++];

                                string wifiname = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNamLen).Replace("\0", "").Trim();

                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiname;
                                index += wifiNamLen;

                                byte wifiPassLen = arr[index++];

                                string wifipass = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiPassLen).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifipass;
                                index += wifiPassLen;

                                byte band = arr[index++];

                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = band.ToString();

                                byte ipLen = arr[index++];

                                string ip = Encoding.ASCII.GetString(_rpack.Bytes, index, ipLen).Replace("\0", "").Trim();

                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ip;
                                index += ipLen;

                                byte macLen = arr[index++];

                                // The last field has spaces removed instead of being trimmed, and
                                // index is not advanced past it.
                                string mac1 = Encoding.ASCII.GetString(_rpack.Bytes, index, macLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = mac1;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (arr[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case SendCMD.蓝牙当前IPM地址:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;

                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] arr = _rpack.Bytes;
                            int index = 0;

                            if (arr[index++] == 0x01)
                            {
                                // After the 0x01 result byte comes a length byte and that many
                                // ASCII bytes, stored with NULs and spaces removed in
                                // SystemCfgs[9].Configs[0].
                                byte val1 = arr[index++];
                                string wifiname = Encoding.ASCII.GetString(_rpack.Bytes, index, val1).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = wifiname;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (arr[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case SendCMD.读取主机当前版本蓝牙和WIFI的信号强度:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;

                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] arr = _rpack.Bytes;

                            // This reply uses fixed positions: byte 5 is the result (0 ok, 1
                            // unsupported, anything else error), bytes 3–4 form a big-endian
                            // sub-code, and byte 8 holds the signal value. Example: 0x0F, 0x04
                            // gives 0x0f04.
                            if (arr[5] == 0x00)
                            {
                                switch (arr[3] * 256 + arr[4])
                                {
                                    // 0x0f03 only acknowledges with a success pulse; no value is
                                    // stored.
                                    case 0x0f03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;

                                    case 0x0f04:

                                        // A value of 0 is treated as a failed reading and an error
                                        // text is stored. Otherwise the byte is shown as a
                                        // positive number with a "dbm*(-1)" suffix, e.g. 65 gives
                                        // "65 dbm*(-1)". 0x0f04 writes to SystemCfgs[10], and
                                        // 0x0f05 below writes to SystemCfgs[11].
                                        if (arr[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = arr[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");

                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;

                                    case 0x0f05:
                                        if (arr[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = arr[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");

                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;

                                    // An unknown sub-code with a success result still shows an
                                    // error pulse.
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (arr[5] == 0x01)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case SendCMD.蓝牙模式获取主板信息:

                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;

                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] arr = _rpack.Bytes;
                            int index = 0;

                            // Byte 0 selects the clock text (0 external, otherwise internal) and
                            // byte 1 the status text (0 normal, otherwise abnormal). A big-endian
                            // 16-bit count follows, stored as its decimal string. Example: 0x01,
                            // 0x2C gives "300".
                            BmsInstance.MCUFreqClockType = (arr[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external"): ResourceManager.Current.GetStringResourceByKey("internal"));
                            BmsInstance.AbnormalStatusOfMCU = (arr[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal"): ResourceManager.Current.GetStringResourceByKey("abnormal"));
                            ushort det = ((ushort)((arr[index++] << 8) + arr[index++]));
                            BmsInstance.InternalMCUOperatingTime = det.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case SendCMD.电池包运输模式:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;

                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;

                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                byte[] arr = _rpack.Bytes;
                                int index = 0;

                                // A first byte of zero stores false; any other value stores true.
                                if (arr[index++] == 0x00)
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
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
                case SendCMD.获取模组信息:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only a reply with num 0 is examined; any other num gets no feedback.
                            if (_rpack.num == 0x00)
                            {
                                byte[] altx = _rpack.Bytes;

                                // The payload must be longer than 25 bytes and start with 229, the
                                // same value as the table's first byte, before the full comparison
                                // runs. Shorter or differently starting replies get no pulse at
                                // all.
                                if (altx.Length > 25 && altx[0] == (byte)229)
                                {
                                    byte[] words = new byte[]
                                    {
                                        0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD,
                                        0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6,
                                        0x98, 0xAF, 0x3A
                                    };

                                    // Only the first 25 bytes are compared with the table;
                                    // anything after them is ignored. A match gives a success
                                    // pulse and any difference an error pulse.
                                    if (altx.Take(25).SequenceEqual(words))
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
                    }

                    break;//获取模组信息
                default:

                    // For codes without a case, a payload is required for any feedback:
                    // RestoreStatus runs, then num 0 gives a one-second success pulse and any
                    // other value a two-second error pulse. A null payload does nothing.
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
