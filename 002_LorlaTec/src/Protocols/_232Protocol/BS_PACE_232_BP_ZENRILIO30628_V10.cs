/*
 * Applies each decoded RS-232 reply from a battery management board to the shared BMS model,
 * choosing the handler in AnalyseData by the frame's command byte. Monitoring frames (0x42) and
 * alarm frames (0x44) write into the slot of the selected pack. An alarm frame only fills per-cell
 * and per-temperature alarms once a monitoring frame has built lists of the same length, so 0x42
 * has to be handled before 0x44 has anything to attach to. Configuration replies move a "Writing
 * (n/15)" or "Reading (n/15)" status text forward and parse big-endian fields into BmsInstance's
 * configuration tables; most of them, and the default case, flash an error flag on a background
 * task when num is nonzero. Collections bound to the view are rebuilt through the UI dispatcher,
 * and history records are appended there as well.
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
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_ZENRILIO30628_V10 : RS232Protocal
    {
        /// <summary>
        /// BS_PACE_232_BP_ZENRILIO30628_V11 builds on this class with the BMS; BmsInstance itself is taken from the container.
        /// </summary>
        public BS_PACE_232_BP_ZENRILIO30628_V10(BMS bms)
        {
        }

        /// <summary>
        /// Command codes of the replies AnalyseData handles: the standard PACE requests of CommunicationLink.
        /// The handlers match those the other BS_PACE_232 versions give these codes (same order, same bodies,
        /// same "(n/15)" steps of the parameter transfer).
        /// </summary>
        public enum CMD : byte
        {
            /// <summary>
            /// A 0x00 reply is only accepted when its payload has at least 20 bytes; the whole
            /// payload is then stored as text in OldProtocol.
            /// </summary>
            TextData = 0x00,
            /// <summary>
            /// The first payload byte of a 0x90 reply is taken as the pack count and passed to
            /// InitPACKS.
            /// </summary>
            PacksNumbers = 0x90,
            /// <summary>
            /// 0x42 carries live pack analog data and 0x44 carries alarm, protection and control
            /// bits for the same pack slot; 0x44 depends on the cell and temperature lists that
            /// 0x42 builds.
            /// </summary>
            MonitoringData = 0x42,
            WarnningStatu = 0x44,
            RequestSoftwareVersion = 0xC1,
            RequestSoftwareBMSVersion = 0xC2,
            QueryRecord = 0xA1,
            QueryTime = 0xB1,
            /// <summary>
            /// The write and read steps pair up as follows: D0/D1 is step 1, D2/D3 step 2, D6/D7
            /// step 3, D4/D5 step 4, D8/D9 step 5, DA/DB step 6, E2/E3 step 7, AE/AF step 8, DC/DD
            /// step 9, DE/DF step 10, E4/E5 step 11, B5/B6 step 12, A8/A0 step 13 and E0/E1 step
            /// 14. E6 and E7 close the write and read runs, and they clear the status text instead
            /// of showing a fifteenth step.
            /// </summary>
            BalanceConfig = 0xD0,
            RequestBalanceConfig = 0xD1,
            BalanceConfig1 = 0xD2,
            RequestBalanceConfig1 = 0xD3,
            BalanceConfig2 = 0xD4,
            RequestBalanceConfig2 = 0xD5,
            BalanceConfig3 = 0xD6,
            RequestBalanceConfig3 = 0xD7,
            BalanceConfig4 = 0xD8,
            RequestBalanceConfig4 = 0xD9,
            BalanceConfig5 = 0xDA,
            RequestBalanceConfig5 = 0xDB,
            FormConfig = 0xDC,
            RequestFormConfig = 0xDD,
            FormConfig1 = 0xDE,
            RequestFormConfig1 = 0xDF,
            FormConfig2 = 0xE2,
            RequestRequestFormConfig2 = 0xE3,
            FormConfig3 = 0xE4,
            RequestFormConfig3 = 0xE5,
            /// <summary>
            /// Here the plain name 0xA8 acknowledges a write and the Request name 0xA0 carries read
            /// data, the same split as the D0–E5 pairs even though the two codes are far apart
            /// numerically.
            /// </summary>
            FormConfigInput = 0xA8,
            RequestFormConfigInput = 0xA0,
            /// <summary>
            /// In this pair the split is reversed: the handler treats the Request-named 0xB5 as the
            /// step-12 write acknowledgement, and it parses the plain-named 0xB6 as the step-12
            /// read data.
            /// </summary>
            RequestFormConfigOutput = 0xB5,
            FormConfigOutput = 0xB6,
            SOCConfig = 0xAE,
            RequestSOCConfig = 0xAF,
            BMSConfig = 0xE0,
            RequestBMSConfig = 0xE1,
            /// <summary>
            /// 0xE6 and 0xE7 end a parameter run; their handlers clear ShowExecuting and empty
            /// ReadStatu directly.
            /// </summary>
            RequestAllowableInputOutputCurrent = 0xE6,
            RequestBMSConfig1 = 0xE7,
            RequestNTCConfig = 0xA6,
            RequestReportingCurrent = 0xED,
            RequestProtocolSetting = 0xEB,
            /// <summary>
            /// 0xFF replies are checked against a fixed 25-byte prefix to decide between the
            /// success flash and the error flash.
            /// </summary>
            UpgradeProtocol = 0xFF,
        }

        /// <summary>
        /// Calls the base initialization first and then switches on the no-input-source alarm
        /// display for this board. The matching state is updated later from bit 0 of
        /// AlarmStates[10] in the 0x44 handler.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowNoInputSourceAlarm = true;
        }

        /// <summary>
        /// Fields of _rpack used here are cmd for dispatch, Bytes for the payload, num as a status
        /// code where nonzero is treated as failure, adr for the board address, InfoLen and
        /// PACKCOMMAND. Every case ignores a frame whose Bytes is null. The only exception is 0x
        /// A1, which also clears IsReadBoardRecords in that case. Rejected monitoring and alarm
        /// frames return early, so they skip RestoreStatus and increment TaskManager.errIndex.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                #region 帧响应
                case (byte)CMD.TextData:
                    #region 查询协议
                    {
                        // Frames shorter than 20 bytes are ignored without any status change.
                        // Otherwise the payload is read as ASCII with NULs and spaces removed, so
                        // "AB 12\0\0" is stored as "AB12".
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.PacksNumbers:
                    #region 电池包数量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Bytes[0] is read without a length check; after InitPACKS the
                            // counters of the selected pack are reset.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);

                            SerialConnectViewModel serialConnectView = BootStrapper.Resolve<SerialConnectViewModel>();
                            TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                            // Both counters are indexed by SelectPack of the connection view
                            // model, not by BmsInstance.SelectPack. This case never calls
                            // RestoreStatus.
                            taskManager.communication[serialConnectView.SelectPack] = 0;

                            // Sets Analysed on the TaskManager resolved from the container, which
                            // marks that the pack-count reply has been processed.
                            taskManager.Analysed = true;
                            taskManager.TimeOutTimes[serialConnectView.SelectPack] = 0;
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.MonitoringData:
                    #region 监测数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when the first PACKCOMMAND byte is
                            // 0xff. Only packs[0] of the parsed result is used afterwards, so
                            // packindex stays 0 throughout this case.
                            PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                            var packindex = 0;
                            // A missing pack entry falls through to the else branch, which logs
                            // (when logging is on) and increments errIndex without touching the
                            // model.
                            if (packAnalog != null && packAnalog.packs != null && packAnalog.packs.Length > packindex &&
                                packAnalog.packs[packindex] != null)
                            {
                                // From here on the values go into MonitoringData[SelectPack - 1],
                                // with SelectPack counted from 1. Total and independent voltage
                                // are divided by 1000 and both currents by 100, so raw 52000
                                // becomes 52.0 and raw -1250 becomes -12.5. SOH, SOC, cycles and
                                // the two capacities are copied as parsed.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                //计算总电压
                                double _total = 0;
                                // The sum of the cell voltages is compared below with the pack
                                // voltage that the board reports, to catch frames whose fields are
                                // misaligned.
                                foreach (double item in packAnalog.packs[packindex].SingleBatteryVoltages)
                                {
                                    _total += item;
                                }
                                // The frame is kept only when the cell sum lies within 80% to 120%
                                // of PackAllVoltage. For a reported 52000 that window is 41600 to
                                // 62400, so a sum of 40000 rejects the frame.
                                if (_total < packAnalog.packs[packindex].PackAllVoltage * 0.8 ||
                                    _total > packAnalog.packs[packindex].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // The early return leaves every field of the slot at its
                                    // previous value and skips RestoreStatus.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }

                                //分压总电
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[packindex].PackAllVoltage / 1000.0;
                                //电流
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                    packAnalog.packs[packindex].PackCurrent / 100.0;
                                //SOH
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[packindex].SOH;
                                //SOC
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[packindex].SOC;
                                //循环次数
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[packindex].Cycles;
                                //剩余容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                    packAnalog.packs[packindex].PackRemainingCapacity;
                                //满充容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                    packAnalog.packs[packindex].PackFullyCapacity;
                                //独立采集总电压
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                    packAnalog.packs[packindex].IndependentVoltage / 1000.0;
                                //独立采集电流
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                    packAnalog.packs[packindex].IndependentCurrent / 100.0;
                                // With no cells reported, the cell list and the max/min statistics
                                // are left as they were.
                                if (packAnalog.packs[packindex].BatteryNum > 0)
                                {
                                    // The rebuild is posted to the UI thread because
                                    // SingleBatteries is an observable collection bound to the
                                    // view. The max/min statistics below are computed immediately
                                    // from packAnalog, so they can be set before the list is
                                    // refreshed.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {

                                        //电池单体电压
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            //更新
                                            ObservableCollection<PACKData.AlarmEnum> Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            // Alarm and balancing flags belong to the 0x44 frame,
                                            // so they are saved by position before the list is
                                            // cleared, to survive the rebuild.
                                            ObservableCollection<bool> IsBalanceds = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                Alarms.Add(item.Alarm);
                                                IsBalanceds.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused only when the new cell count
                                            // does not exceed the old one. For example, 16 old
                                            // entries and 16 new cells keep all flags, while 15
                                            // old entries and 16 new cells reset every alarm to 0
                                            // and every balance flag to false.
                                            for (int n = 0; n < packAnalog.packs[packindex].BatteryNum; n++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(n + 1,
                                                    packAnalog.packs[packindex].SingleBatteryVoltages[n],
                                                    packAnalog.packs[0].BatteryNum <= Alarms.Count ? (PACKData.AlarmEnum)Alarms[n] : 0,
                                                    packAnalog.packs[0].BatteryNum <= IsBalanceds.Count ? IsBalanceds[n] : false));
                                            }
                                        }
                                        else
                                        {
                                            // An empty list means the first monitoring frame for
                                            // this slot, so cells are created with only their
                                            // 1-based number and voltage.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int n = 0; n < packAnalog.packs[packindex].BatteryNum; n++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                    new SingleBatteryVoltage(n + 1, packAnalog.packs[packindex].SingleBatteryVoltages[n]));
                                            }
                                        }
                                    });
                                    //最高单体
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                        packAnalog.packs[packindex].SingleBatteryVoltages.Max();
                                    //最低单体
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                        packAnalog.packs[packindex].SingleBatteryVoltages.Min();
                                    //最高单位节数
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                        Array.IndexOf(packAnalog.packs[packindex].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    //最低单位节数
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                        Array.IndexOf(packAnalog.packs[packindex].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // Array.IndexOf finds the first occurrence, so with voltages
                                    // [3300, 3350, 3350] the maximum 3350 gets index 2 (1-based)
                                    // and the minimum 3300 gets index 1. The difference is 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                                }
                                // The last two temperature entries are always the MOS and
                                // environment sensors, and all earlier ones are numbered cell
                                // probes.
                                if (packAnalog.packs[packindex].TemperatureNum > 0)
                                {
                                    // Also posted to the UI thread. Previous temperature alarms
                                    // are saved by position so that the 0x44 state is kept across
                                    // the rebuild.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        //温度
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            //更新
                                            ObservableCollection<PACKData.AlarmEnum> Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                Alarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int n = 0; n < packAnalog.packs[packindex].TemperatureNum; n++)
                                            {
                                                // With TemperatureNum 6, entries n = 0..3 become
                                                // "TemperatureHeader" plus 1..4, n = 4 becomes the
                                                // MOS entry and n = 5 the environment entry. Every
                                                // raw value is converted as (raw - 2730) * 0.1 and
                                                // rounded to one decimal, so 2981 shows as 25.1.
                                                if (n < packAnalog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (n + 1),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[n] - 2730) * 0.1, 1),
                                                        n < Alarms.Count() ? (PACKData.AlarmEnum)Alarms[n] : (PACKData.AlarmEnum)0));
                                                }
                                                else if (n == packAnalog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    // An old alarm is reused for position n only when n
                                                    // is below the saved count; otherwise it starts at
                                                    // 0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[n] - 2730) * 0.1, 1),
                                                        n < Alarms.Count() ? (PACKData.AlarmEnum)Alarms[n] : (PACKData.AlarmEnum)0));
                                                }
                                                else if (n == packAnalog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[n] - 2730) * 0.1, 1),
                                                        n < Alarms.Count() ? (PACKData.AlarmEnum)Alarms[n] : (PACKData.AlarmEnum)0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Same naming and conversion as above, but without
                                            // alarms, because the list was empty and nothing was
                                            // saved.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int n = 0; n < packAnalog.packs[packindex].TemperatureNum; n++)
                                            {
                                                if (n < packAnalog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (n + 1),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[n] - 2730) * 0.1, 1)));
                                                }
                                                else if (n == packAnalog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[n] - 2730) * 0.1, 1)));
                                                }
                                                else if (n == packAnalog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[n] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });

                                }
                                // CurrentMonitoringData points at the same slot object, so changes
                                // to it are seen through both references. The cell and temperature
                                // lists may still be waiting on the UI thread at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                // The status is restored only for frames that passed the length
                                // and voltage checks.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAnalog produced no usable first pack. This
                                // counts as a failed frame, the same as the voltage-window
                                // rejection.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.WarnningStatu:
                    #region 告警状态
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any exception raised while parsing or applying the alarm frame is
                            // caught below, logged and counted in errIndex, so a short frame does
                            // not leave the handler halfway with an error escaping the method.
                            try
                            {
                                // Parsing uses adr and InfoLen as in the 0x42 case, and again only
                                // pack 0 is read.
                                PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                int packindex = 0;
                                if (packAlarms == null || packAlarms.packs[packindex] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                else
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    // VAlarm receives the pack-voltage alarm field directly from
                                    // the parsed frame.
                                    BmsInstance.VAlarm = packAlarms.packs[packindex].PACKAllVoltage;
                                    // The two equalisation bytes are expanded into one flag per
                                    // cell by BalancedStatus2Array and indexed by cell position in
                                    // the loop below.
                                    bool[] arrBalanced = BalancedStatus2Array(new byte[] { packAlarms.packs[packindex].EqualisationStates1, packAlarms.packs[packindex].EqualisationStates2 });
                                    // Per-cell alarms are applied only when the list built by 0x42
                                    // has exactly as many cells as this frame reports. Before the
                                    // first monitoring frame, or after a cell count change, they
                                    // are skipped.
                                    if (packAlarms.packs[packindex].SingleBatteryAlarms != null &&
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[packindex].SingleBatteryAlarms.Length)
                                    {
                                        //更新
                                        //电池单体电压
                                        for (int n = 0; n < packAlarms.packs[packindex].SingleBatteryAlarms.Length; n++)
                                        {
                                            // The properties of the existing cell objects are
                                            // updated in place, without rebuilding the collection.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[n].Alarm = packAlarms.packs[packindex].SingleBatteryAlarms[n];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[n].IsBalanced = arrBalanced[n];
                                        }
                                    }
                                    //单体温度
                                    if (packAlarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[packindex].TemperatureAlarms.Length)
                                    {
                                        //更新
                                        for (int n = 0; n < packAlarms.packs[packindex].TemperatureAlarms.Length; n++)
                                        {
                                            // Temperature alarms follow the same exact-count rule,
                                            // so the MOS and environment entries receive the last
                                            // two alarm values.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[n].Alarm =
                                            packAlarms.packs[packindex].TemperatureAlarms[n];
                                        }
                                    }
                                    //报警的修改都放在咱们这边处理
                                    //通讯使能无输入源控制
                                    BmsInstance.PackStates.UpdateCommEnableNoInputSource((packAlarms.packs[packindex].AlarmStates[10] & 0x01) == 0x01);
                                    //满充状态
                                    BmsInstance.PackStates.FullyCharge = (packAlarms.packs[packindex].ProtectStates2 & (1 << 7)) == (1 << 7);
                                    //充电MOS管
                                    BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[packindex].InstructionsStates & (1 << 1)) == (1 << 1));
                                    //放电MOS管
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[packindex].InstructionsStates & (1 << 2)) == (1 << 2));
                                    //保温膜状态
                                    BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[packindex].InstructionsStates & (1 << 7)) == (1 << 7));
                                    //AC in
                                    BmsInstance.PackStates.ACin = (packAlarms.packs[packindex].InstructionsStates & (1 << 5)) == (1 << 5);
                                    //限流状态
                                    BmsInstance.PackStates.Limit = (packAlarms.packs[packindex].InstructionsStates & (1 << 0)) == (1 << 0);
                                    //充电电流
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    // The bit flags set around here are: AlarmStates[10] bit 0 for
                                    // no-input-source control, ProtectStates2 bit 7 for full
                                    // charge, and InstructionsStates bits 1, 2, 7, 5 and 0 for
                                    // charge MOS, discharge MOS, heater, AC in and current limit.
                                    // ControlStates bits 5 and 4 are inverted, so a set bit turns
                                    // LED alarm and limiting off, and bit 0 enables the beep. The
                                    // two current flags come from the sign of SelectCurrent stored
                                    // by the last 0x42 frame, and a current of exactly 0 clears
                                    // both.
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    //是否启用LED告警灯显示
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[packindex].ControlStates & (1 << 5)) == (1 << 5)));
                                    //是否启用限流
                                    BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[packindex].ControlStates & (1 << 4)) == (1 << 4)));
                                    //是否启用外部蜂鸣报警响应
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[packindex].ControlStates & (1 << 0)) == (1 << 0));
                                    //故障
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[packindex].ErrStates,
                                        packAlarms.packs[packindex].ErrStates2);
                                    //保护
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[packindex].ProtectStates1,
                                        packAlarms.packs[packindex].ProtectStates2, packAlarms.packs[packindex].InstructionsStates);
                                    //告警
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[packindex].AlarmStates1, packAlarms.packs[packindex].AlarmStates2);

                                    // Fault, protection and warning texts are stored per pack
                                    // first and then copied to the Current properties.
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // DefaultStatus lets this system setting be loaded from the
                                    // board only once, on the first alarm frame handled after it
                                    // is set. Bit 3 of ControlStates is inverted, so a clear bit
                                    // sets the setting to true.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                        DefaultStatus = false;
                                    }

                                    // This is reached only after the whole alarm frame has been
                                    // applied without an exception.
                                    GlobalMaster.RestoreStatus();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Handles the same failure as the null-pack branch but also logs
                                // the exception text; in both cases errIndex is incremented.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestSoftwareVersion:
                    #region 请求软件版本
                    {
                        // The software version is accepted only when the payload is exactly 20
                        // bytes; any other length is ignored without restoring the status.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                        {
                            GlobalMaster.RestoreStatus();
                            string _Temp = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = _Temp;
                            BmsInstance.CurrentAdr = _rpack.adr;
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestSoftwareBMSVersion:
                    #region 请求后台版本
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            // InfoLen is halved to get the number of characters. The first 20
                            // become the BMS string and anything after them, up to _PackCount,
                            // becomes the PACK string. For example, InfoLen 80 gives 40
                            // characters, 0..19 for the BMS and 20..39 for the PACK.
                            int _SpellLen = _rpack.InfoLen / 2;
                            bool _bIsPackInfo = false;
                            int _PackCount = _SpellLen - 20;
                            byte[] _PackInfo = new byte[Math.Max(_PackCount, 0)];
                            string _bmsInfo = string.Empty, _packInfo = string.Empty;
                            for (int i = 0; i < _SpellLen; i++)
                            {
                                // Each iteration decodes the whole payload as ASCII and takes the
                                // single character at position i.
                                if (i <= 19)
                                {
                                    string value = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _bmsInfo += value;
                                }
                                else
                                {
                                    _bIsPackInfo = true;
                                    // The bound always holds here, since _PackCount equals the
                                    // number of positions left after the first 20.
                                    if (i - 20 < _PackCount)
                                    {
                                        string value = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        _packInfo += value;
                                    }
                                }
                            }
                            _bmsInfo = _bmsInfo.Replace("\0", "").Replace(" ", "");
                            // When InfoLen describes 20 characters or fewer, PACKInfo keeps its
                            // previous value and only BMSInfo is replaced.
                            if (_bIsPackInfo)
                            {
                                _packInfo = _packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = _packInfo;
                            }

                            BmsInstance.BMSInfo = _bmsInfo;
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.QueryRecord:
                    #region 查询历史记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The status is restored before the payload is parsed, so a malformed
                            // record still clears the busy state.
                            GlobalMaster.RestoreStatus();
                            // 无记录
                            if (_rpack.Bytes.Length == 0)
                            {
                                // An empty payload marks the end of the board records, so reading
                                // stops.
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            // Any exception during parsing, such as a payload shorter than its own
                            // counts need or a record with no cells, stops reading through the
                            // catch below and adds nothing.
                            try
                            {
                                byte[] _bytes = _rpack.Bytes;
                                SinglePackData sData = new SinglePackData();
                                // 这里只适配一组
                                sData.PackNo = 1;
                                var index = 0;
                                // Six bytes hold year offset from 2000, month, day, hour, minute
                                // and second, with no zero padding. A month byte of 3 prints as
                                // "3" here but as "03" in the 0xB1 handler.
                                sData.DataTime = string.Empty + (2000 + _bytes[index++]) + "-" + _bytes[index++] + "-" + _bytes[index++] + " " + _bytes[index++] + ":" + _bytes[index++] + ":" + _bytes[index++];
                                // The row number is the current count plus one, read now although
                                // the Add itself is posted to the UI thread later.
                                sData.Index = BmsInstance.BoardData.Count() + 1;
                                // Layout after the timestamp is: a cell count byte, then two
                                // big-endian bytes per cell; a temperature count byte, then two
                                // bytes per probe; current, total voltage, remaining and full
                                // capacity as two bytes each; five status bytes; and an optional
                                // instruction byte.
                                var singleAmount = _bytes[index++];
                                for (int i = 0; i < singleAmount; i++)
                                {
                                    // Each cell value is big-endian: 0x0C then 0xE4 gives 3300.
                                    sData.SingleBMSVoltages.Add((UInt16)((_bytes[index++] << 8) + _bytes[index++]));
                                }
                                var tempNum = _bytes[index++];
                                for (int i = 0; i < tempNum; i++)
                                {
                                    // Same offset as the live temperatures: raw 2981 gives (2981 -
                                    // 2730) / 10 = 25.1, but without rounding here.
                                    var temp2 = (((_bytes[index++] << 8) + _bytes[index++]) - 2730.0) / 10.0;
                                    sData.Temperatures.Add(temp2);
                                }
                                // The current is read as signed, so 0xFB 0x1E gives -1250 and then
                                // -12.5. The total voltage is unsigned and divided by 1000.
                                sData.Current = ((Int16)((_bytes[index++] << 8) + _bytes[index++])) / 100.0;
                                sData.TotalVoltage = (UInt16)((_bytes[index++] << 8) + _bytes[index++]) / 1000.0;
                                // Both capacities are multiplied by 10, so raw 500 is stored as
                                // 5000.
                                sData.RemainingCapacity = (UInt16)((_bytes[index++] << 8) + _bytes[index++]) * 10;
                                sData.FullCapacity = (UInt16)((_bytes[index++] << 8) + _bytes[index++]) * 10;
                                // SOC is remaining over full capacity times 100, rounded to a
                                // whole number and then clamped to 0..100.
                                var value = Math.Round(sData.RemainingCapacity / sData.FullCapacity * 100, 0);
                                if (value > 100)
                                {
                                    value = 100;
                                }
                                if (value < 0)
                                {
                                    value = 0;
                                }
                                sData.SOC = value;
                                var ProtectStates1 = _bytes[index++];
                                var ProtectStates2 = _bytes[index++];
                                var ErrStates = _bytes[index++];
                                var AlarmStates1 = _bytes[index++];
                                var AlarmStates2 = _bytes[index++];
                                byte InstructionsStates = 0;
                                // Records one byte short of this field are still accepted, and
                                // their instruction state counts as 0 in the protection text.
                                if (_bytes.Count() >= index + 1)
                                {
                                    InstructionsStates = _bytes[index++];
                                }
                                // Enumerable.Max and Min throw on an empty list, so a record with
                                // zero cells ends in the catch below.
                                sData.SingleMaxVoltage = sData.SingleBMSVoltages.Max();
                                sData.SingleMinVoltage = sData.SingleBMSVoltages.Min();
                                sData.SingleVoltageDiff = sData.SingleMaxVoltage - sData.SingleMinVoltage;
                                //故障
                                sData.ErrMsg = GetFaultStr(ErrStates, 0);
                                //保护
                                sData.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, InstructionsStates);
                                //告警
                                sData.WarnningMsg = GetAlarmStr(AlarmStates1, AlarmStates2);
                                // Asks the view to generate the record grid columns, sized from
                                // the cell and temperature counts of this record.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new
                                        DynamicBMSTEM(sData.SingleBMSVoltages.Count(), sData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record and the scroll request are posted together, so the
                                // grid scrolls only after the new row exists.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(sData);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // A parse failure stops further record reading but does not
                                // increment errIndex, unlike the live-data cases.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload stops record reading the same way as an empty one.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.QueryTime:
                    #region 与BMS系统同步时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var _bytes = _rpack.Bytes;
                            // Each field except the year is padded to two digits, giving the form
                            // "yyyy-MM-dd HH:mm:ss". Bytes[0] is added to 2000.
                            string Date = string.Empty + (2000 + _bytes[0]) + "-" + _bytes[1].ToString("D2") + "-" + _bytes[2].ToString("D2") + " " +
                                _bytes[3].ToString("D2") + ":" + _bytes[4].ToString("D2") + ":" + _bytes[5].ToString("D2");
                            BmsInstance.BMSTime = Date;
                            // The success flag is held for one second on a pool thread and then
                            // cleared; the handler itself returns at once.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BalanceConfig:
                    #region 均衡设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A nonzero num only triggers the two-second error flash. The status
                            // text below is still advanced to the next step.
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
                            // The 0xD0 acknowledgement marks write step 1 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBalanceConfig:
                    #region 请求均衡设置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read step 1 fills FormCfg1[0] even when num reported an error, using
                            // whatever bytes arrived.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] _recived = _rpack.Bytes;
                            var index = 0;
                            // The payload is an enable byte, three big-endian values in
                            // thousandths and a delay byte. 0x0C 0xE4 gives 3300, which shows as
                            // "3.300", and a delay byte of 5 shows as "500".
                            BmsInstance.FormCfg1[0].IsEnable = _recived[index++] != 0;
                            UInt16 Value = (UInt16)((_recived[index++] << 8) + _recived[index++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(Value / 1000.0, 3)).ToString("F3"));
                            UInt16 Value2 = (UInt16)((_recived[index++] << 8) + _recived[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(Value2 / 1000.0, 3)).ToString("F3"));
                            UInt16 Value3 = (UInt16)((_recived[index++] << 8) + _recived[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(Value3 / 1000.0, 3)).ToString("F3"));
                            var Value4 = _recived[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((Value4 * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BalanceConfig1:
                    #region 均衡设置1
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xD2 acknowledgement marks write step 2.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBalanceConfig1:
                    #region 请求均衡设置1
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as read step 1, applied to FormCfg1[1].
                            BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                            var value3 = bytes[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((value3 * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BalanceConfig2:
                    #region 均衡设置2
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xD4 acknowledgement is shown as step 4, after the 0xD6 reply,
                            // which is shown as step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBalanceConfig2:
                    #region 请求均衡设置2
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as read step 1, applied to FormCfg1[2] and shown as read
                            // step 4.
                            BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                            var value3 = bytes[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((value3 * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BalanceConfig3:
                    #region 均衡设置3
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xD6 acknowledgement is shown as write step 3.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBalanceConfig3:
                    #region 请求均衡设置3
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout again, applied to FormCfg1[3] and shown as read step 3.
                            BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(value / 1000.0, 3)).ToString("F3"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(value1 / 1000.0, 3)).ToString("F3"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(value2 / 1000.0, 3)).ToString("F3"));
                            var value3 = bytes[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((value3 * 100).ToString());
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BalanceConfig4:
                    #region 均衡配置4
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xD8 acknowledgement marks write step 5.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBalanceConfig4:
                    #region 均衡配置4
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // BmsCfgs[0] receives an enable byte, two unsigned big-endian values
                            // passed as raw numbers, and a delay byte times 100.
                            BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(value1);
                            var value2 = bytes[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(value2 * 100);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BalanceConfig5:
                    #region 均衡配置5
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xDA acknowledgement marks write step 6.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBalanceConfig5:
                    #region 均衡配置5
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as read step 5 but for BmsCfgs[2], and the two values
                            // are signed and stored as magnitudes: 0xFF 0x38 is -200 and is stored
                            // as 200.
                            BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                            Int16 value = (Int16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                            Int16 value1 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value1));
                            var value2 = bytes[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(value2 * 100);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.FormConfig:
                    #region 参数配置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xDC acknowledgement marks write step 9.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestFormConfig:
                    #region 请求参数配置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // One enable byte is followed by six big-endian temperatures, and the
                            // second group of three shares the same enable flag. Each value is
                            // divided by 10, rounded to two decimals and reduced by 273, so 3231
                            // gives "50.10".
                            BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));

                            // FormCfg2[2] copies its enable state from FormCfg2[0], because the
                            // frame carries only one enable byte for both groups.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            UInt16 value3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.FormConfig1:
                    #region FormConfig1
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xDE acknowledgement marks write step 10.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestFormConfig1:
                    #region 请求Formconfig1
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same layout as read step 9, filling FormCfg2[1] and then FormCfg2[3]
                            // with the shared enable byte.
                            BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            UInt16 value3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.FormConfig2:
                    #region Formconfig2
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xE2 acknowledgement marks write step 7.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestRequestFormConfig2:
                    #region 请求Formconfig2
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // There is no enable byte here. A signed value is stored as its
                            // magnitude in BmsCfgs[2].Configs[3], and one byte times 25 goes to
                            // Configs[4], so 4 becomes 100.
                            Int16 value = (Int16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                            byte value1 = bytes[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(value1 * 25);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.FormConfig3:
                    #region FormConfig3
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xE4 acknowledgement marks write step 11.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestFormConfig3:
                    #region 请求formconfig3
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Only the first byte is read and index is not advanced; times 25 it
                            // becomes BmsCfgs[2].Configs[5].
                            byte value = bytes[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.FormConfigInput:
                    #region formconfiginput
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xA8 acknowledgement marks write step 13.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestFormConfigInput:
                    #region 请求FormConfigInput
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // The first value is divided by 1000 (2500 becomes 2.5) and the second
                            // is stored raw; both go to BmsCfgs[3] at positions 2 and 3.
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(value1 / 1000.0);
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestFormConfigOutput:
                    #region 请求FormConfigoutput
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // This reply is treated as the write acknowledgement for step 12, and
                            // no payload is parsed.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }

                    }
                    #endregion
                    break;
                case (byte)CMD.FormConfigOutput:
                    #region FormConfigOutput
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // The read-step-12 payload fills BmsCfgs[3] positions 0 and 1 with the
                            // same scaling as the 0xA0 reply, so input and output settings share
                            // one config group.
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(value1 / 1000.0);
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.SOCConfig:
                    #region SOC设置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xAE acknowledgement marks write step 8.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestSOCConfig:
                    #region 请求SOC设置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // The SOC group BmsCfgs[1] receives a value in thousandths, a raw
                            // 16-bit value and a raw single byte.
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(value1 / 1000.0);
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                            byte value2 = bytes[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(value2);
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.BMSConfig:
                    #region BMS设置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The 0xE0 acknowledgement marks write step 14.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBMSConfig:
                    #region 请求BMS设置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Only one temperature group is read here, into FormCfg2[4], with the
                            // same enable byte and the same divide-by-10, minus-273 conversion as
                            // read step 9.
                            BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestAllowableInputOutputCurrent:
                    #region BMS设置1
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // ShowExecuting is cleared here for every reply, not only inside the
                            // error task, because this acknowledgement ends the write run.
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
                            // An empty status text tells the view that no step is in progress any
                            // more.
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestBMSConfig1:
                    #region 请求BMS设置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The final read frame also clears the progress text and the executing
                            // flag before its payload is applied.
                            BmsInstance.ReadStatu = string.Empty;
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // FormCfg2[6] is read first and FormCfg2[5] second, and [5] reuses the
                            // enable byte of [6].
                            BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                            UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value1 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            UInt16 value3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                            UInt16 value5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestNTCConfig:
                    #region 请求NTC温度设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            UInt16 wValue = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            // The three NTC settings are big-endian words multiplied by 10, so 25
                            // becomes 250. They are assigned to the SetValue property instead of
                            // calling a SetValue method.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = wValue * 10;
                            UInt16 wValue2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = wValue2 * 10;
                            UInt16 wValue3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = wValue3 * 10;
                            // This reply has no num check, so it always shows the one-second
                            // success flash.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestReportingCurrent:
                    #region 请求采样电流设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            UInt16 wValue = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            // The reported current setting is stored as the raw 16-bit value, with
                            // no scaling.
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = wValue;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    #endregion
                    break;
                case (byte)CMD.RequestProtocolSetting:
                    #region 请求协议设置
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // 需要检验长度，为了兼容，需要做这个取值判断
                            if (bytes.Length == 3)
                            {
                                byte canCode = bytes[index++];
                                byte r485Code = bytes[index++];

                                // The third byte is the mode and is stored as it arrives; the
                                // first two bytes are protocol codes that are turned into list
                                // positions below.
                                BmsInstance.ProtocolSetting.Mode = bytes[index++];

                                // The loop does not break, so if two entries share a code the last
                                // index wins. If no entry matches, CanProtocol keeps its previous
                                // value.
                                for (int i = 0; i < CANProtocolCodes.Count(); i++)
                                {
                                    if (CANProtocolCodes[i].Code == canCode)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                    }
                                }

                                // Same lookup for the RS-485 list: the last match wins, and no
                                // match leaves the old value.
                                for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == r485Code)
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
                    }
                    #endregion
                    break;
                case (byte)CMD.UpgradeProtocol:
                    #region 升级程序
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only replies with num 0 are checked; a nonzero num shows neither
                            // flash.
                            if (_rpack.num == 0)
                            {
                                var bytes = _rpack.Bytes;
                                // Payloads of 25 bytes or fewer, or with a different first byte,
                                // are ignored with no flash.
                                if (bytes.Length > 25 && bytes[0] == 0xE5)
                                {
                                    byte[] _data = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D,
                                    0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A};
                                    // Only the first 25 bytes are compared with the fixed sequence
                                    // in _data; a match gives the one-second success flash and any
                                    // difference the two-second error flash.
                                    if (bytes.Take(25).SequenceEqual(_data))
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

                                // This break leaves the switch directly, before the closing break
                                // of the case is reached.
                                break;
                            }
                        }
                    }
                    #endregion
                    break;
                default:
                    #region default
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Commands not listed above only report their outcome: a nonzero num
                            // gives a two-second error flash and zero gives a one-second success
                            // flash. Both paths restore the status first.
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
                    }
                    #endregion
                    break;
                    #endregion
            }
        }
    }
}
