/*
 * Decodes reply frames from a battery management board over RS485 and writes the results into the
 * shared BmsInstance model, the global settings and the TaskManager counters. AnalyseData switches
 * on the reply's command code. The 0x42 and 0x44 replies refresh the selected pack's measurements
 * and its alarm and state bits, and 0xA1 appends one stored history record. Paired codes such as
 * 0xD0/0xD1 through 0xE6/0xE7 report one numbered step of a parameter write or read sequence,
 * whose progress is shown in ReadStatu. Most cases call GlobalMaster.RestoreStatus once a payload
 * is present, and many show the outcome by raising ShowSuccess or ShowErr for one or two seconds
 * on a background task. Multi-byte fields are read big-endian (high byte first), and collections
 * shown on screen are rebuilt through the UI dispatcher.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_RS485_BP_BLW_V01 : RS485Protocal
    {
        
        /// <summary>
        /// Dispatches one received frame by _rpack.cmd. _rpack.Bytes is the payload, and a null
        /// payload makes every case skip its work, except 0xA1, which then ends history-record
        /// reading. For the write/read step codes and the default case, _rpack.num works as a
        /// status: nonzero marks a failed step, and zero is success. Rejected 0x42 and 0x44 frames
        /// are not thrown back to the caller; they only increment TaskManager.errIndex.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Protocol-identification reply. The whole payload, not a fixed slice, is decoded
                // as ASCII, and NUL and space characters are removed before the result is stored
                // in OldProtocol. Payloads shorter than 20 bytes are ignored entirely, including
                // the RestoreStatus call.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "")
                                .Replace("\0", "")
                                .Replace(" ", "");
                        }
                    }
                    break;
                // Pack-count reply: the first payload byte is the number of packs. A count of 0
                // breaks out before any state changes, so InitPACKS only ever receives a positive
                // count.
                case 0x90://查询PACK数量
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes[0] <= 0)
                        {
                            break;
                        }
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication and timeout counters are reset for the SelectPack of
                        // the serial-connection view model, not for the BmsInstance.SelectPack
                        // that the other cases index with. Analysed is set between the two resets
                        // so the task manager sees that a reply was handled.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Live-measurement reply for the selected pack. The payload is parsed by
                // PACKAnalog, checked for consistency, then copied into MonitoringData[SelectPack
                // - 1]. SelectPack is 1-based, so pack 1 writes entry 0.
                case 0x42://查询实时参数
                    if (_rpack.Bytes != null)
                    {
                        // The flag tells PACKAnalog whether the first PACKCOMMAND byte is 0xFF,
                        // and adr and InfoLen are passed through. Only packs[0] is used by the
                        // code below.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // Worked example: with PackAllVoltage 52000, the accepted window is
                            // 41600 to 62400. Cells summing to 41000 reject the frame, which is
                            // logged when enabled and counted in errIndex, and the break leaves
                            // the model and RestoreStatus untouched.
                            double cellVolCheck = 0;//检查电芯总电压，当电芯总数累加的电压与总电压相差20%，则自动过滤丢弃这条数据作为上位机显示
                            foreach (var item in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                cellVolCheck += item;
                            }
                            if (cellVolCheck < packAnalog.packs[0].PackAllVoltage * 0.8 || cellVolCheck > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            // Scaling: total voltage is raw / 1000 and current is raw / 100, so
                            // 52000 becomes 52.0 and -1250 becomes -12.5. The sign of
                            // SelectCurrent is later read by the 0x44 case to set the charge and
                            // discharge flags. SOH, SOC, cycle count and both capacities are
                            // copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;//01-02 总电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;//03-04 总电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;//13 当前SOH
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;//11 当前SOC
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =  packAnalog.packs[0].Cycles;//15-16 循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;//7-8 单体剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;//9-10 单体总容量
                                                       
                            // The cell list and the max/min statistics are refreshed only when the
                            // reply reports at least one cell. Otherwise the previous list and
                            // statistics remain on screen unchanged.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // The list rebuild is handed to MvvmLight's CheckBeginInvokeOnUI.
                                // This runs it inline when already on the UI thread and queues it
                                // otherwise, so the statistics set just below may be written
                                // before the queued rebuild runs. That order is harmless because
                                // they read packAnalog directly, not the collection.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, each cell's Alarm and IsBalanced
                                    // value is saved before clearing. These values are set by the
                                    // 0x44 case, and saving them stops a measurement refresh from
                                    // wiping the last known alarm and balancing state.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> IsBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            IsBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused by position only when the new
                                            // cell count does not exceed the saved count. Example:
                                            // 16 saved and 16 new keeps every flag, while 16 saved
                                            // and 20 new gives all 20 cells alarm 0 and not
                                            // balanced. Cells are numbered from 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                                packAnalog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, packAnalog.packs[0].BatteryNum <= IsBalanced.Count ? IsBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, with no earlier cells: each cell takes the
                                        // constructor's defaults for alarm and balancing, which
                                        // the next 0x44 reply then fills in.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min come from the raw cell array. IndexOf returns the
                                // first match, so a tie reports the lowest-numbered cell,
                                // converted to a 1-based number. Example: {3300, 3350, 3350} gives
                                // max 3350 at cell 2, min 3300 at cell 1, and a difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // The temperature list follows the same save-alarms-then-rebuild
                            // pattern as the cells, also queued through the dispatcher. The last
                            // two probes get fixed MOS and environment labels, and the earlier
                            // probes are numbered from 1 after the localized TemperatureHeader
                            // text.
                            if (packAnalog.packs[0].TemperatureNum > 0)//动态温度
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Example with TemperatureNum 6: indices 0 to 3 become
                                        // header1 to header4, index 4 gets the MOS label and index
                                        // 5 the environment label. With a count of 1, only the
                                        // environment label appears; with 2, only MOS and
                                        // environment.
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)//前面 通常为电芯温度 按照单体来排
                                            {
                                                // Raw values are tenths above an offset of 2730, so
                                                // (raw - 2730) * 0.1, rounded to one decimal, turns
                                                // 2980 into 25.0 and 2630 into -10.0. A saved alarm
                                                // is reused for index i while i is inside the saved
                                                // list; otherwise the alarm is 0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)//倒数第二个 通常为MOS温度点
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)//最后一个 通常为环境温度
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarms.Count() ? alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill uses the same labels and the same conversion,
                                        // but passes no alarm argument, so each entry takes the
                                        // constructor's default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)//前面 通常为电芯温度 按照单体来排
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)//倒数第二个 通常为MOS温度点
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)//最后一个 通常为环境温度
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is switched to the selected pack's entry at
                            // once on this thread, possibly before the queued cell and temperature
                            // rebuilds have run. RestoreStatus is reached only on this accepted
                            // path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no pack in packs[0]. The frame is
                            // logged only when logging is enabled, is always counted in errIndex,
                            // and leaves the model unchanged.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex+=1;
                        }
                    }
                    break;
                // Alarm and state reply for the selected pack. Parsing and all model updates run
                // inside a try, so a malformed payload or an out-of-range index is logged (when
                // enabled) and counted in errIndex instead of reaching the caller.
                case 0x44://查询告警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                // VAlarm takes the pack-voltage alarm value as PACKAlarms parsed
                                // it, with no scaling.
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // Two equalisation status bytes are turned into a per-cell bool
                                // array by BalancedStatus2Array. The array is indexed by cell
                                // position in the loop below.
                                bool[] isBalanceds = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms and balance flags are applied only when the
                                // alarm count equals the size of the cell list built by 0x42.
                                // Example: with 16 cells shown and 15 alarms received, nothing is
                                // written and the old values stay.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)//电池总串数
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanceds[i];
                                    }
                                }
                                // The same length guard applies to temperature alarms, checked
                                // against the temperature list built by 0x42. A mismatch skips the
                                // whole loop.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)//温度总数
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Status bits: ProtectStates2 bit 0x80 marks fully charged. In
                                // InstructionsStates, 0x01 is power limit, 0x02 charge MOS, 0x04
                                // discharge MOS, 0x20 AC input and 0x80 heater. Example:
                                // InstructionsStates 0x06 turns both MOS states on and leaves
                                // limit, AC input and heater off.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20)==0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // The charge and discharge flags come from the sign of the current
                                // stored by the last 0x42 reply, not from this frame. A current of
                                // exactly 0 clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;//正常充电电流
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;//正常放电电流
                                // ControlStates bits 0x20 and 0x10 are read inverted: a set bit
                                // means the LED alarm or the power limit is disabled. Bit 0x01 is
                                // read directly for the buzzer. Example: ControlStates 0x21
                                // disables the LED alarm and enables both the power limit and the
                                // buzzer.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));//指示灯是否启用
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));//限功率是否启用
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);//蜂鸣器是否启用
                                // Fault, protection and warning texts are built from the state
                                // bytes, stored in the per-pack arrays at SelectPack - 1, then
                                // copied into the Current* properties. The protection text also
                                // takes InstructionsStates as its third input.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus makes this a one-shot. Only the first alarm reply
                                // after it is set copies the inverted ControlStates bit 0x08 into
                                // the global setting 0x99_0809; later replies leave that setting
                                // alone until DefaultStatus is set again.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);//蜂鸣器状态
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAlarms produced no pack. The frame is counted
                                // in errIndex and RestoreStatus is skipped on this path.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from parsing or from the index-based updates ends
                            // here. The updates made before the throw stay in place; the rest of
                            // the frame is dropped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Version reply: the first 20 payload bytes are read as ASCII, with NUL and space
                // characters removed, so the payload must hold at least 20 bytes. Any bytes past
                // 20 are ignored.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string version = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                // Information reply: half of InfoLen gives the character count. The first 20
                // characters go to BMSInfo and the rest to PACKInfo. Example: InfoLen 80 gives 40
                // characters, 0 to 19 for BMSInfo and 20 to 39 for PACKInfo. With InfoLen 40 or
                // less, PACKInfo is left unchanged.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int BlockNumber = _rpack.InfoLen / 2;
                        byte[] bytesBMS = new byte[20];
                        bool haveString2 = false;
                        int PackBlockNumber = BlockNumber - 20;
                        byte[] bytesPACK = new byte[Math.Max(PackBlockNumber, 0)];
                        string hexstr = string.Empty;
                        string hexstr2 = string.Empty;
                        for (int i = 0; i < BlockNumber; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by decoding the whole payload as ASCII
                                // and picking position i, so the payload must hold at least
                                // BlockNumber bytes. Otherwise Substring throws.
                                string tmpStr = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                hexstr += tmpStr;
                            }
                            else
                            {
                                haveString2 = true;
                                int p = i - 20;
                                // p equals i - 20 and PackBlockNumber equals BlockNumber - 20, so
                                // p is below PackBlockNumber for every i in the loop, and every
                                // character past the twentieth is appended.
                                if (p < PackBlockNumber)
                                {
                                    string tmpStr = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    hexstr2 += tmpStr;
                                }
                            }
                        }
                        // NUL padding and spaces are stripped from each string only after the
                        // whole string is collected. BMSInfo is written even when all 20
                        // characters were padding.
                        hexstr = hexstr.Replace("\0", "")
                            .Replace(" ", "");
                        if (haveString2)
                        {
                            hexstr2 = hexstr2.Replace("\0", "")
                            .Replace(" ", "");
                            BmsInstance.PACKInfo = hexstr2;
                        }
                        BmsInstance.BMSInfo = hexstr;
                    }
                    break;
                // Stored-record reply: one history record per frame, appended to BoardData. An
                // empty payload marks the end of the records and stops reading. Any exception
                // while decoding also stops reading instead of adding a partial row, for example a
                // payload shorter than the counts it declares.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            // Returning here leaves AnalyseData directly. Nothing follows the
                            // switch, so it has the same effect as break.
                            return;
                        }
                        try
                        {
                            var bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int currIndex = 0;
                            string timeStr = string.Empty;
                            // Six time bytes: year as an offset from 2000, then month, day, hour,
                            // minute and second. They are written without zero padding, unlike the
                            // 0xB1 reply.
                            timeStr += (bytes[currIndex++] + 2000).ToString();
                            timeStr += "-";
                            timeStr += bytes[currIndex++].ToString();
                            timeStr += "-";
                            timeStr += bytes[currIndex++].ToString();
                            timeStr += " ";
                            timeStr += bytes[currIndex++].ToString();
                            timeStr += ":";
                            timeStr += bytes[currIndex++].ToString();
                            timeStr += ":";
                            timeStr += bytes[currIndex++].ToString();
                            data.DataTime = timeStr;
                            // Index is one more than the number of rows already in BoardData when
                            // the frame is parsed. The row itself is only added later on the UI
                            // thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            // Layout after the time: a cell count N, then N big-endian 16-bit cell
                            // voltages, a probe count M, then M 16-bit temperatures. Example: 8
                            // cells and 4 probes use 1 + 16 + 1 + 8 = 26 bytes after the six time
                            // bytes.
                            int cellCnt = bytes[currIndex++];
                            for (int i = 0; i < cellCnt; i++)
                            {
                                // C# evaluates the two post-increments in one expression left to
                                // right, so the first byte read is shifted into the high half.
                                // Example: 0x0C 0xE4 gives 3300.
                                data.SingleBMSVoltages.Add((ushort)((bytes[currIndex++] << 8) + bytes[currIndex++]));
                            }
                            int tempPoints = bytes[currIndex++];
                            for (int i = 0; i < tempPoints; i++)
                            {
                                // Temperatures use the same offset as the live reply: (raw - 2730)
                                // / 10. For example, 2980 becomes 25.0 and 2630 becomes -10.0.
                                double tmpT = ((ushort)((bytes[currIndex++] << 8) + bytes[currIndex++]) - 2730) / 10.0;
                                data.Temperatures.Add(tmpT);
                            }
                            // Fixed tail, two bytes each: signed current / 100, total voltage /
                            // 1000, then remaining and full capacity × 10. Example: current bytes
                            // 0xFF 0x38 read as -200 through the short cast, giving -2.0.
                            data.Current = (short)((bytes[currIndex++] << 8) + bytes[currIndex++]) / 100.0;
                            data.TotalVoltage = (ushort)((bytes[currIndex++] << 8) + bytes[currIndex++]) / 1000.0;
                            data.RemainingCapacity = (ushort)((bytes[currIndex++] << 8) + bytes[currIndex++]) * 10;
                            data.FullCapacity = (ushort)((bytes[currIndex++] << 8) + bytes[currIndex++]) * 10;
                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number and then clamped to 0 to 100. For example, equal
                            // capacities give exactly 100.
                            double tmpsoc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (tmpsoc > 100) tmpsoc = 100;
                            if (tmpsoc < 0) tmpsoc = 0;
                            data.SOC = tmpsoc;
                            // Five status bytes follow in this order: protection 1, protection 2,
                            // fault, alarm 1, alarm 2. They are matched to the text builders below
                            // in that order.
                            byte pf = bytes[currIndex++];
                            byte qi = bytes[currIndex++];
                            byte add = bytes[currIndex++];
                            byte adr = bytes[currIndex++];
                            byte and = bytes[currIndex++];
                            byte bms = 0;
                            // An optional final byte is read only when the payload holds one more
                            // byte. When it is absent, bms stays 0 and is passed as the third
                            // protection input, where the 0x44 case passes InstructionsStates.
                            if (bytes.Count() >= currIndex + 1)
                            {
                                bms = bytes[currIndex++];//升级后 一个字节的BMS告警
                            }
                            // Max and Min throw on an empty list, so a record declaring zero cells
                            // ends in the catch and stops record reading without adding a row.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(add);
                            data.ProtectMsg = GetProtectStr(pf, qi, bms);
                            data.WarnningMsg = GetAlarmStr(adr, and);
                            // While isGenedSaveRecordsCloumn is false, a GenBoardColumn message
                            // carrying this record's cell and probe counts is sent. It is sent
                            // synchronously, before the row is queued, so the receiver can lay out
                            // columns first.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added on the UI thread, and a ScrollLast1 message is sent
                            // after it inside the same queued action.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                // Clock reply: six bytes decoded like the record time (year offset 2000), but each
                // part after the year is padded to two digits, so month 3 shows as 03. The result
                // is stored as BMSTime.
                case 0xB1://查询RTC时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        string year = string.Empty;
                        year += (bytes[0] + 2000).ToString();
                        year += "-";
                        year += bytes[1].ToString("D2");
                        year += "-";
                        year += bytes[2].ToString("D2");
                        year += " ";
                        year += bytes[3].ToString("D2");
                        year += ":";
                        year += bytes[4].ToString("D2");
                        year += ":";
                        year += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = year;
                        // The success flag is raised and lowered on a thread-pool task, so the
                        // one-second wait does not hold up the thread handling received frames.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement, step 1 of the parameter sequence. RestoreStatus runs in
                // both branches of the num test. A nonzero num clears ShowExecuting and raises
                // ShowErr for two seconds. ReadStatu then shows the localized Writing text with
                // the step number either way.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read reply, step 1, into FormCfg1[0]. It is parsed whatever num says. Layout:
                // enable byte, three big-endian 16-bit values (warning, protection, recovery),
                // each shown as value / 1000 with three decimals, then a delay byte × 100.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        // Example: bytes 0x0E 0x10 give 3600, displayed as 3.600. A delay byte of
                        // 20 is displayed as 2000.
                        var warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warnningValue / 1000.0, 3).ToString("F3")));
                        var protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protectValue / 1000.0, 3).ToString("F3")));
                        var protectionRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3")));
                        var protectionDelay = (byte)(bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement, step 2; handled the same way as 0xD0.
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Read reply, step 2, into FormCfg1[1] with the 0xD1 layout and scaling.
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        var warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warnningValue / 1000.0, 3).ToString("F3")));
                        var protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protectValue / 1000.0, 3).ToString("F3")));
                        var protectionRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3")));
                        var protectionDelay = (byte)(bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 4, although its code comes before 0xD6,
                // which is labelled step 3. The step labels follow the sequence order, not the
                // order of the command codes.
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read reply labelled step 4, into FormCfg1[2] with the 0xD1 layout.
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        var warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warnningValue / 1000.0, 3).ToString("F3")));
                        var protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protectValue / 1000.0, 3).ToString("F3")));
                        var protectionRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3")));
                        var protectionDelay = (byte)(bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;

                // Write acknowledgement, step 3.
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;

                // Read reply, step 3, into FormCfg1[3] with the 0xD1 layout.
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        var warnningValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warnningValue / 1000.0, 3).ToString("F3")));
                        var protectValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protectValue / 1000.0, 3).ToString("F3")));
                        var protectionRecoveryValue = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3")));
                        var protectionDelay = (byte)(bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement, step 5.
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // Read reply, step 5, into BmsCfgs[0]: enable byte, two raw big-endian 16-bit
                // values, then a byte scaled × 100, so 5 becomes 500.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var outputTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(outputTime);
                        var clearHistoryFlash = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(clearHistoryFlash);
                        var reOsc = (byte)(bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(reOsc*100);
                    }
                    break;

                // Write acknowledgement, step 6.
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // Read reply, step 6, into entries 0 to 2 of BmsCfgs[2]: enable byte, two signed
                // 16-bit currents stored as absolute values, and a time byte × 100. Example: 0xFF
                // 0x9C reads as -100 and is stored as 100.
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        var quicklyChargeCurrent = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(quicklyChargeCurrent));
                        var quicklyDisChargeCurrent = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(quicklyDisChargeCurrent));
                        var quicklyTime = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(quicklyTime * 100);
                    }
                    break;
                // Write acknowledgement, step 9.
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read reply, step 9: one enable byte shared by FormCfg2[0] and FormCfg2[2], then
                // two triples of 16-bit warning, protection and recovery values. The first triple
                // goes to entry 0 and the second to entry 2.
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        var descendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Temperatures convert as raw / 10, rounded, minus 273, and are shown with
                        // two decimals. Example: 3230 gives 323.0 - 273 = 50.00, and 2530 gives
                        // -20.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(descendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var descendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(descendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var descendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(descendingRecover / 10.0, 2) - 273).ToString("F2")));
                        // Entry 2 has no enable byte of its own in this reply, so it copies entry
                        // 0's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var ascendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(ascendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var ascendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(ascendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var ascendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(ascendingRecover / 10.0, 2) - 273).ToString("F2")));
                    }
                    break;
                // Write acknowledgement, step 10.
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read reply, step 10, with the 0xDD layout. The first triple goes to FormCfg2[1]
                // and the second to FormCfg2[3], which shares entry 1's enable flag.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        var descendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(descendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var descendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(descendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var descendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(descendingRecover / 10.0, 2) - 273).ToString("F2")));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var ascendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(ascendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var ascendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(ascendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var ascendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(ascendingRecover / 10.0, 2) - 273).ToString("F2")));
                    }
                    break;
                // Write acknowledgement, step 7.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // Read reply, step 7, into entries 3 and 4 of BmsCfgs[2]. There is no enable byte:
                // a signed 16-bit value stored as its absolute value, then a byte × 25, so 4
                // becomes 100.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var longTimeOutput = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(longTimeOutput));
                        var longTimeStartUp = (byte)(bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(longTimeStartUp * 25);
                    }
                    break;

                // Write acknowledgement, step 11.
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // Read reply, step 11: a single byte × 25 into entry 5 of BmsCfgs[2]. Only byte 0
                // is read and index is not advanced.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var longTimeLimitChargeCycle = (byte)(bytes[index]);
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(longTimeLimitChargeCycle * 25);
                    }
                    break;
                // Write acknowledgement, step 13.
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // Read reply, step 13, into entries 2 and 3 of BmsCfgs[3]: a 16-bit value / 1000,
                // so 1500 becomes 1.5, then a raw 16-bit value.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var preWarnKwh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(preWarnKwh / 1000.0);
                        var preWarnTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(preWarnTime);
                    }
                    break;
                // Write acknowledgement, step 12.
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // Read reply, step 12, into entries 0 and 1 of BmsCfgs[3], using the 0xA0 layout
                // and scaling.
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var prePreWarnKwh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(((double)prePreWarnKwh / 1000.0));
                        var prePreWarnTime = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(prePreWarnTime);
                    }
                    break;

                // Write acknowledgement, step 8.
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // Read reply, step 8, into BmsCfgs[1]: a 16-bit value / 1000, then a raw 16-bit
                // value and a raw byte, stored in entries 0, 1 and 2.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var dischargePowerLimit = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(((double)dischargePowerLimit / 1000.0));
                        var chargePowerLimit = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(chargePowerLimit);
                        var maxPileCommunicationErrorTime = (byte)(bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(maxPileCommunicationErrorTime);
                    }
                    break;
                // Write acknowledgement, step 14.
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // Read reply, step 14: one enable byte and a single warning, protection and
                // recovery triple for FormCfg2[4], converted as in 0xDD.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                        }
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        var descendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(descendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var descendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(descendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var descendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(descendingRecover / 10.0, 2) - 273).ToString("F2")));
                    }
                    break;
                // Final write acknowledgement. ShowExecuting is cleared whatever num says and
                // ReadStatu is emptied, which ends the progress text. Only a nonzero num raises
                // ShowErr.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read reply: ends the progress text like 0xE6, then fills FormCfg2[6] from
                // the first triple and FormCfg2[5] from the second, with entry 5 copying entry 6's
                // enable flag.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        var descendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(descendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var descendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(descendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var descendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(descendingRecover / 10.0, 2) - 273).ToString("F2")));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var ascendingWarning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(ascendingWarning / 10.0, 2) - 273).ToString("F2")));
                        var ascendingProtect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(ascendingProtect / 10.0, 2) - 273).ToString("F2")));
                        var ascendingRecover = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(ascendingRecover / 10.0, 2) - 273).ToString("F2")));
                    }
                    break;
                // Hardware settings: three big-endian 16-bit values, each × 10, into entries 0 to
                // 2 of SystemCfgs[5]. Example: 0x01 0xF4 is 500 and becomes 5000. Success flashes
                // for one second.
                case 0xA6://获取硬件配置参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = voltage * 10;
                        var current = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = current * 10;
                        var power = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = power * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The cell count is one big-endian 16-bit value stored in SystemCfgs[3]. Any
                // further bytes are ignored.
                case 0xED://设置/获取  单体数量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        ushort singleBatteryNumber = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = singleBatteryNumber;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Exactly three bytes give the CAN protocol, the RS485 protocol and the mode, in
                // that order. Any other length stores -1 in all three as a marker.
                case 0xEB:      //通讯类型切换
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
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
                // Only a 46-byte payload is accepted: 40 bytes of name, then 6 bytes of code, each
                // with NUL characters removed. An empty name leaves both settings unchanged but
                // still flashes success. Any other length flashes the error flag for one second.
                case 0xCD://设置或者获取机柜名称+机柜编号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (bytes.Length == (40 + 6))
                        {
                            string pName = Encoding.ASCII.GetString(bytes, 0, 40).Replace("\0", "");
                            string pCode = Encoding.ASCII.GetString(bytes, 40, 6).Replace("\0", "");
                            if (!string.IsNullOrEmpty(pName))
                            {
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = pName;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = pCode;
                            }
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
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // Accepted only when the payload is exactly three bytes and the third is 0x00. The
                // first two bytes form a big-endian 16-bit value stored in SystemCfgs[10]; for
                // example, 0x00 0x50 0x00 stores 80.
                case 0xF5://SOC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (bytes.Length == (3) && bytes[2] == 0x00)
                        {
                            int index = 0;
                            ushort soc = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[10].Configs[0].SetValue = soc;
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
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                    }
                    break;
                // Accepted only as seven bytes with a trailing 0x00. Three big-endian 16-bit
                // values go to entries 0, 1 and 2 of SystemCfgs[9], in order. Any other shape
                // flashes the error flag.
                case 0xF7://SOH,Q,CYC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (bytes.Length == (7) && bytes[6] == 0x00)
                        {
                            int index = 0;
                            ushort soh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            ushort q = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            ushort cyc = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[9].Configs[0].SetValue = soh;
                            BmsInstance.SystemCfgs[9].Configs[1].SetValue = q;
                            BmsInstance.SystemCfgs[9].Configs[2].SetValue = cyc;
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
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                    }
                    break;
                // Same three-byte, trailing-zero shape as 0xF5; the 16-bit value is stored in
                // SystemCfgs[11].
                case 0xF9://荷电状态校准
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (bytes.Length == 3 && bytes[2] == 0x00)
                        {
                            int index = 0;
                            ushort cal = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[11].Configs[0].SetValue = cal;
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
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                    }
                    break;
                // Handled exactly like 0xCD: 40 bytes of name plus 6 bytes of code, written only
                // when the name is non-empty.
                case 0xFB://设置或者获取机柜名称+机柜编号（兼容旧的指令）
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (bytes.Length == (40 + 6))
                        {
                            string pName = Encoding.ASCII.GetString(bytes, 0, 40).Replace("\0", "");
                            string pCode = Encoding.ASCII.GetString(bytes, 40, 6).Replace("\0", "");
                            if (!string.IsNullOrEmpty(pName))
                            {
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = pName;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = pCode;
                            }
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
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // Only a reply with num 0, more than 25 bytes and 0xE5 as its first byte is
                // examined further. All other 0xFF replies only call RestoreStatus.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //兼容之前的PACK进行信息查询
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > (25) && bytes[0] == 0xE5)
                            {
                                var Compat = new byte[]{ 0xE5, 0xA4 ,0x8D, 0xE4 ,0xBD, 0x8D, 0xE5, 0xAF 
                                ,0x84 ,0xE5 ,0xAD ,0x98, 0xE5, 0x99, 0xA8, 0xE7 ,0x9A, 0x84, 0xE5 ,0x80 ,0xBC ,0xE6 ,0x98 ,0xAF ,0x3A };
                                // Success flashes for one second only when the first 25 payload
                                // bytes match the fixed Compat sequence byte for byte. Any
                                // difference raises the error flag for two seconds.
                                if (Enumerable.SequenceEqual<byte>(bytes.Take(25), Compat))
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
                        }
                    }
                    break;
                // Any other command code is treated as a plain acknowledgement: num 0 flashes
                // success for one second, and a nonzero num flashes the error flag for two
                // seconds. RestoreStatus runs in both branches, and a null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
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
                    break;
            }
        }

    }
}
