/*
 * Decodes reply frames from a serial battery-management link and turns them into shared
 * application state. AnalyseData switches on the command byte, reads big-endian fields from the
 * payload at a running index, scales them, and writes them into BmsInstance monitoring data,
 * parameter pages, version strings and protocol lists. The status reply (0x42) rebuilds the
 * selected pack's cell and probe lists, and the alarm reply (0x44) then writes alarm and balance
 * flags into those same lists, so each depends on the cell counts the other produced. Parameter
 * writes and reads report progress through ReadStatu and raise ShowSuccess, ShowErr or ShowUnSup
 * for one or two seconds on unawaited background tasks, and most cases call
 * GlobalMaster.RestoreStatus. Bound collections are changed through the UI dispatcher, scalar
 * properties are set on the calling thread, and two helpers give bounds-tolerant reads for
 * variable-length replies.
 */
namespace LorlaTec.Protocols._232Protocol
{
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Threading;
    using LorlaTec.Abstract;
    using LorlaTec.Common;
    using LorlaTec.Interface;
    using LorlaTec.Model;
    using LorlaTec.Model.Monitoring;
    using LorlaTec.Model.Setting;
    using LorlaTec.Protocols;
    using LorlaTec.Service;
    using LorlaTec.ViewModel.Monitoring;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    public partial class TALREBEX_232_RC_V10 : RS232Protocal
    {
        /// <summary>
        /// 参数页：0xCA、0xCC、0xC8 应答的值（BmsCfgs[4]~[6]）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // WithRCGroups receives the base pages plus false, and its result is returned
            // unchanged. The 0xCA, 0xCC and 0xC8 handlers below write BmsCfgs[4], [5] and [6] by
            // fixed position, so any change to the page order produced here has to be matched
            // there.
            return WithRCGroups(base.GenSettingPack(), false);
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The 0x64, 0x66 and 0x67 handlers below write SystemCfgs[8], [9], [10] and [11] by
            // fixed position, so the pages added by WithB35Pages must keep those positions.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Handles one received frame per call and returns nothing; results go only into shared
        /// state (BmsInstance, TaskManager counters, GlobalMaster status). Almost every case first
        /// checks that Bytes is not null and does nothing when it is, so a null payload is ignored.
        /// Most cases read fields at a running index with no length check, so a short payload
        /// throws out of this method unless the case has its own try block, which only 0x44 and
        /// 0xA1 have.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte alone picks the handler. Codes with no case fall to the default
            // branch, which only reports pass or fail from num.
            byte pro = _rpack.cmd;
            switch (pro)
            {
                case 0x63://拨码或者配置写入成功
                    // Acknowledgement for a write. A num of exactly 9 is the only value handled as
                    // a failure here; every other num value shows the success flag.
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus runs in both branches, before any feedback is shown, as in
                        // most cases below.
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the action at once when already on the UI
                        // thread and queues it to the dispatcher otherwise, so the notice is
                        // created on the UI thread whichever thread delivers the frame.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The message and the title come from two different resource lookups:
                            // GlobalMaster.GetStringResourceByKey for the message and
                            // ResourceManager.Current for the title.
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3d, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This feedback pulse is used throughout: a thread-pool task sets the
                        // flag, sleeps one second and clears it. The task is never awaited, so
                        // AnalyseData returns at once. If another pulse for the same flag starts
                        // within that second, the first task's reset clears the flag early.
                        Task task = Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00:
                    // Only payloads of at least 20 bytes are used. A shorter one leaves
                    // OldProtocol and the status untouched.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // All bytes are decoded, then every NUL and space is removed, including
                        // ones in the middle. For example, "AB 12" followed by NUL padding becomes
                        // "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://组架数量
                    // An empty payload is skipped, because byte 0 is the only value read.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // The first payload byte is handed to InitPACKS as a count.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The pack index here is SerialConnectViewModel.SelectPack, not the
                        // BmsInstance.SelectPack used elsewhere in this method. The communication
                        // reset and Analysed are repeated by 0x64, 0x66, 0x67 and 0x80, but
                        // TimeOutTimes is zeroed only here.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://获取状态
                    // Status frame: it is parsed, checked for a plausible total voltage, then
                    // copied into MonitoringData for the selected pack.
                    if (_rpack.Bytes != null)
                    {                       
                        // PACKAnalog is built from the payload, the frame address and InfoLen.
                        // Only packs[0] is read below, so any further packs it parses are ignored.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null packs[0] means parsing gave no usable pack. That goes to the else
                        // branch further down, which logs and counts an error.
                        if (analog != null && analog.packs[0] != null)
                        {

                            // temp is the sum of all cell voltages, compared with PackAllVoltage
                            // in the same raw units. For example, 16 cells at 3300 sum to 52800;
                            // with PackAllVoltage 53000 the accepted band is 42400 to 63600, so
                            // the frame is kept. An empty cell list sums to 0, which fails the
                            // check whenever PackAllVoltage is positive.
                            double temp = 0;
                            // CurrentAdr is updated before the plausibility check, so it changes
                            // even for a frame that is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                temp += item;
                            }
                            //在数据通讯异常的情况下，会出现数据错误的情况，这时候的数据的最大值和最小值是大于电池电压的120%或者小于电池电压的80%
                            if (temp < analog.packs[0].PackAllVoltage * 0.8 || temp > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging is optional. The error count below is raised either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames; nothing in this method resets
                                // it.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                            else
                            {
                                // Every write below indexes MonitoringData with
                                // BmsInstance.SelectPack - 1, so SelectPack is treated as 1-based
                                // and must lie between 1 and MonitoringData.Count. Voltage is the
                                // raw value divided by 1000, so 52800 becomes 52.8.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                // Current is the raw value divided by 100 and keeps its sign, so
                                // -1234 becomes -12.34. The 0x44 handler later reads this sign to
                                // set the charge and discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycles and the two pack capacities are copied without
                                // scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same /1000 and /100
                                // scaling as the pack values.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                                // The whole-system capacities are also copied raw.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                                //单体电池
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // The SingleBatteries rebuild is queued through the dispatcher
                                    // because it is an observable collection. The max, min and
                                    // difference lines after this block run at once on the current
                                    // thread and read from analog, not from the collection, so
                                    // they do not wait for the rebuild.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells are already listed, their current alarm and
                                        // balance flags are saved by position before Clear. Only
                                        // the 0x44 handler fills those flags, and this status
                                        // frame carries none.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            var lastALarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            var lastBalanced = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                lastALarm.Add(item.Alarm);
                                                lastBalanced.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int j = 0; j < analog.packs[0].BatteryNum; j++)
                                            {
                                                // Saved flags are reused only when the new cell
                                                // count is not larger than the old one; otherwise
                                                // every cell restarts with alarm 0 and not balanced.
                                                // For example, 16 saved and 16 new keeps all flags,
                                                // while 16 saved and 20 new resets all 20. Cells are
                                                // numbered from 1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, analog.packs[0].SingleBatteryVoltages[j],
                                                    analog.packs[0].BatteryNum <= lastALarm.Count ? lastALarm[j] : 0,
                                                    analog.packs[0].BatteryNum <= lastBalanced.Count ? lastBalanced[j] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int j = 0; j < analog.packs[0].BatteryNum; j++)
                                            {
                                                // This is the first fill, so nothing is carried over
                                                // and the shorter constructor is used.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, analog.packs[0].SingleBatteryVoltages[j]));
                                            }
                                        }
                                    });
                                    // Max and Min run on the raw cell array from analog, so these
                                    // values stay in raw units rather than being scaled like
                                    // AllVoltage.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first matching position, so among
                                    // equal readings the lowest cell wins; adding 1 turns the
                                    // position into a cell number. For example, [3300, 3350, 3350]
                                    // gives the max 3350 at cell 2 and the min 3300 at cell 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;


                                    // This is the spread between the extremes in raw units; the
                                    // example above gives 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                                }
                                //温度
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    // Temperatures are rebuilt on the UI thread in the same way,
                                    // with the last two probes labelled separately.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // As with cells, the current alarm values are saved by
                                        // position before the rebuild.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var lastALarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                lastALarm.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                            {
                                                // Position decides the label. Every probe except the
                                                // last two gets the numbered TemperatureHeader, the
                                                // next-to-last gets the MOS label and the last gets
                                                // the environment label. For example, TemperatureNum
                                                // 6 gives probes 1 to 4, then MOS at j = 4 and ENV
                                                // at j = 5. With TemperatureNum 1 the only entry is
                                                // labelled ENV.
                                                if (j < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw values are tenths with 2730 as the offset:
                                                    // (raw - 2730) * 0.1, rounded to one decimal. So
                                                    // 2980 becomes 25.0 and 2700 becomes -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                    j < lastALarm.Count() ? lastALarm[j] : 0));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                j < lastALarm.Count() ? lastALarm[j] : 0));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                j < lastALarm.Count() ? lastALarm[j] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill for temperatures: the same labelling and
                                            // conversion, without saved alarms.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                            {
                                                if (j < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                                else if (j == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is set after all scalar fields are
                                // written. The queued collection rebuilds may still be pending at
                                // this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus runs only for an accepted frame; a discarded frame
                                // leaves the status as it was.
                                GlobalMaster.RestoreStatus();
                            }
                            
                        }
                        else
                        {
                            // Reached when parsing gives no first pack. It is counted the same way
                            // as a voltage mismatch.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44://获取电池告警
                    // Alarm and state frame. It matches alarms to the cell and probe lists that
                    // the 0x42 handler already placed in MonitoringData.
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while parsing or applying, including an index past the end
                        // of a short array, is caught below and counted as a discarded frame.
                        try
                        {
                            // PACKAlarms takes the same payload, address and InfoLen inputs as
                            // PACKAnalog; only packs[0] is used.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                // VAlarm takes the pack total-voltage alarm value as it is.
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes go to BalancedStatus2Array, and the
                                // resulting array is read by cell position below.
                                bool[] balance = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the alarm array has exactly as
                                // many entries as SingleBatteries, so they are skipped before the
                                // first accepted 0x42 frame or when the counts differ. Items are
                                // changed in place here without the dispatcher, whereas 0x42
                                // replaces them through it.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int j = 0; j < alarms.packs[0].SingleBatteryAlarms.Length; j++)
                                    {

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].Alarm = alarms.packs[0].SingleBatteryAlarms[j];
                                        // If balance has fewer entries than there are cells, this
                                        // index throws and the frame ends in the catch block.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[j].IsBalanced = balance[j];
                                    }
                                }
                                // Probe alarms follow the same rule: they are applied only when
                                // the counts are equal.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int j = 0; j < alarms.packs[0].TemperatureAlarms.Length; j++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarms.packs[0].TemperatureAlarms[j];
                                    }
                                }

