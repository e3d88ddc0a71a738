/*
 * Decodes one response frame from the battery management unit over the serial link and writes the
 * results into shared state. AnalyseData switches on the frame's command byte, reads big-endian
 * fields from the payload in a fixed order, and stores scaled values on BmsInstance. Collections
 * bound to the view are rebuilt through the UI dispatcher, while timed status flags (ShowSuccess,
 * ShowErr) are pulsed on background tasks. Configuration read and write replies also set a
 * progress string counting steps out of 15. Shared services such as TaskManager, ConfigManager and
 * the connection view model are fetched from BootStrapper on each use rather than held in fields.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BS pace v1.3 LS
    /// </summary>
    public partial class BS_PACE_232_LS_V13 : RS232Protocal
    {
        /// <summary>
        /// Each case acts only when the payload is non-null; a null payload falls through to break
        /// with no state change. Most branches call GlobalMaster.RestoreStatus once a reply is
        /// accepted, but the 0x90 branch does not, and the 0x42 and 0x44 branches call it only
        /// after their data passes validation.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte selects the payload layout. Two-byte fields are big-endian
            // throughout: the first byte read is shifted left by 8 and the next byte is added,
            // relying on C# evaluating operands left to right.
            switch (_rpack.cmd)
            {
                case 0x00:  //汇报当前协议命令 开机通讯2-10ms再发或者通讯中断后1000-3000Ms再发
                    {
                        // Payloads shorter than 20 bytes are dropped without logging and without
                        // touching the error counter.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {

                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded, not just the first 20 bytes, and every
                            // NUL and space is removed. For example, the bytes for "AB 12"
                            // followed by two NULs become "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII
                                .GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)
                                .Replace("\0", "")
                                .Replace(" ", "");
                        }

                    }
                    break;
                case 0x90:  //汇报BMS配置数量 主动连接监控2-3秒后
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first payload byte is used and is passed to InitPACKS as
                            // the count; any further bytes are ignored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            TaskManager task = BootStrapper.Resolve<TaskManager>();
                            // The TaskManager counters are indexed by the connection view model's
                            // SelectPack, which is a separate property from BmsInstance.SelectPack
                            // used everywhere else in this method.
                            task.communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;  //收到监控回复后，清空

                            // Marks that the reply was parsed; the communication counter and
                            // timeout counter for the selected slot are both reset to zero around
                            // this step.
                            task.Analysed = true;
                            task.TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;  //连接成功后清空
                        }

                    }
                    break;
                case 0x42:  //汇报模拟量数据 每1秒发送
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only packs[0] of the parsed result is used; a null result or a null
                            // first pack goes to the else branch, which logs and counts an error.
                            PACKAnalog packAnalog = PACKAnalog(true, _rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAnalog != null && packAnalog.packs[0] != null)
                            {
                                // The cell voltages are summed so the total can be cross-checked
                                // against the pack total reported in the same frame.
                                double v = 0;
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var item in packAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    v += item;
                                }

                                // A frame is accepted only if the cell sum lies within 80% to 120%
                                // of PackAllVoltage. Example: 16 cells at 3300 sum to 52800; with
                                // PackAllVoltage 52800 the accepted band is 42240 to 63360, so it
                                // passes, while a sum of 40000 would be rejected.
                                if (v < packAnalog.packs[0].PackAllVoltage * 0.8 || v > packAnalog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex is shared by the length-failure path below and by
                                    // the 0x44 failure paths, so it counts every rejected
                                    // live-data frame.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                }
                                else
                                {
                                    #region MonitoringData


                                    // MonitoringData is indexed with SelectPack - 1, so SelectPack
                                    // is treated as 1-based. The total voltage is divided by 1000
                                    // and the current by 100: a raw total of 52800 gives 52.8, and
                                    // a raw current of -1500 gives -15.0.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                                    // When BatteryNum is zero, the cell list and the
                                    // max/min/difference fields keep their previous values.
                                    if (packAnalog.packs[0].BatteryNum > 0)
                                    {

                                        // The cell collection is rebuilt through the dispatcher
                                        // because the view binds to it. When called off the UI
                                        // thread, the rebuild is queued, so the max/min fields set
                                        // below can change before the list itself does.
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Alarm and balance states are written onto the
                                            // existing items by the 0x44 branch, so they are saved
                                            // before Clear and re-applied to the new items;
                                            // without this, every 0x42 frame would reset them.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> AlarmsBak = new ObservableCollection<PACKData.AlarmEnum>();
                                                ObservableCollection<bool> IsBalancedBak = new ObservableCollection<bool>();
                                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    AlarmsBak.Add(item.Alarm);
                                                    IsBalancedBak.Add(item.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                                {
                                                    // Saved states are carried over only if the new cell
                                                    // count is no larger than the old one. Example: with
                                                    // 16 old items, a 15-cell frame keeps the first 15
                                                    // states, but a 17-cell frame gives every cell
                                                    // NORMAL and unbalanced.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1,
                                                        packAnalog.packs[0].SingleBatteryVoltages[i], 
                                                        packAnalog.packs[0].BatteryNum <= AlarmsBak.Count ? AlarmsBak[i] : PACKData.AlarmEnum.NORMAL,
                                                        packAnalog.packs[0].BatteryNum <= IsBalancedBak.Count? IsBalancedBak[i]:false));
                                                }
                                            }
                                            else
                                            {
                                                // On the first fill there is nothing to carry over,
                                                // so items are built with the constructor that takes
                                                // only the number and voltage.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }
                                        });



                                        // Max and Min scan the entire SingleBatteryVoltages array
                                        // of the parsed pack.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                        // Array.IndexOf returns the first match, and 1 is added so
                                        // cells are numbered from 1. Example: for [3300, 3350,
                                        // 3350] the maximum is 3350 at cell 2, and the minimum is
                                        // 3300 at cell 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                        // With the example above, the difference is 3350 - 3300 =
                                        // 50, in the same raw units as the cell voltages.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                    }

                                    // Temperatures follow the same dispatcher rebuild; when
                                    // TemperatureNum is zero, the list keeps its previous
                                    // contents.
                                    if (packAnalog.packs[0].TemperatureNum > 0)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Unlike cells, temperature alarms are carried over
                                            // per index: any index below the old count keeps its
                                            // alarm, and new indexes start as NORMAL.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> AlarmsBak = new ObservableCollection<PACKData.AlarmEnum>();
                                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                                {
                                                    AlarmsBak.Add(item.Alarm);

                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                // The last two sensors get fixed labels and the rest
                                                // are numbered. Example: with TemperatureNum 6,
                                                // indexes 0-3 become TemperatureHeader1 to
                                                // TemperatureHeader4, index 4 is MOS and index 5 is
                                                // ENV. With 2 sensors only MOS and ENV appear; with
                                                // 1 sensor, only ENV appears.
                                                for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                                {
                                                    if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                    {
                                                        // Raw values are converted with (raw - 2730) * 0.1,
                                                        // rounded to one decimal: a raw value of 2981 gives
                                                        // 25.1, and 2730 gives 0.0.
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + $"{i + 1}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i<AlarmsBak.Count? AlarmsBak[i] : PACKData.AlarmEnum.NORMAL));
                                                    }
                                                    else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmsBak.Count ? AlarmsBak[i] : PACKData.AlarmEnum.NORMAL));
                                                    }
                                                    else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmsBak.Count ? AlarmsBak[i] : PACKData.AlarmEnum.NORMAL));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // First-fill path: the same labelling rule and
                                                // conversion, built with the constructor that takes
                                                // no alarm.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                                for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                                {
                                                    if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + $"{i + 1}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                }
                                            }
                                        });
                                    }
                                    // Set only after every scalar field for the selected pack has
                                    // been written in this frame.
                                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                    #endregion

                                    // RestoreStatus is reached only when the frame passed the
                                    // total-voltage cross-check.
                                    GlobalMaster.RestoreStatus();
                                }

                            }
                            else
                            {
                                // This branch runs when the parse yields no first pack; the log
                                // text attributes this to a length mismatch.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                    }
                    break;
                case 0x44:  //汇报报警信息 每1秒发送
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The second constructor argument is true when the first
                                // PACKCOMMAND byte is 0xFF. Any exception thrown while parsing or
                                // applying the alarms is caught below and counted as an error.
                                var alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                                if (alarm != null && alarm.packs[0] != null)
                                {
                                    #region Analyse
                                    // VAlarm receives the pack total-voltage alarm value directly
                                    // from the parsed frame.
                                    BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                    // The two equalisation bytes are expanded into a bool array,
                                    // and entry i is applied to cell i in the loop below.
                                    bool[] balances = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                    // Per-cell alarms are applied only when the 0x42 branch has
                                    // already built exactly as many cell items as the alarm frame
                                    // reports. If the counts differ, the per-cell update is
                                    // skipped for this frame and the pack-level states below are
                                    // still written.
                                    if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                        }
                                    }

                                    // The same count-match rule applies to temperatures, so alarm
                                    // index i lines up with the labelled sensor i built by the
                                    // 0x42 branch.
                                    if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Bit 7 (0x80) of ProtectStates2 sets FullyCharge.
                                    BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    // The InstructionsStates bits are used as follows: 0x02 charge
                                    // MOS, 0x04 discharge MOS, 0x80 heater, 0x20 ACin, 0x01 Limit.
                                    // Example: 0x86 turns both MOS states and the heater on, and
                                    // leaves ACin and Limit off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 2) == 2);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 4) == 4);
                                    BmsInstance.PackStates.Heater = (alarm.packs[0].InstructionsStates & 128) == 128;
                                    BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 32) == 32;
                                    BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 1) == 1;
                                    // The charge and discharge flags come from the sign of the
                                    // current stored by the last accepted 0x42 frame; a current of
                                    // exactly zero clears both.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // ControlStates bits 0x20 and 0x10 are inverted into the
                                    // LED-alarm and limit enables, and bit 0x01 sets the beep
                                    // enable directly. Example: 0x21 gives LED alarm off, limit on
                                    // and beep on.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 32) == 32));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 16) == 16));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                                    // The fault, protection and warning texts are stored per pack
                                    // slot, then copied to the Current* properties that show the
                                    // selected pack.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus makes this a one-shot: only the first accepted
                                    // 0x44 frame after the flag is set writes the inverted 0x08
                                    // bit of ControlStates into the system configuration entry,
                                    // and the flag is then cleared.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 8) == 8);
                                        DefaultStatus = false;
                                    }
                                    // RestoreStatus is reached only when a first pack was parsed
                                    // and every update above completed without throwing.
                                    GlobalMaster.RestoreStatus();
                                    #endregion

                                }
                                else
                                {

                                    // This is the path for a null parse result; the exception path
                                    // below uses the same logging and counter.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the branch, such as from parsing or indexing,
                                // lands here; the frame is dropped and errIndex is incremented.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                    }
                    break;
                case 0xc1:  //汇报当前BMS软件版本可选 监控时
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            // Only the first 20 payload bytes are decoded for the software
                            // version; NULs and spaces are then stripped, and any further bytes
                            // are ignored.
                            string bmsInfo = Encoding.ASCII
                                .GetString(_rpack.Bytes, 0, 20)
                                .Replace("\0", "")
                                .Replace(" ", "");
                            BmsInstance.SoftWareVersion = bmsInfo;
                        }

                    }
                    break;
                case 0xc2:  //汇报BMS硬件版本可选  可以系统信息后查
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            // PackInfoLen is half of InfoLen and is used as the character count to
                            // walk. Example: InfoLen 80 gives 40 characters, 20 for the BMS string
                            // and 20 for the pack string.
                            int PackInfoLen = _rpack.InfoLen / 2;
                            byte[] bmsByte = new byte[20];
                            bool hasPack = false;
                            int packInfoLen = PackInfoLen - 20;
                            byte[] packByte = new byte[Math.Max(packInfoLen, 0)];
                            string bmsStr = string.Empty;
                            string packStr = string.Empty;
                            // The first 20 characters build the BMS string, and every character
                            // after that builds the pack string.
                            for (int i = 0; i < PackInfoLen; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole payload is decoded on each pass, and the single
                                    // character at position i is taken from it.
                                    string a1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsStr = bmsStr + a1;
                                }
                                else
                                {
                                    hasPack = true;
                                    // Because the loop stops at PackInfoLen and packInfoLen is
                                    // PackInfoLen - 20, this condition holds for every i from 20
                                    // up.
                                    if (i - 20 < packInfoLen)
                                    {
                                        string a2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packStr = packStr + a2;
                                    }
                                }
                            }
                            bmsStr = bmsStr
                                .Replace("\0", "")
                                .Replace(" ", "");
                            // PACKInfo is updated only when PackInfoLen exceeds 20; otherwise it
                            // keeps its previous value, while BMSInfo is always replaced.
                            if (hasPack)
                            {
                                packStr = packStr
                                    .Replace("\0", "")
                                    .Replace(" ", "");

                                BmsInstance.PACKInfo = packStr;
                            }
                            BmsInstance.BMSInfo = bmsStr;

                        }
                    }
                    break;
                case 0xa1:  //汇报历史板级记录查询结果，每条记录54(34H)字节 读历史记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the history stream, so reading is
                            // flagged as finished and nothing is added.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }

                            try
                            {
                                {

                                    var Bytes = _rpack.Bytes;
                                    // Every history record is stored as pack 1.
                                    SinglePackData data = new SinglePackData() { PackNo = 1 };
                                    int index = 0;
                                    string dateStr = string.Empty;
                                    // The time is built as year byte + 2000, then month, day,
                                    // hour, minute and second, with no zero padding. A byte of 7
                                    // prints as "7" here but as "07" in the 0xB1 clock branch.
                                    dateStr += Bytes[index++] + 2000;
                                    dateStr += "-";
                                    dateStr += Bytes[index++];
                                    dateStr += "-";
                                    dateStr += Bytes[index++];
                                    dateStr += " ";
                                    dateStr += Bytes[index++];
                                    dateStr += ":";
                                    dateStr += Bytes[index++];
                                    dateStr += ":";
                                    dateStr += Bytes[index++];
                                    data.DataTime = dateStr;
                                    // The row number is one more than the current count of
                                    // BoardData, taken before the add is queued to the UI thread.
                                    data.Index = BmsInstance.BoardData.Count() + 1;
                                    {
                                        // A count byte comes first, followed by that many two-byte
                                        // big-endian cell voltages.
                                        var batnum = Bytes[index++];
                                        for (int i = 0; i < batnum; i++)
                                        {
                                            // The high byte is read first. Example: the bytes 0x0C
                                            // and 0xE4 give 3300.
                                            data.SingleBMSVoltages.Add((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                                        }
                                    }
                                    {
                                        var tnum = Bytes[index++];
                                        for (int i = 0; i < tnum; i++)
                                        {
                                            var val = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                                            // Temperatures use (raw - 2730) / 10; for example, a
                                            // raw value of 2981 gives 25.1.
                                            var v2 = (val - 2730) / 10.0;
                                            data.Temperatures.Add(v2);
                                        }
                                    }
                                    // The current is read as a signed 16-bit value and divided by
                                    // 100. Example: the bytes 0xFA and 0x24 make 0xFA24, which is
                                    // -1500 and gives -15.0.
                                    data.Current = (Int16)((Bytes[index++] << 8) + Bytes[index++]) / 100.0;
                                    // The total voltage is unsigned and divided by 1000; for
                                    // example, 52800 gives 52.8.
                                    data.TotalVoltage = (UInt16)((Bytes[index++] << 8) + Bytes[index++]) / 1000.0;
                                    // Both capacities are stored as the raw value times 10.
                                    data.RemainingCapacity = (UInt16)((Bytes[index++] << 8) + Bytes[index++]) * 10;
                                    data.FullCapacity = (UInt16)((Bytes[index++] << 8) + Bytes[index++]) * 10;
                                    // SOC is the remaining capacity as a percentage of full
                                    // capacity, rounded to a whole number and then held within 0
                                    // to 100.
                                    var newSOC = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                    if (newSOC > 100)
                                    {
                                        newSOC = 100;
                                    }
                                    if (newSOC < 0)
                                    {
                                        newSOC = 0;
                                    }
                                    data.SOC = newSOC;
                                    // Five status bytes follow in a fixed order. The local names
                                    // only mark their position; the calls below decide how each
                                    // byte is used.
                                    byte warn1 = Bytes[index++];
                                    byte warn2 = Bytes[index++];
                                    byte prot1 = Bytes[index++];
                                    byte prot2 = Bytes[index++];
                                    byte indicate = Bytes[index++];
                                    byte instrucate = 0;
                                    // The instruction byte is optional: it is read only if one
                                    // more byte remains, and otherwise it stays 0.
                                    if (Bytes.Count() >= index + 1)
                                    {
                                        instrucate = Bytes[index++];
                                    }

                                    // Max and Min are taken over the cell voltages just parsed for
                                    // this record.
                                    data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                    data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                    data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                    // The byte in the third status position feeds the fault text,
                                    // the first two plus the optional byte feed the protection
                                    // text, and the fourth and fifth feed the warning text.
                                    data.ErrMsg = GetFaultStr(prot1);
                                    data.ProtectMsg = GetProtectStr(warn1, warn2, instrucate);
                                    data.WarnningMsg = GetAlarmStr(prot2, indicate);
                                    // While the flag is false, each record sends its cell and
                                    // temperature counts so the grid can build its columns; this
                                    // method never changes the flag.
                                    if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                    {
                                        Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                    }
                                    // The add and the scroll-to-last message run on the UI thread,
                                    // in that order, so the grid scrolls to the row just added.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(data);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    });
                                }
                            }
                            catch (Exception)
                            {
                                // An exception, such as from a payload shorter than its counts
                                // imply, stops the reading and drops the partial record.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;
                case 0xB1: // 读时钟
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Bytes = _rpack.Bytes;
                            string result = string.Empty;
                            // The clock is built from six bytes, with every field after the year
                            // zero-padded by "D2"; a year byte of 25 becomes 2025.
                            result += Bytes[0] + 2000;
                            result += "-";
                            result += Bytes[1].ToString("D2");
                            result += "-";
                            result += Bytes[2].ToString("D2");
                            result += " ";
                            result += Bytes[3].ToString("D2");
                            result += ":";
                            result += Bytes[4].ToString("D2");
                            result += ":";
                            result += Bytes[5].ToString("D2");
                            BmsInstance.BMSTime = result;

                            // ShowSuccess is raised for one second on a pool thread, so the
                            // parsing thread is not blocked. If two pulses overlap, whichever
                            // finishes first clears the flag.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xD0: //聚合配置用动作命令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num is treated as a failed reply: ShowExecuting is cleared
                        // and ShowErr is raised for two seconds. ReadStatu below still advances
                        // either way.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Each command has a fixed step number out of 15, and the steps do not
                        // follow command-code order: D0/D1 is step 1, D2/D3 step 2, D6/D7 step 3,
                        // D4/D5 step 4, D8/D9 step 5, DA/DB step 6, E2/E3 step 7, AE/AF step 8,
                        // DC/DD step 9, DE/DF step 10, E4/E5 step 11, B5/B6 step 12, A8/A0 step
                        // 13, E0/E1 step 14, and E6/E7 ends the sequence.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1: //聚合配置用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 1 of 15; the payload is parsed even when num signals an
                        // error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        //防护等级1--单体电压
                        BmsInstance.FormCfg1[0].IsEnable = Bytes[index++] != 0;
                        var Yjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        // Each value is divided by 1000 and formatted to three decimals; for
                        // example, 3600 becomes "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(Yjddy / 1000.0, 3).ToString("F3"));
                        var Bhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(Bhddy / 1000.0, 3).ToString("F3"));
                        var jbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(jbhf / 1000.0, 3).ToString("F3"));
                        byte PacketL1b = Bytes[index++];
                        // The delay byte is multiplied by 100; for example, 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((PacketL1b * 100).ToString());
                    }
                    break;
                case 0xD2: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // This write acknowledgement is step 2 of the configuration sequence.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3: //聚合用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 2 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // Same 8-byte layout and scaling as the 0xD1 branch, stored into
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = Bytes[index++] != 0;
                        var Yjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(Yjddy / 1000.0, 3).ToString("F3"));
                        var Bhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(Bhddy / 1000.0, 3).ToString("F3"));
                        var jbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(jbhf / 1000.0, 3).ToString("F3"));
                        byte PacketL1b = Bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((PacketL1b * 100).ToString());
                    }
                    break;
                case 0xD4: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 4 of 15, even though 0xD6 below is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5: //聚合用读命令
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
                          //反馈信息
                          BmsInstance.ShowErr = false;
                      });
                        }
                        // Reading step 4 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // Same 8-byte layout and scaling as the 0xD1 branch, stored into
                        // FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = Bytes[index++] != 0;
                        var Yjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(Yjddy / 1000.0, 3).ToString("F3"));
                        var Bhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(Bhddy / 1000.0, 3).ToString("F3"));
                        var jbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(jbhf / 1000.0, 3).ToString("F3"));
                        byte PacketL1d = Bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((PacketL1d * 100).ToString());

                    }
                    break;
                case 0xD6: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 3 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 3 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // Same 8-byte layout and scaling as the 0xD1 branch, stored into
                        // FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = Bytes[index++] != 0;
                        var Yjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(Yjddy / 1000.0, 3).ToString("F3"));
                        var Bhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(Bhddy / 1000.0, 3).ToString("F3"));
                        var jbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(jbhf / 1000.0, 3).ToString("F3"));
                        byte PacketL2c = Bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((PacketL2c * 100).ToString());
                    }
                    break;
                case 0xD8: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 5 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9: //聚合用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 5 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        //充电电流--电流,延时,解锁
                        BmsInstance.BmsCfgs[0].IsEnable = Bytes[index++] != 0;
                        var Dl = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Dl);
                        var Dtbhyh = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Dtbhyh);
                        byte dtbhxf = Bytes[index++];
                        // Example: a delay byte of 5 gives 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(dtbhxf * 100);
                    }
                    break;
                case 0xDA: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 6 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB: //聚合用读命令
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
                           //反馈信息
                           BmsInstance.ShowErr = false;
                       });
                        }
                        // Reading step 6 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        //放电电流--电流,延时,解锁
                        BmsInstance.BmsCfgs[2].IsEnable = Bytes[index++] != 0;
                        // Unlike 0xD9, these values are read as signed 16-bit numbers and stored
                        // as their absolute value. Example: the bytes 0xFC and 0x18 give -1000,
                        // which is stored as 1000.
                        var Dl = (Int16)((Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Dl));
                        var Dtbhyh = (Int16)((Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Dtbhyh));
                        byte Dtbhxf = Bytes[index++];
                        // The delay byte is multiplied by 100, as in the 0xD9 branch.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Dtbhxf * 100);

                    }
                    break;
                case 0xDC: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 9 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD: //聚合用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 9 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // Layout: one enable byte followed by two triples of big-endian
                        // temperatures, 13 bytes in all.
                        BmsInstance.FormCfg2[0].IsEnable = Bytes[index++] != 0;
                        var Yjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        // The raw value is divided by 10, rounded to two decimals, then 273 is
                        // subtracted. Example: 2981 gives 298.1 - 273 = "25.10", which matches the
                        // (raw - 2730) * 0.1 conversion used for live temperatures.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(Yjddy / 10.0, 2) - 273).ToString("F2"));
                        var Bhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(Bhddy / 10.0, 2) - 273).ToString("F2"));
                        var jbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(jbhf / 10.0, 2) - 273).ToString("F2"));
                        // A single enable byte drives both FormCfg2[0] and FormCfg2[2], so the
                        // second entry always mirrors the first.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        // The second triple uses the same temperature conversion and goes to
                        // FormCfg2[2].
                        var chdwdYjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(chdwdYjddy / 10.0, 2) - 273).ToString("F2"));
                        var chdwdBhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(chdwdBhddy / 10.0, 2) - 273).ToString("F2"));
                        var chdwdjbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(chdwdjbhf / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 10 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF: //聚合用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 10 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // Same 13-byte layout as the 0xDD branch, filling FormCfg2[1] and, with
                        // the shared enable, FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = Bytes[index++] != 0;
                        var Yjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(Yjddy / 10.0, 2) - 273).ToString("F2"));
                        var Bhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(Bhddy / 10.0, 2) - 273).ToString("F2"));
                        var jbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(jbhf / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[3] takes its enable from FormCfg2[1], since the payload carries
                        // only one enable byte.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var fdwdYjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(fdwdYjddy / 10.0, 2) - 273).ToString("F2"));
                        var fdwdBhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(fdwdBhddy / 10.0, 2) - 273).ToString("F2"));
                        var fdwdjbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(fdwdjbhf / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case 0xE2: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 7 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3: //聚合用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 7 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        //放电限流--SOC,延时,解锁
                        var Dl = (Int16)((Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Dl));
                        byte Soc = Bytes[index++];
                        // The SOC byte is multiplied by 25; for example, a byte of 2 gives 50.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Soc * 25);

                    }
                    break;
                case 0xE4: //聚合配置用动作命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Write step 11 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5: //聚合配置用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 11 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        //放电限流--SOC,延时,解锁
                        byte Soc = Bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Soc * 25);
                    }
                    break;
                case 0xA8: //设置下级点对点通讯波特率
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Write step 13 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                case 0xA0://读取下级点对点通讯波特率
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Reading step 13 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var Bytes = _rpack.Bytes;
                            int index = 0;
                            //限流2开关,电流,延时;
                            var low = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(low / 1000.0);
                            var high = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(high);
                        }
                    }
                    break;
                case 0xB5: //设置过放地址码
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Write step 12 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                case 0xB6://获取过放地址码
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Reading step 12 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var Bytes = _rpack.Bytes;
                            int index = 0;
                            // Same two-value layout as the 0xA0 branch, but stored into Configs[0]
                            // and Configs[1] of the same BmsCfgs[3] group.
                            var low = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(low / 1000.0);
                            var high = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(high);
                        }
                    }
                    break;
                case 0xAE: //设置充电恢复SOC地址码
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Write step 8 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xAF://获取充电恢复SOC地址码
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;

                                });
                            }
                            // Reading step 8 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var Bytes = _rpack.Bytes;
                            int index = 0;
                            // The first value is divided by 1000 and the second is stored raw.
                            var voltage = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(voltage / 1000.0);
                            var threshold = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(threshold);
                            // This delay byte is stored unscaled, unlike the delay bytes in the
                            // 0xD1 and 0xD9 branches, which are multiplied by 100.
                            byte delay = Bytes[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);
                        }
                    }
                    break;
                case 0xE0://聚合用动作命令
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
                                    //反馈信息
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Write step 14 of 15.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1://聚合用读命令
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
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Reading step 14 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // Layout: one enable byte and a single temperature triple, converted as in
                        // the 0xDD branch, stored into FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = Bytes[index++] != 0;
                        var hjdwdYjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(hjdwdYjddy / 10.0, 2) - 273).ToString("F2"));
                        var hjdwdBhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(hjdwdBhddy / 10.0, 2) - 273).ToString("F2"));
                        var hjdwdjbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(hjdwdjbhf / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6: //聚合用动作命令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // As the final reply of the sequence, ShowExecuting is cleared whether or
                        // not num reports an error.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Clearing ReadStatu ends the progress display for the write sequence.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7: //聚合用读命令
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read reply; ShowExecuting is cleared unconditionally, as in 0xE6.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                //反馈信息
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The progress text is cleared before the last payload is parsed.
                        BmsInstance.ReadStatu = string.Empty;
                        var Bytes = _rpack.Bytes;
                        int index = 0;
                        // The first triple fills FormCfg2[6], and FormCfg2[5] then reuses its
                        // enable flag for the second triple.
                        BmsInstance.FormCfg2[6].IsEnable = Bytes[index++] != 0;
                        var fdwdYjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(fdwdYjddy / 10.0, 2) - 273).ToString("F2"));
                        var fdwdBhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(fdwdBhddy / 10.0, 2) - 273).ToString("F2"));
                        var fdwdjbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(fdwdjbhf / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var chdwdYjddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(chdwdYjddy / 10.0, 2) - 273).ToString("F2"));
                        var chdwdBhddy = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(chdwdBhddy / 10.0, 2) - 273).ToString("F2"));
                        var chdwdjbhf = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(chdwdjbhf / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6: //设置03命令模拟量数据(F6H)项设置命令
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Bytes = _rpack.Bytes;
                            int index = 0;
                            // These three values are multiplied by 10 and assigned to the SetValue
                            // property. Example: 500 becomes 5000.
                            var ljxsd = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = ljxsd * 10;
                            var btzhd = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = btzhd * 10;
                            var SOCzsd = ((UInt16)(Bytes[index++] << 8) + Bytes[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = SOCzsd * 10;
                            // Success is signalled without checking num.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Bytes = _rpack.Bytes;
                            int index = 0;
                            // The single value is stored raw, with no scaling.
                            var jgsj = (UInt16)(Bytes[index++] << 8) + Bytes[index++];
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = jgsj;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xEB://读客户协议类型
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var Bytes = _rpack.Bytes;
                            int index = 0;
                            // Exactly three bytes are expected: the CAN protocol code, the RS485
                            // protocol code and the mode. Any other length resets all three
                            // settings.
                            if (Bytes.Length == 3)
                            {
                                var protCanProtocolCode = Bytes[index++];
                                var protRs485ProtocolCode = Bytes[index++];
                                BmsInstance.ProtocolSetting.Mode = Bytes[index++];
                                // Codes are mapped to list positions by a linear scan. If a code
                                // appears twice, the last match wins; if it is absent, the
                                // previous setting is kept.
                                for (int ii = 0; ii < CANProtocolCodes.Count(); ii++)
                                {
                                    if (CANProtocolCodes[ii].Code == protCanProtocolCode)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = ii;
                                    }
                                }

                                for (int ii = 0; ii < RS485ProtocolCodes.Count(); ii++)
                                {
                                    if (RS485ProtocolCodes[ii].Code == protRs485ProtocolCode)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = ii;
                                    }
                                }
                            }
                            else
                            {
                                // -1 marks all three settings as unknown.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                case 0xFF://恢复出厂参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The success check runs only when num is zero; a non-zero num leaves
                            // nothing shown beyond RestoreStatus.
                            if (_rpack.num == 0)
                            {
                                var data = _rpack.Bytes;
                                // The payload must be longer than 25 bytes and start with 0xE5
                                // before the full comparison is tried; otherwise nothing is shown.
                                if (data.Length > 25 && data[0] == 0xE5)
                                {
                                    byte[] DefaultData =
                                    {
                                        0xE5,
                                        0xA4,
                                        0x8D,
                                        0xE4,
                                        0xBD,
                                        0x8D,
                                        0xE5,
                                        0xAF,
                                        0x84,
                                        0xE5,
                                        0xAD,
                                        0x98,
                                        0xE5,
                                        0x99,
                                        0xA8,
                                        0xE7,
                                        0x9A,
                                        0x84,
                                        0xE5,
                                        0x80,
                                        0xBC,
                                        0xE6,
                                        0x98,
                                        0xAF,
                                        0x3A,
                                    }; // "复位寄存器的值是:"
                                    // Only the first 25 bytes are compared, element by element,
                                    // against the fixed table; any trailing bytes are ignored.
                                    if (data.Take(25).SequenceEqual(DefaultData))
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
                                        // A 0xE5-led payload that does not match the table raises
                                        // ShowErr for two seconds.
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
                    break;
                // Any command code not listed above is treated as a plain acknowledgement, judged
                // only by num.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // A non-zero num shows the error flag for two seconds; zero shows success
                        // for one second. Both paths call RestoreStatus first.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                //反馈信息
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
