/*
 * Turns each reply frame from the battery management unit into application state. AnalyseData
 * switches on the command byte, decodes the big-endian payload at fixed offsets, scales the raw
 * integers and writes them into the shared BmsInstance model, configuration items and TaskManager
 * counters. Live data arrives as 0x42 (cell voltages, temperatures, pack totals), which rebuilds
 * the cell and temperature lists, and 0x44 (alarms and status bits), which then marks those lists
 * in place, so 0x44 only affects cells after a matching 0x42. Parameter replies come in
 * write-acknowledge and read-back pairs whose ReadStatu text moves through steps numbered out of
 * 15, and 0xE6 to 0xE9 clear it at the end. A nonzero _rpack.num marks a failed reply and starts a
 * timed ShowErr pulse on a background task, while lists bound to the view are changed only through
 * DispatcherHelper.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Model;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 4.3寸232协议
    /// LS50387
    /// </summary>
    public partial class BS_PACE_232_BP_LS50387_V10 : RS232Protocal
    {
        /// <summary>
        /// Positions in BMS.FormCfg2 of the temperature groups, as BS_PACE_232_BP_V10 and BS_PACE_232_LS_V10 fill
        /// them from the same replies (0xDD, 0xDF, 0xE1, 0xE9).
        /// </summary>
        public enum FormCfg2
        {
            /// <summary>
            /// The numeric values are used directly as list indexes through casts, so changing them
            /// moves which FormCfg2 entry each reply fills. Slots 5 and 6 have no name here; the
            /// 0xE7 and 0xE9 cases address them by raw number.
            /// </summary>
            ChargeLowTemp = 0,
            DisChangeLowTemp = 1,
            ChargeHighTemp = 2,
            DisChangeHighTemp = 3,
            BMSHighTemp = 4,
        }

        /// <summary>
        /// Runs once per received frame and returns nothing; every result goes into shared state.
        /// Most payload bytes are read at fixed offsets after only a null check, so a frame shorter
        /// than its layout throws, and only the 0x44 and 0xA1 cases catch that. Three paths leave
        /// through return instead of break: a rejected 0x42 sample, a three-byte 0xEB reply and a
        /// long 0xFF/0xE5 reply.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Version reply, accepted only with at least 20 bytes. The whole buffer, not just
                // the first 20 bytes, is decoded as ASCII, and then NUL and space characters are
                // stripped, so trailing NUL padding disappears and inner spaces are removed too. A
                // shorter reply is ignored and does not call RestoreStatus.
                case 0x00: // 获取BMS上位机版本号
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            var ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = ver;
                        }
                        break;
                    }
                case 0x90: // 电池组个数
                    if (_rpack.Bytes != null)
                    {

                        // Byte 0 is the pack count passed to InitPACKS, so an empty but non-null
                        // array throws here. The communication and TimeOutTimes entries for the
                        // pack selected in SerialConnectViewModel are reset to 0 and
                        // TaskManager.Analysed is set. This reply does not call RestoreStatus.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42: // 模拟量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first decoded pack (packindex 0) is used. The second
                            // argument tells PACKAnalog whether PACKCOMMAND[0] is 0xFF. If the
                            // guard below finds no usable first pack, the frame is dropped in the
                            // else branch and counted in errIndex.
                            PACKAnalog data = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            if (data != null && data.packs != null && data.packs.Length > packindex && data.packs[packindex] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // The frame is cross-checked before anything is stored: the sum of
                                // the cell voltages must lie within 80 % to 120 % of
                                // PackAllVoltage, both in the same raw units. For example, 16
                                // cells of 3300 sum to 52800; against a pack value of 53000 the
                                // window is 42400 to 63600, so the frame passes. A sum of 40000
                                // would be logged, counted in errIndex and abandoned by return,
                                // with no field stored and without RestoreStatus.
                                double total = 0;
                                foreach (double cellVol in data.packs[packindex].SingleBatteryVoltages)
                                {
                                    total += cellVol;
                                }
                                if (total < data.packs[packindex].PackAllVoltage * 0.8 || total > data.packs[packindex].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                // MonitoringData is indexed by SelectPack - 1, so SelectPack is
                                // 1-based and must be at least 1. Raw voltages are divided by 1000
                                // and currents by 100: a PackAllVoltage of 53000 becomes 53.0 and
                                // a PackCurrent of -1250 becomes -12.5. The 0x44 case later uses
                                // the sign of that current. SOH, SOC, cycles and capacities are
                                // copied unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[packindex].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[packindex].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[packindex].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[packindex].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[packindex].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[packindex].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[packindex].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[packindex].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[packindex].IndependentCurrent / 100.0;
                                if (data.packs[packindex].BatteryNum > 0)
                                {
                                    // The cell list is bound to the view, so it is rebuilt on the
                                    // UI thread. CheckBeginInvokeOnUI runs the lambda at once when
                                    // the caller is already on that thread and queues it
                                    // otherwise, so the statistics below can be written before the
                                    // list changes. The list is cleared and recreated on every
                                    // sample, so the Alarm and IsBalanced values that 0x44 put on
                                    // the old items are first copied out by position and then
                                    // reapplied.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<Interface.PACKData.AlarmEnum> last = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                            ObservableCollection<bool> lastbalance = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                last.Add(item.Alarm);
                                                lastbalance.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < data.packs[packindex].BatteryNum; i++)
                                            {
                                                // Old alarms and balance flags carry over only when
                                                // the new cell count does not exceed the old list
                                                // size, which keeps last[i] in range. With 16 old
                                                // entries and 16 or 8 new cells, each cell keeps the
                                                // flags of its position. If 17 cells arrive, every
                                                // cell starts with alarm 0 and not balanced until
                                                // the next 0x44 frame.
                                                SingleBatteryVoltage singleBatteryVoltage = new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i],
                                                  (Interface.PACKData.AlarmEnum)(data.packs[0].BatteryNum > last.Count ? 0 : (int)last[i]), data.packs[0].BatteryNum <= lastbalance.Count ? lastbalance[i] : false);
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(singleBatteryVoltage);
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < data.packs[packindex].BatteryNum; i++)
                                            {
                                                // This is the first sample for this pack: cells are
                                                // numbered i + 1 and built from their voltage alone
                                                // through the two-argument constructor.
                                                SingleBatteryVoltage singleBatteryVoltage = new SingleBatteryVoltage(i + 1, data.packs[packindex].SingleBatteryVoltages[i]);
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(singleBatteryVoltage);
                                            }
                                        }
                                    });
                                    // 统计
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[packindex].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[packindex].SingleBatteryVoltages.Min();
                                    // These statistics are computed on the receive thread from the
                                    // decoded array, not from the rebuilt list, and only when
                                    // BatteryNum is positive. Array.IndexOf returns the first
                                    // occurrence, and 1 is added to give a 1-based cell number.
                                    // For voltages 3300, 3310, 3290, 3310 the maximum 3310 is cell
                                    // 2, the minimum 3290 is cell 3 and the difference is 20.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                if (data.packs[packindex].TemperatureNum > 0)
                                {
                                    // Temperatures are rebuilt the same way on the UI thread,
                                    // keeping each earlier alarm whose position is below the old
                                    // count. Each raw value is reduced by 2730 and scaled by 0.1
                                    // to one decimal, so 2980 becomes 25.0. The last two probes
                                    // get the MOS and ENV headers and all earlier ones are
                                    // numbered from 1. With 6 probes the labels are
                                    // TemperatureHeader1 to 4, then MOS, then ENV; a single probe
                                    // gets only the ENV label.
                                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                    {

                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<Interface.PACKData.AlarmEnum> lastlist = new ObservableCollection<Interface.PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                lastlist.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < data.packs[packindex].TemperatureNum; i++)
                                            {

                                                if (i < data.packs[packindex].TemperatureNum - 2)
                                                {
                                                    TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((data.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)
                                                        , (Interface.PACKData.AlarmEnum)(i < lastlist.Count ? (int)lastlist[i] : 0));
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                                }
                                                else if (i == data.packs[packindex].TemperatureNum - 2)
                                                {
                                                    TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)
                                                        , (Interface.PACKData.AlarmEnum)(i < lastlist.Count ? (int)lastlist[i] : 0));
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                                }
                                                else if (i == data.packs[packindex].TemperatureNum - 1)
                                                {
                                                    TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)
                                                        , (Interface.PACKData.AlarmEnum)(i < lastlist.Count ? (int)lastlist[i] : 0));
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < data.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < data.packs[packindex].TemperatureNum - 2)
                                                {
                                                    TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((data.packs[packindex].Temperatures[i] - 2730) * 0.1, 1));
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                                }
                                                else if (i == data.packs[packindex].TemperatureNum - 2)
                                                {
                                                    TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[packindex].Temperatures[i] - 2730) * 0.1, 1));
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                                }
                                                else if (i == data.packs[packindex].TemperatureNum - 1)
                                                {
                                                    TemperatureInfo temperatureInfo = new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[packindex].Temperatures[i] - 2730) * 0.1, 1));
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(temperatureInfo);
                                                }
                                            }
                                        }
                                    });
                                }
                                // This line is reached only after the voltage check passed.
                                // CurrentMonitoringData now refers to the selected pack's entry
                                // and RestoreStatus is called, so a rejected frame leaves both as
                                // they were.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // PACKAnalog produced no usable first pack. The frame is dropped
                                // and counted in TaskManager.errIndex like a failed voltage check,
                                // and break then ends the case.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;

                case 0x44: // 告警量
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Alarm and status reply. The whole decode sits inside try, so an
                                // exception from PACKAlarms or from the fixed indexes below is
                                // logged when logging is on and counted in errIndex instead of
                                // leaving the method.
                                PACKAlarms data = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                int packindex = 0;
                                if (data != null && data.packs[packindex] != null)
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    BmsInstance.VAlarm = data.packs[packindex].PACKAllVoltage;
                                    // The two equalisation status bytes are expanded by
                                    // BalancedStatus2Array into per-cell flags, indexed with the
                                    // same i as SingleBatteryAlarms.
                                    bool[] balances = BalancedStatus2Array(new byte[] { data.packs[packindex].EqualisationStates1, data.packs[packindex].EqualisationStates2 });
                                    // Per-cell alarms and balance flags are written onto the
                                    // existing items only when the list built by the last 0x42 has
                                    // exactly as many entries as this frame has alarms. Otherwise
                                    // they are skipped without error, so a 0x44 frame that arrives
                                    // before 0x42 has filled the list changes no cell.
                                    if (data.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[packindex].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[packindex].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[packindex].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                        }
                                    }

                                    // Temperature alarms follow the same rule: they are applied by
                                    // position only when their count matches the temperature list
                                    // from 0x42.
                                    if (data.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[packindex].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[packindex].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[packindex].TemperatureAlarms[i];
                                        }
                                    }
                                    // Each status flag is a single bit test. Bit 0x80 of
                                    // ProtectStates2 marks the pack as fully charged. In
                                    // InstructionsStates, 0x01 is Limit, 0x02 is the charge MOS,
                                    // 0x04 is the discharge MOS, 0x20 is ACin and 0x80 is Heater.
                                    // For example, InstructionsStates 0x86 turns both MOS states
                                    // and Heater on and leaves ACin and Limit off.
                                    BmsInstance.PackStates.FullyCharge = (data.packs[packindex].ProtectStates2 & 0x80) == 0x80;

                                    BmsInstance.PackStates.UpdateChargeMOSState((data.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.Heater = (data.packs[packindex].InstructionsStates & 0x80) == 0x80;
                                    BmsInstance.PackStates.ACin = (data.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (data.packs[packindex].InstructionsStates & 0x01) == 0x01;

                                    // Charge and discharge are taken from the sign of
                                    // SelectCurrent set by the last 0x42, not from this frame. A
                                    // current of exactly 0 clears both flags.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    BmsInstance.PackStates.UpdateCommPassiveEnableLimitCurrent1((data.packs[packindex].ControlStates & 0x40) == 0x40);

                                    // 被动均衡    限流控制  声光报警
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable((data.packs[packindex].ControlStates & 0x20) != 0x20);
                                    // Polarity differs by bit. In ControlStates a set 0x20 or 0x10
                                    // turns the LED alarm or the limit enable off, while a set
                                    // 0x01 (beep) or 0x40 turns its option on. ControlStates 0x31
                                    // therefore gives LED off, limit off, beep on and the 0x40
                                    // option off.
                                    BmsInstance.PackStates.UpdateLimitEnable((data.packs[packindex].ControlStates & 0x10) != 0x10);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[packindex].ControlStates & 0x01) == 0x01);
                                    // GetFaultStr, GetProtectStr and GetAlarmStr build the fault,
                                    // protection and warning texts from the status bytes. Each
                                    // text is stored per pack at SelectPack - 1 and then copied
                                    // into the matching Current property. Here GetProtectStr also
                                    // receives element 10 of AlarmStates, which the 0xA1 history
                                    // path does not pass.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[packindex].ErrStates, data.packs[packindex].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[packindex].ProtectStates1, data.packs[packindex].ProtectStates2, data.packs[packindex].InstructionsStates, data.packs[0].AlarmStates[10]);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[packindex].AlarmStates1, data.packs[packindex].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    //无陀螺仪 && 首次连接
                                    if (DefaultStatus)
                                    {
                                        // This runs only while DefaultStatus is set. System config
                                        // item 0x99_0809 takes the inverse of ControlStates bit
                                        // 0x08, and then DefaultStatus is cleared, so later 0x44
                                        // frames leave that item alone. If the lookup returns
                                        // null, the access throws, the catch below counts the
                                        // frame as failed and DefaultStatus stays set.
                                        var item = GlobalMaster.GetSystemConfig("0x99_0809");
                                        item.BValue = (data.packs[0].ControlStates & 0x08) != 0x08;
                                        DefaultStatus = false;
                                    }

                                    //无陀螺仪 
                                    BmsInstance.PackStates.GyroscopeLock = (data.packs[0].AlarmStates[10] & 0x80) == 0x80;

                                    // GyroscopeLock, set just above, comes from bit 0x80 of the
                                    // same AlarmStates element 10. RestoreStatus runs only after
                                    // every field of this frame has been stored.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // No first pack was decoded, so the frame is logged and
                                    // counted in errIndex without changing any state.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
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
                    }
                    break;

                case 0xC1: // 获取BMS软件版本号
                    {
                        // Software version reply. It needs exactly 20 bytes, unlike the
                        // at-least-20 rule of 0x00, and only those 20 are decoded, with NUL and
                        // space characters removed. Any other length is ignored, and RestoreStatus
                        // is not called.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                        {
                            GlobalMaster.RestoreStatus();
                            var ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = ver;
                            BmsInstance.CurrentAdr = _rpack.adr;
                        }
                        break;
                    }

                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to give the character count. The first 20 characters
                        // form the BMS text and the rest the pack text. With InfoLen 80 there are
                        // 40 characters, 20 for each text. With InfoLen 40, hasPackInfo stays
                        // false and PACKInfo keeps its old value. Bytes must hold at least
                        // charCount entries, or Substring throws.
                        int charCount = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packInfoLength = charCount - 20;
                        string bmsText = string.Empty;
                        string packText = string.Empty;
                        byte[] packinfo = new byte[Math.Max(packInfoLength, 0)];
                        for (int i = 0; i < charCount; i++)
                        {
                            if (i <= 19)
                            {
                                // On each pass the payload is decoded again and one character is
                                // taken at position i. Encoding.ASCII gives one character per
                                // byte, so character i is byte i, and bytes above 0x7F come out as
                                // '?'.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsText += character;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packText += character;
                                }
                            }
                        }
                        // NUL padding and every space are stripped from both texts before they are
                        // stored.
                        bmsText = bmsText.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo)
                        {
                            packText = packText.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packText;
                        }
                        BmsInstance.BMSInfo = bmsText;
                    }
                    break;
                // History record reply, one record per frame. An empty payload means no more
                // records and ends reading through IsReadBoardRecords; a null payload or any
                // exception while parsing does the same. RestoreStatus runs first for any non-null
                // payload.
                case 0xa1: // 获取历史报警记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                            else
                            {
                                try
                                {
                                    SinglePackData singleBMSData = new SinglePackData();
                                    singleBMSData.PackNo = 1;
                                    int pos = 0;
                                    string time = string.Empty;
                                    // The timestamp is six bytes: the year as an offset from 2000,
                                    // then month, day, hour, minute and second. They are printed
                                    // without zero padding, so a byte of 5 appears as 5, whereas
                                    // 0xB1 pads it to 05.
                                    int year = _rpack.Bytes[pos++] + 2000;
                                    time += year.ToString();
                                    time += "-";
                                    time += _rpack.Bytes[pos++].ToString();
                                    time += "-";
                                    time += _rpack.Bytes[pos++].ToString();
                                    time += " ";
                                    time += _rpack.Bytes[pos++].ToString();
                                    time += ":";
                                    time += _rpack.Bytes[pos++].ToString();
                                    time += ":";
                                    time += _rpack.Bytes[pos++].ToString();
                                    singleBMSData.DataTime = time;
                                    // Index is the next 1-based row number, one past the count of
                                    // records already in BoardData.
                                    singleBMSData.Index = BmsInstance.BoardData.Count() + 1;
                                    // After the timestamp come a cell count and that many
                                    // big-endian 16-bit voltages, then a temperature count and
                                    // that many 16-bit temperatures. Current, total voltage,
                                    // remaining and full capacity follow, then five status bytes
                                    // and an optional sixth. C# evaluates operands left to right,
                                    // so in each pair the first pos++ reads the high byte;
                                    // swapping the two reads would swap the bytes.
                                    byte cellCount = _rpack.Bytes[pos++];
                                    for (int i = 0; i < cellCount; i++)
                                    {
                                        singleBMSData.SingleBMSVoltages.Add((ushort)(_rpack.Bytes[pos++] << 8) + _rpack.Bytes[pos++]);
                                    }
                                    byte temperatureCount = _rpack.Bytes[pos++];
                                    for (int i = 0; i < temperatureCount; i++)
                                    {
                                        // Temperatures use the same offset as in 0x42: bytes 0x0B
                                        // 0xA4 give 2980, and (2980 - 2730) / 10.0 = 25.0.
                                        double temperature = ((ushort)(_rpack.Bytes[pos++] << 8) + _rpack.Bytes[pos++] - 2730) / 10.0;
                                        singleBMSData.Temperatures.Add(temperature);
                                    }
                                    // Casting the shifted high byte to short makes the current
                                    // signed: 0xFB 0x1E gives -1280 + 30 = -1250, which is stored
                                    // as -12.5. Total voltage is then divided by 1000, and both
                                    // capacities are multiplied by 10.
                                    singleBMSData.Current = ((short)(_rpack.Bytes[pos++] << 8) + _rpack.Bytes[pos++]) / 100.0;
                                    singleBMSData.TotalVoltage = ((ushort)(_rpack.Bytes[pos++] << 8) + _rpack.Bytes[pos++]) / 1000.0;
                                    singleBMSData.RemainingCapacity = ((ushort)(_rpack.Bytes[pos++] << 8) + _rpack.Bytes[pos++]) * 10;
                                    singleBMSData.FullCapacity = ((ushort)(_rpack.Bytes[pos++] << 8) + _rpack.Bytes[pos++]) * 10;
                                    // SOC is the remaining-to-full ratio as a whole percentage,
                                    // clamped to 0..100, so a remaining value above the full value
                                    // still shows 100.
                                    double per = Math.Round(singleBMSData.RemainingCapacity / singleBMSData.FullCapacity * 100.0, 0);
                                    if (per > 100)
                                    {
                                        per = 100;
                                    }
                                    if (per < 0)
                                    {
                                        per = 0;
                                    }
                                    singleBMSData.SOC = per;

                                    byte protectStates1 = _rpack.Bytes[pos++];
                                    byte protectStates2 = _rpack.Bytes[pos++];
                                    byte faultStates = _rpack.Bytes[pos++];
                                    byte alarmStates1 = _rpack.Bytes[pos++];

                                    byte alarmStates2 = _rpack.Bytes[pos++];

                                    // The instruction status byte is read only when at least one
                                    // more byte remains. For shorter records it stays 0, so
                                    // GetProtectStr sees no instruction bits.
                                    byte instructionStates = 0;
                                    //大版本兼容
                                    if (_rpack.Bytes.Count() >= pos + 1)
                                    {
                                        instructionStates = _rpack.Bytes[pos++];
                                    }

                                    // Max and Min throw on an empty list, so a record with a cell
                                    // count of 0 ends in the catch below and stops record reading.
                                    singleBMSData.SingleMaxVoltage = singleBMSData.SingleBMSVoltages.Max();
                                    singleBMSData.SingleMinVoltage = singleBMSData.SingleBMSVoltages.Min();
                                    singleBMSData.SingleVoltageDiff = singleBMSData.SingleMaxVoltage - singleBMSData.SingleMinVoltage;

                                    // The record carries a single fault byte, so GetFaultStr gets
                                    // 0x00 for the second one. GetProtectStr is called without the
                                    // AlarmStates element that 0x44 supplies.
                                    singleBMSData.ErrMsg = GetFaultStr(faultStates, 0x00);
                                    singleBMSData.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
                                    singleBMSData.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

                                    // While isGenedSaveRecordsCloumn is false, column definitions
                                    // for the record grid are requested through the GenBoardColumn
                                    // message, sized from this record's cell and temperature
                                    // counts. This handler does not set that flag itself.
                                    if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                    {
                                        var dyna = new DynamicBMSTEM(singleBMSData.SingleBMSVoltages.Count(), singleBMSData.Temperatures.Count());
                                        Messenger.Default.Send(dyna, "GenBoardColumn");
                                    }

                                    // The record is added on the UI thread because BoardData is
                                    // bound to the view, and ScrollLast1 is sent from the same
                                    // callback so the scroll follows the add. When the callback is
                                    // queued rather than run at once, it runs after the
                                    // surrounding try has finished.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(singleBMSData);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    });


                                }
                                catch (Exception)
                                {
                                    // A payload too short for its own counts, or an empty cell
                                    // list, ends up here and stops reading; the partial record is
                                    // not stored.
                                    BmsInstance.IsReadBoardRecords = false;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }
                // Reply carrying the BMS clock. It has six bytes: the year as an offset from 2000,
                // then month, day, hour, minute and second, each padded to two digits with D2. The
                // result is shown in BMSTime and followed by a one-second ShowSuccess pulse.
                case 0xB1: // 校准BMS时间
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            string time = "";
                            int year = _rpack.Bytes[0] + 2000;
                            time += year.ToString();
                            time += "-";
                            time += _rpack.Bytes[1].ToString("D2");
                            time += "-";
                            time += _rpack.Bytes[2].ToString("D2");
                            time += " ";
                            time += _rpack.Bytes[3].ToString("D2");
                            time += ":";
                            time += _rpack.Bytes[4].ToString("D2");
                            time += ":";
                            time += _rpack.Bytes[5].ToString("D2");
                            BmsInstance.BMSTime = time;
                            // The pulse runs on a thread-pool task, so Thread.Sleep blocks that
                            // task and not the caller. ShowSuccess is set, held for 1000 ms and
                            // cleared.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Write acknowledgements (0xD0, 0xD2, 0xD6, 0xD4, 0xD8, 0xDA, 0xE2, 0xAE, 0xDC,
                // 0xDE, 0xE4, 0xB5, 0xA8, 0xE0, listed in step order) share one shape.
                // RestoreStatus runs first; then, if num is nonzero, a background task clears
                // ShowExecuting and holds ShowErr for 2000 ms. ReadStatu is set to the Writing
                // step whether or not the write failed. Steps are numbered by parameter group, not
                // by command code, so 0xD6 is step 3 and 0xD4 is step 4.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // ReadStatu is the localized Writing text followed by the step counter,
                        // here step 1 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read-back replies use the same error pulse, set the Reading step and then decode
                // the payload. 0xD1 fills FormCfg1[0]: an enable byte (nonzero means on), then
                // big-endian warning, protection and recovery values divided by 1000 and formatted
                // with three decimals, then a one-byte delay multiplied by 100. Bytes 0x0E 0x74
                // give 3700 and the text 3.700; a delay byte of 20 gives 2000. The payload needs
                // at least 8 bytes.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        int i = 0;
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[i++] != 0;
                        int warning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        int protect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        int recovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 2 with the 0xD3 read-back; nothing is
                        // decoded.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        int i = 0;
                        // Same eight-byte layout as 0xD1, stored into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[i++] != 0;
                        int warning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        int protect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        int recovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 4 with the 0xD5 read-back, although its
                        // command code is lower than 0xD6, which is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        int i = 0;
                        // Same eight-byte layout as 0xD1, stored into FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[i++] != 0;
                        int warning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        int protect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        int recovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 3 with the 0xD7 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        int i = 0;
                        // Same eight-byte layout as 0xD1, stored into FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[i++] != 0;
                        int warning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        int protect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        int recovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 5 with the 0xD9 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        int i = 0;
                        // 0xD9 fills BmsCfgs[0]: an enable byte, then three big-endian 16-bit
                        // values passed unscaled except the last, which is multiplied by 100.
                        // Unlike the FormCfg1 replies, the delay here takes two bytes, so the
                        // payload is 7 bytes. A delay of 0x00 0x0A is stored as 1000.
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[i++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protect = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        ushort delay = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 6 with the 0xDB read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        int i = 0;
                        // 0xDB fills BmsCfgs[2]. Warning and protection are read as signed 16-bit
                        // values and stored as their magnitude: 0xFF 0x38 is -200 and is stored as
                        // 200. Math.Abs throws OverflowException for 0x80 0x00, and nothing here
                        // catches it. The delay is multiplied by 100. The auto-recovery delay and
                        // the locked-times count go unscaled to named BMS configs, so the payload
                        // needs 11 bytes.
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[i++] != 0;
                        short warning = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        // 高字节保存为负
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        short protect = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        short delay = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        short autoRecoveryDelay = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_DisChargeCurrentOverCurrentAutoRecoveryDelay").SetValue(autoRecoveryDelay);
                        short lockedTimes = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_DisChargeCurrentOverCurrentLockedNumberTimes").SetValue(lockedTimes);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 9 with the 0xDD read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        int i = 0;
                        // 0xDD fills the charge low and charge high temperature groups of
                        // FormCfg2, which share the single enable byte. Each value is divided by
                        // 10, rounded to two decimals, reduced by 273 and formatted with two
                        // decimals: 2530 gives 253.0 - 273 = -20.00, and 3230 gives 50.00. The
                        // payload is 13 bytes: the enable byte plus six 16-bit values.
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeLowTemp].IsEnable = _rpack.Bytes[i++] != 0;
                        int lowWarning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeLowTemp].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        int lowProtect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeLowTemp].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        int lowRecovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeLowTemp].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeHighTemp].IsEnable = BmsInstance.FormCfg2[(int)FormCfg2.ChargeLowTemp].IsEnable;
                        int highWarning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeHighTemp].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        int highProtect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeHighTemp].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        int highRecovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeHighTemp].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                       
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 10 with the 0xDF read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        int i = 0;
                        // Same 13-byte layout and temperature formula as 0xDD, for the discharge
                        // low and discharge high groups, which also share one enable byte.
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeLowTemp].IsEnable = _rpack.Bytes[i++] != 0;
                        int lowWarning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeLowTemp].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        int lowProtect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeLowTemp].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        int lowRecovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeLowTemp].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeHighTemp].IsEnable = BmsInstance.FormCfg2[(int)FormCfg2.DisChangeLowTemp].IsEnable;
                        int highWarning = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeHighTemp].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        int highProtect = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeHighTemp].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        int highRecovery = (ushort)(_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++];
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeHighTemp].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 7 with the 0xE3 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        // 0xE3 carries a further protection value and delay for each current
                        // direction. Each value is read signed and stored as its magnitude, and
                        // each one-byte delay is multiplied by 25, so a byte of 8 becomes 200.
                        // Discharge goes to BmsCfgs[2] slots 3 and 4 and charge to BmsCfgs[0]
                        // slots 3 and 4, the same groups that 0xDB and 0xD9 fill. The payload is 6
                        // bytes.
                        int i = 0;
                        // 高字节保存为负
                        short dischargeProtect2 = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeProtect2));
                        byte dischargeDelay2 = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeDelay2 * 25);
                        short chargeProtect2 = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(chargeProtect2));
                        byte chargeDelay2 = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(chargeDelay2 * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 11 with the 0xE5 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        // 0xE5 starts with a one-byte short-circuit delay multiplied by 50 and
                        // stored in BmsCfgs[2].Configs[5], so a byte of 4 becomes 200. Two signed
                        // 16-bit voltage differences follow and go unscaled to named BMS configs.
                        // The payload is 5 bytes.
                        int i = 0;
                        byte shortCircuitDelay = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 50);
                        short cellFailureVoltageDiff = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingCellFailureVoltageDiff").SetValue(cellFailureVoltageDiff);
                        short cellRecoveryVoltageDiff = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingCellRecoveryVoltageDiff").SetValue(cellRecoveryVoltageDiff);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 13 with the 0xA0 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        // 0xA0 carries a sleep voltage divided by 1000 (3000 becomes 3.0) and a
                        // sleep delay passed unscaled, both into BmsCfgs[3]. A standby sleep delay
                        // scaled by 0.1 (600 becomes 60) goes to a named BMS config. The payload
                        // is six bytes.
                        int i = 0;
                        ushort sleepVoltage = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        ushort sleepDelay = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                        ushort standbySleepDelay = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingStandbySleepDelay").SetValue(standbySleepDelay * 0.1);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 12 with the 0xB6 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        // 0xB6 carries a balance voltage divided by 1000, a voltage difference and
                        // the value v5, the last two unscaled, all into BmsCfgs[3]. The high and
                        // low temperature limits use (raw - 2730) * 0.1, so 3230 becomes 50.0, the
                        // same result the /10 - 273 form gives for such values. A time value
                        // scaled by 0.1 follows. The payload is 12 bytes.
                        int i = 0;
                        ushort balanceVoltage = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                        ushort balanceVoltageDiff = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);

                        ushort v5 = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[4].SetValue(v5);

                        double highTemperature = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) - 2730) * 0.1;
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingMO_BatteryBalancedHighTemperatureProhibit").SetValue(highTemperature);
                        double  lowTemperature = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) - 2730)*0.1;
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingMO_BatteryBalancedLowTemperatureProhibit").SetValue(lowTemperature);
                        double balanceTime = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]));
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingStaticMO_BatteryBalancedTimed").SetValue(balanceTime*0.1);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 8 with the 0xAF read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        // 0xAF fills BmsCfgs[1] with a cut-off voltage divided by 1000, a cut-off
                        // current left unscaled and a one-byte low warning value left unscaled.
                        // The payload is five bytes.
                        int i = 0;
                        ushort cutOffVoltage = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        ushort cutOffCurrent = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowWarning = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Acknowledgement that shares step 14 with the 0xE1 read-back.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                      
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        int i = 0;
                        // 0xE1 fills the BMSHighTemp group with an enable byte and three
                        // temperatures, using the same formula and two-decimal text as 0xDD. The
                        // payload is seven bytes.
                        BmsInstance.FormCfg2[(int)FormCfg2.BMSHighTemp].IsEnable = _rpack.Bytes[i++] != 0;
                        int warning = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.BMSHighTemp].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        int protect = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.BMSHighTemp].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        int recovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.BMSHighTemp].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        // 0xE6 to 0xE9 close the sequence. ShowExecuting is cleared at once on
                        // this thread, not only on error, and ReadStatu is emptied instead of
                        // showing a step, so the error task only pulses ShowErr.
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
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
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        int i = 0;
                        // 0xE7 fills FormCfg2 slots 6 and 5, which have no name in the FormCfg2
                        // enum and share one enable byte. Slot 6 comes first in the payload.
                        // Values use the same temperature formula as 0xDD, and the payload is 13
                        // bytes.
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[i++] != 0;
                        int highWarning = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        int highProtect = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        int highRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        int lowWarning = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        int lowProtect = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        int lowRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE8:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Final acknowledgement before the 0xE9 read-back; like 0xE6 it empties
                        // ReadStatu rather than showing a step.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE9:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        // 0xE9 carries recovery values in a 30-byte payload. The four voltage
                        // values go to FormCfg1 in the order 0, 2, 1, 3 and use plain ToString, so
                        // 3500 becomes 3.5 rather than the 3.500 that 0xD1 shows. The current
                        // values follow, the discharge one signed and stored as its magnitude.
                        // Seven temperatures then go to FormCfg2 in the order 4, 0, 2, 1, 3, 5, 6
                        // without fixed decimals, so 2980 gives 25. The last two values go to
                        // BmsCfgs[4].
                        int i = 0;
                        // 均衡压差电压、总电压等告警恢复值
                        int cellOverChargeRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(cellOverChargeRecovery / 1000.0, 3).ToString());
                        int totalOverDischargeRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(totalOverDischargeRecovery / 1000.0, 3).ToString());
                        int cellOverDischargeRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(cellOverDischargeRecovery / 1000.0, 3).ToString());
                        int totalOverChargeRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(totalOverChargeRecovery / 1000.0, 3).ToString());
                        ushort chargeCurrentRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[5].SetValue(chargeCurrentRecovery);
                        short dischargeCurrentRecovery = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(Math.Abs(dischargeCurrentRecovery));
                        // 温度告警恢复值
                        int bmsHighTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.BMSHighTemp].SetWarnningRecoveryValue((Math.Round(bmsHighTempRecovery / 10.0, 2) - 273).ToString());
                        int chargeLowTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeLowTemp].SetWarnningRecoveryValue((Math.Round(chargeLowTempRecovery / 10.0, 2) - 273).ToString());
                        int chargeHighTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.ChargeHighTemp].SetWarnningRecoveryValue((Math.Round(chargeHighTempRecovery / 10.0, 2) - 273).ToString());
                        int dischargeLowTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeLowTemp].SetWarnningRecoveryValue((Math.Round(dischargeLowTempRecovery / 10.0, 2) - 273).ToString());
                        int dischargeHighTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[(int)FormCfg2.DisChangeHighTemp].SetWarnningRecoveryValue((Math.Round(dischargeHighTempRecovery / 10.0, 2) - 273).ToString());
                        int ambientLowTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningRecoveryValue((Math.Round(ambientLowTempRecovery / 10.0, 2) - 273).ToString());
                        int ambientHighTempRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningRecoveryValue((Math.Round(ambientHighTempRecovery / 10.0, 2) - 273).ToString());
                        ushort v18 = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(v18);
                        ushort v19 = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(v19);
                    }
                    break;
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xA6 capacity reply: remaining, full and design capacity, each
                        // big-endian and multiplied by 10 (500 becomes 5000), stored into
                        // SystemCfgs[5]. num is not checked, and a one-second ShowSuccess pulse
                        // follows. On these system items SetValue is assigned as a property,
                        // unlike the SetValue calls on BMS config items.
                        int i = 0;
                        int remainingCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;

                        int fullCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;

                        int designCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xED stores the start-up current in SystemCfgs[3].Configs[0] and the
                        // interval time in a named system config, both unscaled. The interval is
                        // the second word of the payload even though it is stored first.
                        int i = 0;
                        ushort startUpCurrent = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        ushort intervalTime = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        GlobalMaster.GetSystemConfig("SysConfig_StartUpCurrentSettingIntervalTime").SetValue = intervalTime;
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // 0xEB protocol setting. A valid reply is exactly three bytes: CAN code,
                        // RS485 code and mode. Each code is looked up in its list and the matching
                        // position becomes the selected index; if several entries share a code the
                        // last one wins, and if none matches the previous index stays. A reply of
                        // any other length sets all three settings to -1. The return ends the
                        // method just as break would.
                        if(_rpack.Bytes.Length == 3)
                        {
                            var cantype = _rpack.Bytes[i++];
                            var rstype = _rpack.Bytes[i++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[i++];
                            for (int j = 0;j < CANProtocolCodes.Count();j++)
                            {
                                if(CANProtocolCodes[j].Code == cantype)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                }
                            }
                            for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
                            {
                                if (RS485ProtocolCodes[j].Code == rstype)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
                                }
                            }
                            return;
                        }
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -1;
                    }
                    break;
                // 0xFB heater settings are stored only when num is 0. Byte 0 equal to 1 turns the
                // status on. Bytes 1-2 and 3-4 are each combined by ByteArray2Int, reduced by 2730
                // and scaled by 0.1 to give the open and close temperatures. MessageWindowInfo is
                // told whether the reply succeeded in either case, and a successful reply needs
                // five bytes.
                case 0xFB: // 加热温度
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            GlobalMaster.GetSystemConfig("MO_HeatingMO_HeatingStatus").BValue = _rpack.Bytes[0] == 1;
                            GlobalMaster.GetSystemConfig("MO_HeatingOpenTemperature").SetValue = (GlobalMaster.ByteArray2Int(new byte[] { _rpack.Bytes[1], _rpack.Bytes[2] }) - 2730) * 0.1;
                            GlobalMaster.GetSystemConfig("MO_HeatingCloseTemperature").SetValue = (GlobalMaster.ByteArray2Int(new byte[] { _rpack.Bytes[3], _rpack.Bytes[4] }) - 2730) * 0.1;
                        }
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xFF carries several kinds of reply, told apart by the first byte, and
                        // is handled only when num is 0 and the payload is not empty.
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var b = _rpack.Bytes;
                            switch (b[0])
                            {
                                case 0xe5:
                                    //远程升级
                                    if (b.Length > 25)
                                    {
                                        byte[] checkbyte = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                        // Only replies longer than 25 bytes reach this check. If
                                        // the first 25 bytes equal the fixed table exactly, a
                                        // success pulse follows; any difference gives an error
                                        // pulse; either way the method returns. A 0xE5 reply of 25
                                        // bytes or fewer does nothing.
                                        if (b.Take(25).SequenceEqual(checkbyte))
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
                                        return;
                                    }
                                    break;
                                //PC 防盗阀值
                                case 0xef:
                                    // 0xEF gives a big-endian threshold from bytes 1 and 2 (0x01
                                    // 0xF4 gives 500) and two flags from bytes 3 and 4, where only
                                    // the value 1 counts as Enable. Five bytes are needed.
                                    CommunicationAntiTheftThreshold = (b[1] << 8) + b[2];
                                    CommunicationAntiTheftEnableState = b[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = b[4] == 1 ? "Enable" : "Disable";
                                    break;
                                default:

                                    // Any other first byte is used only when the payload is
                                    // exactly six bytes. The whole payload then goes through
                                    // GlobalMaster.Jiami and the result is stored in RandomChar;
                                    // other lengths are ignored.
                                    if (b.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(b).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                // Unlisted commands only report the outcome and decode nothing. With a non-null
                // payload RestoreStatus is called, and num chooses between a two-second ShowErr
                // pulse and a one-second ShowSuccess pulse.
                default:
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
