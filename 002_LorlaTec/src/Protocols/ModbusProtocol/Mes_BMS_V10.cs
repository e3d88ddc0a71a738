/*
 * Turns each reply frame from the battery management unit into application state. AnalyseData
 * switches on the frame's command byte, decodes the payload (mostly big-endian 16-bit words scaled
 * by fixed factors) and writes the results into BmsInstance, whose per-pack collections are
 * indexed by the one-based SelectPack. The live-data reply (0x42) rebuilds the cell and
 * temperature lists, and the alarm reply (0x44) then annotates those same lists, so it only takes
 * effect once the lists hold matching counts. Setting pages are read and written as a chain of
 * paired commands, each stepping a "(n/15)" progress text. Most branches call
 * GlobalMaster.RestoreStatus once a reply is accepted, and short-lived UI flags such as
 * ShowSuccess, ShowErr and ShowUnSup are raised and cleared on background tasks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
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

namespace LorlaTec.Protocols.ModbusProtocol
{
    public partial class Mes_BMS_V10 : RS232Protocal
    {
        
        /// <summary>
        /// Handles one decoded frame. _rpack.cmd picks the branch and _rpack.Bytes holds the
        /// payload. A non-zero _rpack.num is treated as a failure. _rpack.adr and InfoLen are
        /// passed on to the parsers that take them. Almost every branch does nothing when Bytes is
        /// null. Branches index the payload directly, so a reply shorter than the layout a branch
        /// reads throws out of this method. The 0x44 and 0xA1 branches are the exception, because
        /// they catch exceptions themselves.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Several labels are written as arithmetic: 9*16+0x00 is 0x90, 4*16+0x02 is 0x42 and
            // 4*16+0x04 is 0x44. Also 8*24+1 is 0xC1 (193), 8*24+2 is 0xC2 (194), 8*24+6 is 0xC6
            // (198), 8*20+1 is 0xA1 (161) and 8*22+1 is 0xB1 (177). Labels must stay distinct, so
            // a new code has to be checked against these computed values as well as the hex ones.
            switch (_rpack.cmd)
            {
                // Command 0x00 accepts only a payload of at least 20 bytes, stored in OldProtocol.
                // A shorter payload is dropped silently and RestoreStatus is not called.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded, not just the first 20 bytes, and every
                            // NUL and space is removed, including ones in the middle. Bytes
                            // outside ASCII come out as '?' under Encoding.ASCII.
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)
                                .Replace("\0", "").Replace(" ", "");
                        }
                    }

                    break;

                // 0x90 uses only the first payload byte, handing it to BmsInstance.InitPACKS
                // before RestoreStatus. An empty but non-null payload throws
                // IndexOutOfRangeException here.
                case 9 * 16 + 0x00:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }

                    break;

                // 0x42 live data. PACKAnalog decodes the payload with the frame's address and
                // InfoLen, and only packs[0] is used. Every value lands in
                // MonitoringData[SelectPack - 1], so SelectPack must already lie between 1 and the
                // collection's count. Voltages arrive in thousandths (52480 becomes 52.48) and
                // currents in hundredths (-1250 becomes -12.5). SOH, SOC, cycles and capacities
                // are copied unchanged.
                case 4 * 16 + 0x02:
                    // A null payload returns at once, without touching errIndex, unlike a payload
                    // that fails to decode.
                    if (_rpack.Bytes == null) return;

                    var analyseddata = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    // When packs[0] is null, the else branch below logs the frame and counts it as
                    // failed instead of updating the display.
                    if (analyseddata != null && analyseddata.packs[0] != null)
                    {
                        // CurrentAdr records which address the latest accepted live data came
                        // from.
                        BmsInstance.CurrentAdr = _rpack.adr;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                            analyseddata.packs[0].PackAllVoltage / 1000d;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                            analyseddata.packs[0].PackCurrent / 100d;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                            analyseddata.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                            analyseddata.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                            analyseddata.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                            analyseddata.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                            analyseddata.packs[0].PackFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                            analyseddata.packs[0].IndependentVoltage / 1000d;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                            analyseddata.packs[0].IndependentCurrent / 100d;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity =
                            analyseddata.packs[0].AllFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity =
                            analyseddata.packs[0].AllRemainingCapacity;
                        // The cell list is bound to the UI, so it is rebuilt inside
                        // CheckBeginInvokeOnUI. That call runs the lambda at once on the
                        // dispatcher thread, or queues it from any other thread. The lambda reads
                        // SelectPack and the list when it runs, not when it was queued. It is
                        // skipped entirely when BatteryNum is 0, leaving the old cells in place.
                        if (analyseddata.packs[0].BatteryNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count >
                                    0)
                                {
                                    // Alarm and balance flags come from the 0x44 reply and are not
                                    // part of this frame. They are copied out before Clear and put
                                    // back by position. They are restored only when the new cell
                                    // count is no larger than the old one. With 16 old cells and
                                    // 16 new ones every flag is kept. With 16 old and 20 new, all
                                    // 20 cells get alarm 0 and unbalanced.
                                    var lstAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                    var lstBalance = new ObservableCollection<bool>();
                                    
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                        .SingleBatteries)
                                    {
                                        // Copied in list order, so lstAlarm[i] and lstBalance[i]
                                        // belong to cell i + 1 of the previous frame.
                                        lstAlarm.Add(item.Alarm);
                                        lstBalance.Add(item.IsBalanced);
                                    }
        
                                    // Clear must come after the copy loop; reversing the two would
                                    // leave nothing to restore.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    // Cells are numbered from 1. SingleBatteryVoltages must hold
                                    // at least BatteryNum entries, or the indexer throws inside
                                    // the dispatcher callback.
                                    for (int i = 0; i < analyseddata.packs[0].BatteryNum; i++)
                    {
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                            new SingleBatteryVoltage(i + 1,
                                analyseddata.packs[0].SingleBatteryVoltages[i],
                                analyseddata.packs[0].BatteryNum <= lstAlarm.Count ? lstAlarm[i] : 0,
                                analyseddata.packs[0].BatteryNum <= lstBalance.Count ? lstBalance[i] : false));
                    }
                                }
                                else
                                {
                                    // First fill, or a list emptied elsewhere: cells are created
                                    // with the two-argument constructor, holding only number and
                                    // voltage.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                    for (int i = 0; i < analyseddata.packs[0].BatteryNum; i++)
                    {
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                            new SingleBatteryVoltage(i + 1,
                                analyseddata.packs[0].SingleBatteryVoltages[i]));
                    }

                                }

                            });


                            // The extremes are computed on the calling thread from the decoded
                            // array, independent of the UI list. Array.IndexOf returns the first
                            // match, so when readings are equal the lower cell number wins, and +1
                            // makes it 1-based. For example, voltages 3300, 3350, 3290 give max
                            // 3350 at cell 2, min 3290 at cell 3 and a difference of 60, in the
                            // array's raw units.
                            var max = analyseddata.packs[0].SingleBatteryVoltages.Max();
                            var min = analyseddata.packs[0].SingleBatteryVoltages.Min();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = max;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = min;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                Array.IndexOf(analyseddata.packs[0].SingleBatteryVoltages, max) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                Array.IndexOf(analyseddata.packs[0].SingleBatteryVoltages, min) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }

                        // The temperature list is rebuilt the same way, on the dispatcher thread.
                        // Index TemperatureNum-2 is labelled with MOSTemperatureHeader and index
                        // TemperatureNum-1 with ENVTemperatureHeader. Every earlier channel uses
                        // TemperatureHeader plus a 1-based number. With TemperatureNum 6, channels
                        // 0-3 become header1..header4, channel 4 the MOS entry and channel 5 the
                        // ENV entry. With TemperatureNum 1, the single channel becomes the ENV
                        // entry.
                        if (analyseddata.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                    .Count > 0)
                                {
                                    // Unlike the cell list, each temperature alarm is carried over
                                    // whenever its index existed before (i < old count). Growing
                                    // from 4 to 6 channels keeps the first four alarms and gives
                                    // the two new entries alarm 0.
                                    var lstAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                        .Temperatures)
                                    {
                                        lstAlarm.Add(item.Alarm);
                                    }

                                    // As with cells, the alarms are captured before Clear.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                    for (int i = 0; i < analyseddata.packs[0].TemperatureNum; i++)
                                    {

                                        // Raw temperatures are tenths offset by 2730, rounded to
                                        // one decimal. Raw 2980 gives (2980 - 2730) * 0.1 = 25.0,
                                        // and raw 2630 gives -10.0.
                                        if (i < analyseddata.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[
                                                BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey(
                                                    "TemperatureHeader") + (i + 1), Math.Round((analyseddata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < lstAlarm.Count ? lstAlarm[i] : 0));
                                        }
                                        else if (i == analyseddata.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[
                                                BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey(
                                                    "MOSTemperatureHeader"), Math.Round((analyseddata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < lstAlarm.Count ? lstAlarm[i] : 0));
                                        }
                                        else if (i == analyseddata.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[
                                                BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey(
                                                    "ENVTemperatureHeader"), Math.Round((analyseddata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < lstAlarm.Count ? lstAlarm[i] : 0));
                                        }
                                    }
                                }
                                else
                                {
                                    // First fill: entries get the same labels and conversion but
                                    // no alarm argument.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analyseddata.packs[0].TemperatureNum; i++)
                                    {

                                        if (i < analyseddata.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[
                                                BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey(
                                                    "TemperatureHeader") + (i + 1), Math.Round((analyseddata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analyseddata.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[
                                                BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey(
                                                    "MOSTemperatureHeader"), Math.Round((analyseddata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analyseddata.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[
                                                BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                ResourceManager.Current.GetStringResourceByKey(
                                                    "ENVTemperatureHeader"), Math.Round((analyseddata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }

                                }
                            });
                        }

                        // The list rebuilds above may still be queued on the dispatcher at this
                        // point. The scalar fields of the entry are already set.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    else
                    {
                        // The log line is written only when SysConfig.Log is set.
                        // TaskManager.errIndex is incremented either way.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }

                    break;

                // 0x44 alarms and states. The whole decode sits inside try, so any exception is
                // logged when enabled and counted in errIndex, and the method returns without
                // RestoreStatus.
                case 4 * 16 + 0x04:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var analysedalarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A decode with no pack is handled like an exception: logged when
                            // enabled, counted in errIndex, and nothing from this frame is
                            // applied.
                            if (analysedalarms == null || analysedalarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // VAlarm takes the pack-level total-voltage alarm as decoded.
                            BmsInstance.VAlarm = analysedalarms.packs[0].PACKAllVoltage;

                            // BalancedStatus2Array expands the two equalisation state bytes into
                            // per-cell flags, indexed like SingleBatteries.
                            var balanced = BalancedStatus2Array(new[]
                            {
                                analysedalarms.packs[0].EqualisationStates1,
                                analysedalarms.packs[0].EqualisationStates2,
                            });

                            // Cell alarms and balance flags are applied only when the alarm array
                            // length equals the current cell list count. That means a 0x42 reply
                            // must already have built the list for the same number of cells;
                            // otherwise the step is skipped without error. balanced needs at least
                            // that many entries, or the indexer throws into the catch.
                            if (analysedalarms.packs[0].SingleBatteryAlarms != null && BmsInstance
                                .MonitoringData[BmsInstance.SelectPack - 1]
                                .SingleBatteries.Count == analysedalarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < analysedalarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    // Positions line up because both lists are built in cell order
                                    // starting at index 0.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
                                        .Alarm = analysedalarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
                                        .IsBalanced = balanced[i];
                                }
                            }

                            // Temperature alarms follow the same length rule against the
                            // temperature list, including the MOS and ENV entries at its end.
                            if (analysedalarms.packs[0].TemperatureAlarms != null && BmsInstance
                                .MonitoringData[BmsInstance.SelectPack - 1]
                                .Temperatures.Count ==
                                analysedalarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < analysedalarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
                                        analysedalarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // ProtectStates2 bit 7 (0x80) sets FullyCharge. ProtectStates3 bit 0
                            // sets BTStatus and bit 1 sets WIFIStatus. A ProtectStates3 byte of
                            // 0x03 therefore reports both as on.
                            BmsInstance.PackStates.FullyCharge =
                                (analysedalarms.packs[0].ProtectStates2 & 0b10000000) == 0b10000000;

                            BmsInstance.PackStates.BTStatus =
                                (analysedalarms.packs[0].ProtectStates3 & 0b00000001) == 0b00000001;

                            BmsInstance.PackStates.WIFIStatus =
                                (analysedalarms.packs[0].ProtectStates3 & 0b10) == 0b10;

                            // InstructionsStates bits: 1 (0x02) charge MOS, 2 (0x04) discharge
                            // MOS, 7 (0x80) heater, 5 (0x20) ACin and 0 (0x01) Limit. For example,
                            // 0x06 turns both MOS states on and leaves the heater, ACin and Limit
                            // off.
                            BmsInstance.PackStates.UpdateChargeMOSState((analysedalarms.packs[0].InstructionsStates &
                                                                         0b00000010) == 0b00000010);
                            BmsInstance.PackStates.UpdateDisChargeMOSState(
                                (analysedalarms.packs[0].InstructionsStates & 0b00000100) == 0b00000100);
                            BmsInstance.PackStates.UpdateHeaterEnable(
                                (analysedalarms.packs[0].InstructionsStates & 0b10000000) == 0b10000000);
                            BmsInstance.PackStates.ACin =
                                (analysedalarms.packs[0].InstructionsStates & 0b00100000) == 0b00100000;

                            BmsInstance.PackStates.Limit =
                                (analysedalarms.packs[0].InstructionsStates & 0b00000001) == 0b00000001;

                            // ControlStates bit 6 (0x40) sets the system lock.
                            BmsInstance.PackStates.UpdateSystemLockEnable((analysedalarms.packs[0].ControlStates &
                                                                           0b1000000) == 0b1000000);
                            
                            // The charge and discharge flags are not in this frame. They come from
                            // the sign of SelectCurrent stored by the last 0x42 reply: +3.5 sets
                            // charging, -3.5 discharging and 0 neither.
                            BmsInstance.PackStates.NomalChargeCurrent =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // Bits 5 (0x20) and 4 (0x10) are inverted: a set bit disables the LED
                            // alarm or the limit, so 0x30 reports both as disabled. Bit 0 (0x01)
                            // enables the beep alarm directly.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((analysedalarms.packs[0].ControlStates &
                                                                       0b0100000) == 0b0100000));
                            BmsInstance.PackStates.UpdateLimitEnable(!((analysedalarms.packs[0].ControlStates &
                                                                    0b0010000) == 0b0010000));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((analysedalarms.packs[0].ControlStates &
                                                                          0b0000001) == 0b0000001);

                            // GetFaultStr, GetProtectStr and GetAlarmStr build the three text
                            // summaries, which are stored per pack at SelectPack - 1. The 0xA1
                            // record branch reuses the same helpers with fewer or zero-filled
                            // arguments.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                GetFaultStr(analysedalarms.packs[0].ErrStates,
                                    analysedalarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                GetProtectStr(analysedalarms.packs[0].ProtectStates1,
                                    analysedalarms.packs[0].ProtectStates2,
                                    analysedalarms.packs[0].InstructionsStates,
                                    analysedalarms.packs[0].ProtectStates3);
                            
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                GetAlarmStr(analysedalarms.packs[0].AlarmStates1, analysedalarms.packs[0].AlarmStates2);

                            // These assignments come last so the Current* properties refer to the
                            // strings just stored for this frame.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // RestoreStatus is reached only when every step above completed
                            // without an exception.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e?.ToString());
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                    }
                    break;

                // 0xC1 decodes exactly the first 20 bytes as ASCII, with NULs and spaces removed.
                // A payload shorter than 20 bytes makes GetString throw after RestoreStatus has
                // already run.
                case 8 * 24 + 1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)
                            .Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }

                    break;

                // 0xC6: the last 10 bytes hold the hardware version and everything before them
                // goes to PACESoftWareVersion. A 30-byte payload splits into 20 + 10. One under 10
                // bytes gives a negative length, and GetString throws.
                case 8 * 24 + 6:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var paceLen = _rpack.Bytes.Length - 10;
                        var pacesoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, paceLen)
                            .Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = pacesoftwareVersion;
                        var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, paceLen, 10)
                            .Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }

                    break;

                // 0xC2 takes InfoLen / 2 as the byte count, so InfoLen 80 gives 40. Positions 0-19
                // form BMSInfo and positions from 20 on form PACKInfo. With 40 bytes, each gets 20
                // characters. With 20 or fewer, isTrue stays false and PACKInfo keeps its previous
                // value.
                case 8 * 24 + 2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var balanced = _rpack.InfoLen / 2;
                        var bmsinfo = new byte[20];
                        var isTrue = false;
                        // If the reply has 20 bytes or fewer, balancedcount is zero or negative.
                        var balancedcount = balanced - 20;
                        var packinfo = new byte[Math.Max(balancedcount, 0)];
                        var resultbms = string.Empty;
                        var resultbalance = string.Empty;
                        for (int i = 0; i < balanced; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character comes from decoding the whole payload and taking
                                // one character. ASCII decoding maps each byte to exactly one
                                // character, so position i always matches byte i.
                                var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i,1);
                                resultbms += temp;
                            }
                            else
                            {
                                isTrue = true;
                                if (i - 20 < balancedcount)
                                {
                                    var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i,1);
                                    resultbalance += temp;
                                }
                            }
                        }

                        // NULs and spaces are removed anywhere in the text, not only as padding,
                        // so "AB 12\0\0" becomes "AB12".
                        resultbms = resultbms.Replace("\0", "")
                            .Replace(" ", "");

                        if (isTrue)
                        {
                            resultbalance = resultbalance.Replace("\0", "")
                                .Replace(" ", "");
                            BmsInstance.PACKInfo = resultbalance;
                        }

                        BmsInstance.BMSInfo = resultbms;
                    }

                    break;

                // 0xA1 carries one stored record per reply, which is appended to BoardData.
                case 8 * 20 + 1: //运行记录

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload stops record reading without adding a row.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            // Record layout: six time bytes, then a cell count followed by that
                            // many big-endian 16-bit voltages, then a temperature count followed
                            // by that many 16-bit temperatures. Then come current, total voltage,
                            // remaining capacity and full capacity as 16-bit words, five state
                            // bytes and an optional trailing byte. Any read past the end throws
                            // and lands in the catch below.
                            var analysedata = _rpack.Bytes;

                            var data = new SinglePackData();
                            // Each record is tagged with the pack that is selected when it is
                            // decoded.
                            data.PackNo = BmsInstance.SelectPack;
                            var index = 0;
                            data.DataTime = string.Empty;
                            // The year byte is added to 2000. The other time fields have no zero
                            // padding, unlike the 0xB1 branch, so 7 shows as "7" rather than "07".
                            var temp0 = (int) analysedata[index++] + 2000;
                            data.DataTime += (temp0).ToString();
                            data.DataTime += "-";
                            data.DataTime += ((int) analysedata[index++]).ToString();
                            data.DataTime += "-";
                            data.DataTime += ((int) analysedata[index++]).ToString();
                            data.DataTime += " ";
                            data.DataTime += ((int) analysedata[index++]).ToString();
                            data.DataTime += ":";
                            data.DataTime += ((int) analysedata[index++]).ToString();
                            data.DataTime += ":";
                            data.DataTime += ((int) analysedata[index++]).ToString();
                            // Index numbers rows from 1, using the BoardData count at decode time.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            var count1 = analysedata[index++];

                            for (int i = 0; i < count1; i++)
                            {
                                // Each word is high byte first: 0x0C followed by 0xE4 gives 3300.
                                var cotemp = (((ushort) analysedata[index++] << 8) +
                                              (ushort) analysedata[index++]);
                                data.SingleBMSVoltages.Add(cotemp);
                            }

                            var count2 = analysedata[index++];

                            for (int i = 0; i < count2; i++)
                            {
                                var cotemp = (((ushort) analysedata[index++] << 8) +
                                              (ushort) analysedata[index++]);
                                // Temperatures use the same offset as the live view: raw 2980
                                // gives 25.0.
                                var tape = (cotemp - 2730) / 10.0;
                                data.Temperatures.Add(tape);
                            }

                            // Current is a signed 16-bit word in hundredths, so 0xFB, 0x1E is
                            // -1250 and is stored as -12.5. Total voltage is unsigned in
                            // thousandths, so 0xCD, 0x00 is 52480 and is stored as 52.48.
                            data.Current = (short) (((short) analysedata[index++] << 8) +
                                            (short) analysedata[index++]) / 100.0;
                            var v = ((((ushort) analysedata[index++] << 8) + (ushort) analysedata[index++]) /
                                     1000.0);
                            data.TotalVoltage = v;
                            // Both capacities are stored as ten times the word, and SOC is their
                            // ratio as a rounded percentage clamped to 0..100. A remaining word of
                            // 4000 (40000) with a full word of 10000 (100000) gives SOC 40. A full
                            // capacity of 0 with a non-zero remaining value gives infinity, which
                            // the clamp turns into 100.
                            var remainingTemp = ((((ushort) analysedata[index++] << 8) +
                                                  (ushort) analysedata[index++]) * 10);
                            data.RemainingCapacity = remainingTemp;
                            var fullTemp = (((ushort) analysedata[index++] << 8) +
                                            (ushort) analysedata[index++]) * 10;
                            data.FullCapacity = fullTemp;
                            var soc = Math.Round(data.RemainingCapacity / (double) data.FullCapacity * 100.0, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }

                            data.SOC = soc;
                            // The five state bytes are used by position. The first and second go
                            // to GetProtectStr with the optional trailing byte, the third to
                            // GetFaultStr and the fourth and fifth to GetAlarmStr.
                            var protectState = analysedata[index++];
                            var nd = analysedata[index++];
                            var bs = analysedata[index++];
                            var can = analysedata[index++];
                            var ck = analysedata[index++];
                            byte cmd = 0;
                            // The trailing byte is read only when at least one byte remains, and
                            // is otherwise passed as 0. Records with and without it both decode.
                            if (analysedata.Count() >= index + 1)
                            {
                                cmd = analysedata[index++];
                            }

                            // Max and Min throw on an empty sequence, so a record with a cell
                            // count of 0 ends in the catch and stops reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            data.ErrMsg = GetFaultStr(bs, 0);
                            data.ProtectMsg = GetProtectStr(protectState, nd, cmd);
                            data.WarnningMsg = GetAlarmStr(can, ck);
                            
                            //数据表中还没有这一列
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // The "GenBoardColumn" message carries this record's cell and
                                // temperature counts. It is sent whenever isGenedSaveRecordsCloumn
                                // is false; this branch never sets that flag.
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the UI, so the append runs through the
                            // dispatcher. It is followed by a "ScrollLast1" message whose payload
                            // is a plain new object.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<Object>(new Object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decode failure discards the partial record and ends record
                            // reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    break;

                // 0xB1 reads six bytes. The year is added to 2000 and every other field is padded
                // to two digits with "D2", so bytes 7 and 5 produce "07" and "05". Success is then
                // flashed for one second by a background task that sleeps its thread.
                case 8 * 22 + 1: //BMS时间

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        var time = string.Empty;
                        time += ((int) hex[0] + 2000).ToString();
                        time += "-";
                        time += hex[1].ToString("D2");
                        time += "-";
                        time += hex[2].ToString("D2");
                        time += " ";
                        time += hex[3].ToString("D2");
                        time += ":";
                        time += hex[4].ToString("D2");
                        time += ":";
                        time += hex[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;

                // 0xD0 and the other write acknowledgements below share one shape. A non-zero num
                // clears ShowExecuting and flashes ShowErr for two seconds on a background task.
                // Either way, ReadStatu shows the Writing text with the step. The step order is D0
                // 1, D2 2, D6 3, D4 4, D8 5, DA 6, E2 7, AE 8, DC 9, DE 10, E4 11, B5 12, A8 13
                // and E0 14, and E6 ends the sequence.
                case 0xD0:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }

                    break;

                // 0xD1 and the matching read replies show the Reading text with the same step
                // numbers as their write partners. The payload is decoded even when num is
                // non-zero, so the fields are overwritten while the error flash runs.
                case 0xD1:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var data = _rpack.Bytes;
                        var index = 0;
                        // FormCfg1 layout, 8 bytes: an enable byte (0 is off, anything else on),
                        // then warning, protection and recovery thresholds as 16-bit words in
                        // thousandths, then a delay byte in units of 100. For example, 0x0E, 0x42
                        // is 3650 and shows as "3.650", and a delay byte of 5 becomes "500". The
                        // same layout fills FormCfg1[1] (0xD3), [2] (0xD5) and [3] (0xD7).
                        BmsInstance.FormCfg1[0].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warnning / 1000.0, 3)).ToString("F3"));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[0]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));

                        var time = data[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((time * 100).ToString());
                    }

                    break;

                case 0xD2:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }

                    break;

                case 0xD3:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warnning / 1000.0, 3)).ToString("F3"));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[1]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));

                        var time = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((time * 100).ToString());
                    }

                    break;

                case 0xD4:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }

                    break;

                case 0xD5:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warnning / 1000.0, 3)).ToString("F3"));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[2]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));

                        var time = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((time * 100).ToString());
                    }

                    break;

                case 0xD6:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }

                    break;

                case 0xD7:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warnning / 1000.0, 3)).ToString("F3"));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protect / 1000.0, 3)).ToString("F3"));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg1[3]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 1000.0, 3)).ToString("F3"));

                        var time = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((time * 100).ToString());
                    }

                    break;

                case 0xD8:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }

                    break;

                case 0xD9:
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
                        var data = _rpack.Bytes;
                        var index = 0;

                        // 0xD9 fills BmsCfgs[0] from 6 bytes: an enable byte, two 16-bit words
                        // passed to SetValue unscaled, and a delay byte multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = (data[index++] == 0x00 ? false : true);

                        var OVPWarnValue = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(OVPWarnValue);
                        var OVPRecoverValue = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(OVPRecoverValue);
                        var Delay = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(Delay * 100);
                    }

                    break;

                case 0xDA:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }

                    break;

                case 0xDB:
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

                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xDB reads its two words as signed 16-bit values and stores their
                        // absolute values in BmsCfgs[2]. For example, 0xFF, 0x38 is -200 and is
                        // stored as 200. The delay byte is multiplied by 100 as in 0xD9.
                        BmsInstance.BmsCfgs[2].IsEnable = (data[index++] == 0x00 ? false : true);

                        var SCWarnValue = (short) (((short) data[index++] << 8) + (short) data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(SCWarnValue));
                        var OVPRecoverValue = (short) (((short) data[index++] << 8) + (short) data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(OVPRecoverValue));
                        var Delay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Delay * 100);
                    }

                    break;
                case 0xDC:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }

                    break;

                case 0xDD:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xDD carries two threshold sets that share one enable byte, 13 bytes in
                        // all. The first three words go to FormCfg2[0] and the next three to
                        // FormCfg2[2], which copies [0]'s enable flag. Words are tenths, with 273
                        // subtracted after rounding: 3231 gives 323.1 - 273, shown as "50.10".
                        BmsInstance.FormCfg2[0].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[0]
                            .SetWarnningValue(((Math.Round(warnning / 10.0, 2) - 273).ToString("F2")));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protect / 10.0, 2) - 273).ToString("F2")));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[0]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        var warnning1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[2]
                            .SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273).ToString("F2"));

                        var protect1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[2]
                            .SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));

                        var recovery1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[2]
                            .SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                case 0xDE:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }

                    break;

                case 0xDF:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xDF pairs FormCfg2[1] with FormCfg2[3] in the same 13-byte layout as
                        // 0xDD.
                        BmsInstance.FormCfg2[1].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[1]
                            .SetWarnningValue(((Math.Round(warnning / 10.0, 2) - 273).ToString("F2")));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protect / 10.0, 2) - 273).ToString("F2")));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[1]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        var warnning1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[3]
                            .SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273).ToString("F2"));

                        var protect1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[3]
                            .SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));

                        var recovery1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[3]
                            .SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                case 0xE2:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }

                    break;

                case 0xE3:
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
                        var data = _rpack.Bytes;
                        var index = 0;

                        // 0xE3 continues BmsCfgs[2]. A signed word is stored as its absolute value
                        // in Configs[3], then a delay byte is multiplied by 25 rather than 100, so
                        // 4 becomes 100.
                        var SCRecoverValue = (short) (((short) data[index++] << 8) + (short) data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(SCRecoverValue));

                        var Delay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Delay * 25);
                    }

                    break;

                case 0xE4:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }

                    break;

                case 0xE5:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xE5 uses only the first byte, times 25, for BmsCfgs[2].Configs[5], so 3
                        // becomes 75.
                        var recoverTimes = data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(recoverTimes * 25);
                    }

                    break;
                case 0xA8:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }

                    break;

                case 0xA0:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xA0 fills BmsCfgs[3]. The first word goes in thousandths into
                        // Configs[2] (1500 becomes 1.5), and the second word goes unscaled into
                        // Configs[3].
                        var Discurrent = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(Discurrent / 1000.0);
                        var temp = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp);
                    }

                    break;

                case 0xB5:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }

                    break;

                case 0xB6:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        var Discurrent = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        // 0xB6 fills Configs[0] and [1] of the same BmsCfgs[3] group with the same
                        // two-word layout as 0xA0.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Discurrent / 1000.0);
                        var temp = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp);
                    }

                    break;


                case 0xAE:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }

                    break;

                case 0xAF:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xAF fills BmsCfgs[1] from 5 bytes: a word in thousandths, an unscaled
                        // word and an unscaled count byte.
                        var Discurrent = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(Discurrent / 1000.0);
                        var temp = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp);
                        var count = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(count);
                    }

                    break;

                case 0xE0:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }

                    break;
                case 0xE1:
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0xE1 carries a single threshold set for FormCfg2[4] in 7 bytes: the
                        // enable byte plus three words in tenths less 273.
                        BmsInstance.FormCfg2[4].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[4]
                            .SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273).ToString("F2"));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[4]
                            .SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[4]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                // 0xE6 is the last write acknowledgement. It clears ShowExecuting at once and
                // empties ReadStatu instead of showing a step number.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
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

                        BmsInstance.ReadStatu = string.Empty;
                    }

                    break;

                // 0xE7 is the last read and clears ShowExecuting and ReadStatu as 0xE6 does. Its
                // 13-byte payload fills FormCfg2[6] first, then FormCfg2[5], which copies [6]'s
                // enable flag. This index order is the reverse of 0xDD and 0xDF.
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
                        var data = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (data[index++] == 0x00 ? false : true);

                        var warnning = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[6]
                            .SetWarnningValue((Math.Round(warnning / 10.0, 2) - 273).ToString("F2"));

                        var protect = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[6]
                            .SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));

                        var recovery = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[6]
                            .SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        var warnning1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[5]
                            .SetWarnningValue((Math.Round(warnning1 / 10.0, 2) - 273).ToString("F2"));

                        var protect1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[5]
                            .SetProtectValue((Math.Round(protect1 / 10.0, 2) - 273).ToString("F2"));

                        var recovery1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.FormCfg2[5]
                            .SetProtectionRecoveryValue((Math.Round(recovery1 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;

                // 0xA6 reads three 16-bit words, multiplies each by 10 and assigns them to
                // SystemCfgs[5].Configs[0..2]. For example, 0x00, 0x3C is 60 and is stored as 600.
                // A one-second success flash follows.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                       var data = _rpack.Bytes;
                        var index = 0;
                        var time = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        // Here SetValue is assigned as a property, unlike the SetValue(...) method
                        // calls on the BmsCfgs entries.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = time * 10;
                        var time1 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = time1 * 10;
                        var time2 = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = time2 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;

                // 0xED stores one unscaled 16-bit word in SystemCfgs[3].Configs[0], then flashes
                // success.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        var time = ((ushort) data[index++] << 8) + (ushort) data[index++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;

                // 0xEB takes only a payload of exactly three bytes, as the CAN protocol, RS485
                // protocol and mode values. Any other length sets all three to -1.
                case 0xEB:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
                            BmsInstance.ProtocolSetting.Mode = data[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                // 0x60 reads a count byte followed by that many CAN protocol serials, then a count
                // byte and that many RS485 serials. For example, 2, 3, 7, 1, 4 gives CAN serials 3
                // and 7 and RS485 serial 4. Entries are appended and neither list is cleared here,
                // so a repeated reply adds its serials again. Names are attached later by 0x61.
                case 0x60:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        // The counts are stored as reported in CANProtocolNumber and
                        // RS485ProtocolNumber, and they also drive the loops.
                        var canProtocolNumber = data[index++];
                        BmsInstance.CANProtocolNumber = canProtocolNumber;
                        for (int i = 0; i < canProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(
                                new ProtocolItem(data[index++]));
                        }

                        var rsProtocolNumber = data[index++];
                        BmsInstance.RS485ProtocolNumber = rsProtocolNumber;
                        for (int i = 0; i < rsProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                    }

                    break;

                case 0x61:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        // 0x61 reads three bytes of PACKCOMMAND. [0] == 0 selects ASCII names, [1]
                        // == 1 picks the RS485 list (anything else picks the CAN list), and [2]
                        // must equal the reply's first byte, or the reply is ignored.
                        var nextCount = data[index++];
                        var isEnglish = _rpack.PACKCOMMAND[0] == 0;
                        if (nextCount == _rpack.PACKCOMMAND[2])
                        {
                            var list = _rpack.PACKCOMMAND[1] == 1
                                ? BmsInstance.RS485ProtocolList
                                : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nextCount; i++)
                            {
                                // Each entry is a serial byte followed by a name that ends at a
                                // NUL byte or at the end of the payload. For example, [5, 'A',
                                // 'B', 0, 6, 'C'] yields "AB" for serial 5 and "C" for serial 6.
                                byte protocolNumber = data[index++];
                                string protocolName = "";
                                if (isEnglish)
                                {
                                    // ASCII names are built one byte at a time. The terminating
                                    // NUL is consumed but not added.
                                    while (index < data.Length)
                                    {
                                        string s = Encoding.ASCII.GetString(data, index++, 1);
                                        if (s == "\0")
                                        {
                                            break;
                                        }

                                        protocolName += s;
                                    }
                                }
                                else
                                {
                                    var listByte = new List<byte>();
                                    while (index < data.Length)
                                    {
                                        byte b = data[index++];
                                        if (b == 0)
                                            break;
                                        listByte.Add(b);
                                    }

                                    // Non-ASCII names are decoded as UTF-8 when the first byte's
                                    // high hex digit is E (0xE0-0xEF, the lead bytes of three-byte
                                    // UTF-8 sequences), and as GB2312 otherwise. An empty name
                                    // gives an empty hex string and takes the GB2312 path.
                                    var checkUTF =
                                        BitConverter.ToString(listByte.ToArray()).Replace("-", "").StartsWith("E");
                                    if (checkUTF)
                                    {
                                        protocolName = Encoding.UTF8.GetString(listByte.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(listByte.ToArray());
                                    }
                                }


                                // Names are matched to existing entries by ProtocolSerial. A
                                // serial not already listed by 0x60 is dropped.
                                var protocol = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = protocolName;
                                }
                            }
                        }
                    }

                    break;

                // 0x62 reports the active protocols as serials and translates them into list
                // positions. CanProtocol and RS485Protocol therefore hold indexes into
                // CANProtocolList and RS485ProtocolList, not serials. A serial missing from its
                // list leaves the previous value. A payload that is not two bytes sets both to -1.
                // Mode becomes -2 in both outcomes.
                case 0x62:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        if (data.Length == 2)
                        {
                            var canprotocol = data[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canprotocol)
                                {
                                    // The stored value is i, the position in the list.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            var rsprotocol = data[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsprotocol)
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

                // 0x64 does not call RestoreStatus. Instead it sets TaskManager.communication for
                // the pack selected in SerialConnectViewModel to 0 and sets Analysed. A non-zero
                // num only flashes ShowErr.
                case 0x64:
                {
                    if (_rpack.Bytes != null)
                    {
                        // The reset runs before the num check, so it also applies to replies that
                        // report failure.
                        BootStrapper.Resolve<TaskManager>()
                            .communication[
                                    BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =
                                0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            var index = 0;
                            // The first byte is 1 when data follows. Otherwise the same byte
                            // tells "unsupported" (0) from a device error (any other value).
                            if (data[index++] == 1)
                            {
                                byte state = data[index++];
                                // A state byte of 0-4 selects a localized status text. Any other
                                // value shows the literal "Unknown".
                                switch (state)
                                {
                                    case 0:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;

                                    case 1:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey(
                                                "DistributionNetwork");
                                        break;

                                    case 2:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;

                                    case 3:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Online");
                                        break;
                                    
                                    case 4:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;

                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            "Unknown";
                                        break;
                                }

                                // After the state come six bytes rendered as 12 hex digits without
                                // separators by BitConverter.ToString. Then come length-prefixed
                                // ASCII fields for the cloud ID, host name, software version and
                                // remote IP text, with a single code byte shown as a decimal
                                // number between host name and version. Each field has NULs and
                                // spaces removed, and a length of 0 gives an empty string. Every
                                // prefix is read right after the previous field, so one wrong
                                // length shifts all later fields.
                                var macArray = new byte[6];
                                Array.Copy(_rpack.Bytes, index, macArray, 0, 6);
                                var mac = BitConverter.ToString(macArray).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                index += 6;
                                byte cloudIDLen = data[index++];
                                var cloudID = Encoding.ASCII.GetString(_rpack.Bytes, index, cloudIDLen)
                                    .Replace("\0", "")
                                    .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = cloudID;
                                index += cloudIDLen;

                                byte hostNameLen = data[index++];
                                var hostName = Encoding.ASCII.GetString(_rpack.Bytes, index, hostNameLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = hostName;
                                index += hostNameLen;

                                byte setCode = data[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = setCode.ToString();

                                byte softVersionLen = data[index++];
                                var softVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, softVersionLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = softVersion;
                                index += softVersionLen;

                                byte remoteIpLen = data[index++];
                                var ip = Encoding.ASCII.GetString(_rpack.Bytes, index, remoteIpLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ip;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (data[0] == 0)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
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
                }

                // 0x66 follows 0x64's pattern: communication reset, Analysed, num check and a
                // leading flag byte. The only field is one length-prefixed ASCII ID, stored in
                // SystemCfgs[9].Configs[0].
                case 0x66:
                {
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>()
                            .communication[
                                    BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =
                                0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            var index = 0;
                            // Flag 1 means an ID follows. Otherwise 0 flashes ShowUnSup and any
                            // other value flashes ShowErr.
                            if (data[index++] == 1)
                            {
                                byte idLen = data[index++];
                                var id = Encoding.ASCII.GetString(_rpack.Bytes, index, idLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = id;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (data[0] == 0)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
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
                }

                // 0x67 reads bytes 3 and 4 as a big-endian offset. For 0xF04 and 0xF05, byte 8 is
                // shown as "<value> dbm*(-1)" in SystemCfgs[10] or [11], so 60 gives "60
                // dbm*(-1)". A zero in byte 8 shows the item name followed by the HasErr text and
                // flashes an error. 0xF03 only flashes success, and any other offset flashes an
                // error.
                case 0x67:
                {
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>()
                            .communication[
                                    BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =
                                0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            // Byte 5 is a status, checked before the offset: 0 means accepted, 1
                            // flashes ShowUnSup and any other value flashes ShowErr.
                            if (data[5] == 0)
                            {
                                var offset = ((data[3] << 8) + data[4]);
                                switch (offset)
                                {
                                    case 0xF03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;

                                    case 0xF04:
                                        if (data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
                                                data[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
                                                ResourceManager.Current
                                                    .GetStringResourceByKey("BlueToothName") +
                                                ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;

                                    case 0xF05:
                                        if (data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
                                                data[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
                                                ResourceManager.Current.GetStringResourceByKey("SSID") +
                                                ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;

                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else
                            {
                                if (data[5] == 1)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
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
                }

                // 0x80: byte 0 equal to 0 shows the "external" text, otherwise "internal". Byte 1
                // equal to 0 shows "normal", otherwise "abnormal". Bytes 2-3 form a 16-bit count
                // shown as a decimal string, so 0x01, 0x2C gives "300".
                case 0x80:
                {
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>()
                            .communication[
                                    BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =
                                0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            var data = _rpack.Bytes;
                            var index = 0;
                            BmsInstance.MCUFreqClockType = data[index++] == 0
                                ? ResourceManager.Current.GetStringResourceByKey(
                                    "external")
                                : ResourceManager.Current.GetStringResourceByKey(
                                    "internal");
                            BmsInstance.AbnormalStatusOfMCU =
                                data[index++] == 0
                                    ? ResourceManager.Current.GetStringResourceByKey(
                                        "normal")
                                    : ResourceManager.Current.GetStringResourceByKey(
                                        "abnormal");
                            var times =
                                ((ushort) data[index++] << 8) + (ushort) data[index++];
                            BmsInstance.InternalMCUOperatingTime = times.ToString();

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

                // 0xFF is handled only when num is non-zero. With more than 25 bytes, the first 25
                // are compared with the fixed table below: a match flashes an error and anything
                // else flashes success. A payload of 25 bytes or fewer only calls RestoreStatus.
                // With num equal to 0 the branch does nothing.
                case 0xFF:
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] packByte = _rpack.Bytes;
                        if (packByte.Length > 25)
                        {
                            byte[] eight =
                            {
                                0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5,
                                0xAD, 0x98, 0xE5, 0x99, 0xA8,
                                0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                            };
                            // Take(25) with SequenceEqual compares byte by byte, so the table must
                            // stay exactly 25 bytes long for a match to be possible.
                            if (packByte.Take(25).SequenceEqual(eight))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }

                    break;

                // For any other command, RestoreStatus is called and num decides between a
                // two-second error flash and a one-second success flash. A null payload does
                // neither.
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