                                // Single-bit flags: bit 7 of ProtectStates2 is fully charged, and
                                // bits 0 and 1 of ProtectStates3 are the Bluetooth and WiFi
                                // states. For example, ProtectStates3 0x03 sets both.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;

                                // InstructionsStates bits used: 0 limit, 1 charge MOS, 2 discharge
                                // MOS, 5 ACin, 7 heater. For example, 0x06 reports both MOS states
                                // on and the others off.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                // ControlStates bits used: 6 lock, 5 LED alarm, 4 limit, 3 default
                                // config (below), 0 beep. Bits 5 and 4 are inverted, so a set bit
                                // reports the feature as disabled. For example, 0x30 turns both
                                // LED alarm and limit off, while 0x41 enables lock and beep.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                // Current direction comes from the SelectCurrent written by the
                                // last accepted 0x42 frame. Positive means charging, negative
                                // means discharging, and exactly zero leaves both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);



                                // Fault, protection and warning texts are built from the raw
                                // status bytes, stored per pack at SelectPack - 1, then mirrored
                                // into the Current* properties.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                // GetProtectStr gets six values here; the board-record path below
                                // passes null for the last three.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3, alarms.packs[0].ActiveEqualisationStates1, alarms.packs[0].ActiveEqualisationStates2);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2, alarms.packs[0].ActiveEqualisationStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot step: while DefaultStatus is true, the first fully
                                // applied 0x44 frame copies the inverse of ControlStates bit 3
                                // into the 0x99_0809 system config. It then clears the flag, so
                                // later frames leave that config alone until DefaultStatus is set
                                // true again.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // Status is restored only after a frame has been fully applied.
                                GlobalMaster.RestoreStatus();
                            }                           
                        }
                        catch(Exception ex)
                        {
                            // The exception text is logged only when logging is on; the error
                            // count rises regardless.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                        
                    }
                    break;
                case 0xC1://MCU版本硬件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // At most the first 20 bytes are decoded, and NULs and spaces are removed
                        // from anywhere in the text.
                        string mcu = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");//0x00,0x00
                        BmsInstance.SoftWareVersion = mcu;
                    }
                    break;
                case 0xC6://PACE版本硬件版本
                    // At least 10 bytes are needed. The last 10 form the hardware string and
                    // everything before them forms the software string.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
                    {
                        GlobalMaster.RestoreStatus();
                        // len is the length of the software part. For example, a 30-byte payload
                        // gives software from bytes 0 to 19 and hardware from 20 to 29, while
                        // exactly 10 bytes gives an empty software version.
                        int len = _rpack.Bytes.Length - 10;

                        //MCU数据
                        string mcu = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");//0x00,0x00
                        BmsInstance.PACESoftWareVersion = mcu;
                        //硬件数据
                        string hardWare = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardWare;
                    }
                    break;
                case 0xC2://生产信息
                    // Production info: the first 20 characters form BMSInfo and any characters
                    // after them form PACKInfo.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved before use and capped by the real payload length. For
                        // example, InfoLen 80 with a 40-byte payload gives len 40, so 20 BMS and
                        // 20 pack characters; InfoLen 30 gives len 15 and no pack part.
                        int len = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] bmsPlace = new byte[20];
                        bool existPackInfo = false;
                        // len1 is what remains after the BMS part, never below 0.
                        int len1 = Math.Max(len - 20, 0);
                        byte[] PackPlace = new byte[len1];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            // Positions 0 to 19 belong to the BMS part.
                            if (i <= 19)
                            {
                                // Each character is taken from an ASCII decoding of the whole
                                // payload. ASCII maps one byte to one character, so position i in
                                // the string matches byte i.
                                var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += str;
                            }
                            else
                            {
                                // Reaching any position past 19 marks that a pack part exists.
                                existPackInfo = true;
                                if (i - 20 < len1)
                                {
                                    var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += str;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the payload reached past position 19;
                        // otherwise it keeps its previous value. BMSInfo is always overwritten,
                        // even with an empty string.
                        if (existPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                case 0xA1://获取记录板数据
                    // Board record: each reply adds one record to BoardData, and an empty or
                    // malformed reply ends reading.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords, and the break leaves the
                        // switch at once.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        // The record layout is fixed apart from its count-prefixed parts. Any read
                        // past the end throws, and the catch clears IsReadBoardRecords.
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // Records are always tagged as pack 1.
                            data.PackNo = 1;
                            int index = 0;
                            //时间
                            data.DataTime = string.Empty;
                            // Date and time are six single bytes. The year byte is added to 2000
                            // as an int before concatenation, and the other parts are not
                            // zero-padded, so month 3 prints as 3. The 0xB1 handler pads to two
                            // digits instead.
                            data.DataTime += bytes[index++] + 2000;//年
                            data.DataTime += "-";
                            data.DataTime += bytes[index++].ToString();//月
                            data.DataTime += "-";
                            data.DataTime += bytes[index++].ToString();//日
                            data.DataTime += " ";
                            data.DataTime += bytes[index++].ToString();//时
                            data.DataTime += ":";
                            data.DataTime += bytes[index++].ToString();
                            data.DataTime += ":";
                            data.DataTime += bytes[index++].ToString();
                            // Index is the next 1-based position, taken from BoardData.Count at
                            // parse time.
                            data.Index = BmsInstance.BoardData.Count + 1;
                            //电芯数量

                            int len1 = bytes[index++];
                            // A one-byte cell count precedes the cell voltages, each a two-byte
                            // big-endian value.
                            for (int i = 0; i < len1; i++)
                            {
                                // The high byte is shifted left by 8 and the low byte added, so
                                // 0x0C 0xE4 gives 3300. Values are stored raw, without scaling.
                                data.SingleBMSVoltages.Add((((ushort)(bytes[index++] << 8)) + (bytes[index++])));
                            }
                            // A one-byte probe count follows the last cell voltage.
                            int len2 = bytes[index++];
                            //温度

                            for (int i = 0; i < len2; i++)
                            {
                                // Each probe reading is two big-endian bytes in tenths, with 2730
                                // as the offset.
                                int temTemp = ((((ushort)(bytes[index++] << 8)) + (bytes[index++])));
                                // For example, 0x0B 0xBA is 3002, which gives (3002 - 2730) / 10 =
                                // 27.2.
                                double tem = (temTemp - 2730) / 10.0;
                                data.Temperatures.Add(tem);
                            }
                            //电流
                            data.Current = (short)(((bytes[index++] << 8)) + (bytes[index++])) / 100.0;
                            //总电压
                            data.TotalVoltage = (((ushort)(bytes[index++] << 8)) + (bytes[index++])) / 1000.0;
                            //剩余容量
                            data.RemainingCapacity = (((ushort)(bytes[index++] << 8)) + (bytes[index++])) * 10;
                            //满容量
                            data.FullCapacity = (((ushort)(bytes[index++] << 8)) + (bytes[index++])) * 10;
                            //SOC
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            // Before this point, current is read as a signed value divided by 100,
                            // total voltage divided by 1000, and both capacities multiplied by 10.
                            // SOC is remaining over full capacity times 100, rounded to a whole
                            // number and clamped to the range 0 to 100 by the next two lines.
                            soc = soc > 100 ? 100 : soc;
                            soc = soc < 0 ? 0 : soc;
                            data.SOC = soc;
                            //报警
                            byte adr = bytes[index++];
                            // Five status bytes follow, and their local names do not match how
                            // they are used: adr and and go to GetProtectStr, bms goes to
                            // GetFaultStr, and can and chk go to GetAlarmStr.
                            byte and = bytes[index++];
                            byte bms = bytes[index++];
                            byte can = bytes[index++];
                            byte chk = bytes[index++];
                            byte cmd = 0x00;
                            // A sixth status byte is optional. When the record ends before it, 0
                            // is passed in its place as the third GetProtectStr argument.
                            if (bytes.Count() >= index + 1)
                            {
                                cmd = bytes[index++];
                            }
                            // The extremes and the spread are taken over the raw cell values of
                            // this record.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The record carries one fault byte, so 0 fills the second. Null fills
                            // the protection and alarm inputs that the record does not carry.
                            data.ErrMsg = GetFaultStr(bms, 0x00);
                            data.ProtectMsg = GetProtectStr(adr, and, cmd, null, null, null);
                            data.WarnningMsg = GetAlarmStr(can, chk, null);
                            // Column generation is requested for every record while
                            // isGenedSaveRecordsCloumn is false; this handler never sets the flag
                            // itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // Adding to BoardData and sending the scroll message both happen on
                            // the UI thread; data is fully built before it is queued.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any malformed record stops reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }

                    }
                    else
                    {
                        // A null payload also stops reading, unlike most other cases, where null
                        // is ignored.
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;
                case 0xe8://历史数据2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Clears the executing indicator. A nonzero num shows the error flag for
                        // two seconds, and ReadStatu is emptied either way.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xe9://读取历史数据2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        // Fixed 22-byte layout: four voltage words, six skipped bytes, then four
                        // temperature words. There is no try block here, so a shorter payload
                        // throws out of AnalyseData. A nonzero num still lets parsing go ahead.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        ushort temp;
                        //电压
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(temp / 1000.0, 3).ToString());
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(temp / 1000.0, 3).ToString());
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        // Only this value is formatted with F3, so 4150 shows as 4.150 while the
                        // others show 4.15.
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(temp / 1000.0, 3).ToString());
                        //SOC
                        index++;
                        index++;
                        index++;
                        index++;
                        index++;
                        index++;//skip
                        //温度
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        // Each temperature is raw / 10, rounded to two decimals, minus 273; for
                        // example, 3230 gives 50. The targets follow the same 0, 2, 1, 3 order as
                        // the voltages.
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString());
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString());
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString());
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue((Math.Round(temp / 10.0, 2) - 273).ToString());
                    }
                    break;
                case 0xC7://读取拨码配置数据成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Acknowledgement only: a nonzero num shows the error flag, and ReadStatu
                        // is emptied either way.
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xc8://拨码配置数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num shows the error flag, but the payload is still parsed
                        // below.
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Ten values are written to BmsCfgs[6] in order: four voltages as raw /
                        // 1000, two currents, then four temperatures. That takes 20 bytes with no
                        // length check, and ReadStatu is not changed here.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        ushort temp;

                        //电压
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[0].SetValue(Math.Round(temp / 1000.0, 3));
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[1].SetValue(Math.Round(temp / 1000.0, 3));
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[2].SetValue(Math.Round(temp / 1000.0, 3));
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[3].SetValue(Math.Round(temp / 1000.0, 3));
                        //电流
                        short current = (short)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[4].SetValue(current);
                        current = (short)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[5].SetValue(current);
                        //温度
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        // Temperature example: 3080 gives 308 - 273 = 35.
                        BmsInstance.BmsCfgs[6].Configs[6].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[7].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[8].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[6].Configs[9].SetValue(Math.Round(temp / 10.0, 2) - 273);

                    }
                    break;
                case 0xc9://读取BMS 外位拨码状态成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Acknowledgement for a parameter read, handled the same way as 0xC7.
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xca://BMS 外位拨码状态
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // As in 0xC8, a nonzero num raises the error flag and the payload is still
                        // parsed.
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Six unsigned big-endian words are stored unscaled in BmsCfgs[4]
                        // positions 0 to 5; this needs 12 bytes.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        ushort address = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(address);
                        ushort gpsLng = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(gpsLng);
                        ushort gpsLat = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue(gpsLat);
                        ushort lEDEn = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[4].Configs[3].SetValue(lEDEn);
                        ushort hallAddrErr = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[4].Configs[4].SetValue(hallAddrErr);
                        ushort lightAddrErr = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[4].Configs[5].SetValue(lightAddrErr);
                    }
                    break;
                case 0xcb://读取 BMS 外位拨码状态成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Same acknowledgement handling as 0xC7 and 0xC9.
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xcc://BMS 外位拨码状态
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Six temperature words go into BmsCfgs[5] positions 0 to 5, each raw / 10
                        // minus 273; for example, 2980 gives 25.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        ushort temp;
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[5].Configs[0].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[5].Configs[1].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[5].Configs[2].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[5].Configs[3].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[5].Configs[4].SetValue(Math.Round(temp / 10.0, 2) - 273);
                        temp = (ushort)(bytes[index++] << 8 | bytes[index++] << 0);
                        BmsInstance.BmsCfgs[5].Configs[5].SetValue(Math.Round(temp / 10.0, 2) - 273);
                    }
                    break;
                case 0xb1://读取时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Device clock: six bytes read by fixed position without a length check.
                        byte[] bytes = _rpack.Bytes;
                        string time = string.Empty;
                        // The year is byte 0 plus 2000. The remaining parts are padded to two
                        // digits with D2, so byte values 1, 2, 3 print as 01, 02, 03.
                        time += bytes[0] + 2000;//年
                        time += "-";
                        time += bytes[1].ToString("D2");//月
                        time += "-";
                        time += bytes[2].ToString("D2");//日
                        time += " ";
                        time += bytes[3].ToString("D2");//时
                        time += ":";
                        time += bytes[4].ToString("D2");
                        time += ":";
                        time += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;

                        // Success is shown without looking at num.
                        Task task1 = Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case 0xd0://电芯过压/过流配置成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgements D0 to E4, A8, B5, AE and E0 share this form. On a
                        // nonzero num the pulse task also clears ShowExecuting, and ReadStatu
                        // shows the step reached as Writing (n/15). Step numbers do not follow the
                        // command codes: D6 is step 3 and D4 is step 4.
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                // ShowExecuting is cleared only on failure; on success this
                                // handler leaves it unchanged.
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The step label is written even when num reported a failure.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xd1://读取电芯过压/过流配置成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Read replies show Reading (n/15) with the same step number as the
                        // matching write. Parsing below runs even after a nonzero num.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // Layout: an enable byte, three big-endian words (warning, protection,
                        // recovery) in thousandths, then a delay byte. That is 8 bytes, with no
                        // length check.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero byte enables the entry.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        // Formatted with three decimals, so 3600 gives 3.600.
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        // The delay byte is multiplied by 100 before display, so 20 becomes 2000.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xd2://电芯过压/过流充电配置成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xd3://读取电芯过压/过流充电配置成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xD1, written to FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4://写入电芯低压配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xD5://读取电芯低压配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xD1, written to FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6://写入电芯低压充电配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xD7://读取电芯高压低压充电配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xD1, written to FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8://写入总电压过流配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xD9://读取总电压过流配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // An enable byte, two unsigned words stored unscaled, and a delay byte
                        // times 100, all into BmsCfgs[0]; 6 bytes in all.
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnning);
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDA://写入总电压相关配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xDB://读取总电压相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Enable flag for BmsCfgs[2], whose positions 3, 4 and 5 are filled by the
                        // E3 and E5 replies.
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] == 0 ? false : true;
                        // Signed words are stored as magnitudes, so 0xFF 0x9C (-100) is stored as
                        // 100. A raw 0x80 0x00 is short.MinValue, for which Math.Abs throws
                        // OverflowException, and this case has no try block.
                        short warnning = (short)((short)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnning));
                        short protect = (short)((short)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Two temperature groups share one enable byte. FormCfg2[0] takes the
                        // first three words, and FormCfg2[2] copies its enable flag and takes the
                        // next three, 13 bytes in all.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        // Each word is raw / 10, rounded to two decimals, minus 273, and printed
                        // with F2, so 3330 gives 60.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273).ToString("F2"));
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort warnning1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273).ToString("F2"));
                        ushort protect1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same paired layout as 0xDD, for FormCfg2[1] and FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273).ToString("F2"));
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort warnning1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273).ToString("F2"));
                        ushort protect1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2://写入充放电电压差配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xE3://读取充放电压差配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The protection value is a signed word, stored as its magnitude in
                        // BmsCfgs[2].Configs[3].
                        short protect = (short)((short)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect));
                        byte delay = bytes[index++];
                        // This delay byte is scaled by 25 instead of 100, so 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                case 0xE4://写入充放电压差相关配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xE5://读取充放电压差相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A single delay byte, times 25, goes into BmsCfgs[2].Configs[5].
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                case 0xa8://写入充电温度过温配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xa0://读取充电温度过温配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // There is no enable byte here: the first word / 1000 goes to
                        // BmsCfgs[3].Configs[2], and the second, unscaled, to Configs[3].
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(warnning / 1000.0);
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(protect);
                    }
                    break;
                case 0xb5://写入温度相关配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xb6://读取温度压相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Like 0xA0 but for BmsCfgs[3] positions 0 and 1: the first word / 1000
                        // and the second unscaled.
                        ushort cellNomalVoltage = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(cellNomalVoltage / 1000.0);
                        ushort dCVoltage = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(dCVoltage);
                    }
                    break;
                case 0xae://写入绝缘相关配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xaf://读取绝缘压相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The first word / 1000 and the second unscaled go into BmsCfgs[1]. The
                        // delay byte is stored without the x100 or x25 scaling used elsewhere.
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(warnning / 1000.0);
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(recovery);
                        byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);
                    }
                    break;
                case 0xe0://写入充电温度相关配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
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
                case 0xe1://读取充电温度相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // An enable byte, then three temperature words for FormCfg2[4]. Despite
                        // the local names, the first word feeds the warning setter and the second
                        // the protection setter.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(warnning / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6://写入环境温度相关配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // This write step empties ReadStatu instead of showing a step number.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xe7://读取环境温度相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // Unlike the other read replies, a failure here does not clear
                            // ShowExecuting.
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Environment group: FormCfg2[6] comes first, then FormCfg2[5], which
                        // shares its enable flag. Each takes warning, protection and recovery
                        // words in the order read, with local names that do not match the setters.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] == 0 ? false : true;
                        ushort protect = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        ushort warnning = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(warnning / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort protect1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));
                        ushort warnning1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(warnning1 / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery1 = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6://读取SOC配置配置成功 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Three unsigned words, each times 10, go into SystemCfgs[5] positions 0
                        // to 2, so a raw 8 becomes 80. These entries take SetValue as an
                        // assignable property. Success is shown without looking at num.
                        ushort cycleChangeValue = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (cycleChangeValue * 10);
                        ushort cycleProfundityValue = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (cycleProfundityValue * 10);
                        ushort sOCDifValue = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (sOCDifValue * 10);
                        Task task1 = Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED://读取厂家密钥
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // One unsigned word is stored unscaled in SystemCfgs[3].Configs[0].
                        // Success is shown without looking at num.
                        ushort lock_ = (ushort)((ushort)(bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = lock_;
                        Task task1 = Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb://读取通讯协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are taken as CAN protocol, RS485 protocol and mode;
                        // any other length sets all three to -1.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0x60://读取通讯协议列表成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Count-prefixed lists: a CAN count and that many CAN serial bytes, then
                        // an RS485 count and its serials. For example, the payload 02 01 05 01 03
                        // adds CAN serials 1 and 5 and RS485 serial 3.
                        byte canLen = ReadByteAt(bytes, ref index);
                        // The declared count is stored even if the payload holds fewer serials.
                        BmsInstance.CANProtocolNumber = canLen;
                        // Items are appended without clearing either list first, and the loop
                        // stops at the end of the payload.
                        for (int i = 0; i < canLen && index < bytes.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }

                        // If the CAN part used up the payload, ReadByteAt returns 0 and no RS485
                        // items are added.
                        byte rsLen = ReadByteAt(bytes, ref index);
                        BmsInstance.RS485ProtocolNumber = rsLen;
                        for (int i = 0; i < rsLen && index < bytes.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                case 0x61://读取通讯协议列表成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Adds names to a list already filled by 0x60. The first reply byte is the
                        // entry count.
                        byte num = ReadByteAt(bytes, ref index);
                        // PACKCOMMAND byte 0 equal to 0 selects ASCII names. Byte 1 equal to 1
                        // selects the RS485 list, and any other value the CAN list. Byte 2 is the
                        // count the reply must match.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0x00;
                        // A reply whose count differs from PACKCOMMAND[2] is ignored entirely.
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> lists = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            //获取通信协议名字
                            for (int i = 0; i < num && index < bytes.Length; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                byte serial = bytes[index++];
                                string str = "";
                                if (isAscii)
                                {
                                    // ASCII path: reads one byte per step and consumes the
                                    // terminating NUL. The loop condition already advances index,
                                    // so the body reads index - 1.
                                    while (index < bytes.Length && Encoding.ASCII.GetString(bytes, index++, 1) != "\0")
                                    {
                                        str += Encoding.ASCII.GetString(bytes, index - 1, 1);
                                    }
                                }
                                else
                                {
                                    // Other path: gathers the name bytes up to the NUL, which is
                                    // consumed but not kept.
                                    List<byte> sb = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        byte b = bytes[index++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        sb.Add(b);
                                    }
                                    // The hex text starts with E exactly when the first byte is
                                    // 0xE0 to 0xEF. Those names decode as UTF-8; everything else,
                                    // including an empty name, decodes as GB2312.
                                    if (BitConverter.ToString(sb.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        str = System.Text.Encoding.UTF8.GetString(sb.ToArray());
                                    }
                                    else
                                    {
                                        str = System.Text.Encoding.GetEncoding("GB2312").GetString(sb.ToArray());
                                    }
                                }
                                // Names attach by ProtocolSerial; a serial not in the list is
                                // skipped.
                                ProtocolItem item = lists.FirstOrDefault(n => n.ProtocolSerial == serial);
                                if (item != null)
                                {
                                    item.ProtocolName = str;
                                }
                            }
                        }
                    }
                    break;
                case 0x62://获取当前通信协议列表成功
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly two bytes: the CAN and RS485 serials, turned into positions in
                        // the lists from 0x60. A serial that is not found leaves the previous
                        // setting as it was.
                        if (bytes.Length == 2)
                        {
                            byte canIndex = bytes[index++];
                            byte rsIndex = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canIndex)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsIndex)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both branches.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // Any length other than two marks both protocols as -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Resets communication and Analysed for the selected pack like 0x90, but
                        // without touching TimeOutTimes or calling RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num!=0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // A first byte of 1 means the block below is present; otherwise the
                            // second byte chooses between the unsupported and error flags.
                            if (ReadByteAt(bytes, ref index) == 1)
                            {
                                byte connectStatus = ReadByteAt(bytes, ref index);
                                // Connection state codes 0 to 4 map to resource strings; any other
                                // code shows the literal Unknown.
                                switch (connectStatus)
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
                                byte[] addr = new byte[6];
                                // Up to six bytes are copied into addr. If fewer remain, the rest
                                // of addr stays zero, and Math.Max keeps the count from going
                                // negative. The result is 12 uppercase hex digits with no
                                // separators.
                                Array.Copy(_rpack.Bytes, index, addr, 0, Math.Max(0, Math.Min(6, bytes.Length - index)));
                                string mac = BitConverter.ToString(addr).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;

                                // index moves past all six bytes even when fewer were present.
                                // ReadByteAt then returns 0 past the end, so later length fields
                                // read as 0 and the remaining strings come out empty.
                                index += 6;
                                // Each string field is a length byte followed by that many ASCII
                                // bytes. ReadAsciiField does not move index, so index is advanced
                                // by the length afterwards.
                                byte wifiLen = ReadByteAt(bytes, ref index);
                                // NULs are removed and surrounding whitespace is trimmed; the bind
                                // string below has all spaces removed instead.
                                string wifiName = (ReadAsciiField(_rpack.Bytes, index, wifiLen) ?? "").Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiName;

                                index += wifiLen;
                                byte wifiPassLen = ReadByteAt(bytes, ref index);
                                string wifiPass = (ReadAsciiField(_rpack.Bytes, index, wifiPassLen) ?? "").Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifiPass;

                                index += wifiPassLen;
                                // Signal strength is one unsigned byte, shown as its decimal
                                // value.
                                byte wifiRSSI = ReadByteAt(bytes, ref index);
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = wifiRSSI.ToString();

                                // No skip is needed before the Bluetooth name, because ReadByteAt
                                // has already moved past the signal byte.
                                byte btNameLen = ReadByteAt(bytes, ref index);
                                string btName = (ReadAsciiField(_rpack.Bytes, index, btNameLen) ?? "").Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = btName;

                                index += btNameLen;
                                byte bindStringLen = ReadByteAt(bytes, ref index);
                                string bindstring = (ReadAsciiField(_rpack.Bytes, index, bindStringLen) ?? "").Replace("\0", "").Replace(" ","");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = bindstring;
                                Task task1 = Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }//开启了WiFi
                            else
                            {
                                // Flag 0 shows the unsupported flag and any other value the error
                                // flag. A payload too short to hold the flag reads as 0 and so
                                // shows unsupported.
                                byte flag = ReadByteAt(bytes, ref index);
                                if (flag == 0)
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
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
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Same success test as 0x64, but the reply carries only a
                            // length-prefixed bind string, stored in SystemCfgs[9].Configs[0].
                            if (ReadByteAt(bytes, ref index) == 1)
                            {
                                byte bindStringLen = ReadByteAt(bytes, ref index);
                                string bindstring = (ReadAsciiField(_rpack.Bytes, index, bindStringLen) ?? "").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = bindstring;
                                Task task1 = Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                byte flag = ReadByteAt(bytes, ref index);
                                if (flag == 0)
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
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
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            // Fields are read by fixed position with no length check: byte 5 is
                            // the result, bytes 3 and 4 a big-endian type, and byte 8 a value. At
                            // least 6 bytes are needed, and 9 for types 0xF04 and 0xF05.
                            if (bytes[5] == 0)
                            {
                                // For example, bytes 3 and 4 of 0x0F and 0x04 give type 0xF04.
                                int type = (bytes[3] << 8) + (bytes[4] << 0);
                                switch (type)
                                {
                                    case 0xf03:
                                        Task task1 = Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0xf04:
                                        // A nonzero byte 8 is shown with a fixed unit suffix in
                                        // SystemCfgs[10], so 65 becomes 65 dbm*(-1). Zero is shown
                                        // as an error text built from two resources.
                                        if (bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                            Task task2 = Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task task2 = Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0xf05:
                                        // Same rule for type 0xF05, written to SystemCfgs[11].
                                        if (bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                            Task task22 = Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task task22 = Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    // Unknown types count as errors even though the result byte
                                    // was 0.
                                    default:
                                        Task task23 = Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else
                            {
                                // A result of 1 shows unsupported; any other nonzero result shows
                                // the error flag.
                                if (bytes[5] == 1)//不支持或失败
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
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
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // Byte 0 equal to 0 reads as external, anything else as internal. Byte
                            // 1 equal to 0 reads as normal, anything else as abnormal.
                            BmsInstance.MCUFreqClockType = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            // Hours are a big-endian unsigned word, so 0x01 0x2C gives 300.
                            ushort hours = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                            BmsInstance.InternalMCUOperatingTime = hours.ToString();
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero num is examined. Otherwise nothing is shown, although
                        // RestoreStatus has already run.
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            // Payloads of 25 bytes or fewer, or ones not starting with 0xE5, show
                            // nothing.
                            if (bytes.Length>25 && bytes[0]== 0xE5)
                            {
                                byte[] contrast = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes must equal the fixed table exactly for
                                // success; any difference shows the error flag. Bytes after the
                                // first 25 are not checked.
                                if (bytes.Take(25).SequenceEqual(contrast))
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task task1 = Task.Factory.StartNew(() =>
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
                    if (_rpack.Bytes != null)
                    {
                        // For unlisted commands, RestoreStatus runs on both outcomes. A nonzero
                        // num shows the error flag for two seconds and zero shows the success flag
                        // for one. A null payload changes nothing, not even the status.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task task1 = Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task task1 = Task.Factory.StartNew(() =>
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

        /// <summary>
        /// Returns the byte at index and advances it. Past the end it returns 0 and leaves index
        /// unchanged, so a truncated reply reads as zero counts and lengths instead of throwing.
        /// </summary>
        private static byte ReadByteAt(byte[] bytes, ref int index)
        {
            return index < bytes.Length ? bytes[index++] : (byte)0;
        }

        /// <summary>
        /// Returns up to length ASCII characters starting at index, without moving index. An index
        /// outside the array gives an empty string, and a length that runs past the end is cut to
        /// what remains. For example, 5 bytes, index 3 and length 10 give 2 characters. Callers
        /// pass byte-sized lengths, so length is never negative there.
        /// </summary>
        private static string ReadAsciiField(byte[] bytes, int index, int length)
        {
            if (index < 0 || index >= bytes.Length)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(bytes, index, Math.Min(length, bytes.Length - index));
        }
    }
}
