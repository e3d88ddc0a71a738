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
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Collections.Concurrent;
using Panuon.UI.Silver;
using Autofac.Core;
using static LorlaTec.Model.LogData;

namespace LorlaTec.Protocols._232Protocol
{
    // 定义HS012_PC_232_BP_HS_DATA_V11类，继承自RS232Protocal抽象类
    public partial class HS012_PC_232_BP_HS_DATA_V11 : RS232Protocal
    {
        /// <summary>
        /// Command codes of the replies AnalyseData handles. The handlers match those of HS012_PC_232_BP_HS_DATA_V10
        /// one for one (same order, same bodies, same "(n/15)" steps of the parameter transfer): the values are the
        /// codes V1.0 gives them.
        /// </summary>
        public static class PackCommandEnum
        {
            /// <summary>
            /// AnalyseData treats a PackRestart reply with num 9 as the fault case and any other
            /// num as success.
            /// </summary>
            public const byte PackRestart = 0x63;
            public const byte OldProtocol = 0x00;
            /// <summary>
            /// 0x90 carries a single byte that goes to BmsInstance.InitPACKS and also resets the
            /// selected pack's communication and timeout counters.
            /// </summary>
            public const byte PackRealTime = 0x90;
            /// <summary>
            /// 0x42 and 0x44 form the live-data pair: 0x42 rebuilds the selected pack's cell and
            /// temperature lists and 0x44 applies alarm and balancing flags onto those lists by
            /// position.
            /// </summary>
            public const byte PackSingleAlgin = 0x42;
            public const byte PackAlarm = 0x44;
            /// <summary>
            /// 0xC1, 0xC6 and 0xC2 carry ASCII text fields that AnalyseData strips of NUL and space
            /// characters before storing.
            /// </summary>
            public const byte BoardVBInformation = 0xC1;
            public const byte BoardSVInformation = 0xC6;
            public const byte ReceiveBMSInformation = 0xC2;
            /// <summary>
            /// 0xA1 delivers one stored history record per reply; an empty payload ends the record
            /// read by clearing IsReadBoardRecords.
            /// </summary>
            public const byte BoardRecords = 0xA1;
            public const byte BoardTime = 0xB1;
            /// <summary>
            /// Codes 0xD0 to 0xE7 plus the pairs 0xA8/0xA0, 0xB5/0xB6 and 0xAE/0xAF make up the
            /// parameter transfer. The digit in a name is not always the progress step shown:
            /// ReadStandardset11 (0xE2) and ReadStandardget7 (0xE3) both report step 7/15, while
            /// ReadStandardset7 (0xAE) reports 8/15.
            /// </summary>
            public const byte ReadStandardset1 = 0xD0;
            public const byte ReadStandardget1 = 0xD1;
            public const byte ReadStandardset2 = 0xD2;
            public const byte ReadStandardget2 = 0xD3;
            public const byte ReadStandardset4 = 0xD4;
            public const byte ReadStandardget4 = 0xD5;
            public const byte ReadStandardset3 = 0xD6;
            public const byte ReadStandardget3 = 0xD7;
            public const byte ReadStandardset5 = 0xD8;
            public const byte ReadStandardget5 = 0xD9;
            public const byte ReadStandardset6 = 0xDA;
            public const byte ReadStandardget6 = 0xDB;
            public const byte ReadStandardset9 = 0xDC;
            public const byte ReadStandardget9 = 0xDD;
            public const byte ReadStandardset10 = 0xDE;
            public const byte ReadStandardget10 = 0xDF;
            public const byte ReadStandardset11 = 0xE2;
            public const byte ReadStandardget7 = 0xE3;
            public const byte ReadStandardset8 = 0xE4;
            public const byte ReadStandardget8 = 0xE5;
            public const byte ReadStandardset13 = 0xA8;
            public const byte ReadStandardget13 = 0xA0;
            public const byte ReadStandardset12 = 0xB5;
            public const byte ReadStandardget12 = 0xB6;
            public const byte ReadStandardset7 = 0xAE;
            public const byte ReadStandardget14 = 0xAF;
            public const byte ReadStandardset14 = 0xE0;
            public const byte ReadStandardget15 = 0xE1;
            /// <summary>
            /// ReadStandardget16 (0xE6) carries no parsed values; its branch ends the transfer by
            /// clearing ShowExecuting and ReadStatu.
            /// </summary>
            public const byte ReadStandardget16 = 0xE6;
            /// <summary>
            /// Set-named codes normally only acknowledge a write, but ReadStandardset15 (0xE7) also
            /// carries six temperature values that AnalyseData parses into FormCfg2[6] and
            /// FormCfg2[5].
            /// </summary>
            public const byte ReadStandardset15 = 0xE7;
            /// <summary>
            /// 0xA6 and 0xED fill SystemCfgs entries by assigning their SetValue property and then
            /// raise ShowSuccess without checking num.
            /// </summary>
            public const byte ReadBaseconfigurationinformation = 0xA6;
            public const byte ReadThermalManagementConfiguration = 0xED;
            /// <summary>
            /// 0xEB, 0x60, 0x61 and 0x62 deal with the protocol lists and ProtocolSetting; 0x61 can
            /// only name entries that an earlier 0x60 reply has added.
            /// </summary>
            public const byte ReadConnectFourComCodes = 0xEB;
            public const byte ReadPACKRentalExpirationDate = 0xF2;
            public const byte ReadConncentCommunicationAgreement = 0x60;
            public const byte ReadConcentCommunicationProtocolName = 0x61;
            public const byte ReadConnectionModePAndCCan = 0x62;
            /// <summary>
            /// 0x64, 0x66, 0x67, 0x80 and 0x6B reset the communication counters the way 0x90 does
            /// and report through ShowSuccess, ShowErr or ShowUnSup.
            /// </summary>
            public const byte ReadingSIM800CSoftwareVer = 0x64;
            public const byte ReadingMicrocontrollerSoftwareVer = 0x66;
            public const byte ReadParametersBTWIFI = 0x67;
            public const byte Reading8051FrequencyType = 0x80;
            public const byte ReadingTheCurrentBTConnectionStatus = 0x6B;
            /// <summary>
            /// A 0xFF reply is answered with success only when its payload starts with a fixed
            /// 25-byte sequence; see that branch.
            /// </summary>
            public const byte WrongInstruction = 0xFF;
        }

