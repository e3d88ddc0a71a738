/*
 * Decodes reply frames from the battery board by their command byte and builds the settings page
 * layout that some replies fill in. AnalyseData reads each payload as a byte array with a running
 * offset, mostly as big-endian 16-bit fields. It writes the scaled results into shared BmsInstance
 * state: monitoring data for the selected pack, alarm and protection text, configuration rows and
 * protocol lists. Collections bound to the view change only through the dispatcher. Feedback comes
 * from ShowSuccess, ShowErr or ShowUnSup flags that a background task raises, holds for a time and
 * lowers.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Interface.PACKData;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 上位机监控协议
    /// 适用:固态电池
    /// </summary>
    public partial class HS004_OT005_RN_UART_V12 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），系统锁定保护参数页（[13]，行同 HS004_OT005_RN_UART_V10）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The list returned by WithB35Pages is extended in place with packs.Add, so the
            // system-lock page built below is always the last page of the result, after every page
            // the base and B35 steps produce.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // keys and units are parallel arrays read with the same index i, so they must keep the
            // same length and order. A key added without a matching unit makes units[i] throw
            // IndexOutOfRangeException while the rows are built.
            var keys = new[] { "CellOV", "CellUV", "CHGOC", "DSGOC", "CHGOT", "DSGOT", "CHGUT", "DSGUT" };
            var units = new[] { "(mV)", "(mV)", "(A)", "(A)", "(℃)", "(℃)", "(℃)", "(℃)" };
            // SelectMany emits two rows per key, threshold first and delay second, so eight keys
            // give sixteen rows. For i = 2 the key "CHGOC" yields row id
            // "SystemLockProtectParamCHGOCThreshold", labelled Text("CHGOC", "Threshold") + "(A)",
            // then "SystemLockProtectParamCHGOCDelayTime", labelled with "(s)". ToArray fixes that
            // order on the page.
            packs.Add(SystemPage(Text("SystemLockProtectParam"), keys.SelectMany((key, i) => new[]
            {
                SystemRow("SystemLockProtectParam" + key + "Threshold", Text(key, "Threshold") + units[i]),
                SystemRow("SystemLockProtectParam" + key + "DelayTime", Text(key, "DelayTime") + "(s)"),
            }).ToArray()));
            return packs;
        }


        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte alone picks the handler. Nearly every case checks Bytes for null
            // first and does nothing when it is null. A command with no case of its own goes to
            // default, which reports only success or failure from num.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                case 0x63:
                    #region 软复位
                    // num equal to 9 is the only value treated as a failed soft reset. In that
                    // case the fault notice is shown and the method returns before the success
                    // flash. Any other num value gives the one-second success flash.
                    if (_rpack.num == 9)
                    {
                        #region 数据不正确，报错误
                        // RestoreStatus is called on both the failure and success paths, so the
                        // soft-reset reply is handled before any feedback is shown.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is a WPF call, so it is queued to the UI thread; AnalyseData
                        // returns without waiting for it.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        return;
                        #endregion
                    }
                    GlobalMaster.RestoreStatus();
                    // The flash runs on a thread-pool task so that Thread.Sleep does not block the
                    // thread that handles replies. ShowSuccess stays true for about 1000 ms and is
                    // then cleared. The same pattern with 2000 ms is used for ShowErr and
                    // ShowUnSup throughout this method.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;

                    });
                    #endregion
                    break;
                case 0x00:
                    #region 协议兼容
                    // A payload shorter than 20 bytes is dropped without a RestoreStatus call. For
                    // a longer one, the whole array (not just 20 bytes) is decoded as ASCII, and
                    // NUL and space characters are removed to form OldProtocol.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0",
                            "").Replace(" ", "");
                        return;
                    }
                    #endregion
                    break;
                case 0x90:
                    #region power control response pack
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte goes to InitPACKS. An empty array throws
                        // IndexOutOfRangeException here, because only null is checked.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                        return;
                    }
                    #endregion
                    break;
                case 0x42:
                    #region 模拟量命令
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog does the decoding, and only its first entry, packs[0], is
                        // used below. Every value is written to the slot of the currently selected
                        // pack.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            #region 模拟量解析
                            double totalVoltage = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var v in analog.packs[0].SingleBatteryVoltages)
                            {
                                totalVoltage += v;
                            }
                            // SelectPack is used as a 1-based pack number, so pack 1 writes
                            // MonitoringData[0]. Voltage and current are scaled here:
                            // PackAllVoltage 52340 becomes 52.34 and PackCurrent -1250 becomes
                            // -12.5. SOH, SOC, cycle count and the capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // Independent voltage and current use the same /1000 and /100 scaling
                            // as the pack totals, so 24000 becomes 24.0 and 350 becomes 3.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100D;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            // Cell tiles and the max/min figures are updated only when the frame
                            // reports at least one cell. With BatteryNum 0, the previous list and
                            // the previous extremes stay as they were.
                            if (analog.packs[0].BatteryNum > 0) //单体均衡
                            {
                                // SingleBatteries is an ObservableCollection bound to the view, so
                                // it is rebuilt on the UI thread. The dispatch is asynchronous, so
                                // the max/min lines after this block run before the list is
                                // replaced.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags are set by 0x44 frames, not by this
                                    // frame. They are copied out of the old tiles before Clear and
                                    // then matched to the new tiles by position.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> dcA = new ObservableCollection<PACKData.AlarmEnum> { };
                                        ObservableCollection<bool> dcB = new ObservableCollection<bool> { };
                                        foreach (SingleBatteryVoltage single in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            dcA.Add(single.Alarm);
                                            dcB.Add(single.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Tiles are numbered from 1, and the voltage at each index
                                        // comes straight from the frame array. BatteryNum must not
                                        // exceed that array's length, or the indexer throws on the
                                        // UI thread.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                i + 1,
                                                analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum > dcA.Count ? AlarmEnum.Normal : dcA[i],
                                                analog.packs[0].BatteryNum <= dcB.Count ? dcB[i] : false,
                                                false));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous tiles there is nothing to carry over,
                                        // so the two-argument constructor gives each tile its
                                        // default alarm and balance state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                i + 1,
                                                analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // The extremes are taken from the frame array rather than the
                                // rebuilt collection, so they are ready even though the dispatcher
                                // work has not yet run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and +1 makes the index
                                // 1-based. For voltages 3300, 3350 and 3350, the maximum 3350
                                // gives MaxSingleIndex 2, not 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                   BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // VoltageDifference is the spread in the same raw unit as the cell
                                // voltages. For example, 3350 - 3300 gives 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                 BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature rows use the same carry-over pattern as the cells, but
                            // only the alarm is kept. With TemperatureNum 0, the existing rows
                            // stay untouched.
                            if (analog.packs[0].TemperatureNum > 0) //温度
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> dcA = new ObservableCollection<PACKData.AlarmEnum> { };
                                        foreach (TemperatureInfo Tem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            dcA.Add(Tem.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The last two readings are labelled as the MOS and
                                        // environment probes, and the rest are numbered probes.
                                        // With TemperatureNum 6, indexes 0-3 get TemperatureHeader
                                        // + "1" to "4", index 4 is MOS and index 5 is ENV. With
                                        // TemperatureNum 1, only the ENV row is built.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < dcA.Count() ? dcA[i] : AlarmEnum.Normal));
                                                continue;
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < dcA.Count() ? dcA[i] : AlarmEnum.Normal));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1),
                                                    i < dcA.Count() ? dcA[i] : AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This is the first build after an empty list. Rows are
                                        // labelled and converted the same way, but they get the
                                        // constructor's default alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                                continue;
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                    ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData points at the slot that was just filled, so
                            // views bound to it show the selected pack. RestoreStatus follows only
                            // on this successful path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                            #endregion
                            return;
                        }
                        // This is reached only when PACKAnalog yields no first pack. The frame is
                        // dropped, a log line is written when logging is enabled, and errIndex is
                        // incremented.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                        {
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                    #endregion
                    break;
                case 0x44:
                    #region 告警命令
                    if (_rpack.Bytes != null)
                    {

                        try
                        {
                            // The 0x44 frame is parsed inside try, so a malformed payload is
                            // logged and counted in errIndex instead of leaving AnalyseData with
                            // an exception. The break below, when no first pack is produced,
                            // leaves the switch.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarm == null || alarm.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // VAlarm takes the pack-voltage alarm directly from the frame, before
                            // any of the count checks below. It is updated even if the per-cell
                            // alarms are skipped.
                            BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into per-cell bools, which
                            // the loop below reads by the same index as the cell alarms.
                            bool[] balanced = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1,alarm.packs[0].EqualisationStates2});
                            // Per-cell alarms are applied only when their count equals the number
                            // of tiles built by the last 0x42 frame. A mismatch skips the update
                            // until both frames agree. Because 0x42 copies these flags into
                            // rebuilt tiles, they persist between alarm frames.
                            if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }
                            // Temperature alarms also need equal counts, so an alarm frame that
                            // reports a different number of probes leaves the row alarms
                            // unchanged.
                            if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Each state is read as a single bit: bit 7 of ProtectStates2, and
                            // bits 0 and 1 of ProtectStates3. For InstructionsStates, bits 1 and 2
                            // give the MOS states, bit 7 the heater, bit 5 ACin and bit 0 Limit.
                            // With InstructionsStates 0x06, both MOS states are on and the heater,
                            // ACin and Limit are off.
                            BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (alarm.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (alarm.packs[0].ProtectStates3 & 0x02) == 0x02;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                            // ControlStates bit 6 and bit 0 are taken as they stand, while bits 5
                            // and 4 are inverted below. So ControlStates 0x20 turns the LED alarm
                            // off, and 0x00 turns it on.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarm.packs[0].ControlStates & 0x40)==0x40);
                            // The current direction comes from the SelectCurrent stored by the
                            // last 0x42 frame. Positive means charging and negative means
                            // discharging; exactly zero clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning text are stored per pack at SelectPack
                            // - 1 and then mirrored into the Current* properties. Here the
                            // protection text is built from four status bytes.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates,alarm.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates,alarm.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus acts as a one-shot. The first alarm frame sets config
                            // "0x99_0809" from inverted ControlStates bit 3 and then clears the
                            // flag, so later alarm frames leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08); 
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            // The catch covers any exception from the parse and the indexing
                            // above. The frame is counted as an error and the shared state keeps
                            // whatever was already written before the exception.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    #endregion
                    break;
                case 0xC1:
                    #region BMS软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded. A payload shorter than 20 bytes
                        // makes GetString throw ArgumentException, because only null is checked.
                        string info = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = info;
                    }
                    #endregion
                    break;
                case 0xC6:
                    #region BMS信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and all bytes before them
                        // hold the software version, so a 30-byte payload splits into 20 and 10.
                        // With fewer than 10 bytes, LenH is negative and GetString throws.
                        int LenH = _rpack.Bytes.Length - 10;
                        //软件版本
                        string info = Encoding.ASCII.GetString(_rpack.Bytes, 0, LenH).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = info;
                        //硬件版本
                        string hdwVer = Encoding.ASCII.GetString(_rpack.Bytes, LenH, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hdwVer;
                    }
                    #endregion
                    break;
                case 0xC2:
                    #region BMS描述符
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The walk length is half of InfoLen. The first 20 positions build the BMS
                        // string and positions from 20 onward build the pack string. Each
                        // character is cut from a fresh ASCII decode of the whole array, so len 32
                        // gives 20 and 12 characters.
                        int len = _rpack.InfoLen / 2;
                        byte[] bmsByteArr = new byte[20];
                        bool packStrFlag = false;
                        int packByteLen = len - 20;
                        byte[] packBytesArr = new byte[Math.Max(packByteLen, 0)];
                        string bmsStr = string.Empty;
                        string packStr = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsStr = bmsStr + t;
                            }
                            else
                            {
                                packStrFlag = true;
                                // packByteLen equals len - 20, so this test holds for every index
                                // from 20 onward; the pack string takes every remaining position.
                                if (i - 20 < packByteLen)
                                {
                                    string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packStr = packStr + t;
                                }

                            }
                        }
                        // NUL padding and spaces are removed from both strings before they are
                        // stored, so an all-padding field becomes an empty string.
                        bmsStr = bmsStr.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only if some position past 20 was visited. A
                        // descriptor of 20 characters or fewer leaves the previous PACKInfo in
                        // place while BMSInfo is still updated.
                        if (packStrFlag)
                        {
                            packStr = packStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packStr;
                        }
                        BmsInstance.BMSInfo = bmsStr;
                    }
                    #endregion
                    break;
                case 0xA1:
                    #region 板记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty record clears IsReadBoardRecords, which ends board-record
                        // reading. The catch below clears it as well when a record cannot be
                        // parsed.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] Bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            // j is the running read offset. Each (Bytes[j++] << 8) + Bytes[j++]
                            // relies on C#'s left-to-right evaluation, so the first byte read
                            // becomes the high byte.
                            int j = 0;

                            //时间
                            string strTime = string.Empty;
                            // The timestamp is the year byte plus 2000, followed by month, day,
                            // hour, minute and second. These are not zero-padded, unlike the 0xB1
                            // handler, which pads them to two digits.
                            strTime += (Bytes[j++] + 2000);
                            strTime += "-";
                            strTime += Bytes[j++].ToString();
                            strTime += "-";
                            strTime += Bytes[j++].ToString();
                            strTime += " ";
                            strTime += Bytes[j++].ToString();
                            strTime += ":";
                            strTime += Bytes[j++].ToString();
                            strTime += ":";
                            strTime += Bytes[j++].ToString();
                            data.DataTime = strTime;
                            // Index numbers rows from 1, using the count of BoardData at parse
                            // time.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            //单体数量
                            int singleBatteryNum = Bytes[j++];
                            for (int i = 0; i < singleBatteryNum; i++)
                            {
                                //单体电压
                                double val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                                data.SingleBMSVoltages.Add(val);
                            }

                            //温度数量
                            int temNum = Bytes[j++];
                            for (int i = 0; i < temNum; i++)
                            {
                                //温度
                                double val = (((ushort)((Bytes[j++] << 8) + Bytes[j++]) - 2730)) / 10.0;
                                data.Temperatures.Add(val);
                            }

                            //总电流
                            data.Current = (short)((Bytes[j++] << 8) + Bytes[j++]) / 100D;
                            //总电压
                            data.TotalVoltage = ((ushort)((Bytes[j++] << 8) + Bytes[j++]) / 1000D);
                            //剩余容量
                            data.RemainingCapacity = ((ushort)((Bytes[j++] << 8) + Bytes[j++])) * 10;
                            //满容量
                            data.FullCapacity = ((ushort)((Bytes[j++] << 8) + Bytes[j++])) * 10;
                            //SOC
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            data.SOC = soc;

                            //保护状态1
                            byte PROTState1 = Bytes[j++];
                            //保护状态2
                            byte PROTState2 = Bytes[j++];
                            //故障状态1
                            byte ERRState1 = Bytes[j++];
                            //告警状态1
                            byte ALMState1 = Bytes[j++];
                            //告警状态2
                            byte ALMState2 = Bytes[j++];
                            byte CMDState = 0x00;
                            //CMD命令状态
                            if (Bytes.Count() >= j + 1)//不一定有最后一个字段(该板保留)
                            {
                                CMDState = Bytes[j++];
                            }

                            // Max and Min throw on an empty list, so a record with zero cells goes
                            // to the catch and ends reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // A board record carries one fault byte, so the second fault argument
                            // is 0. The protection text is built from three bytes here, where 0x44
                            // uses four.
                            data.ErrMsg = GetFaultStr(ERRState1,0);
                            data.ProtectMsg = GetProtectStr(PROTState1, PROTState2, CMDState);
                            data.WarnningMsg = GetAlarmStr(ALMState1, ALMState2);

                            // Columns are requested by message, sized by this record's cell and
                            // temperature counts, while isGenedSaveRecordsCloumn is false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the add and the "ScrollLast1"
                            // message are queued to the UI thread as one unit.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception e)
                        {
                            // Any read past the end of a truncated record throws and lands here,
                            // which stops board-record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    #endregion
                    break;
                case 0xB1:
                    #region 读取时间
                    if (_rpack.Bytes != null)
                    {
                        // This handler has no length check; it reads six fixed bytes, so a shorter
                        // payload throws.
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        string strTime = string.Empty;
                        // The layout is the same as in board records, but every field after the
                        // year is formatted with "D2", so each shows two digits.
                        strTime += (Bytes[0] + 2000);
                        strTime += "-";
                        strTime += Bytes[1].ToString("D2");
                        strTime += "-";
                        strTime += Bytes[2].ToString("D2");
                        strTime += " ";
                        strTime += Bytes[3].ToString("D2");
                        strTime += ":";
                        strTime += Bytes[4].ToString("D2");
                        strTime += ":";
                        strTime += Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = strTime;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;
                case 0xD0:
                    #region  写入充电参数响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The write and read parameter responses below follow this pattern. A
                        // nonzero num turns off ShowExecuting and flashes ShowErr for two seconds.
                        // ReadStatu is still set to the step label, and the read handlers still
                        // parse the payload.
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
                        // Each command has a fixed step label that does not follow the case order
                        // here. 0xD0/0xD1 are step 1, 0xD2/0xD3 step 2, 0xD6/0xD7 step 3 and
                        // 0xD4/0xD5 step 4 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    #endregion
                    break;
                case 0xD1:
                    #region 读取充电参数响应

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
                        byte[] Bytes = _rpack.Bytes;
                        // The layout for 0xD1, 0xD3, 0xD5 and 0xD7 is one enable byte (nonzero
                        // means on), three big-endian 16-bit values, then one delay byte.
                        int j = 0;
                        BmsInstance.FormCfg1[0].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        // The three values are divided by 1000 and formatted with three decimals,
                        // so raw 3650 gives "3.650" and raw 2500 gives "2.500".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(val * 1.0 / 1000, 3).ToString("F3"));//充电预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(val1 * 1.0 / 1000, 3).ToString("F3"));//充电保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(val2 * 1.0 / 1000, 3).ToString("F3"));//充电保护恢复
                        byte val3 = Bytes[j++];
                        // The delay byte is multiplied by 100, so 5 becomes "500". The largest
                        // byte, 255, gives "25500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((val3 * 100).ToString());//保护延迟
                    }
                    #endregion
                    break;
                case 0xD2:
                    #region 写放电参数响应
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
                    #endregion
                    break;
                case 0xD3:
                    #region 读取放电参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // This response uses the same layout and scaling as 0xD1 and fills
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(val * 1.0 / 1000, 3).ToString("F3"));//放电预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(val1 * 1.0 / 1000, 3).ToString("F3"));//放电保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(val2 * 1.0 / 1000, 3).ToString("F3"));//放电保护恢复
                        byte val3 = Bytes[j++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((val3 * 100).ToString());//保护延迟
                    }
                    #endregion
                    break;
                case 0xD4:
                    #region 写均衡参数响应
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
                    #endregion
                    break;
                case 0xD5:
                    #region 读取均衡参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // This response uses the same layout and scaling as 0xD1 and fills
                        // FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(val * 1.0 / 1000, 3).ToString("F3"));//均衡预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(val1 * 1.0 / 1000, 3).ToString("F3"));//均衡保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(val2 * 1.0 / 1000, 3).ToString("F3"));//均衡保护恢复
                        byte val3 = Bytes[j++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((val3 * 100).ToString());//保护延迟
                    }
                    #endregion
                    break;
                case 0xD6:
                    #region 写ACIN参数响应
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
                    #endregion
                    break;
                case 0xD7:
                    #region 读ACIN参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // This response uses the same layout and scaling as 0xD1 and fills
                        // FormCfg1[3], even though it is labelled step 3.
                        BmsInstance.FormCfg1[3].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(val * 1.0 / 1000, 3).ToString("F3"));//充电预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(val1 * 1.0 / 1000, 3).ToString("F3"));//充电保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(val2 * 1.0 / 1000, 3).ToString("F3"));//充电保护恢复
                        byte val3 = Bytes[j++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((val3 * 100).ToString());//保护延迟
                    }
                    #endregion
                    break;
                case 0xD8:
                    #region 写加热参数响应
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
                    #endregion
                    break;
                case 0xD9:
                    #region 读充加热参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // The heater frame holds an enable byte and two unscaled 16-bit values for
                        // BmsCfgs[0] rows 0 and 1. Its delay byte goes to row 2 multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);//加热启动温度
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val1);//加热结束温度
                        byte val2 = Bytes[j++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val2 * 100);//加热保护延迟
                    }
                    #endregion
                    break;
                case 0xDA:
                    #region 写DIS参数响应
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
                    #endregion
                    break;
                case 0xDB:
                    #region 读DIS参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = Bytes[j++] == 0 ? false : true;
                        // These values are signed shorts stored as their magnitude, so bytes FF F6
                        // give -10 and SetValue receives 10. The delay byte is multiplied by 100
                        // as in the heater frame.
                        short val = (short)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val));//DIS启动温度
                        short val1 = (short)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val1));//DIS结束温度
                        byte val2 = Bytes[j++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val2 * 100);//DIS保护延迟
                    }
                    #endregion
                    break;
                case 0xDC:
                    #region 写功率计参数响应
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
                    #endregion
                    break;
                case 0xDD:
                    #region 读功率计参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // Six 16-bit values fill two rows: the first three go to FormCfg2[0] and
                        // the last three to FormCfg2[2]. FormCfg2[2] copies the enable flag of
                        // FormCfg2[0], because the frame carries only one enable byte.
                        BmsInstance.FormCfg2[0].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        // The conversion is raw / 10, rounded to two decimals, minus 273, then
                        // shown with two decimals. Raw 2980 gives 298.0 - 273 = "25.00", and raw
                        // 2630 gives "-10.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));//功率计充放电环境温度预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));//功率计充放电环境温度保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));//功率计充放电环境温度保护恢复
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort val3 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));//功率计充放电热敏预警
                        ushort val4 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));//功率计充放电热敏保护
                        ushort val5 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));//功率计充放电热敏保护恢复
                    }
                    #endregion
                    break;
                case 0xDE:
                    #region 写功率计参数2响应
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
                    #endregion
                    break;
                case 0xDF:
                    #region 读功率计参数2响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // This response uses the same six-value layout and conversion as 0xDD.
                        // FormCfg2[1] takes the enable byte, and FormCfg2[3] shares it.
                        BmsInstance.FormCfg2[1].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort val3 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        ushort val4 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        ushort val5 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    #endregion
                    break;
                case 0xE2:
                    #region 写环境温度参数响应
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
                    #endregion
                    break;
                case 0xE3:
                    #region 读环境温度参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // The environment frame has no enable byte. It holds a signed 16-bit
                        // value, stored as its magnitude, and a delay byte multiplied by 25, so 4
                        // becomes 100.
                        short val = (short)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val));//环境温度预警
                        byte val1 = Bytes[j++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val1 * 25);//环境温度保护延迟
                    }
                    #endregion
                    break;
                case 0xE4:
                    #region 写充放电加热参数响应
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
                    #endregion
                    break;
                case 0xE5:
                    #region 读充放电加热参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // Only the first byte is read, and j is not advanced. The value is
                        // multiplied by 25, so 2 becomes 50.
                        byte val = Bytes[j];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(val * 25);//充放电加热关闭温度
                    }
                    #endregion
                    break;
                case 0xA8:
                    #region 写VSEI系统参数响应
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
                    #endregion
                    break;
                case 0xA0:
                    #region 读VSEI系统参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // The first value is divided by 1000, so raw 3000 becomes 3.0. The second
                        // value goes to row 3 unscaled.
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val / 1000.0);//VSEI上电电压
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val1);//VSEI下电电压
                    }
                    #endregion
                    break;
                case 0xB5:
                    #region 写电量参数响应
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
                    #endregion
                    break;
                case 0xB6:
                    #region 读电量参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // The Ah value is divided by 1000, so raw 50000 becomes 50.0. The Wh value
                        // is stored as read.
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)val / 1000.0);//电量满容量(Ah) 参数
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val1);//电量满容量(Wh) 参数
                    }
                    #endregion
                    break;
                case 0xAE:
                    #region 写SOCCAL参数响应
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
                    #endregion
                    break;
                case 0xAF:
                    #region 读SOCCAL参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // The first value is divided by 1000, and the second value and the final
                        // byte are stored unscaled in BmsCfgs[1] rows 1 and 2.
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)val / 1000.0);//电量累计流量参数 (A)
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val1);//电量累计电量参数（Wh）
                        byte val2 = Bytes[j++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(val2);//电量累计时间参数（m）
                    }
                    #endregion
                    break;
                case 0xE0:
                    #region 写放电小电流参数响应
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
                    #endregion
                    break;
                case 0xE1:
                    #region 读放电小电流参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // This response has one enable byte and three values using the /10 - 273
                        // conversion of 0xDD, all for FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));//放电小电流预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));//放电小电流保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));//放电小电流保护恢复
                    }
                    #endregion
                    break;
                case 0xE6:
                    #region 写充电离子参数响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The charge-ion write and read responses turn off ShowExecuting whatever
                        // num is, and they clear ReadStatu instead of setting a step label.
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
                    #endregion
                    break;
                case 0xE7:
                    #region 读充电离子参数响应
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
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // Two rows share one enable byte: FormCfg2[6] takes the first three values
                        // and FormCfg2[5] the next three. Both use the /10 - 273 conversion.
                        BmsInstance.FormCfg2[6].IsEnable = Bytes[j++] == 0 ? false : true;
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(val / 10.0, 2) - 273).ToString("F2"));//充电离子预警
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));//充电离子保护
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));//充电离子保护恢复
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort val3 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));//环境温度预警
                        ushort val4 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));//环境温度保护
                        ushort val5 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));//环境温度保护恢复
                    }
                    #endregion
                    break;
                case 0xA6:
                    #region 读系统参数响应
                    if (_rpack.Bytes != null)
                    {
                        // num is not checked here, so every non-null reply is parsed and then
                        // flashes success.
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        //静止时间浅睡眠
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val* 10;
                        //静止时间深睡眠
                        ushort val1 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val1 * 10;
                        //静止自动下线
                        ushort val2 = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val2 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    #endregion
                    break;
                case 0xED:
                    #region 写充放电电流系数响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        //充电电流系数
                        ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    #endregion
                    break;
                case 0xEB:
                    #region 设置通讯协议响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // Exactly three bytes are expected: CAN, RS485 and mode. Any other length
                        // sets all three to -1.
                        if (Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = Bytes[j++];
                            BmsInstance.ProtocolSetting.RS485Protocol = Bytes[j++];
                            BmsInstance.ProtocolSetting.Mode = Bytes[j++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    #endregion
                    break;
                case 0x60:
                    #region 获取支持的通讯协议响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // The layout is a CAN count with that many serial bytes, then an RS485
                        // count with that many serial bytes. Bytes 02 01 03 01 05 give CAN serials
                        // 1 and 3 and RS485 serial 5. Items are appended to what the lists already
                        // hold.
                        byte CanProtocolNumber = Bytes[j++];
                        BmsInstance.CANProtocolNumber = CanProtocolNumber;//Can协议数量
                        for (int i = 0; i < CanProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(Bytes[j++]));//Can协议列表
                        }
                        byte RS485ProtocolNumber = Bytes[j++];
                        BmsInstance.RS485ProtocolNumber = RS485ProtocolNumber;//RS485协议数量
                        for (int i = 0; i < RS485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(Bytes[j++]));//RS485协议列表
                        }
                    }
                    #endregion
                    break;
                case 0x61:
                    #region 获取支持的协议名称响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        string protocolName = string.Empty;
                        byte ProtocolNumber = Bytes[j++];
                        // PACKCOMMAND is read alongside the reply. Byte 0 picks the decoding mode,
                        // and byte 1 equal to 1 selects the RS485 list (otherwise the CAN list).
                        // Byte 2 must equal the count in the reply, or the whole reply is ignored.
                        bool isUtf8 = _rpack.PACKCOMMAND[0] == 0x00 ? true : false;
                        if (ProtocolNumber == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> PickCollection = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // Each entry is a serial byte followed by a NUL-terminated name. j
                            // moves past the terminator, so the next entry starts right after it;
                            // the inner loops also stop at the end of the array.
                            for (int i = 0; i < ProtocolNumber; i++)
                            {
                                byte protocolNumber = Bytes[j++];
                                string protocolName2 = "";
                                if (isUtf8)
                                {
                                    while(j < Bytes.Length)
                                    {
                                        // Each byte is decoded separately as ASCII, so any byte
                                        // above 0x7F becomes "?" in the name.
                                        var val = Encoding.ASCII.GetString(Bytes, j++, 1);
                                        if (val == "\0")
                                            break;
                                        protocolName2 += val;
                                      }
                                }
                                else
                                {
                                    List<byte> byteList = new List<byte>();
                                    while (j < Bytes.Length)
                                    {
                                        byte b = Bytes[j++];
                                        if (b == 0x00)
                                            break;
                                        byteList.Add(b);
                                    }
                                    // The hex string starts with "E" when the first byte's high
                                    // nibble is E, for example 0xE4; such names are decoded as
                                    // UTF-8. Others, for example one starting 0xC4, are decoded as
                                    // GB2312. An empty name gives "" and falls to GB2312, which
                                    // yields an empty string.
                                    if (BitConverter.ToString(byteList.ToArray()).Replace("-", "").StartsWith("E"))
                                        protocolName2 = Encoding.UTF8.GetString(byteList.ToArray());
                                    else
                                        protocolName2 = Encoding.GetEncoding("GB2312").GetString(byteList.ToArray());
                                }
                                // Names are matched by serial. A serial that 0x60 did not add to
                                // the chosen list is dropped.
                                ProtocolItem protocolI = PickCollection.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolI != null)
                                    protocolI.ProtocolName = protocolName2;
                            }
                        }
                    }
                    #endregion
                    break;
                case 0x62:
                    #region 获取当前通讯协议响应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] Bytes = _rpack.Bytes;
                        int j = 0;
                        // Two bytes carry the current CAN and RS485 serials. Each is turned into
                        // its position in the lists loaded by 0x60, so with CAN serials 1 and 3,
                        // j1 = 3 gives CanProtocol 1. A serial not found leaves the previous index
                        // in place.
                        if (Bytes.Length == 2)
                        {
                            byte j1 = Bytes[j++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == j1)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte j2 = Bytes[j++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == j2)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both branches of this reply, while the 0xEB
                            // reply uses -1 for a bad length.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    #endregion
                    break;
                case 0x64:
                    #region 获取网络信息

                    if (_rpack.Bytes != null)
                    {
                        // These handlers do not call RestoreStatus. They reset the TaskManager
                        // communication slot and set Analysed, and the slot index comes from
                        // SerialConnectViewModel.SelectPack rather than BmsInstance.SelectPack.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            byte[] Bytes = _rpack.Bytes;
                            int j = 0;

                            // The first byte is a support flag. 0x01 means data follows, 0x00
                            // shows ShowUnSup, and anything else flashes an error. The else-if
                            // tests Bytes[0] directly because j has already moved.
                            if (Bytes[j++] == 0x01)
                            {
                                byte num = Bytes[j++];
                                // Status codes 0-4 map to resource strings; any other code shows
                                // the literal text "Unknown".
                                if (num == 0)
                                {
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");

                                }
                                else if (num == 1)
                                {
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                }
                                else if (num == 2)
                                {
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                }
                                else if (num == 3)
                                {
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                }
                                else if (num == 4)
                                {
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                }
                                else
                                {
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                }

                                byte[] macBytes = new byte[6];
                                Array.Copy(_rpack.Bytes, j, macBytes, 0, 6);
                                // Six bytes are rendered as uppercase hex pairs with the dashes
                                // removed, giving a twelve-character string.
                                string mac = BitConverter.ToString(macBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                j = j + 6;

                                // Strings after the six-byte field are length-prefixed: one length
                                // byte, then that many ASCII bytes with NUL and spaces removed. j
                                // then advances by the length.
                                byte snLen = Bytes[j++];
                                string sn = Encoding.ASCII.GetString(_rpack.Bytes, j, snLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = sn;
                                j = j + snLen;

                                byte productModelLen = Bytes[j++];
                                string productModel = Encoding.ASCII.GetString(_rpack.Bytes, j, productModelLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = productModel;
                                j = j + productModelLen;

                                // This field shows only its length byte as a number, and no bytes
                                // after it are skipped. The Bluetooth-name length is therefore
                                // read from the very next byte.
                                byte piLen = Bytes[j++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = piLen.ToString();

                                byte bluetoothNameLen = Bytes[j++];
                                string bluetoothName = Encoding.ASCII.GetString(_rpack.Bytes, j, bluetoothNameLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = bluetoothName;
                                j = j + bluetoothNameLen;

                                // SSID is the last field, so j is not advanced afterwards. A
                                // length larger than the remaining bytes makes GetString throw.
                                byte ssidLen = Bytes[j++];
                                string ssid = Encoding.ASCII.GetString(_rpack.Bytes, j, ssidLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ssid;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (Bytes[0] == 0x00)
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
                    #endregion
                    break;
                case 0x66:
                    #region BMS状态
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            byte[] Bytes = _rpack.Bytes;
                            int j = 0;
                            // This uses the same support flag as 0x64, followed by one
                            // length-prefixed ASCII string for SystemCfgs[9] row 0.
                            if (Bytes[j++] == 0x01)
                            {
                                byte bmsInfoLen = Bytes[j++];
                                string bmsInfo = Encoding.ASCII.GetString(_rpack.Bytes, j, bmsInfoLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = bmsInfo;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (Bytes[0] == 0x00)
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
                    #endregion
                    break;
                case 0x67:
                    #region 蓝牙WIFI强度
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            byte[] Bytes = _rpack.Bytes;
                            // Bytes[5] is the result code: 0x00 proceeds and 0x01 shows ShowUnSup.
                            // Bytes[3] and Bytes[4] form the operation code, and Bytes[8] holds
                            // the strength. A frame shorter than nine bytes throws on the strength
                            // branches.
                            if (Bytes[5] == 0x00)
                            {
                                // Bytes[3] = 0x0F and Bytes[4] = 0x04 give op = 0x0F04. Operation
                                // 0x0F03 only flashes success, and any operation other than
                                // 0x0F03-0x0F05 flashes an error. Every branch returns.
                                var op = (Bytes[3] << 8) + Bytes[4];
                                switch (op)
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        return;
                                    case 0x0F04://蓝牙强度
                                                //有信号
                                        if (Bytes[8] > 0)
                                        {
                                            // The strength is shown as a positive number with a
                                            // "dbm*(-1)" suffix, so Bytes[8] = 70 displays "70
                                            // dbm*(-1)". A zero byte is treated as no signal:
                                            // error text is stored and ShowErr flashes.
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{Bytes[8]} dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            return;
                                        }
                                        else//无信号
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                        }
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                    case 0x0F05://wifi强度
                                        if (Bytes[8] > 0)
                                        {
                                            // The second strength uses the same rule, written to
                                            // SystemCfgs[11] row 1 instead of SystemCfgs[10].
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{Bytes[8]} dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            return;
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("SSID")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                        }
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                    default:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                }
                            }
                            else if (Bytes[5] == 0x01)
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
                    #endregion
                    break;
                case 0x80:
                    #region MCU运行
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                            byte[] Bytes = _rpack.Bytes;
                            int j = 0;
                            // First byte 0x00 means "external" and anything else "internal";
                            // second byte 0x00 means "normal" and anything else "abnormal". A
                            // 16-bit value follows, shown as plain decimal text.
                            BmsInstance.MCUFreqClockType = Bytes[j++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = Bytes[j++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            //Timer	2	V
                            ushort val = (ushort)((Bytes[j++] << 8) + Bytes[j++]);
                            BmsInstance.InternalMCUOperatingTime = val.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                    }
                    #endregion
                    break;
                case 0x5A:
                    #region 系统锁定状态
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        byte[] Bytes = _rpack.Bytes;
                        // Bytes[0] and these eight labels, in this order, are passed to
                        // StatusInfo, and its result becomes SystemLockAllStatus. num is not
                        // checked.
                        string[] enableWarning = new string[] {
                                GlobalMaster.GetStringResourceByKey("OVW"),
                                GlobalMaster.GetStringResourceByKey("UVW"),
                                GlobalMaster.GetStringResourceByKey("ChargingOverCurrentAlarm"),
                                GlobalMaster.GetStringResourceByKey("DischargingOverCurrentAlarm"),
                                GlobalMaster.GetStringResourceByKey("ChargingHighTemperatureAlarm"),
                                GlobalMaster.GetStringResourceByKey("DischargingHighTemperatureAlarm"),
                                GlobalMaster.GetStringResourceByKey("ChargingLowTemperatureAlarm"),
                                GlobalMaster.GetStringResourceByKey("DischargingLowTemperatureAlarm")
                            };
                        BmsInstance.SystemLockAllStatus = GlobalMaster.StatusInfo(Bytes[0], enableWarning);
                    }
                    #endregion
                    break;
                case 0x5D:
                    #region 当前电流保护值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        byte[] Bytes = _rpack.Bytes;
                        // Sixteen big-endian signed 16-bit values fill rows 0-15 of
                        // SystemCfgs[13]. Rows 0 and 2 are magnitudes without scaling, and most
                        // other rows are magnitudes times 0.1. Bytes FF 38 read as -200, giving
                        // 200 in row 0 and 20.0 in a scaled row.
                        BmsInstance.SystemCfgs[13].Configs[0].SetValue = Math.Abs((short)((Bytes[0] << 8) | (Bytes[1])));
                        BmsInstance.SystemCfgs[13].Configs[1].SetValue = Math.Abs((short)((Bytes[2] << 8) | (Bytes[3]))*0.1);
                        BmsInstance.SystemCfgs[13].Configs[2].SetValue = Math.Abs((short)((Bytes[4] << 8) | (Bytes[5]))); 
                        BmsInstance.SystemCfgs[13].Configs[3].SetValue = Math.Abs((short)((Bytes[6] << 8) | (Bytes[7])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[4].SetValue = Math.Abs((short)((Bytes[8] << 8) | (Bytes[9])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[5].SetValue = Math.Abs((short)((Bytes[10] << 8) | (Bytes[11])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[6].SetValue = Math.Abs((short)((Bytes[12] << 8) | (Bytes[13])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[7].SetValue = Math.Abs((short)((Bytes[14] << 8) | (Bytes[15])) * 0.1);
                        // Rows 8, 10, 12 and 14 subtract 2730 before scaling and keep their sign.
                        // Raw 2530 gives -20.0 and raw 3230 gives 50.0.
                        BmsInstance.SystemCfgs[13].Configs[8].SetValue = (((short)((Bytes[16] << 8) | (Bytes[17]))-2730) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[9].SetValue = Math.Abs((short)((Bytes[18] << 8) | (Bytes[19])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[10].SetValue = (((short)((Bytes[20] << 8) | (Bytes[21])) - 2730) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[11].SetValue = Math.Abs((short)((Bytes[22] << 8) | (Bytes[23])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[12].SetValue = (((short)((Bytes[24] << 8) | (Bytes[25])) - 2730) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[13].SetValue = Math.Abs((short)((Bytes[26] << 8) | (Bytes[27])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[14].SetValue = (((short)((Bytes[28] << 8) | (Bytes[29])) - 2730) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[15].SetValue = Math.Abs((short)((Bytes[30] << 8) | (Bytes[31])) * 0.1);
                    }
                    #endregion
                    break;
                case 0x5E:
                    #region 系统锁定关闭状态
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        byte[] Bytes = _rpack.Bytes;
                        // The lock state is read only when Bytes[0] is 0x03. Bytes[1] equal to 0
                        // gives "Off", and 1 or 3 gives "On". A value of 2 or any other value
                        // leaves SystemLockStatus unchanged.
                        if (Bytes != null && Bytes[0] == 0x03)
                        {
                            switch (Bytes[1])
                            {
                                case 0:
                                    BmsInstance.SystemLockStatus = "Off";
                                    break;
                                case 1:
                                    BmsInstance.SystemLockStatus = "On";
                                    break;
                                case 3:
                                    BmsInstance.SystemLockStatus = "On";
                                    break;
                                case 2:
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    #endregion
                    break;
                case 0xF1:
                    #region 电阻校正
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] Bytes = _rpack.Bytes;
                            // The first two bytes are a row number. A value of 0 stores nothing,
                            // and i = 3 writes config "CompensationValueResistance3".
                            int i = GlobalMaster.ByteArray2Int(new byte[] { Bytes[0], Bytes[1] });
                            if (i != 0)
                            {
                                // The next four bytes are converted to a double and scaled by 0.1
                                // before being stored.
                                var value = GlobalMaster.ByteArray2Double(new byte[] { Bytes[2], Bytes[3], Bytes[4], Bytes[5] });
                                GlobalMaster.GetSystemConfig($"CompensationValueResistance{i}").SetValue = value * 0.1;
                            }
                        }
                        // The message window reports num == 0 whether or not a value was stored
                        // above.
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0, null, MessageBoxIcon.None);
                    }
                    #endregion
                    break;
                case 0xFF:
                    #region 重置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] Bytes = _rpack.Bytes;
                            byte[] compareBytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                            // Success needs a reply longer than 25 bytes whose first byte is 0xE5
                            // and whose first 25 bytes equal the table. If the start matches but
                            // the bytes differ, an error flashes. Shorter replies, or replies with
                            // another first byte, show nothing.
                            if (Bytes.Length > 25 && Bytes[0] == 0xe5)
                            {
                                if (Bytes.Take(25).SequenceEqual(compareBytes))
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
                    #endregion
                    break;
                default:
                    // Any command without its own case is acknowledged generically. num 0 flashes
                    // success for one second, any other num flashes an error for two seconds, and
                    // a null payload shows nothing.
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
