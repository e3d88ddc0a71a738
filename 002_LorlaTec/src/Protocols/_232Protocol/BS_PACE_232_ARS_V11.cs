/*
 * Decodes each reply pack from the battery management board and writes the results into the shared
 * BmsInstance model, whose properties and collections the monitoring and settings screens show.
 * AnalyseData chooses a branch by the command byte. Live-data replies (0x42, 0x44) refresh the
 * selected pack's cells, temperatures, alarms and state bits. Version replies fill text fields,
 * and 0xA1 appends one stored history record. The remaining acknowledge/read pairs walk a
 * fifteen-step parameter sequence whose progress text sits in ReadStatu. Bound collections are
 * rebuilt through the UI dispatcher, while scalar fields are written on the caller's thread, and
 * result flags are flashed on background tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    //BS协议
    public partial class BS_PACE_232_ARS_V11 : RS232Protocal
    {
        /// <summary>
        /// Called once per received pack, and only _rpack.cmd selects the branch. With a null Bytes
        /// array nearly every branch does nothing; 0xA1 is the exception and clears
        /// IsReadBoardRecords. Multi-byte fields throughout are read big-endian as (high &lt;&lt;
        /// 8) + low, so the bytes 0x0C 0xE4 give 3300. A non-zero _rpack.num is treated as a
        /// failure result from the board.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case is independent and ends in break, except the empty-record path of 0xA1,
            // which returns from the method.
            switch (_rpack.cmd)
            {
                // A reply to command 0 is only used when it carries at least 20 bytes; a shorter
                // one is ignored and RestoreStatus is not called either.
                case 0:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is read as ASCII with NUL padding and spaces
                            // removed, so "AB 1.0\0\0" is stored as "AB1.0".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // Bytes[0] is passed to InitPACKS to rebuild the per-pack model; only the first
                // byte is read.
                case 0x90://设置pack号
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication flag and the timeout counter are indexed with the view
                        // model's SelectPack as it stands, whereas the monitoring branches below
                        // index MonitoringData with BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0x00;
                        // Setting Analysed tells the TaskManager that this reply has been
                        // consumed.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // The cell-voltage reply carries pack voltage, current, SOC, SOH, cycles,
                // capacities, cell voltages and temperatures. All of it is written to
                // MonitoringData[SelectPack - 1], so SelectPack is 1-based here.
                case 0x42://单体电压
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload; its second argument is true only when
                        // PACKCOMMAND[0] is 0xFF. Only packs[0] is read below.
                        var t = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (t != null && t.packs[0] != null)
                        {
                            double total = 0;
                            // CurrentAdr is updated before the plausibility check, so it changes
                            // even when the frame is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums every entry in SingleBatteryVoltages; the sum is compared with
                            // the reported pack voltage in the same raw unit.
                            foreach (var item in t.packs[0].SingleBatteryVoltages)
                            {
                                total += item;
                            }
                            // A frame is kept only if the cell sum lies within 80% to 120% of
                            // PackAllVoltage. With a pack value of 52000 the accepted range is
                            // 41600 to 62400, so sixteen cells of 3250 (sum 52000) pass, while a
                            // frame with half its cells reading 0 fails. Rejected frames leave all
                            // monitoring data untouched.
                            if (total < t.packs[0].PackAllVoltage * 0.8 || total > t.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames; every parse failure in the
                                // 0x42 and 0x44 branches increments it.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // Raw pack voltage is scaled by 1/1000 and raw current by 1/100 before
                            // storing; the other pack fields are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = t.packs[0].PackAllVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = t.packs[0].PackCurrent / 100;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = t.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = t.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = t.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = t.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = t.packs[0].PackFullyCapacity;
                            // The cell list and the max/min statistics are refreshed only when the
                            // reply reports at least one cell; otherwise the previous values stay.
                            if (t.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is a bound collection, so it is cleared and
                                // refilled on the UI thread. The lambda keeps using t after this
                                // method has returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Clear drops the Alarm and IsBalanced values that the 0x44
                                    // branch wrote onto the old entries. They are saved here first
                                    // and put back by position.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> blances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            blances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < t.packs[0].BatteryNum; i++)
                                        {
                                            // Old alarm and balance values are carried over only
                                            // if the old list had at least BatteryNum entries.
                                            // Growing from 15 to 16 cells therefore resets every
                                            // cell to AlarmEnum.无异常 and not balanced, while 16 to
                                            // 16 keeps them all.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, t.packs[0].SingleBatteryVoltages[i], (t.packs[0].BatteryNum <= alarms.Count ? alarms[i] : AlarmEnum.无异常), t.packs[0].BatteryNum <= blances.Count ? blances[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < t.packs[0].BatteryNum; i++)
                                        {
                                            // On the first fill there are no earlier flags, so the
                                            // constructor's defaults apply.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, t.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max, min and their positions are computed at once on the calling
                                // thread over the whole SingleBatteryVoltages array, not only its
                                // first BatteryNum entries. They do not wait for the UI rebuild
                                // above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = t.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = t.packs[0].SingleBatteryVoltages.Min();
                                // Positions are 1-based and IndexOf returns the first match on
                                // ties. For [3300, 3350, 3280] the max is 3350 at 2 and the min is
                                // 3280 at 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(t.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(t.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // For the example above the difference is 3350 - 3280 = 70 in the
                                // raw cell unit.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt the same way on the UI thread. The last two
                            // sensors are labelled as MOS and environment, and the others are
                            // numbered from 1.
                            if (t.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Only alarms are carried over here. Each position keeps
                                        // its old alarm while i is below the old count, so unlike
                                        // the cell list a longer new list keeps the alarms it can
                                        // match.
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < t.packs[0].TemperatureNum; i++)
                                        {
                                            // With TemperatureNum 6, indexes 0 to 3 become
                                            // TemperatureHeader1 to TemperatureHeader4, index 4
                                            // gets the MOS label and index 5 the environment
                                            // label. With TemperatureNum 1 only the environment
                                            // entry is produced.
                                            if (i < t.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw values are in tenths with an offset of 2730,
                                                // so (raw - 2730) * 0.1 is rounded to one decimal:
                                                // 2980 gives 25.0 and 2630 gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((t.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.无异常));
                                            }
                                            else if (i == t.packs[0].TemperatureNum - 2)
                                            {
                                                // The next-to-last sensor, with the same conversion
                                                // and alarm carry-over as the numbered ones.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((t.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.无异常));
                                            }
                                            else if (i == t.packs[0].TemperatureNum - 1)
                                            {
                                                // The last sensor always takes the environment
                                                // label.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((t.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.无异常));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < t.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < t.packs[0].TemperatureNum - 2)
                                            {
                                                // First fill: the same labels and conversion, with
                                                // the constructor's default alarm.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((t.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == t.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((t.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == t.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((t.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry, and
                            // RestoreStatus is called only on this success path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack; the frame is logged
                            // (if logging is on) and counted, and nothing else changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The alarm/state reply is parsed inside a try, so any exception from parsing or
                // indexing is logged and counted in errIndex instead of escaping AnalyseData.
                case 0x44://告警、控制状态
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // PACKAlarms takes the same arguments as PACKAnalog in the 0x42
                            // branch.
                            var data = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (data == null || data.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // The pack-voltage alarm value is stored as delivered, without
                            // scaling.
                            BmsInstance.VAlarm = data.packs[0].PACKAllVoltage;
                            //处理均衡状态
                            var blances = BalancedStatus2Array(new byte[] { data.packs[0].EqualisationStates1, data.packs[0].EqualisationStates2 });

                            // Per-cell alarm and balance flags are written onto the existing list
                            // entries only when the counts match exactly. They therefore land only
                            // after a 0x42 reply has built a list of the same length; otherwise
                            // this part is skipped silently.
                            if (data.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[0].SingleBatteryAlarms[i];
                                    // blances is indexed by cell position, built from the two
                                    // equalisation state bytes.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = blances[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they are applied only when
                            // the reply has one alarm per displayed temperature entry.
                            if (data.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < data.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // The bits of ProtectStates2 and InstructionsStates are decoded one
                            // flag each; the masks are single bits, so each test is a plain bit
                            // check.
                            BmsInstance.PackStates.FullyCharge = (data.packs[0].ProtectStates2 & 0x80) == 0x80;//充满
                            BmsInstance.PackStates.UpdateChargeMOSState((data.packs[0].InstructionsStates & 0x02) == 0x02);//充电MOS
                            BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[0].InstructionsStates & 0x04) == 0x04);//放电MOS
                            BmsInstance.PackStates.UpdateHeaterEnable((data.packs[0].InstructionsStates & 0x80) == 0x80);//加热膜开关
                            BmsInstance.PackStates.ACin = (data.packs[0].InstructionsStates & 0x20) == 0x20;//直流侧插座
                            BmsInstance.PackStates.Limit = (data.packs[0].InstructionsStates & 0x01) == 0x01;//限功率模式
                            // Charge and discharge flags come from the sign of the current stored
                            // by the last accepted 0x42 reply. A current of exactly 0 sets both to
                            // false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;//充电电流
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;//放电电流
                            // LED alarm and power-limit enable are inverted, so a set bit 0x20 or
                            // 0x10 in ControlStates means disabled. The beep bit 0x01 is used as
                            // it is.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((data.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((data.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[0].ControlStates & 0x01) == 0x01);
                            
                            // Fault, protection and warning texts are kept per pack, at SelectPack
                            // - 1, and the selected pack's texts are then copied to the Current*
                            // properties.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[0].ErrStates);
                            // GetProtectStr takes both protection bytes and the instruction byte;
                            // the 0xA1 history branch passes its bytes in the same positions.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[0].ProtectStates1, data.packs[0].ProtectStates2, data.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[0].AlarmStates1, data.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus is a one-shot flag. The first 0x44 reply after it is
                            // set copies bit 0x08 of ControlStates, inverted, into system config
                            // "0x99_0809". Later replies leave that config alone until the flag is
                            // set again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((data.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            GlobalMaster.RestoreStatus();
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
                // The first 20 payload bytes are read as ASCII, so a payload shorter than 20 bytes
                // makes GetString throw.
                case 0xC1://ps版本信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                // The first 30 characters of this version reply describe the board and anything
                // after them describes the pack. The usable length is taken as half of InfoLen.
                case 0xC2://pps版本信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // With InfoLen 80, total is 40: characters 0 to 29 go to bmsinfo and 30 to
                        // 39 to packinfo.
                        var total = _rpack.InfoLen / 2;
                        bool exitsPack = false;
                        var ascBytespack = new Byte[total - 30];
                        string bmsinfo = string.Empty, packinfo = string.Empty;
                        for (int i = 0; i < total; i++)
                        {
                            if (i <= 29)
                            {
                                // The whole buffer is decoded again on every pass and one
                                // character is taken at position i.
                                var t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsinfo += t;
                            }
                            else
                            {
                                // exitsPack becomes true only if total exceeds 30, so PACKInfo is
                                // updated only when the reply is longer than the board part.
                                exitsPack = true;
                                if (i - 30 < ascBytespack.Length)
                                {
                                    var t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packinfo += t;
                                }
                            }
                        }
                        // NUL padding and spaces are removed, as for the other version strings.
                        bmsinfo = bmsinfo.Replace("\0", "").Replace(" ", "");
                        if (exitsPack)
                        {
                            packinfo = packinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packinfo;
                        }
                        BmsInstance.BMSInfo = bmsinfo;
                    }
                    break;
                // The hardware version is the last 10 bytes and everything before it is the
                // software version. A 30-byte payload splits into 20 bytes of software text and 10
                // bytes of hardware text.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var softVersionLen = _rpack.Bytes.Length - 10;
                        var softVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, softVersionLen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softVersion;
                        var hwVersion = Encoding.ASCII.GetString(_rpack.Bytes, softVersionLen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hwVersion;
                    }
                    break;
                // Each 0xA1 reply is one stored history record from the board, appended to
                // BoardData. An empty payload, a null payload, or any exception while parsing ends
                // the read by clearing IsReadBoardRecords.
                case 0xA1://BMS数据
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            // return rather than break: nothing after the switch runs, although
                            // nothing follows it now.
                            return;
                        }
                        try
                        {
                            var dat = _rpack.Bytes;

                            var data = new SinglePackData
                            {
                                PackNo = 1
                            };
                            int index = 0;
                            string dateStr = string.Empty;
                            // Six bytes give the record time. The first byte is added to 2000 for
                            // the year, and the fields are not zero-padded, unlike the 0xB1
                            // branch.
                            dateStr += dat[index++] + 2000;
                            dateStr += "-";
                            dateStr += dat[index++];
                            dateStr += "-";
                            dateStr += dat[index++];
                            dateStr += " ";
                            dateStr += dat[index++];
                            dateStr += ":";
                            dateStr += dat[index++];
                            dateStr += ":";
                            dateStr += dat[index++];
                            data.DataTime = dateStr;
                            // The record number is one past the count of records already in
                            // BoardData when this reply is parsed.
                            data.Index = BmsInstance.BoardData.Count + 1;
                            // A count byte is followed by that many big-endian cell voltages,
                            // which are stored unscaled.
                            var len1 = dat[index++];
                            for (int i = 0; i < len1; i++)
                            {
                                data.SingleBMSVoltages.Add((dat[index++] << 8) + dat[index++]);
                            }
                            // A second count byte is followed by that many temperatures, converted
                            // as (raw - 2730) / 10; the raw value 2980 gives 25.0.
                            var len2 = dat[index++];
                            for (int i = 0; i < len2; i++)
                            {
                                var value = (((dat[index++] << 8) + dat[index++]) - 2730) / 10.0;
                                data.Temperatures.Add(value);
                            }
                            // Current is signed: the bytes 0xFF 0x38 are cast to short -200 and
                            // stored as -2.00. The following voltage is unsigned and scaled by
                            // 1/1000.
                            data.Current = (short)((dat[index++] << 8) + dat[index++]) / 100.0;
                            data.TotalVoltage = ((dat[index++] << 8) + dat[index++]) / 1000.0;
                            // Both capacities are sent in units of 10, so a raw 500 is stored as
                            // 5000.
                            data.RemainingCapacity = ((dat[index++] << 8) + dat[index++]) * 10;
                            data.FullCapacity = ((dat[index++] << 8) + dat[index++]) * 10;
                            // SOC is rounded to a whole number and clamped to 0..100, so a
                            // remaining capacity above the full capacity still shows as 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Five status bytes follow. info, info1, info2 and info3 are named for
                            // their position; chk is the fifth byte and is passed to GetAlarmStr.
                            byte info, info1, info2, info3, chk, cmd;
                            info = dat[index++];
                            info1 = dat[index++];
                            info2 = dat[index++];
                            info3 = dat[index++];
                            chk = dat[index++];
                            cmd = 0;
                            // The trailing byte is optional; it is read only if at least one byte
                            // remains, and otherwise 0 is used.
                            if (dat.Count() >= index + 1)
                            {
                                cmd = dat[index++];
                            }
                            // Max and Min throw on an empty cell list, and a short payload throws
                            // on indexing. Either way the catch below stops the record read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The bytes go to the same text helpers as the 0x44 branch, by
                            // position: info2 for faults, info/info1/cmd for protection, and
                            // info3/chk for warnings.
                            data.ErrMsg = GetFaultStr(info2);
                            data.ProtectMsg = GetProtectStr(info, info1, cmd);
                            data.WarnningMsg = GetAlarmStr(info3, chk);
                            // The history grid gets its columns, sized by cell and temperature
                            // count, only while isGenedSaveRecordsCloumn is false; the flag is not
                            // changed here.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound, so the record is added on the UI thread and the
                            // grid is then told to scroll to the last row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any parse failure ends the record read without logging or counting
                            // in errIndex.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // The board clock reply is six bytes, with the year offset by 2000 and every other
                // field zero-padded to two digits. The success flag is then shown for one second.
                case 0xB1://BMS时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dat = _rpack.Bytes;
                        //解析日期时间
                        string dateStr = string.Empty;
                        dateStr += dat[0] + 2000;
                        dateStr += "-";
                        dateStr += (dat[1]).ToString("D2");
                        dateStr += "-";
                        dateStr += (dat[2]).ToString("D2");
                        dateStr += " ";
                        dateStr += (dat[3]).ToString("D2");
                        dateStr += ":";
                        dateStr += (dat[4]).ToString("D2");
                        dateStr += ":";
                        dateStr += (dat[5]).ToString("D2");
                        BmsInstance.BMSTime = dateStr;
                        // The flag is raised and lowered on a pool thread, so the one-second sleep
                        // does not block the receive path.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Every write acknowledgement in the parameter sequence follows the same pattern.
                // It restores status and, on a non-zero result, clears ShowExecuting and shows the
                // error flag for two seconds. It then sets ReadStatu to "Writing (k/15)". The step
                // text is updated even after a failure.
                case 0xD0://设置采集点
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
                        // Step numbers come from the pairs, not from command order: D0/D1 is 1,
                        // D2/D3 is 2, D6/D7 is 3, D4/D5 is 4, D8/D9 is 5, DA/DB is 6, E2/E3 is 7,
                        // AE/AF is 8, DC/DD is 9, DE/DF is 10, E4/E5 is 11, B5/B6 is 12, A8/A0 is
                        // 13 and E0/E1 is 14.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Each FormCfg1 read reply is laid out as an enable byte, then warning, protection
                // and recovery as big-endian 16-bit values, then a delay byte. That makes 8 bytes,
                // and a shorter payload throws out of AnalyseData.
                case 0xD1://读取采集点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // This reply fills FormCfg1[0]; D3, D5 and D7 fill entries 1, 2 and 3 in
                        // the same layout. Any non-zero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = dat[index++] != 0;
                        var warm = (dat[index++] << 8) + dat[index++];//预警值
                        // Thresholds are divided by 1000 and passed as text with three decimals,
                        // so 0x0E 0x10 = 3600 becomes "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warm / 1000.0, 3)).ToString("F3"));
                        var pro = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(pro / 1000.0, 3)).ToString("F3"));
                        var rer = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(rer / 1000.0, 3)).ToString("F3"));
                        var delay = dat[index++];//延时值
                        // The delay byte is in units of 100, so 5 becomes "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2://设置体温采集点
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
                case 0xD3://读取体温采集点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // The same layout as 0xD1, written to FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = dat[index++] != 0;
                        var warm = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warm / 1000.0, 3)).ToString("F3"));
                        var pro = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(pro / 1000.0, 3)).ToString("F3"));
                        var rer = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(rer / 1000.0, 3)).ToString("F3"));
                        var delay = dat[index++];//延时值
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4://设置过流阈值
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
                case 0xD5://读取过流阈值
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // The same layout as 0xD1, written to FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = dat[index++] != 0;
                        var warm = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warm / 1000.0, 3)).ToString("F3"));
                        var pro = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(pro / 1000.0, 3)).ToString("F3"));
                        var rer = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(rer / 1000.0, 3)).ToString("F3"));
                        var delay = dat[index++];//延时值
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6://设置单体电压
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
                case 0xD7://读取单体电压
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // The same layout as 0xD1, written to FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = dat[index++] != 0;
                        var warm = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warm / 1000.0, 3)).ToString("F3"));
                        var pro = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(pro / 1000.0, 3)).ToString("F3"));
                        var rer = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(rer / 1000.0, 3)).ToString("F3"));
                        var delay = dat[index++];//延时值
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8://设置总压采集点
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
                case 0xD9://读取总压采集点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // An enable byte is followed by two unsigned 16-bit thresholds, stored as
                        // raw integers without scaling, and a delay byte in units of 100 for
                        // Configs[2].
                        BmsInstance.BmsCfgs[0].IsEnable = dat[index++] != 0;
                        var oll1 = (dat[index++] << 8) + dat[index++];//过充阈值
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(oll1);
                        var ull1 = (dat[index++] << 8) + dat[index++];//过放阈值
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(ull1);
                        var delay1 = dat[index++];//延时值
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay1 * 100);
                    }
                    break;
                case 0xDA://设置总流采集点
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
                case 0xDB://读取总流采集点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = dat[index++] != 0;
                        // These two thresholds are cast to short and stored as magnitudes, so 0xFF
                        // 0x9C (-100) and 0x00 0x64 (100) both store 100.
                        var ocl = (short)((dat[index++] << 8) + dat[index++]);//过充阈值
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(ocl));
                        var dcl = (short)((dat[index++] << 8) + dat[index++]);//过放阈值
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dcl));
                        var delay1 = dat[index++];//延时值
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay1 * 100);
                    }
                    break;
                case 0xDC://设置总SOC采集点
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
                case 0xDD://读取总SOC采集点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // One enable byte serves two entries: the first three values go to
                        // FormCfg2[0] and the next three to FormCfg2[2], and FormCfg2[2] copies
                        // the same enable state. The payload is 13 bytes.
                        BmsInstance.FormCfg2[0].IsEnable = dat[index++] != 0;
                        var otw = (dat[index++] << 8) + dat[index++];//预警值
                        // Temperatures are in tenths of a kelvin: raw / 10 minus 273, with two
                        // decimals, so 3230 gives "50.00" and 2530 gives "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(otw / 10.0, 2) - 273)).ToString("F2"));
                        var otp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(otp / 10.0, 2) - 273)).ToString("F2"));
                        var otr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(otr / 10.0, 2) - 273)).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var utw = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(utw / 10.0, 2) - 273)).ToString("F2"));
                        var utp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(utp / 10.0, 2) - 273)).ToString("F2"));
                        var utr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(utr / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                case 0xDE://设置向上向下温度保护点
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
                case 0xDF://读取向上向下温度保护点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // The same layout as 0xDD, written to FormCfg2[1] and FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = dat[index++] != 0;
                        var otw = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(otw / 10.0, 2) - 273)).ToString("F2"));
                        var otp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(otp / 10.0, 2) - 273)).ToString("F2"));
                        var otr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(otr / 10.0, 2) - 273)).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var utw = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(utw / 10.0, 2) - 273)).ToString("F2"));
                        var utp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(utp / 10.0, 2) - 273)).ToString("F2"));
                        var utr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(utr / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                case 0xE2://设置放电过流保护点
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
                case 0xE3://读取放电过流保护点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // There is no enable byte in this reply. A signed 16-bit threshold is
                        // stored as its magnitude, and a delay byte in units of 25 goes to
                        // Configs[4], so 8 gives 200.
                        var ocp = (short)((dat[index++] << 8) + dat[index++]);//1分钟保护点
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ocp));
                        var delay = dat[index++];//1分钟延时值
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                case 0xE4://设置放电过流1分钟保护延时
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
                case 0xE5://读取放电过流1分钟保护延时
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // A single delay byte in units of 25 goes to Configs[5], so 4 gives 100.
                        var delay = dat[index];//1分钟延时值
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                case 0xA8://设置电流检测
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
                case 0xA0://读取电流检测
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // Two 16-bit values: the first is divided by 1000 for Configs[2] and the
                        // second is stored raw in Configs[3]. There is no enable byte.
                        var ocp = (dat[index++] << 8) + dat[index++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(ocp / 1000.0);
                        var delay = (dat[index++] << 8) + dat[index++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);
                    }
                    break;
                case 0xB5://设置电流检测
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
                case 0xB6://读取电流检测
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // The same layout as 0xA0, written to Configs[0] and Configs[1] of
                        // BmsCfgs[3].
                        var ocp = ((dat[index++] << 8) + dat[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(ocp / 1000.0);
                        var delay = (dat[index++] << 8) + dat[index++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(delay);
                    }
                    break;
                case 0xAE://设置电压报警点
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
                case 0xAF://读取电压报警点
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // A 16-bit value divided by 1000, a raw 16-bit value, and a final single
                        // byte stored as is fill Configs 0 to 2 of BmsCfgs[1].
                        var cell = (dat[index++] << 8) + dat[index++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cell / 1000.0);
                        var delay = (dat[index++] << 8) + dat[index++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(delay);
                        var lv = dat[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lv);
                    }
                    break;
                case 0xE0://设置电流检测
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
                case 0xE1://读取电流检测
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // An enable byte and three temperatures with the same tenths-of-kelvin
                        // conversion fill FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = dat[index++] != 0;
                        var otw = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(otw / 10.0, 2) - 273).ToString("F2"));
                        var otp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(otp / 10.0, 2) - 273).ToString("F2"));
                        var otr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(otr / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // 0xE6 is the last write acknowledgement of the sequence. It clears ShowExecuting
                // whatever the result and empties ReadStatu, while a non-zero result still shows
                // the error flag.
                case 0xE2 + 0x04:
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
                // 0xE7 is the last read reply and ends the sequence the same way as 0xE6.
                case 0xE3 + 0x04:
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
                        var dat = _rpack.Bytes;
                        int index = 0;
                        // The first three temperatures go to FormCfg2[6] and the next three to
                        // FormCfg2[5], the reverse of the order used by 0xDD and 0xDF; FormCfg2[5]
                        // copies the enable state of [6].
                        BmsInstance.FormCfg2[6].IsEnable = dat[index++] != 0;
                        var otw = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(otw / 10.0, 2) - 273).ToString("F2"));
                        var otp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(otp / 10.0, 2) - 273).ToString("F2"));
                        var otr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(otr / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var utw = (dat[index++] << 8) + dat[index++];//预警值
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(utw / 10.0, 2) - 273).ToString("F2"));
                        var utp = (dat[index++] << 8) + dat[index++];//保护值
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(utp / 10.0, 2) - 273).ToString("F2"));
                        var utr = (dat[index++] << 8) + dat[index++];//恢复值
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(utr / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three 16-bit values in units of 10 fill SystemCfgs[5] Configs 0 to 2 through
                // their SetValue property. The result code is not checked, and success is always
                // shown.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var dat = _rpack.Bytes;
                        int index = 0;
                        //单体过压门限
                        var remainingCapacity = (dat[index++] << 8) + dat[index++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        //单体欠压门限
                        var fullCapacity = (dat[index++] << 8) + dat[index++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        //均衡阈值门限
                        var designCapacity = (dat[index++] << 8) + dat[index++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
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
                        GlobalMaster.RestoreStatus();
                        var dat = _rpack.Bytes;
                        int index = 0;
                        var startUpCurrent = (dat[index++] << 8) + dat[index++];
                        // A single raw 16-bit value is stored in SystemCfgs[3].Configs[0] without
                        // scaling.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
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
                        GlobalMaster.RestoreStatus();
                        var dat = _rpack.Bytes;
                        // Only a three-byte reply is decoded, as CAN code, RS485 code and mode.
                        // Any other length sets all three settings to -1.
                        if (dat.Length == 3)
                        {
                            byte can = dat[0];
                            byte r3 = dat[1];
                            BmsInstance.ProtocolSetting.Mode = dat[2];
                            //can
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == r3)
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
                        GlobalMaster.RestoreStatus();
                        // A non-zero result code shows nothing in this branch, neither success nor
                        // error.
                        if (_rpack.num == 0)
                        {
                            var dat = _rpack.Bytes;
                            byte[] start = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            //codesetting return
                            if (dat.Length > 25 && dat[0] == 0xE5)//有错误信息
                            {
                                // A reply longer than 25 bytes whose first byte is 0xE5 counts as
                                // success only when its first 25 bytes equal the fixed prefix
                                // above; any other such reply shows the error flag. A reply of 25
                                // bytes or less, or one starting with another byte, shows no flag.
                                if (dat.Take(25).SequenceEqual(start))//正常
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else//错误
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
                // Every command not listed above is treated as a plain acknowledgement: a non-zero
                // result shows the error flag for two seconds, and zero shows success for one
                // second.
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