        // 重写AnalyseData方法，用于分析接收到的数据包
        public override void AnalyseData(RecivePack _rpack)
        {
            // 根据收到的数据包命令进行不同的处理逻辑
            switch (_rpack.cmd)
            {

                // num 9 selects the fault path: the status is restored and a warning notice is
                // shown. Any other num counts as success and raises ShowSuccess for one second.
                // Neither path looks at the payload, so this case also runs when Bytes is null.
                case PackCommandEnum.PackRestart:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show touches UI elements, so it is queued with
                        // CheckBeginInvokeOnUI, which runs the delegate at once when already on
                        // the dispatcher thread and posts it otherwise. The caption comes from
                        // GlobalMaster and the title from ResourceManager.
                        GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning); // 通知用户切换故障
                        });
                    }
                    else
                    {
                        // 还原全局状态
                        GlobalMaster.RestoreStatus();
                        // 启动异步任务，设置成功标志，等待1秒后重置成功标志
                        Task.Factory.StartNew(() =>
                        {
                            // The success pulse runs on a thread-pool task so the one-second
                            // Thread.Sleep does not block the thread delivering replies. The same
                            // true, sleep, false pattern recurs in most branches below, with two
                            // seconds for ShowErr and ShowUnSup.
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Payloads shorter than 20 bytes, or missing, are ignored without restoring the
                // status; longer ones are read whole, not cut at 20.
                case PackCommandEnum.OldProtocol:
                    // 如果数据包包含数据且长度不少于20字节
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus(); // 还原全局状态
                        // Every NUL and space anywhere in the text is dropped, not just trailing
                        // padding: ASCII bytes reading "AB C\0\0" become "ABC".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) // 将数据包内容解析为ASCII格式，去除空字符和空格后赋值给BmsInstance.OldProtocol
                            .Replace("\0", "")
                            .Replace(" ", "");
                    }
                    break;
                // Needs at least one payload byte, which goes to InitPACKS. The communication and
                // TimeOutTimes entries are indexed by SerialConnectViewModel.SelectPack as it
                // stands, while MonitoringData elsewhere uses BmsInstance.SelectPack - 1. Setting
                // Analysed and zeroing both counters marks the pack as answering; this branch does
                // not call RestoreStatus.
                case PackCommandEnum.PackRealTime:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);// 模组均衡
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // 通信计数清零
                        BootStrapper.Resolve<TaskManager>().Analysed = true; // 设置已分析标志
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // TimeOut归零
                    }
                    break;
                // Monitoring data for the selected pack: PACKAnalogs decodes the payload using adr
                // and InfoLen, and only packs[0] is used. The frame is accepted only if the sum of
                // the cell voltages lies within 80% to 120% of the reported pack voltage. A
                // rejected or undecodable frame is logged when SysConfig.Log is on, increments
                // TaskManager.errIndex and leaves the displayed data unchanged.
                case PackCommandEnum.PackSingleAlgin:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        // 从数据包中获取模拟数据
                        PACKAnalog analog = PACKAnalogs(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null result or an empty first pack goes to the else branch, which logs
                        // a length error rather than a voltage error.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double sum = 0; // 总和形式的单体电池电压

                            // CurrentAdr is updated before the voltage check, so it changes even
                            // for frames that are then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // 遍历每个电池的电压
                            foreach (var battery in analog.packs[0].SingleBatteryVoltages)
                            {
                                // 累加每个电池的电压
                                sum += battery;
                            }

                            // 检查计算的总电压是否在模拟数据的范围内
                            if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Example: PackAllVoltage 52000 gives the window 41600 to 62400;
                                // sixteen cells of 3250 sum to 52000 and pass, while a frame whose
                                // cells sum to 30000 lands here.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++; // 错误计数加一
                                // This break leaves the whole switch, so none of the fields below
                                // are written and RestoreStatus is not called for the rejected
                                // frame.
                                break;
                            }
                            // Pack voltage is divided by 1000 and current by 100 before storing,
                            // e.g. 52000 becomes 52 and -1500 becomes -15. The current keeps its
                            // sign, which the 0x44 branch later reads as charging (positive) or
                            // discharging (negative).
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100;
                            // Capacity figures, SOH, SOC and the cycle count are stored as
                            // decoded, without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                            // 如果电池数量大于0
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is cleared and refilled only inside this delegate,
                                // which is queued to the UI thread and may run after AnalyseData
                                // has returned. It reads BmsInstance.SelectPack when it runs, not
                                // when it is queued. The max and min fields below are computed
                                // from the analog array and do not wait for it.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // With cells already listed, the previous Alarm and IsBalanced
                                    // values are snapshotted and copied to the new cells by
                                    // position, but only when the new BatteryNum is not larger
                                    // than the old count; otherwise every cell restarts at 0 and
                                    // false. Example: 16 old cells and 16 new keep their flags, 16
                                    // old and 20 new reset all 20. IsActiveBalanced always
                                    // restarts as false until the next 0x44 frame.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> singleBatteryAlarms
                                            = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> isBalanced
                                            = new ObservableCollection<bool>();
                                        ObservableCollection<bool> isActiveBalanced
                                            = new ObservableCollection<bool>();
                                        //保存之前的报警和均衡状态
                                        foreach (var voltageInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            singleBatteryAlarms.Add(voltageInfo.Alarm);
                                            isBalanced.Add(voltageInfo.IsBalanced);
                                            isActiveBalanced.Add(voltageInfo.IsActiveBalanced);
                                        }
                                        // Clearing before re-adding keeps the list length equal to
                                        // the latest BatteryNum, which the 0x44 branch requires
                                        // before it applies any alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Cells are numbered from 1; SingleBatteryVoltages must
                                        // hold at least BatteryNum entries.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum <= singleBatteryAlarms.Count ? singleBatteryAlarms[i] : 0, //只有单体数量小于或等于报警数量时才搬运之前的报警数据
                                                analog.packs[0].BatteryNum <= isBalanced.Count ? isBalanced[i] : false,
                                                isActiveBalanced: false
                                                ));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, with no earlier cells: each cell is created
                                        // from only its number and voltage, with no alarm or
                                        // balance arguments.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                //重新集合的时候，需要重置最高最低
                                // 找到单体电池电压的最大值、最小值及其索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                // The maximum on the line above and this minimum scan the whole
                                // SingleBatteryVoltages array, not only the first BatteryNum
                                // entries, and are written straight away on the calling thread.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, so ties go to
                                // the lowest cell, and + 1 turns it into the 1-based cell number.
                                // Example: voltages 3300, 3350, 3350 give MaxSingleIndex 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(
                                    analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                // Same rule for the minimum: voltages 3310, 3290, 3290 give
                                // MinSingleIndex 2, and the voltage difference below would be 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(
                                    analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage
                                    ) + 1;
                                // 计算压差
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // 如果温度数量大于0
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // The last two readings are always labelled MOS and ENV, and all
                                // earlier ones are numbered TemperatureHeader 1 to N-2. Example:
                                // TemperatureNum 6 gives four numbered sensors, then MOS, then
                                // ENV; with TemperatureNum 1 the only reading becomes ENV, and
                                // with 2 they become MOS and ENV.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Temperature alarms are carried over per position whenever
                                    // that position existed before, unlike the cells, which carry
                                    // flags only when the new count is not larger. Example: 4 old
                                    // readings and 6 new keep the alarms of the first four and
                                    // give 0 to the last two.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> temperatureAlarms
                                            = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            temperatureAlarms.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // Raw readings are converted by (raw - 2730) * 0.1 and
                                        // rounded to one decimal: raw 2980 gives 25.0 and raw 2700
                                        // gives -3.0.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // 添加普通温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temperatureAlarms.Count() ? temperatureAlarms[i] : 0 //只有报警数量大于当前数量，才搬运之前的温度报警信息
                                                    ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                // 添加MOS温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temperatureAlarms.Count() ? temperatureAlarms[i] : 0 //只有报警数量大于当前数量，才搬运之前的温度报警信息
                                                    ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                // 添加ENV温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < temperatureAlarms.Count() ? temperatureAlarms[i] : 0 //只有报警数量大于当前数量，才搬运之前的温度报警信息
                                                    ));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill with no earlier readings: same labels and
                                        // conversion as above, but no alarm argument is passed.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // 添加普通温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                    ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                // 添加MOS温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                    ));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                // 添加ENV温度数据
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)
                                                    ));
                                            }
                                        }
                                    }
                                });
                            }

                            // Reached only for accepted frames: the selected pack's entry is
                            // published as CurrentMonitoringData and the global status restored.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // 还原全局状态
                            GlobalMaster.RestoreStatus();
                            // This break exits the switch directly; the outer break further down
                            // is reached only when Bytes is null.
                            break;
                        }
                        else
                        {
                            // Failure path for an undecodable frame: logged only when
                            // SysConfig.Log is true, counted in errIndex, and nothing else
                            // changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++; // 错误计数加一
                            break;
                        }
                    }
                    break;
                // Alarm and state frame for the selected pack. PACKAlarms is built with the fixed
                // last argument 32, and any exception while parsing or applying it ends in the
                // catch block, which logs and counts it like a rejected 0x42 frame. Per-cell and
                // per-sensor flags are applied only when their counts match the collections that
                // the last 0x42 frame built.
                case PackCommandEnum.PackAlarm:


                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // 从数据包中获取报警信息
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen, 32);
                            // 如果报警信息为空或第一个报警包的值为空
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                // Only packs[0] is used; when it is missing the frame is logged,
                                // counted in errIndex and dropped.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++; // 错误计数加一
                                break;
                            }
                            // VAlarm takes the pack voltage from this frame, separately from the
                            // AllVoltage value stored by 0x42.
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage; // 系统总电压

                            // The four passive and the four active equalisation bytes are each
                            // turned into one bool array by BalancedStatus2Array; the loop below
                            // indexes both arrays by cell, so they need at least as many entries
                            // as there are cells.
                            bool[] balanced = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2, alarms.packs[0].EqualisationStates3, alarms.packs[0].EqualisationStates4 }); // 获取被动均衡状态数组
                            bool[] activeBalanced = BalancedStatus2Array(new byte[] { alarms.packs[0].ActiveEqualisationStates1, alarms.packs[0].ActiveEqualisationStates2, alarms.packs[0].ActiveEqualisationStates3, alarms.packs[0].ActiveEqualisationStates4 }); // 获取主动均衡状态数组
                            // 如果报警数组不为空且单体电池报警数量与报警数量匹配
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                // 遍历所有单体电池报警信息，更新监测数据中的单体电池报警信息
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    // Alarms and both balance flags are written only when the
                                    // alarm array has exactly as many entries as SingleBatteries.
                                    // A mismatch, for instance a 0x44 frame arriving before the
                                    // cells were listed by 0x42, leaves all cells untouched and is
                                    // not counted as an error.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = activeBalanced[i];
                                }
                            }
                            // 更新温度报警信息
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    // Same count rule for temperatures: TemperatureAlarms must
                                    // match the Temperatures list built by 0x42, including its MOS
                                    // and ENV entries.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit tests: ProtectStates2 bit 0x80 sets FullyCharge; ProtectStates3
                            // bit 0x01 is BTStatus and 0x02 is WIFIStatus.
                            BmsInstance.PackStates.FullyCharge = ((alarms.packs[0].ProtectStates2 & 0X80) == 0X80); // 是否充满电
                            BmsInstance.PackStates.BTStatus = ((alarms.packs[0].ProtectStates3 & 0x01) == 0x01); // 蓝牙状态
                            BmsInstance.PackStates.WIFIStatus = ((alarms.packs[0].ProtectStates3 & 0x02) == 0x02); // WIFI状态
                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin and 0x01 Limit. Example: 0x86 sets charge MOS,
                            // discharge MOS and heater and clears the other two.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0X02) == 0X02); // 充电MOS状态
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0X04) == 0X04); // 放电MOS状态
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0X80) == 0X80); // 加热器是否启用
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20; // 交流电是否存在
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01; // 限流状态
                            // ControlStates bits used in this block: 0x40 system lock, 0x20 LED
                            // alarm, 0x10 limit, 0x08 the default system-available setting and
                            // 0x01 beep.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40); // 系统上锁状态
                            // These two come from the SelectCurrent stored by the last accepted
                            // 0x42 frame, not from this frame; a current of exactly 0 makes both
                            // false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0; // 正常充电电流状态
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0; // 正常放电电流状态
                                                                                                                                                    // 修改正负，此项为1 不报警，0的时候需要报警
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0X20) == 0X20)); // 红灯报警状态
                            // The LED alarm line above and this one are inverted, so a set bit
                            // turns the feature off: ControlStates 0x30 disables both, while the
                            // beep bit 0x01 below is taken as is.
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0X10) == 0X10)); // 限充限放状态
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01); // 蜂鸣器报警状态

                            // Fault, protection and warning texts are stored in the per-pack
                            // arrays at SelectPack - 1 and then copied into the Current properties
                            // that follow.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2, alarms.packs[0].ErrStates3); // 获取故障状态信息
                            // GetProtectStr receives four arguments here, including
                            // ProtectStates3, but only three in the history-record branch below.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3); // 获取保护状态信息
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2); // 获取报警状态信息

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1]; // 当前故障状态信息
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1]; // 当前保护状态信息
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1]; // 当前报警状态信息

                            // 如果默认状态为真
                            if (DefaultStatus)
                            {
                                // Runs only while DefaultStatus is true and then clears it, so
                                // only the first alarm frame after DefaultStatus is set writes the
                                // system config "0x99_0809". Its BValue is the inverse of
                                // ControlStates bit 0x08.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08); // 系统可用状态
                                DefaultStatus = false; // 关闭默认状态
                            }

                            // 还原全局状态
                            GlobalMaster.RestoreStatus();
                            // Successful application ends with RestoreStatus and leaves the
                            // switch; an exception skips RestoreStatus.
                            break;
                        }
                        catch (Exception ex)
                        {  //有问题就丢了
                            // The log line includes the exception text; errIndex is incremented
                            // whether or not logging is on.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++; // 错误计数加一
                            break;
                        }
                    }
                    break;
                // At most the first 20 payload bytes are read, so a 12-byte payload is read whole
                // and anything past byte 20 is ignored; NULs and spaces are removed before the
                // text becomes SoftWareVersion.
                case PackCommandEnum.BoardVBInformation:

                    if (_rpack.Bytes != null) // 如果数据包中有字节数组
                    {
                        GlobalMaster.RestoreStatus();
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)) // 将前20个字节转换为ASCII编码的字符串
                            .Replace("\0", "") // 去除空字符和空格
                            .Replace(" ", "");
                        BmsInstance.SoftWareVersion = version; // 设置软件版本
                    }
                    break;
                // The payload is split so that its last 10 bytes are the hardware version and
                // everything before them the MCU version. Example: 30 bytes give bytes 0 to 19 for
                // PACESoftWareVersion and 20 to 29 for HardwareVersion; with 8 bytes the MCU text
                // is empty and all 8 go to the hardware version.
                case PackCommandEnum.BoardSVInformation:

                    if (_rpack.Bytes != null) // 如果数据包中有字节数组
                    {
                        GlobalMaster.RestoreStatus();

                        // Math.Max keeps the MCU length at 0 when the payload is shorter than 10
                        // bytes.
                        int mcuVersionLength = Math.Max(_rpack.Bytes.Length - 10, 0);

                        // 提取除最后10个字节外的MCU版本并解析为ASCII编码的字符串
                        string mcuVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, mcuVersionLength)
                            .Replace("\0", "") // 去除空字符和空格
                            .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = mcuVersion;

                        // 提取board的最后10个字节并解析为ASCII编码的字符串
                        string boardVersion = GetAsciiString(_rpack.Bytes, mcuVersionLength, 10) // 将后10个字节转换为ASCII编码的字符串
                            .Replace("\0", "") // 去除空字符和空格
                            .Replace(" ", "");
                        // The board text came from GetAsciiString, which clamps the 10-byte read
                        // to what remains and returns an empty string for an empty payload.
                        BmsInstance.HardwareVersion = boardVersion;
                    }
                    break;
                // The usable length is the smaller of InfoLen / 2 and the payload length. The
                // first 20 characters become BMSInfo, and characters from index 20 on become
                // PACKInfo, which is replaced only when that length exceeds 20, so a short reply
                // leaves the previous PACKInfo in place. Example: InfoLen 80 with 40 bytes gives
                // 20 characters to each.
                case PackCommandEnum.ReceiveBMSInformation:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        int length = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length); // 计算数据长度

                        byte[] bmsInfoBytes = new byte[20]; // 创建长度为20的字节数组
                        bool hasPackInfo = false;
                        int packInfoLength = Math.Max(length - 20, 0);
                        byte[] packInfoBytes = new byte[packInfoLength]; // 创建长度为packInfoLength的字节数组

                        string bmsInfo = String.Empty;
                        string packInfo = String.Empty;
                        // Each iteration decodes the whole payload as ASCII and takes one
                        // character. ASCII decoding yields one character per byte and i stays
                        // below a length no larger than the payload, so Substring never runs past
                        // the end.
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // 累加字符到 bmsInfo
                                bmsInfo += Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    // 累加字符到 packInfo
                                    packInfo += Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                }
                            }
                        }
                        // NULs and spaces are stripped after the loop, so padding inside either
                        // field disappears as well.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", ""); // 去除空字符和空格
                        if (hasPackInfo == true)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", ""); // 去除空字符和空格
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;

                    }
                    break;
                // One stored record per reply, appended to BoardData. Layout, read in order: six
                // date-time bytes, a cell count with that many 16-bit big-endian voltages, a
                // sensor count with that many 16-bit temperatures, a signed 16-bit current, a
                // 32-bit total voltage, 16-bit remaining and full capacity, five status bytes,
                // then optional tail bytes. A null or empty payload, or any exception while
                // reading, clears IsReadBoardRecords.
                case PackCommandEnum.BoardRecords:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload is the end-of-records reply; RestoreStatus has already
                        // run.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        // A truncated record throws IndexOutOfRangeException inside this try; the
                        // catch treats it like the end of the data and stops the read without
                        // adding a row.
                        try
                        {
                            SinglePackData data = new SinglePackData();
                            // PackNo is always 1 for records from this branch.
                            data.PackNo = 1; // 模块号

                            int i = 0;
                            // 解析日期时间
                            string dataTime = string.Empty;
                            // The year is stored as an offset from 2000, and the parts are joined
                            // without zero padding, so a month byte of 3 appears as "3", unlike
                            // the padded BMSTime text built by the 0xB1 branch.
                            dataTime += _rpack.Bytes[i++] + 2000;
                            dataTime += "-";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += "-";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += " ";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += ":";
                            dataTime += _rpack.Bytes[i++];
                            dataTime += ":";
                            dataTime += _rpack.Bytes[i++];
                            data.DataTime = dataTime;

                            // Index is one more than the current BoardData count, giving a 1-based
                            // sequence number.
                            data.Index = BmsInstance.BoardData.Count() + 1; // 序号



                            // 解析单体BMS电压
                            var cellCount = _rpack.Bytes[i++];
                            {
                                // cellCount is a single byte, so a record holds at most 255
                                // voltages, each taking two bytes.
                                for (int index = 0; index < cellCount; index++)
                                {
                                    // C# evaluates operands left to right, so the first i++ reads
                                    // the high byte: 0x0C, 0xB2 gives 12 * 256 + 178 = 3250.
                                    var voltage = (double)(((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]));
                                    data.SingleBMSVoltages.Add(voltage);
                                }
                            }

                            // 解析温度
                            var temperatureCount = _rpack.Bytes[i++];
                            {
                                for (int index = 0; index < temperatureCount; index++)
                                {
                                    // Temperatures use (raw - 2730) / 10.0: bytes 0x0B, 0xA4 give
                                    // 2980 and then 25.0.
                                    var temperature = (((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) - 2730) / 10.0;
                                    data.Temperatures.Add(temperature);
                                }
                            }

                            // 解析电流
                            data.Current = ((short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) / 100.0;

                            // 解析总电压
                            data.TotalVoltage = ((_rpack.Bytes[i++] << 24) + (_rpack.Bytes[i++] << 16) + (_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) / 1000.0;

                            // 解析剩余容量
                            data.RemainingCapacity = ((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10; // Ah

                            // 解析满容量
                            data.FullCapacity = ((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10; // Ah

                            //计算SOC
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            // The current above is read as a signed short over 100, so 0xFF, 0x9C
                            // gives -100 and then -1.00; the 32-bit total voltage is divided by
                            // 1000 and both capacities multiplied by 10. SOC is remaining over
                            // full times 100, rounded to a whole number and clamped to 0..100 by
                            // these two checks.
                            if (soc > 100) { soc = 100; }
                            if (soc < 0) { soc = 0; }
                            data.SOC = soc;

                            //报警状态
                            byte protectStates1 = _rpack.Bytes[i++];
                            // Together with protectStates1 above, these five status bytes are read
                            // unconditionally, so a record that ends before them goes to the
                            // catch.
                            byte protectStates2 = _rpack.Bytes[i++];
                            byte faultStates1 = _rpack.Bytes[i++];
                            byte alarmStates1 = _rpack.Bytes[i++];
                            byte alarmStates2 = _rpack.Bytes[i++];
                            // The tail fields default to 0 so that a shorter record still produces
                            // fault, protection and reason texts; each is read only if a byte
                            // remains.
                            byte instructionStates = 0;
                            byte faultStates2 = 0;
                            byte faultStates3 = 0;
                            byte recordReason1 = 0;
                            byte recordReason2 = 0;
                            // Count() >= i + 1 means index i exists: with 40 bytes and i at 39 one
                            // more byte is read, with i at 40 the field stays 0.
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                //额外读取1个字节
                                instructionStates = _rpack.Bytes[i++];
                            }
                            {
                                //跳过2个字节
                                i++;
                                // The two bytes after instructionStates are skipped without a
                                // length check, even when instructionStates itself was absent; if
                                // this moves i past the end, the checks below all fail and the
                                // remaining fields stay 0.
                                i++;
                            }
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                faultStates2 = _rpack.Bytes[i++];
                            }
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                faultStates3 = _rpack.Bytes[i++];
                            }
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                recordReason1 = _rpack.Bytes[i++];
                            }
                            if (_rpack.Bytes.Count() >= (i + 1))
                            {
                                recordReason2 = _rpack.Bytes[i++];
                            }
                            //更新最高最低串信息
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            // Max and Min run over this record's voltages only; the voltage
                            // difference is their gap, e.g. 3350 and 3290 give 60.
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            // 计算串间压差
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            //故障字符串
                            data.ErrMsg = GetFaultStr(faultStates1, faultStates2, faultStates3);
                            //保护字符串
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
                            //报警状态
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                            //告警记录原因
                            data.RecordReason = GetStatusStr(recordReason1, recordReason2);

                            // Column generation is requested only while isGenedSaveRecordsCloumn
                            // is false; the message carries this record's cell and temperature
                            // counts under the token "GenBoardColumn", and this branch does not
                            // set the flag itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                //停止读取之后重新读取，需要更新动态列
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The row is added on the UI thread, followed by an empty message
                            // under the token "ScrollLast1" for listeners registered on it.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(new object(), "ScrollLast1"); // 让视图恢复滚动条到底部
                            });



                        }
                        catch (Exception)
                        {
                            // Any parse failure stops reading: the flag is cleared and the record
                            // is dropped.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    else
                    {
                        // A null payload also stops the record read; here RestoreStatus is not
                        // called.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                // Six bytes give year (offset from 2000), month, day, hour, minute and second,
                // each padded to two digits with D2; the text goes to BMSTime and ShowSuccess is
                // pulsed. num is not checked.
                case PackCommandEnum.BoardTime:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        string bmsTime = string.Empty;
                        bmsTime += _rpack.Bytes[0] + 2000;
                        bmsTime += "-";
                        bmsTime += _rpack.Bytes[1].ToString("D2");
                        bmsTime += "-";
                        bmsTime += _rpack.Bytes[2].ToString("D2");
                        bmsTime += " ";
                        bmsTime += _rpack.Bytes[3].ToString("D2");
                        bmsTime += ":";
                        bmsTime += _rpack.Bytes[4].ToString("D2");
                        bmsTime += ":";
                        bmsTime += _rpack.Bytes[5].ToString("D2");

                        BmsInstance.BMSTime = bmsTime; // 设置BMS时间

                        // 启动异步任务，设置成功标志，等待1秒后重置成功标志
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Acknowledgement of the first parameter write. A non-zero num clears
                // ShowExecuting and shows ShowErr for two seconds, but ReadStatu is still set to
                // "Writing(1/15)"; the other write acknowledgements below behave the same way with
                // their own step numbers.
                case PackCommandEnum.ReadStandardset1:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // First read-back block, into FormCfg1[0]: an enable byte, three unsigned 16-bit
                // big-endian values divided by 1000 and shown with three decimals, and a delay
                // byte multiplied by 100. The values are parsed even when num signals an error, so
                // the payload must still hold these 8 bytes.
                case PackCommandEnum.ReadStandardget1:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        int offset = 0;
                        // Any non-zero byte enables the entry.
                        BmsInstance.FormCfg1[0].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Example: 0x0E, 0x10 is 3600 and is shown as "3.600"; the ushort cast
                        // keeps 0xFF, 0xFF at 65535, shown as "65.535".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));

                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));

                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));

                        var delay = _rpack.Bytes[offset++];
                        // The delay byte is scaled by 100: 5 gives "500", and the largest byte,
                        // 255, gives "25500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2; same handling as step 1.
                case PackCommandEnum.ReadStandardset2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Same 8-byte layout as step 1, written into FormCfg1[1].
                case PackCommandEnum.ReadStandardget2:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));

                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));

                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));

                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 4.
                case PackCommandEnum.ReadStandardset4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 4 widens the three thresholds to 32-bit big-endian values, so the payload
                // is 1 + 12 + 1 = 14 bytes. Example: 0x00, 0x00, 0xEA, 0x60 is 60000 and shows as
                // "60.000". The shifts are done in int, so a first byte of 0x80 or more yields a
                // negative number.
                case PackCommandEnum.ReadStandardget4:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var warning = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));


                        var protect = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));

                        var recovery = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));


                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 3.
                case PackCommandEnum.ReadStandardset3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 3 uses the same 14-byte 32-bit layout as step 4 but fills FormCfg1[3],
                // while step 4 fills FormCfg1[2].
                case PackCommandEnum.ReadStandardget3:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (_rpack.Bytes[offset++] != 0);
                        var warning = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];

                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warning / 1000, 3).ToString("F3"));

                        var protect = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000, 3).ToString("F3"));

                        var recovery = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000, 3).ToString("F3"));

                        var delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                // Write acknowledgement for step 5.
                case PackCommandEnum.ReadStandardset5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 5 fills BmsCfgs[0]: the enable byte, two unsigned 16-bit values passed to
                // SetValue without scaling, and a delay byte times 100. Example: 0x00, 0x64 gives
                // 100, and a delay byte of 3 gives 300.
                case PackCommandEnum.ReadStandardget5:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        int offset = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = (_rpack.Bytes[offset++] != 0);
                        // 提取数据
                        ushort warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]); // 继电器切换压差
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);

                        ushort protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]); // 单体放电过压释放压差
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);

                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100); // 收弱电Vdelta状态持续时间
                    }
                    break;
                // Write acknowledgement for step 6.
                case PackCommandEnum.ReadStandardset6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 6 fills BmsCfgs[2]: the two 16-bit values are read as signed and stored as
                // magnitudes, so 0xFF, 0x38 (-200) and 0x00, 0xC8 (200) both become 200, while
                // Math.Abs on -32768 (0x80, 0x00) throws OverflowException. The delay byte is
                // multiplied by 100.
                case PackCommandEnum.ReadStandardget6:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        int offset = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (_rpack.Bytes[offset++] != 0);
                        // 提取数据
                        short warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]); // 充电电流门限1
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));

                        short protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]); // 充电电流门限2
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));

                        byte delay = _rpack.Bytes[offset++]; // 收弱电气状态持续时间
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement for step 9.
                case PackCommandEnum.ReadStandardset9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 9 reads an enable byte and six unsigned 16-bit temperatures: the first
                // three go to FormCfg2[0] and the next three to FormCfg2[2]. Each raw value is
                // divided by 10, rounded to two decimals, reduced by 273 and shown with two
                // decimals: 0x0C, 0x1C is 3100, then 310.0, then "37.00".
                case PackCommandEnum.ReadStandardget9:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)chargeWarning / 10, 2) - 273).ToString("F2"));

                        var chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)chargeProtect / 10, 2) - 273).ToString("F2"));

                        var chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)chargeRecovery / 10, 2) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own in this payload; it copies the
                        // one just read for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable; // 同默认4参数启用状态

                        var dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)dischargeWarning / 10, 2) - 273).ToString("F2"));
                        var dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)dischargeProtect / 10, 2) - 273).ToString("F2"));

                        var dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)dischargeRecovery / 10, 2) - 273).ToString("F2"));

                    }
                    break;
                // Write acknowledgement for step 10.
                case PackCommandEnum.ReadStandardset10:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 10 has the same 13-byte temperature layout as step 9 and fills FormCfg2[1]
                // and FormCfg2[3], the latter again taking the former's enable flag. Example: raw
                // 2500 gives 250.0 - 273, shown as "-23.00".
                case PackCommandEnum.ReadStandardget10:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)chargeWarning / 10, 2) - 273).ToString("F2"));

                        var chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)chargeProtect / 10, 2) - 273).ToString("F2"));

                        var chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)chargeRecovery / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable; // 同默认4参数启用状态

                        var dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)dischargeWarning / 10, 2) - 273).ToString("F2"));
                        var dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)dischargeProtect / 10, 2) - 273).ToString("F2"));

                        var dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)dischargeRecovery / 10, 2) - 273).ToString("F2"));

                    }
                    break;
                // Acknowledgement for code 0xE2, reported as step 7.
                case PackCommandEnum.ReadStandardset11:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 7 has no enable byte: a signed 16-bit value is stored as its magnitude in
                // BmsCfgs[2].Configs[3], then a delay byte multiplied by 25 goes into Configs[4],
                // e.g. 8 gives 200.
                case PackCommandEnum.ReadStandardget7:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        int offset = 0;
                        // 提取数据
                        short protect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]); // 放电电流限值
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));

                        byte delay2 = _rpack.Bytes[offset++]; // 放电电流限值持续时间

                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay2 * 25);
                    }
                    break;
                // Acknowledgement for code 0xE4, reported as step 11.
                case PackCommandEnum.ReadStandardset8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 11 reads only the first payload byte and stores it times 25 in
                // BmsCfgs[2].Configs[5], e.g. 4 gives 100.
                case PackCommandEnum.ReadStandardget8:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";


                        // 提取数据
                        byte shortCircuitDelay = _rpack.Bytes[0];
                        // One byte in 25 ms units.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                // Acknowledgement for code 0xA8, reported as step 13.
                case PackCommandEnum.ReadStandardset13:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 13 reads two unsigned 16-bit values: the first is divided by 1000.0 into
                // BmsCfgs[3].Configs[2] (3000 gives 3.0), and the second is stored unscaled in
                // Configs[3].
                case PackCommandEnum.ReadStandardget13:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        int offset = 0;

                        // 提取数据
                        ushort sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);

                        ushort sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);

                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                // Acknowledgement for code 0xB5, reported as step 12.
                case PackCommandEnum.ReadStandardset12:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 12 fills the first two entries of BmsCfgs[3] the same way step 13 fills the
                // next two: the first value over 1000 (3450 gives 3.45), the second unscaled.
                case PackCommandEnum.ReadStandardget12:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        int offset = 0;

                        // 提取数据
                        ushort balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceVoltage / 1000);

                        ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                // Acknowledgement for code 0xAE, reported as step 8.
                case PackCommandEnum.ReadStandardset7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 8 fills BmsCfgs[1]: a 32-bit big-endian value over 1000, a 16-bit value
                // stored unscaled, and one byte stored as is, 7 bytes in all. Example: 0x00, 0x00,
                // 0xC3, 0x50 is 50000, stored as 50.
                case PackCommandEnum.ReadStandardget14:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        int offset = 0;

                        var cutOffVoltage = (_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)cutOffVoltage / 1000);

                        var cutOffCurrent = (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue((double)cutOffCurrent);

                        var lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                // Acknowledgement for code 0xE0, reported as step 14.
                case PackCommandEnum.ReadStandardset14:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Step 14 fills FormCfg2[4] from an enable byte and three 16-bit temperatures,
                // using the same divide-by-10, minus-273 conversion as step 9.
                case PackCommandEnum.ReadStandardget15:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        int offset = 0;

                        // 提取数据
                        BmsInstance.FormCfg2[4].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warning / 10, 2) - 273).ToString("F2"));

                        var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10, 2) - 273).ToString("F2"));

                        var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recovery / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final reply of the transfer: ShowExecuting is cleared at once and ReadStatu
                // emptied whatever num says; a non-zero num still shows ShowErr for two seconds.
                case PackCommandEnum.ReadStandardget16:// 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，关闭执行状态，显示错误2秒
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
                // Code 0xE7 ends the transfer like 0xE6 and also carries data: an enable byte and
                // six 16-bit temperatures, the first three into FormCfg2[6] and the last three
                // into FormCfg2[5], which copies FormCfg2[6]'s enable flag. ShowExecuting is
                // already false here, so the error task only toggles ShowErr.
                case PackCommandEnum.ReadStandardset15:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        // 返回异常则提示错误
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，显示错误2秒
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        // ReadStatu is emptied before parsing, so the progress text is gone even
                        // if the payload turns out too short for the values below.
                        int offset = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (_rpack.Bytes[offset++] != 0);

                        var highWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)highWarning / 10, 2) - 273).ToString("F2"));

                        var highProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)highProtect / 10, 2) - 273).ToString("F2"));

                        var highRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)highRecovery / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable; // 同默认4参数启用状态

                        var lowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)lowWarning / 10, 2) - 273).ToString("F2"));

                        var lowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)lowProtect / 10, 2) - 273).ToString("F2"));

                        var lowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)lowRecovery / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three unsigned 16-bit values, each multiplied by 10, go to
                // SystemCfgs[5].Configs[0..2] through the SetValue property; e.g. 0x01, 0x2C is
                // 300 and is stored as 3000. num is not checked, so ShowSuccess is pulsed whenever
                // the payload is present.
                case PackCommandEnum.ReadBaseconfigurationinformation:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        // SOC停电保存定时器（工作小时）
                        var remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (remainingCapacity) * 10;

                        var fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (fullCapacity) * 10;

                        var designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (designCapacity) * 10;

                        // 启动异步任务，设置成功标志，等待1秒后重置成功标志
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One unsigned 16-bit value is stored unscaled in SystemCfgs[3].Configs[0], then
                // ShowSuccess is pulsed; num is not checked.
                case PackCommandEnum.ReadThermalManagementConfiguration:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        var startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (startUpCurrent);

                        // 启动异步任务，设置成功标志，等待1秒后重置成功标志
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Bytes 02 05 01 set CanProtocol 2, RS485Protocol 5 and Mode 1; the values are
                // used as they arrive, without looking them up in the protocol lists.
                case PackCommandEnum.ReadConnectFourComCodes:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        // 长度为3返回已连接到PC的通信协议
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++]; // 索引到CAN通信协议
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++]; // 索引到RS485通信协议
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++]; // 索引到通信模式
                        }
                        else // 长度不为3都认为异常
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1; // 索引到CAN通信协议
                            BmsInstance.ProtocolSetting.RS485Protocol = -1; // 索引到RS485通信协议
                            BmsInstance.ProtocolSetting.Mode = -1; // 索引到通信模式
                        }
                    }
                    break;

                // The payload holds two six-byte time stamps, start then end, each year counted
                // from 2000. They are formatted day/month/year without zero padding, which is the
                // layout the "d/M/yyyy H:m:s" pattern below parses back. At least 12 bytes are
                // needed.
                case PackCommandEnum.ReadPACKRentalExpirationDate:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus(); // 还原全局状态
                        byte[] buf = _rpack.Bytes; // 获取数据包中的字节数组
                        int i_ = 0;
                        int year1 = buf[i_++] + 2000;
                        int month1 = buf[i_++];
                        int day1 = buf[i_++];
                        int hour1 = buf[i_++];
                        int minutes1 = buf[i_++];
                        int seconds1 = buf[i_++];
                        int year2 = buf[i_++] + 2000;
                        int month2 = buf[i_++];
                        int day2 = buf[i_++];
                        int hour2 = buf[i_++];
                        int minutes2 = buf[i_++];
                        int seconds2 = buf[i_];
                        BmsInstance.RentalDateStart = $"{day1}/{month1}/{year1} {hour1}:{minutes1}:{seconds1}";
                        BmsInstance.RentalDateEnd = $"{day2}/{month2}/{year2} {hour2}:{minutes2}:{seconds2}";
                        // The expiry check runs once per IsCheckRental request, since the flag is
                        // cleared afterwards. A stored value that is not a valid date, such as
                        // month 0, makes ParseExact throw a FormatException before the flag is
                        // cleared.
                        if (BmsInstance.IsCheckRental)
                        {
                            // 租用过期检查
                            TimeSpan timeSpan = DateTime.ParseExact(BmsInstance.RentalDateEnd, "d/M/yyyy H:m:s", CultureInfo.InvariantCulture) - DateTime.Now;
                            // An end time at most three days ahead, or already past, which gives a
                            // negative span, shows the notice; an end time 50 hours ahead
                            // qualifies, one 4 days ahead does not.
                            if (timeSpan <= TimeSpan.FromDays(3))
                            {
                                // 租用快过期则提示
                                Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, MessageBoxIcon.Question);
                            }
                            BmsInstance.IsCheckRental = false;
                        }

                    }
                    break;

                // Reply layout: CAN count, that many protocol numbers, RS485 count, that many
                // numbers. Example: 02 01 05 01 03 adds CAN protocols 1 and 5 and RS485 protocol
                // 3. Entries are appended to the existing lists, and the stored counts are the
                // declared ones even if fewer numbers were present.
                case PackCommandEnum.ReadConncentCommunicationAgreement:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus(); // 还原全局状态
                        int offset = 0;
                        // 读取CAN通信协议号
                        var canCount = _rpack.Bytes[offset++];
                        BmsInstance.CANProtocolNumber = canCount;
                        // The loop also stops at the end of the payload, so a count larger than
                        // the entries present adds only those present, and a missing RS485 count
                        // reads as 0.
                        for (int i = 0; i < canCount && offset < _rpack.Bytes.Length; i++)
                        {
                            // 加入到协议列表
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        // 读取RS485通信协议号
                        var rs485Count = offset < _rpack.Bytes.Length ? _rpack.Bytes[offset++] : (byte)0;
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count && offset < _rpack.Bytes.Length; i++)
                        {
                            // 加入到协议列表
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                    }
                    break;

                // Fills in names for protocols already listed by the 0x60 reply. PACKCOMMAND[1]
                // equal to 1 selects the RS485 list and anything else the CAN list, and the
                // reply's count must equal PACKCOMMAND[2] or the reply is ignored. Each entry is a
                // protocol number followed by a name ended by a 0 byte or the end of the payload.
                case PackCommandEnum.ReadConcentCommunicationProtocolName:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus(); // 还原全局状态
                        int offset = 0;
                        var nameCount = _rpack.Bytes[offset++];//读取对应协议号
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0; // 根据发出去的数据包命令判断协议名解析方式
                        // For example, a request with PACKCOMMAND[2] of 3 accepts only replies
                        // whose first byte is 3.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            // 判断当前发的是CAN还是RS485
                            var ProtocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount && offset < _rpack.Bytes.Length; i++)
                            {
                                var protocolNumber = _rpack.Bytes[offset++];
                                // 读取协议名
                                var protocolName = "";
                                if (isAscii)
                                {
                                    // ASCII模式需循环读到末尾或00
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        // ASCII names are built one character at a time until a 0
                                        // byte or the end of the payload.
                                        var ch = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                        if (ch == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += ch;
                                    }
                                }
                                else
                                {
                                    // 读取GB2312/UTF-8编码协议名
                                    List<byte> nameBytes = new List<byte>();
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        var ch = _rpack.Bytes[offset++];
                                        if (ch == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(ch);
                                    }
                                    // Only the first name byte decides the encoding: its hex text
                                    // starts with "E" exactly when it lies in 0xE0 to 0xEF, so
                                    // 0xE5 selects UTF-8 and 0xC4 selects GB2312. An empty name
                                    // gives an empty hex string and goes to GB2312, which decodes
                                    // it to an empty name.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))//UTF-8的汉字都以E开头
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names for protocol numbers not in the chosen list are dropped,
                                // so the 0x60 reply must have been handled first.
                                var protocolItem = ProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber); // 匹配对应协议号
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;

                // Exactly two bytes, a CAN and an RS485 protocol number, are turned into positions
                // in CANProtocolList and RS485ProtocolList; a number not found leaves the previous
                // ProtocolSetting value untouched. Mode is set to -2 in both outcomes, and any
                // other length sets both positions to -1. Example: with CAN serials 1, 5, 7
                // listed, CAN number 5 gives CanProtocol 1.
                case PackCommandEnum.ReadConnectionModePAndCCan:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus(); // 还原全局状态
                        int offset = 0;
                        // 长度为2返回已连接到PC的通信协议
                        if (_rpack.Bytes.Length == 2)
                        {
                            // 读取CAN协议号
                            var protocolNumber = _rpack.Bytes[offset++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == protocolNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            // 读取RS485协议号
                            protocolNumber = _rpack.Bytes[offset++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == protocolNumber)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2; // 恒为-2
                        }
                        else // 长度不为2都认为异常
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1; // 索引到CAN通信协议
                            BmsInstance.ProtocolSetting.RS485Protocol = -1; // 索引到RS485通信协议
                            BmsInstance.ProtocolSetting.Mode = -2; // 恒为-2
                        }
                    }
                    break;

                // Network module status. Counters are reset as for 0x90 and RestoreStatus is not
                // called. With num 0, a first byte of 1 starts the record, 0 means unsupported and
                // anything else is an error. The record holds a state byte, six IMEI bytes,
                // length-prefixed BID and IMSI strings, one RSSI byte, a length-prefixed ICCID and
                // a length-prefixed version, filling SystemCfgs[8].Configs[0] to [6].
                case PackCommandEnum.ReadingSIM800CSoftwareVer:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // 通信计数清零
                        BootStrapper.Resolve<TaskManager>().Analysed = true; // 设置已分析标志
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int offset = 0;
                            if (_rpack.Bytes[offset++] == 1)
                            {
                                byte state = _rpack.Bytes[offset++];
                                // State codes 0 to 4 map to resource texts; any other value shows
                                // the literal "Unknown".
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

                                // 提取IMEI
                                byte[] extractedIMEIBytes = new byte[6];
                                // The copy is clamped to the bytes that remain and the new buffer
                                // starts zeroed, so a short payload yields trailing "00" pairs;
                                // bytes 01 23 45 67 89 AB become "0123456789AB".
                                Array.Copy(_rpack.Bytes, offset, extractedIMEIBytes, 0, Math.Max(0, Math.Min(6, _rpack.Bytes.Length - offset)));
                                string imeiResult = BitConverter.ToString(extractedIMEIBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = imeiResult;
                                // offset moves on by six even when fewer bytes were copied; the
                                // later reads check it against the payload length.
                                offset += 6;

                                // 提取BID
                                byte bidLength = offset < _rpack.Bytes.Length ? _rpack.Bytes[offset++] : (byte)0;
                                // Each length prefix is read only if a byte remains, otherwise 0,
                                // and GetAsciiString returns an empty string for a zero length or
                                // an offset past the end, so a truncated reply leaves later fields
                                // empty instead of throwing.
                                string bidResult = GetAsciiString(_rpack.Bytes, offset, bidLength)
                                               .Replace("\0", "") // 去除空字符
                                               .Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = bidResult;
                                offset += bidLength;
                                // 提取imsi
                                byte imsiLength = offset < _rpack.Bytes.Length ? _rpack.Bytes[offset++] : (byte)0;
                                var imsiResult = GetAsciiString(_rpack.Bytes, offset, imsiLength)
                                               .Replace("\0", "") // 去除空字符
                                               .Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = imsiResult;
                                offset += imsiLength;
                                // RSSI is a single byte shown as its decimal value.
                                byte rssi = offset < _rpack.Bytes.Length ? _rpack.Bytes[offset++] : (byte)0;
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
                                // 提取iccid
                                byte iccidLength = offset < _rpack.Bytes.Length ? _rpack.Bytes[offset++] : (byte)0;
                                string iccidResult = GetAsciiString(_rpack.Bytes, offset, iccidLength) // 转换为ASCII编码的字符串
                                        .Replace("\0", "") // 去除空字符
                                        .Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = iccidResult;
                                offset += iccidLength;
                                // 提取软件版本
                                byte versionLength = offset < _rpack.Bytes.Length ? _rpack.Bytes[offset++] : (byte)0;
                                var verIOT = GetAsciiString(_rpack.Bytes, offset, versionLength) // 转换为ASCII编码的字符串
                                               .Replace("\0", "") // 去除空字符和空格
                                               .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = verIOT;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_rpack.Bytes[0] == 0)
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

                // Microcontroller software version: with num 0 and a first byte of 1, a length
                // byte and that many ASCII characters become SystemCfgs[9].Configs[0] with NULs
                // and spaces removed; a first byte of 0 shows ShowUnSup and any other value
                // ShowErr.
                case PackCommandEnum.ReadingMicrocontrollerSoftwareVer:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // 通信计数清零
                        BootStrapper.Resolve<TaskManager>().Analysed = true; // 设置已分析标志
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int offset = 0;
                            // The offset++ here reads byte 0, the same byte that the else-if below
                            // tests.
                            if (_rpack.Bytes[offset++] == 1)
                            {
                                byte len = _rpack.Bytes[offset++];
                                var ver = GetAsciiString(_rpack.Bytes, offset, len) // 转换为ASCII编码的字符串
                                               .Replace("\0", "") // 去除空字符和空格
                                               .Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ver;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (_rpack.Bytes[0] == 0)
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

                // Bluetooth and Wi-Fi parameter reply. A non-zero num shows ShowErr and leaves the
                // switch at once. Otherwise byte 5 is the result: 0 continues with the key in
                // bytes 3 and 4, 1 shows ShowUnSup and anything else ShowErr. The payload needs at
                // least 6 bytes, and 9 for the signal-strength keys, which read byte 8.
                case PackCommandEnum.ReadParametersBTWIFI:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // 通信计数清零
                        BootStrapper.Resolve<TaskManager>().Analysed = true; // 设置已分析标志
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            // This break leaves the outer switch, so nothing else in the payload
                            // is read on error.
                            break;
                        }
                        byte result = _rpack.Bytes[5];
                        if (result == 0)
                        {
                            byte keyHigh = _rpack.Bytes[3];
                            byte keyLow = _rpack.Bytes[4];
                            // The key is big-endian: bytes 0x0F, 0x04 give 0x0F04.
                            var key = (keyHigh << 8) + keyLow;
                            switch (key)
                            {
                                // 0x0F03 is acknowledged with ShowSuccess only; no value is
                                // stored.
                                case 0x0F03: // 蓝牙名称
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                // A positive strength byte is shown as its number with the suffix
                                // " dbm*(-1)", e.g. 65 gives "65 dbm*(-1)"; a 0 byte instead
                                // stores an error text built from resources and shows ShowErr.
                                case 0x0F04: // 查询蓝牙强度
                                    {
                                        var rssi = _rpack.Bytes[8];
                                        if (rssi > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = rssi.ToString() + " dbm*(-1)";
                                            // 启动异步任务，设置成功标志，等待1秒后重置成功标志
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
                                    }
                                    break;
                                // Same handling as 0x0F04, stored in SystemCfgs[11].Configs[1]
                                // with a different resource prefix for the error text.
                                case 0x0F05: // 查询WiFi信号强度
                                    {
                                        var rssi = _rpack.Bytes[8];
                                        if (rssi > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = rssi.ToString() + " dbm*(-1)";
                                            // 启动异步任务，设置成功标志，等待1秒后重置成功标志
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
                                    }
                                    break;
                                // Any other key with result 0 is reported as an error.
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
                        else if (result == 1)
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
                    break;

                // With num 0 the four payload bytes are clock type (0 external, else internal),
                // MCU status (0 normal, else abnormal) and an unsigned 16-bit operating time
                // stored as decimal text, e.g. 0x01, 0x00 gives "256".
                case PackCommandEnum.Reading8051FrequencyType:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // 通信计数清零
                        BootStrapper.Resolve<TaskManager>().Analysed = true; // 设置已分析标志
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int offset = 0;
                            BmsInstance.MCUFreqClockType = _rpack.Bytes[offset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[offset++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort operatingTime = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                // With num 0 only byte 0 counts: zero clears SystemCfgs[13].Configs[0].BValue and
                // any other value sets it, followed by ShowSuccess.
                case PackCommandEnum.ReadingTheCurrentBTConnectionStatus:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; // 通信计数清零
                        BootStrapper.Resolve<TaskManager>().Analysed = true; // 设置已分析标志
                        if (_rpack.num != 0)
                        {
                            // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {

                            if (_rpack.Bytes[0] == 0)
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
                    break;

                // A 0xFF reply is judged only when num is 0, the payload has more than 25 bytes
                // and it starts with 0xE5; then a match of the first 25 bytes against the fixed
                // prefix below shows ShowSuccess and a mismatch ShowErr. Every other 0xFF reply
                // only restores the status.
                case PackCommandEnum.WrongInstruction:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus(); // 还原全局状态
                        if (_rpack.num == 0)
                        {

                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                // Compared byte for byte with SequenceEqual over exactly the first
                                // 25 bytes; bytes after them are ignored.
                                byte[] expectedPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (_rpack.Bytes.Take(25).SequenceEqual(expectedPrefix))
                                {
                                    // 启动异步任务，设置成功标志，等待1秒后重置成功标志
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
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

                // Any command without its own case: num 0 counts as success and anything else as
                // an error, and both restore the status first; a null payload does nothing.
                default:
                    // 如果数据包包含数据
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            // 启动异步任务，设置错误标志为true，等待2秒，然后设置为false
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus(); // 还原全局状态
                                                          // 启动异步任务，设置成功标志，等待1秒后重置成功标志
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

        // 在数据范围内按ASCII读取指定长度的字符串
        private static string GetAsciiString(byte[] buf, int index, int count)
        {
            // Returns an empty string for a null buffer, an index outside the buffer or a count of
            // zero or less, so callers can pass unchecked offsets and lengths.
            if (buf == null || index < 0 || index >= buf.Length || count <= 0)
            {
                return string.Empty;
            }
            // The count is clamped to what remains: a buffer of 8 bytes with index 5 and count 10
            // reads 3 bytes.
            return Encoding.ASCII.GetString(buf, index, Math.Min(count, buf.Length - index));
        }
    }
}
