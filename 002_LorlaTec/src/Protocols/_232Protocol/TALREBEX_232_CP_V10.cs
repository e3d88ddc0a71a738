/*
 * Decodes reply frames for one serial BMS protocol and writes the results into the shared
 * BmsInstance model and the UI. AnalyseData switches on the command byte of a RecivePack. Most
 * branches call GlobalMaster.RestoreStatus, then read Bytes at fixed offsets: 16-bit values are
 * high byte first, and each is scaled into monitoring data, alarm and protection states,
 * configuration pages, protocol lists or version strings. Parameter reads and writes report their
 * progress through ReadStatu as numbered steps out of 15. Outcomes show by raising ShowSuccess,
 * ShowErr or ShowUnSup for one or two seconds on background tasks. GenSystemSettingPack builds the
 * settings pages, adding a Toggle key page after the pages from WithB35Pages.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Panuon.UI.Silver;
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
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// PACE协议V1.0
    /// </summary>
    public partial class TALREBEX_232_CP_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），0xFF 子命令 0xE5 读回的关机设定（[13]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base pages go through WithB35Pages first, so anything added afterwards lands at
            // the end of the returned collection.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // Add appends, so the Toggle page always comes after every page that WithB35Pages
            // returned. Replies that carry the "Toggle" resource text in their failure notice
            // arrive as command 0x63 in AnalyseData.
            packs.Add(KeyPage("Toggle", false, "Toggle"));
            return packs;
        }

        /// <summary>
        /// Dispatches one parsed reply by its cmd byte. The num field carries the device's return
        /// code: 0 normally means success, and several branches flash ShowErr when it is non-zero.
        /// Bytes holds the data section, and most branches do nothing when it is null. Branches
        /// that read a configuration value also set ReadStatu to a localized "Reading"/"Writing"
        /// label plus a step such as "(5/15)". Nothing is returned. Failures are counted through
        /// TaskManager.errIndex, written to the log when SysConfig.Log is on, or shown through the
        /// flag properties.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The switch below reads this once. The sub-fields of _rpack (num, adr, InfoLen,
            // PACKCOMMAND) are read inside individual branches as needed.
            byte cmd = _rpack.cmd;
            // Used only by the 0x42 branch to total the cell voltages before the plausibility
            // check.
            double Sum;
            switch (cmd)
            {
                #region 0x63命令包, 返回数据部分
                // Toggle-switch reply. It has no data section. The return code alone decides
                // between the warning notice (num 9) and the one-second success flag (any other
                // value).
                case 0x63:
                    // 返回码为9表示拨动开关失败
                    if (_rpack.num == 9)
                    {
                        // Status is restored on the failure path too, before the early return, so
                        // the busy state does not linger when the toggle fails.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is a UI call. CheckBeginInvokeOnUI runs it directly when
                        // already on the dispatcher thread and otherwise queues it there, so the
                        // branch can return without waiting for the notice.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The title comes from the "SoftwareSetting" resource, and the body
                            // combines the "Toggle" and "Fault" resources through
                            // GlobalMaster.GetStringResourceByKey. 3d is the display duration
                            // argument.
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3d, MessageBoxIcon.Warning);

                        });
                        // Returns from AnalyseData entirely, so the success flash below is
                        // skipped.
                        return;
                    }
                    // Success path: restores status first, then raises the flag on a pool thread
                    // so the one-second sleep does not block the caller.
                    GlobalMaster.RestoreStatus();
                    // Sets the flag, sleeps 1000 ms and clears it. The same pattern appears in
                    // many branches below with 1000 ms for success and 2000 ms for errors.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                #endregion

                #region 0x00命令包, 返回数据部分
                // Protocol identification reply. It is only accepted when at least 20 bytes are
                // present. A shorter or null payload is ignored, and RestoreStatus is not called
                // for it.
                case 0x00:
                    // 收到协议文件
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is read as ASCII, with NUL padding and spaces removed.
                        // For example, an identifier padded with trailing zero bytes to 20 bytes
                        // comes out as just its printable characters.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }

                    // A short frame falls through to here with OldProtocol unchanged.
                    break;
                #endregion
                #region 0x90命令包, 返回数据部分
                // Pack-count style reply: the first data byte goes to BmsInstance.InitPACKS, and
                // status is restored only after that call returns.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only Bytes[0] is used; any further bytes in the frame are ignored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                #endregion
                #region 0x42命令包, 返回数据部分
                // Analog data reply: total and cell voltages, current, capacities, SOC/SOH and
                // temperatures for the selected pack. A frame whose cell-voltage sum is
                // implausible is dropped before anything in MonitoringData changes.
                case 0x42:
                    // 收到模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the raw data using the frame's address and InfoLen.
                        // Its packs[0] is the only pack this branch reads.
                        PACKAnalog _pa = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                        // The packs[0] null test decides the outcome here. When parsing yields no
                        // first pack, the else branch logs a length error and bumps errIndex.
                        if (_pa != null && _pa.packs[0] != null)
                        {
                            // Reset for each frame, because Sum is declared once for the whole
                            // method.
                            Sum = 0;
                            // CurrentAdr is updated before the voltage check, so a frame rejected
                            // below still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Adds up every cell voltage. The check that follows requires this sum
                            // to lie within 80 % to 120 % of PackAllVoltage. Example:
                            // PackAllVoltage 52000 gives an accepted range of 41600 to 62400, so
                            // sixteen cells of 3250 (sum 52000) pass, while a sum of 40000 is
                            // rejected.
                            foreach (double s in _pa.packs[0].SingleBatteryVoltages)
                            {
                                Sum = Sum + s;
                            }
                            //校验总压
                            if (Sum < _pa.packs[0].PackAllVoltage * 0.8 || Sum > _pa.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // Counts the rejected frame for TaskManager. The return that
                                // follows skips RestoreStatus and leaves all displayed values from
                                // the previous frame in place.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // Exits AnalyseData, so no field of MonitoringData is touched by a
                                // rejected frame.
                                return;
                            }

                            // MonitoringData is indexed by SelectPack - 1, so SelectPack is
                            // treated as 1-based. The raw total is divided by 1000 (52000 becomes
                            // 52.0), and the current by 100 (1550 becomes 15.5; a negative raw
                            // value keeps its sign).
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _pa.packs[0].PackAllVoltage / 1000d;
                            // The sign of SelectCurrent is what the 0x44 branch later uses to set
                            // NomalChargeCurrent and NomalDisChargeCurrent.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _pa.packs[0].PackCurrent / 100d;
                            // SOH, SOC, cycle count and both capacities are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _pa.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _pa.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _pa.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _pa.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _pa.packs[0].PackFullyCapacity;
                            //获取独立电压和独立电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _pa.packs[0].IndependentVoltage / 1000d;
                            // Uses the same /100 scaling as SelectCurrent, while the independent
                            // voltage above uses /1000 like AllVoltage.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _pa.packs[0].IndependentCurrent / 100d;
                            // Whole-system capacities are also copied unscaled, next to the
                            // per-pack ones above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = _pa.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = _pa.packs[0].AllRemainingCapacity;
                            // Cell list and cell statistics are refreshed only when the frame
                            // reports at least one cell. With BatteryNum 0, the previous list and
                            // statistics stay as they were.
                            if (_pa.packs[0].BatteryNum > 0)
                            {
                                // The list rebuild is queued to the UI thread because
                                // SingleBatteries is an observable collection bound to the view.
                                // The max/min statistics below are computed on the calling thread
                                // and can therefore be assigned before the rebuilt list appears.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, its per-cell alarm and balance
                                    // states (set by the 0x44 branch) are captured before
                                    // clearing, so a fresh analog frame does not wipe them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Snapshots taken in cell order, so position i in these
                                        // lists matches cell i + 1 of the old list.
                                        ObservableCollection<PACKData.AlarmEnum> s_alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> s_balance = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage sbv in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            s_alarm.Add(sbv.Alarm);
                                            s_balance.Add(sbv.IsBalanced);
                                        }
                                        // Clearing happens only after the snapshot above, because
                                        // the snapshot reads the very items being removed.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Rebuilds one entry per reported cell, numbered from 1.
                                        for (int i = 0; i < _pa.packs[0].BatteryNum; i++)
                                        {
                                            // Old states are reused only when the old list had at
                                            // least as many entries as the new cell count.
                                            // Example: 16 old entries and 16 new cells keep every
                                            // alarm and balance flag. 15 old entries and 16 new
                                            // cells reset all cells to alarm 0 and not balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _pa.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(_pa.packs[0].BatteryNum <= s_alarm.Count ? s_alarm[i] : 0), _pa.packs[0].BatteryNum <= s_balance.Count ? s_balance[i] : false));
                                        }
                                        // Leaves only the lambda, skipping the first-fill path
                                        // below; AnalyseData itself has already moved on.
                                        return;
                                    }
                                    // First fill, when no list existed: cells are created with
                                    // voltage only, leaving alarm and balance at their constructor
                                    // values.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < _pa.packs[0].BatteryNum; i++)
                                    {
                                        // Same 1-based numbering as the preserving path, so cell
                                        // numbers stay stable between the two paths.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _pa.packs[0].SingleBatteryVoltages[i]));
                                    }
                                });
                                // Statistics are taken from the raw voltage array, not from the UI
                                // list, so they do not depend on the queued rebuild having run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _pa.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _pa.packs[0].SingleBatteryVoltages.Min();
                                // IndexOf returns the first match, so ties report the lowest cell.
                                // The + 1 gives a 1-based cell number. Example: [3300, 3350, 3280]
                                // gives max 3350 at cell 2, min 3280 at cell 3, and a difference
                                // of 70.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_pa.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_pa.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference is in the raw cell units, because Max and Min
                                // above are not scaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt only when at least one sensor is reported;
                            // otherwise the previous list is kept.
                            if (_pa.packs[0].TemperatureNum > 0)
                            {
                                // Queued to the UI thread for the same binding reason as the cell
                                // list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing alarm states are carried over. Unlike the cell
                                    // list, the check here is per index (i < s_alarm.Count), so a
                                    // longer new list keeps alarms for the old positions and
                                    // defaults only the extra ones to 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Snapshot of the alarm states set by the 0x44 branch,
                                        // taken before Clear removes the items.
                                        ObservableCollection<PACKData.AlarmEnum> s_alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo te in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            s_alarm.Add(te.Alarm);
                                        }
                                        // Cleared after the snapshot so the loop below starts from
                                        // an empty list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _pa.packs[0].TemperatureNum; i++)
                                        {
                                            // Naming rule: every sensor except the last two is
                                            // "TemperatureHeader" plus its 1-based number, the
                                            // second to last is the MOS sensor, and the last is
                                            // the environment sensor. Example: TemperatureNum 6
                                            // gives sensors 1 to 4, then MOS, then ENV. With
                                            // TemperatureNum 1, the single sensor is labelled ENV.
                                            if (i < (_pa.packs[0].TemperatureNum - 2))
                                            {
                                                // Raw values are tenths of a degree offset by 2730.
                                                // Example: 2980 becomes (2980 - 2730) * 0.1 = 25.0,
                                                // and 2630 becomes -10.0. The result is rounded to
                                                // one decimal.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_pa.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < s_alarm.Count() ? s_alarm[i] : 0))));
                                            }
                                            else if (i == (_pa.packs[0].TemperatureNum - 2))
                                            {
                                                // The second-to-last reading is labelled with the
                                                // MOS resource text instead of a number, using the
                                                // same scaling.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_pa.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < s_alarm.Count() ? s_alarm[i] : 0)));
                                            }
                                            else if (i == (_pa.packs[0].TemperatureNum - 1))
                                            {
                                                // The last reading is labelled with the ENV resource
                                                // text, using the same scaling.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_pa.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < s_alarm.Count() ? s_alarm[i] : 0)));
                                            }
                                        }
                                        // Leaves the lambda only, skipping the first-fill path.
                                        return;
                                    }
                                    // First fill with no earlier alarms: entries are built with
                                    // name and value only.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    // Same naming and scaling as the preserving path above, so
                                    // labels do not change between the two paths.
                                    for (int i = 0; i < _pa.packs[0].TemperatureNum; i++)
                                    {
                                        //最后两个温度传感器为MOS温度和环境温度
                                        if (i < (_pa.packs[0].TemperatureNum - 2))
                                        {
                                            // Numbered sensors start at 1, matching the preserving
                                            // path.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_pa.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == (_pa.packs[0].TemperatureNum - 2))
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_pa.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == (_pa.packs[0].TemperatureNum - 1))
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_pa.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            // Points the "current" view at the same entry that was just filled, so
                            // both names refer to one object.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Status is restored only after a frame passed both checks; rejected
                            // frames leave it as it was.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack. The frame is dropped
                            // without touching MonitoringData.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            // Counts the failure the same way as the voltage-check rejection.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                #endregion
                #region 0x44命令包, 返回数据部分
                // Alarm and status reply. It updates per-cell and per-sensor alarm states, the
                // pack status flags and the fault, protection and warning texts for the selected
                // pack. Any exception during parsing is caught, logged and counted.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // PACKAlarms parses with the same address and InfoLen arguments as
                            // PACKAnalog.
                            PACKAlarms _pa = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // Without a first pack, nothing is updated and status is not restored.
                            if(_pa == null || _pa.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // Leaves the switch; the catch below is not involved.
                                break;
                            }
                            // The pack's overall voltage alarm value is stored directly on
                            // BmsInstance.
                            BmsInstance.VAlarm = _pa.packs[0].PACKAllVoltage;
                            //处理均衡状态
                            bool[] eql = BalancedStatus2Array(new byte[] { _pa.packs[0].EqualisationStates1, _pa.packs[0].EqualisationStates2 });

                            // Per-cell alarms and balance flags are applied only when the alarm
                            // count equals the current cell list length. This normally means a
                            // 0x42 frame has already built the list. Until then, the alarms in
                            // this frame are skipped.
                            if (_pa.packs[0].SingleBatteryAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _pa.packs[0].SingleBatteryAlarms.Length))
                            {
                                for (int i = 0; i < _pa.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    // Alarm i lands on cell i + 1 of the list built by the 0x42
                                    // branch, which is why the lengths must match.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _pa.packs[0].SingleBatteryAlarms[i];
                                    // Balance flag i comes from the two equalisation bytes
                                    // expanded by BalancedStatus2Array.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = eql[i];
                                }
                            }
                            // Temperature alarms follow the same rule: they are written only when
                            // the counts match, and index i also covers the MOS and environment
                            // entries at the end of the list.
                            if (_pa.packs[0].TemperatureAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _pa.packs[0].TemperatureAlarms.Length))
                            {
                                for (int i = 0; i < _pa.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _pa.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit tests on the raw status bytes: bit 7 of ProtectStates2 means
                            // fully charged, and bits 0 and 1 of ProtectStates3 give the Bluetooth
                            // and Wi-Fi status. Example: ProtectStates3 = 0x03 sets both to true.
                            BmsInstance.PackStates.FullyCharge = (_pa.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // Bluetooth status is taken from bit 0 of ProtectStates3.
                            BmsInstance.PackStates.BTStatus = (_pa.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (_pa.packs[0].ProtectStates3 & 0x02) == 0x02;


                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin, 0x01 Limit. Example: 0x06 turns on both MOS
                            // states and leaves the heater, ACin and Limit off.
                            BmsInstance.PackStates.UpdateChargeMOSState((_pa.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_pa.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((_pa.packs[0].InstructionsStates & 0x80) == 0x80);
                            // ACin and Limit are plain property assignments, while the MOS and
                            // heater states above go through Update methods.
                            BmsInstance.PackStates.ACin = (_pa.packs[0].InstructionsStates & 0x20) == 0x20;
                            // Limit uses bit 0x01 of InstructionsStates, which is separate from
                            // the limit enable derived from ControlStates below.
                            BmsInstance.PackStates.Limit = (_pa.packs[0].InstructionsStates & 0x01) == 0x01;

                            // ControlStates bits: 0x40 system lock, 0x20 LED alarm, 0x10 limit,
                            // 0x01 beep.
                            BmsInstance.PackStates.UpdateSystemLockEnable((_pa.packs[0].ControlStates & 0x40) == 0x40);
                            // Direction comes from the sign of the current stored by the last 0x42
                            // frame: positive means charging and negative means discharging. A
                            // current of exactly 0 sets both flags to false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // LED alarm and limit enables are inverted, so a set bit means
                            // disabled. Example: ControlStates 0x30 disables both and leaves the
                            // beep alarm off.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_pa.packs[0].ControlStates & 0x20) == 0x20));
                            // Bit 0x10 set means the limit feature is reported as disabled.
                            BmsInstance.PackStates.UpdateLimitEnable(!((_pa.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_pa.packs[0].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning texts are stored per pack at
                            // SelectPack - 1. The fault text combines ErrStates and ErrStates2.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_pa.packs[0].ErrStates, _pa.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_pa.packs[0].ProtectStates1, _pa.packs[0].ProtectStates2, _pa.packs[0].InstructionsStates, _pa.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_pa.packs[0].AlarmStates1, _pa.packs[0].AlarmStates2);
                            // The Current* properties mirror the per-pack entries just written for
                            // the selected pack.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // One-shot: while DefaultStatus is true, the next successful 0x44
                            // frame seeds the "0x99_0809" system setting. Clearing the flag means
                            // later frames leave that setting alone.
                            if (DefaultStatus)
                            {
                                // Inverted bit: ControlStates bit 0x08 set gives false.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_pa.packs[0].ControlStates & 0x08) == 0x08);
                                // Cleared right after seeding so that only one frame applies the
                                // value.
                                DefaultStatus = false;
                            }
                            // Status is restored only after every update above completed without
                            // throwing.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Any exception from parsing or indexing ends up here. The exception
                            // text is appended to the log line, and status is not restored.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            // Counted like the other rejected frames.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #endregion
                #region 0xc1 返回数据部分
                // Software version reply: exactly the first 20 bytes are read as ASCII, with NUL
                // and space characters removed.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Reads a fixed length of 20 regardless of the payload length, so it
                        // relies on the frame carrying at least 20 bytes.
                        string asciistr = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = asciistr;
                    }
                    break;
                #endregion
                #region 0xC6 返回数据部分
                // Combined version reply: the last 10 bytes are the hardware version and
                // everything before them is the software version. Example: 30 bytes give software
                // from bytes 0 to 19 and hardware from bytes 20 to 29.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // len is the split point. The payload must hold at least 10 bytes for this
                        // to be a valid offset.
                        int len = _rpack.Bytes.Length - 10;
                        string pacesoftversion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = pacesoftversion;
                        // Hardware text starts at len and spans exactly 10 bytes, both trimmed
                        // like the other version strings.
                        string hardwareversion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareversion;
                    }
                    break;
                #endregion
                #region 0xC2命令包, 返回数据部分，获取BMS/PACK信息
                // BMS/PACK information reply: the first 20 characters are the BMS text, and
                // anything after them is the PACK text.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to get the character count used below. Example:
                        // InfoLen 80 gives 40 characters, split 20 for BMS and 20 for PACK.
                        int count = _rpack.InfoLen / 2;
                        // This array is never filled; only the strings below carry the result.
                        byte[] bms = new byte[20];
                        // Becomes true as soon as any index past 19 is visited, and a true value
                        // is what makes PACKInfo get written.
                        bool noPack = false;
                        // Whatever is left after the first 20 bytes is the PACK part.
                        int packCount = count - 20;
                        // Clamped at 0 so a frame of 20 characters or fewer yields an empty array
                        // instead of a negative size.
                        byte[] pack = new byte[Math.Max(packCount, 0)];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // Walks character by character: indices 0 to 19 go to bmsInfo and the rest
                        // go to packInfo.
                        for (int i = 0; i < count; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII maps one byte to one character, so position i in the
                                // decoded string is byte i of the payload.
                                string kod = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += kod;
                            }
                            else
                            {
                                //若长度大于20说明有有两套BMS软硬件信息存在，则PACK软硬件信息存在
                                noPack = true;
                                // Holds for every i in this loop, because i < count implies i - 20
                                // < count - 20.
                                if ((i - 20) < packCount)
                                {
                                    string val = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += val;
                                }
                            }
                        }
                        // Padding NULs and spaces are removed only after the whole field has been
                        // collected.
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is updated only when the reply was longer than 20 characters;
                        // otherwise its previous value is kept.
                        if (noPack)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        // BMSInfo is written for every reply with data, including short ones.
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                #endregion
                #region 0XA1 获取板卡记录
                // Board record reply: each frame carries one stored record, which is appended to
                // BoardData. An empty payload, a null payload or a parse exception clears
                // IsReadBoardRecords, which ends the reading sequence.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A zero-length data section is the end marker: reading stops and
                        // AnalyseData returns.
                        if (_rpack.Bytes.Length == 0)
                        {
                            // Clearing this flag is the only effect of the end marker besides the
                            // status restore above.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Layout: six date/time bytes, a cell count with 2-byte cells, a
                            // temperature count with 2-byte temperatures, current, total voltage,
                            // remaining and full capacity (2 bytes each), then five status bytes
                            // and an optional sixth.
                            byte[] buff = _rpack.Bytes;
                            SinglePackData spd = new SinglePackData();
                            // Board records are always tagged as pack 1 here.
                            spd.PackNo = 1;
                            int a = 0;
                            string dataTime = string.Empty;
                            // The year byte is an offset from 2000. Unlike the 0xB1 branch, the
                            // other fields are not zero-padded, so single-digit values stay one
                            // character.
                            dataTime += (buff[a++] + (int)2000).ToString();
                            dataTime += "-";
                            dataTime += (buff[a++]).ToString();
                            dataTime += "-";
                            dataTime += (buff[a++]).ToString();
                            dataTime += " ";
                            dataTime += (buff[a++]).ToString();
                            dataTime += ":";
                            dataTime += (buff[a++]).ToString();
                            dataTime += ":";
                            dataTime += (buff[a++]).ToString();
                            // The date/time is kept as the text built above; no date parsing is
                            // done.
                            spd.DataTime = dataTime;
                            // The record number is one more than the number of records already in
                            // BoardData, giving a 1-based sequence.
                            spd.Index = BmsInstance.BoardData.Count + 1;
                            // Cell count byte; the loop below reads two bytes per cell.
                            int battNum = buff[a++];
                            for (int i = 0; i < battNum; i++)
                            {
                                // High byte first: C# evaluates operands left to right, so the
                                // first buff[a++] is the high byte. Example: 0x0C, 0xE4 gives
                                // 3300.
                                spd.SingleBMSVoltages.Add((ushort)((buff[a++] << 8) + buff[a++]));
                            }
                            // Temperature count byte, followed by two bytes per sensor.
                            int tempNum = buff[a++];
                            for (int i = 0; i < tempNum; i++)
                            {
                                // Same offset and scale as the monitoring data: 2980 becomes (2980
                                // - 2730) / 10 = 25.0.
                                double tempValue = ((ushort)((buff[a++] << 8) + buff[a++])) - 2730;
                                tempValue /= 10.0f;
                                spd.Temperatures.Add(tempValue);
                            }
                            // The Int16 cast makes the current signed. Example: 0xFF, 0x38 gives
                            // -200, which becomes -2.0 after dividing by 100.
                            spd.Current = (Int16)((buff[a++] << 8) + buff[a++]) / 100.0d;
                            // Total voltage is read unsigned and divided by 1000, so 52000 becomes
                            // 52.0.
                            spd.TotalVoltage = ((ushort)((buff[a++] << 8) + buff[a++])) / 1000.0d;
                            // Capacities are stored in units of 10: 0x01, 0xF4 gives 500, which
                            // becomes 5000.
                            spd.RemainingCapacity = (ushort)((buff[a++] << 8) + buff[a++]) * 10;
                            spd.FullCapacity = (ushort)((buff[a++] << 8) + buff[a++]) * 10;
                            // SOC is derived from the two capacities rather than read from the
                            // frame, then clamped to the range 0 to 100.
                            double soc = (Math.Round(spd.RemainingCapacity / spd.FullCapacity * 100));
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            spd.SOC = soc;
                            byte protect1 = buff[a++];
                            byte protect2 = buff[a++];
                            byte fault = buff[a++];
                            byte alarm1 = buff[a++];
                            byte alarm2 = buff[a++];
                            // The sixth status byte is read only when at least one byte remains;
                            // shorter records use 0.
                            byte protect3 = (buff.Count() >= a + 1) ? buff[a++] : (byte)0;
                            // Statistics come from the cell list filled above. The difference uses
                            // the same raw cell units.
                            spd.SingleMaxVoltage = spd.SingleBMSVoltages.Max();
                            spd.SingleMinVoltage = spd.SingleBMSVoltages.Min();
                            spd.SingleVoltageDiff = spd.SingleMaxVoltage - spd.SingleMinVoltage;
                            // Board records carry a single fault byte, so the second fault
                            // argument is 0.
                            spd.ErrMsg = GetFaultStr(fault, 0);
                            // This record form passes three status bytes. The 0x44 branch passes
                            // the instruction byte as the third argument and the extra protection
                            // byte as the fourth.
                            spd.ProtectMsg = GetProtectStr(protect1, protect2, (byte?)protect3);
                            spd.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            // While isGenedSaveRecordsCloumn is false, the cell and sensor counts
                            // of this record are broadcast on "GenBoardColumn" so the record table
                            // can build matching columns.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                // Counts come from this record, so the columns follow the first
                                // record seen while the flag is false.
                                Messenger.Default.Send(new DynamicBMSTEM(spd.SingleBMSVoltages.Count(), spd.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The collection is bound to the UI, so the add and the "ScrollLast1"
                            // message run on the dispatcher, in that order.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(spd);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception, such as reading past the end of buff on a short
                            // record, stops the record reading without logging.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null data section also stops reading and returns without a status
                        // restore.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                #endregion
                #region 0XB1
                // BMS clock reply: six bytes (year offset from 2000, month, day, hour, minute,
                // second) formatted as yyyy-MM-dd HH:mm:ss text with zero padding.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tm = _rpack.Bytes;
                        string strtm = string.Empty;
                        // The year byte is added to 2000; it is not padded.
                        strtm += (tm[0] + (int)2000).ToString();
                        strtm += "-";
                        // D2 pads month through second to two digits, which the 0xA1 record format
                        // does not do.
                        strtm += tm[1].ToString("D2");
                        strtm += "-";
                        strtm += tm[2].ToString("D2");
                        strtm += " ";
                        strtm += tm[3].ToString("D2");
                        strtm += ":";
                        strtm += tm[4].ToString("D2");
                        strtm += ":";
                        strtm += tm[5].ToString("D2");
                        // The clock text is stored as built; no date object is created.
                        BmsInstance.BMSTime = strtm;

                        // The success flash is raised for any reply with data; num is not checked
                        // here.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                #endregion
                #region 0xD0
                // Acknowledgement of parameter write step 1 of 15. The write branches all follow
                // this shape: restore status, flash ShowErr for two seconds when num is non-zero,
                // and update ReadStatu. The step numbers follow the sequence, not the command
                // codes. For example, 0xD6 is step 3 and 0xD4 is step 4.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero return code also clears ShowExecuting inside the task, while
                        // ReadStatu below still advances.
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

                        // The step label is set whether or not the device reported an error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                #endregion
                #region 0xD1
                // Reply to parameter read step 1 of 15. The error flash does not stop parsing, so
                // the values below are applied even when num is non-zero.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Every read branch sets its label before parsing, so a parse exception
                        // leaves the label showing this step.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Layout for FormCfg1 entries: enable byte, then warning, protection and
                        // recovery values as 2-byte thousandths, then a delay byte. The enable
                        // flag is true for any non-zero byte.
                        BmsInstance.FormCfg1[0].IsEnable = fds[a++] != 0;
                        // Example: 0x0E, 0x10 gives 3600, which is stored as "3.600" after
                        // dividing by 1000 and formatting to three decimals.
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)vw / 1000, 3)).ToString("F3"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)vp / 1000, 3)).ToString("F3"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)vr / 1000, 3)).ToString("F3"));
                        // The delay byte is multiplied by 100, so 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue(((int)fds[a++] * 100).ToString());
                    }
                    break;
                #endregion
                #region 0XD2
                // Write acknowledgement for step 2 of 15, with the same return-code handling as
                // step 1.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                #endregion
                #region 0xD3
                // Read step 2 of 15: same layout and scaling as step 1, written into FormCfg1[1].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Index 1 of FormCfg1; steps 1 to 4 fill FormCfg1[0] to FormCfg1[3] in
                        // order.
                        BmsInstance.FormCfg1[1].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)vw / 1000, 3)).ToString("F3"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)vp / 1000, 3)).ToString("F3"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)vr / 1000, 3)).ToString("F3"));
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue(((int)fds[a++] * 100).ToString());
                    }
                    break;

                #endregion
                #region 0xD4
                // Write acknowledgement for step 4 of 15, placed between the 0xD2 and 0xD6 codes.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The "(4/15)" label follows the step order, not the command order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;

                #endregion
                #region 0xD5
                // Read step 4 of 15 fills FormCfg1[2], even though its step number is one higher
                // than the 0xD7 read that fills FormCfg1[3].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Same layout as step 1: enable byte, three thousandth values and a delay
                        // byte times 100.
                        BmsInstance.FormCfg1[2].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)vw / 1000, 3)).ToString("F3"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)vp / 1000, 3)).ToString("F3"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)vr / 1000, 3)).ToString("F3"));
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue(((int)fds[a++] * 100).ToString());
                    }
                    break;


                #endregion
                #region 0xD6
                // Write acknowledgement for step 3 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // Labelled step 3 although its code comes after 0xD4.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                #endregion
                #region 0xD7
                // Read step 3 of 15 fills FormCfg1[3] with the step 1 layout.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Any non-zero enable byte enables the entry.
                        BmsInstance.FormCfg1[3].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)vw / 1000, 3)).ToString("F3"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)vp / 1000, 3)).ToString("F3"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)vr / 1000, 3)).ToString("F3"));
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue(((int)fds[a++] * 100).ToString());
                    }
                    break;


                #endregion
                #region 0xD8
                // Write acknowledgement for step 5 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 5 starts the BmsCfgs part of the sequence.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                #endregion
                #region 0xD9
                // Read step 5 of 15: BmsCfgs[0] gets an enable byte, two unsigned raw values and a
                // delay.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // BmsCfgs values are passed to SetValue unscaled, unlike the FormCfg1
                        // values, which are turned into formatted text.
                        BmsInstance.BmsCfgs[0].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        // Configs[0] and Configs[1] get the two 2-byte values exactly as read.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(vw);
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(vp);
                        // Configs[2] gets the delay byte times 100, the same factor as the
                        // FormCfg1 delays.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(fds[a++] * 100);
                    }
                    break;

                #endregion
                #region 0xDA
                // Write acknowledgement for step 6 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                #endregion
                #region 0xDB
                // Read step 6 of 15 fills BmsCfgs[2], not BmsCfgs[1]; BmsCfgs[1] is filled by the
                // 0xAF read at step 8.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Enable flag for BmsCfgs[2]; later steps 7 and 11 add more entries to the
                        // same Configs list.
                        BmsInstance.BmsCfgs[2].IsEnable = fds[a++] != 0;
                        // Read as signed 16-bit and stored as a magnitude. Example: 0xFF, 0x9C
                        // gives -100, which is stored as 100.
                        Int16 vw = (Int16)((fds[a++] << 8) + fds[a++]);
                        // Math.Abs drops the sign, so positive and negative raw values with the
                        // same magnitude store the same setting.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(vw));
                        Int16 vp = (Int16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(vp));
                        // Delay byte times 100, as in step 5.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(fds[a++] * 100);
                    }
                    break;

                #endregion
                #region 0xDC
                // Write acknowledgement for step 9 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // Step 9 begins the temperature settings held in FormCfg2.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                #endregion
                #region 0xDD
                // Read step 9 of 15 fills two FormCfg2 entries from one frame: [0] and [2], which
                // share one enable byte.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // One enable byte serves both entries; FormCfg2[2] copies it further down.
                        BmsInstance.FormCfg2[0].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        // Temperatures arrive in tenths offset by 2730. Dividing by 10 and
                        // subtracting 273 gives degrees, formatted to two decimals. Example: 3230
                        // gives "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((((double)vw) / 10 - 273).ToString("F2"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((((double)vp) / 10 - 273).ToString("F2"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((((double)vr) / 10 - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and takes the value just set
                        // on FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 vw1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((((double)vw1) / 10 - 273).ToString("F2"));
                        UInt16 vp1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((((double)vp1) / 10 - 273).ToString("F2"));
                        UInt16 vr1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((((double)vr1) / 10 - 273).ToString("F2"));
                    }
                    break;

                #endregion
                #region 0xDe
                // Write acknowledgement for step 10 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                #endregion
                #region 0xDF
                // Read step 10 of 15: FormCfg2[1] and FormCfg2[3] share one enable byte, with the
                // same temperature scaling as step 9.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Layout: enable byte, three temperatures for FormCfg2[1], then three for
                        // FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((((double)vw) / 10 - 273).ToString("F2"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((((double)vp) / 10 - 273).ToString("F2"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((((double)vr) / 10 - 273).ToString("F2"));
                        // Copied, because the frame carries a single enable byte for both entries.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 vw1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((((double)vw1) / 10 - 273).ToString("F2"));
                        UInt16 vp1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((((double)vp1) / 10 - 273).ToString("F2"));
                        UInt16 vr1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((((double)vr1) / 10 - 273).ToString("F2"));
                    }
                    break;

                #endregion
                #region 0xE2
                // Write acknowledgement for step 7 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                #endregion
                #region 0xE3
                // Read step 7 of 15: there is no enable byte, only a signed value and one scaled
                // byte for BmsCfgs[2].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Signed read, stored as magnitude like step 6: 0xFF, 0x38 gives -200,
                        // which is stored as 200.
                        Int16 vw = (Int16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(vw));
                        // This byte is scaled by 25 rather than 100, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(fds[a++] * 25);
                    }
                    break;

                #endregion
                #region 0xE4
                // Write acknowledgement for step 11 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                #endregion
                #region 0xE5
                // Read step 11 of 15: one byte times 25 goes into BmsCfgs[2].Configs[5].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Only the first data byte is used.
                        byte heatTemp = (byte)(fds[a]);
                        // Example: 6 becomes 150.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(heatTemp * 25);
                    }
                    break;

                #endregion
                #region 0xA8

                // Write acknowledgement for step 13 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;

                #endregion
                #region 0xA0
                // Read step 13 of 15 fills the second half of BmsCfgs[3]; the 0xB6 read at step 12
                // fills the first half.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The step 13 label is set before any bytes are parsed.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = (int)0;
                        // Two 2-byte values with no enable byte.
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        // The first value is divided by 1000 (3600 becomes 3.6). The second is
                        // stored raw.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(vw / 1000d);
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(vp);


                    }
                    break;

                #endregion
                #region 0xB5
                // Write acknowledgement for step 12 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                #endregion
                #region 0xB6
                // Read step 12 of 15 fills BmsCfgs[3].Configs[0] and Configs[1].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Label for step 12, set before the bytes are read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = (int)0;
                        // Same scaling as step 13: the first value is divided by 1000 and the
                        // second is stored raw.
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(vw / 1000d));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(vp);


                    }
                    break;

                #endregion
                #region 0xAE
                // Write acknowledgement for step 8 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                #endregion
                #region 0xAF
                // Read step 8 of 15: BmsCfgs[1] gets a value divided by 1000, a raw 2-byte value
                // and a raw byte.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = (int)0;
                        // There is no enable byte, so parsing starts directly with the first
                        // value.
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(vw / 1000d));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(vp);
                        // The trailing byte is stored unscaled in Configs[2].
                        byte avg = fds[a++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(avg);

                    }
                    break;

                #endregion
                #region 0xE0

                // Write acknowledgement for step 14 of 15.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                #endregion
                #region 0xE1
                // Read step 14 of 15: FormCfg2[4] gets an enable byte and three temperatures, with
                // the step 9 scaling.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Single entry, so there is no shared enable flag here.
                        BmsInstance.FormCfg2[4].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((((double)vw) / 10 - 273).ToString("F2"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((((double)vp) / 10 - 273).ToString("F2"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((((double)vr) / 10 - 273).ToString("F2"));
                    }
                    break;

                #endregion
                #region 0xE6

                // Write acknowledgement for the last step. It ends the write sequence instead of
                // reporting "(15/15)".
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is cleared immediately here, whereas the earlier write
                        // steps clear it only on error.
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
                        // An empty label marks the write sequence as finished.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                #endregion
                #region 0xE7
                // Reply to the last read: it ends the read sequence and fills FormCfg2[6] and
                // FormCfg2[5], which share one enable byte.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Cleared before the error check, so the busy indicator ends whatever the
                        // return code.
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
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Unlike 0xDD and 0xDF, the first group belongs to the higher index [6]
                        // and the second group to [5].
                        BmsInstance.FormCfg2[6].IsEnable = fds[a++] != 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((((double)vw) / 10 - 273).ToString("F2"));
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((((double)vp) / 10 - 273).ToString("F2"));
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((((double)vr) / 10 - 273).ToString("F2"));
                        // FormCfg2[5] copies the enable byte read for FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 vw1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((((double)vw1) / 10 - 273).ToString("F2"));
                        UInt16 vp1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((((double)vp1) / 10 - 273).ToString("F2"));
                        UInt16 vr1 = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((((double)vr1) / 10 - 273).ToString("F2"));
                    }
                    break;

                #endregion
                #region 0xA6
                // Reads three 2-byte values into SystemCfgs[5], each multiplied by 10. Example:
                // 500 becomes 5000. The success flash does not depend on num.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        // Here SetValue is a property being assigned, not the method called in the
                        // BmsCfgs branches.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = vw * 10;
                        UInt16 vp = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = vp * 10;
                        UInt16 vr = (UInt16)((fds[a++] << 8) + fds[a++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = vr * 10;
                        // Success is shown unconditionally once the values are stored.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xED
                // Reads one 2-byte value into SystemCfgs[3].Configs[0] without scaling, then
                // flashes success.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        UInt16 vw = (UInt16)((fds[a++] << 8) + fds[a++]);
                        // Stored raw: 0x00, 0x3C gives 60.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = vw;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                #endregion
                #region 0xEB
                // Protocol selection reply. The three bytes are stored as given; any other length
                // sets all three fields to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Only an exact length of 3 is accepted; 2 or 4 bytes both fall to the -1
                        // path.
                        if (fds.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = fds[a++];
                            BmsInstance.ProtocolSetting.RS485Protocol = fds[a++];
                            BmsInstance.ProtocolSetting.Mode = fds[a++];
                        }
                        else
                        {
                            // -1 in all three fields marks the reply as unusable. The 0x62 branch
                            // uses -2 for Mode instead.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion
                #region 0x60
                // Available protocol lists: a CAN count followed by that many protocol numbers,
                // then an RS485 count followed by its numbers.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Count byte first; the loop then reads one byte per protocol.
                        byte CAN_Protocol_Count = fds[a++];
                        BmsInstance.CANProtocolNumber = CAN_Protocol_Count;
                        for (int i = 0; i < CAN_Protocol_Count; i++)
                        {
                            // Items are appended to whatever CANProtocolList already holds. Names
                            // are filled in later by the 0x61 branch.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(fds[a++]));
                        }
                        // The RS485 count sits right after the last CAN entry, so its offset
                        // depends on the CAN count.
                        byte RS485_Protocol_Count = fds[a++];
                        BmsInstance.RS485ProtocolNumber = RS485_Protocol_Count;
                        for (int i = 0; i < RS485_Protocol_Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(fds[a++]));
                        }
                    }
                    break;
                #endregion
                #region 0x61
                // Protocol names reply. Each entry is a protocol number followed by a
                // zero-terminated name. The name is attached to the list item whose ProtocolSerial
                // matches that number.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        string name = string.Empty;
                        // The entry count must equal PACKCOMMAND[2]; otherwise the whole reply is
                        // ignored apart from the status restore.
                        byte count = fds[a++];
                        // PACKCOMMAND[0] equal to 0 selects the plain ASCII name format; any other
                        // value selects the byte format with encoding detection.
                        bool isOldProtocol = _rpack.PACKCOMMAND[0] == 0x00;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> ProtocolList = new ObservableCollection<ProtocolItem>();
                            // PACKCOMMAND[1] equal to 1 targets the RS485 list; any other value
                            // targets the CAN list.
                            ProtocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                byte protocolNumber = fds[a++];
                                string protocolName = "";
                                // ASCII names are read one character at a time up to a NUL or the
                                // end of the data.
                                if (isOldProtocol)
                                {
                                    while (a < fds.Length)
                                    {
                                        string _a = Encoding.ASCII.GetString(fds, a++, (int)1);
                                        // The terminator is consumed because a was already
                                        // advanced, so the next entry starts right after it.
                                        if (_a == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += _a;
                                    }
                                }
                                else
                                {
                                    // Collects raw name bytes up to a NUL so the encoding can be
                                    // chosen afterwards.
                                    List<byte> t = new List<byte>();
                                    while (a < fds.Length)
                                    {
                                        byte tb = fds[a++];
                                        if (tb == 0)
                                        {
                                            break;
                                        }
                                        t.Add(tb);
                                    }
                                    // The choice depends on the first hex digit of the first byte.
                                    // Example: a name starting with 0xE5 is decoded as UTF-8,
                                    // while 0xD6 or plain ASCII 0x41 (hex "41") goes to GB2312,
                                    // which reads ASCII bytes unchanged. An empty name gives an
                                    // empty hex string and therefore GB2312.
                                    if (BitConverter.ToString(t.ToArray()).Replace("-", "").StartsWith("E"))// UTF-8 以E开头  GB2312以D开头
                                    {
                                        protocolName = Encoding.UTF8.GetString(t.ToArray());
                                    }
                                    else
                                    {
                                        // Bytes whose hex form does not start with "E" are decoded
                                        // as GB2312.
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(t.ToArray());
                                    }
                                }
                                //找到对应的特征值的协议名称  一一对应
                                ProtocolItem tmp = ProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                // Numbers with no matching item are skipped, so the list never
                                // grows here.
                                if (tmp != null)
                                {
                                    tmp.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                #endregion
                #region 0x62
                // Current protocol reply: two protocol numbers (CAN, then RS485) converted into
                // positions within the lists built by 0x60.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] fds = _rpack.Bytes;
                        int a = 0;
                        // Only a 2-byte reply is parsed; any other length sets both protocols to
                        // -1.
                        if (fds.Length == 2)
                        {
                            byte can = fds[a++];
                            // A linear search stores the list index, not the protocol number.
                            // Example: a CAN list with serials [3, 7, 9] and a reply of 7 sets
                            // CanProtocol to 1. When no serial matches, CanProtocol keeps its
                            // previous value.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    // The index is stored, unlike the 0xEB branch, which stores
                                    // the raw byte.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485 = fds[a++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths of this branch, which distinguishes
                            // these replies from the 0xEB path.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // The length-mismatch path uses -1 for the protocols but still -2 for
                            // Mode.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                #endregion
                #region 0x64
                // Network module information reply. Instead of RestoreStatus, this branch resets
                // the communication counter of the pack selected in SerialConnectViewModel and
                // marks the reply as analysed.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The index comes from SerialConnectViewModel.SelectPack, not
                        // BmsInstance.SelectPack.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero return code shows the error flag and stops here, leaving
                        // SystemCfgs[8] untouched.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        // Layout after the leading flag byte: status, six raw bytes, a
                        // length-prefixed string, another length-prefixed string, a level byte,
                        // then two more length-prefixed strings.
                        byte[] bs = _rpack.Bytes;
                        int index = 0;
                        // A first byte of 1 means supported. Otherwise the same byte chooses
                        // between "not supported" (0) and an error.
                        if (bs[index++] == 0x01)
                        {
                            // Status codes 0 to 4 map to localized texts; any other value shows
                            // the literal "Unknown".
                            byte connectStatu = bs[index++];
                            // The branch shows only the text; the raw status code is not stored.
                            switch (connectStatu)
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
                                // Codes above 4 fall here.
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            // The six bytes after the status are copied out and rendered as 12
                            // uppercase hex characters without separators.
                            byte[] macByte = new byte[6];
                            Array.Copy(_rpack.Bytes, index, macByte, 0, 6);
                            string macAddress = BitConverter.ToString(macByte).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                            index += 6;
                            // Each string is a length byte followed by that many ASCII bytes.
                            // After reading, index moves past both. Example: a length of 15 reads
                            // 15 bytes and then adds 15 to index.
                            byte imei1Len = bs[index++];
                            string imei1 = Encoding.ASCII.GetString(_rpack.Bytes, index, imei1Len).Replace("\0", "").Replace(" ", "");

                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = imei1;
                            index += imei1Len;
                            byte imei2Len = bs[index++];
                            string imei2 = Encoding.ASCII.GetString(_rpack.Bytes, index, imei2Len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = imei2;
                            index += imei2Len;
                            // Signal level byte stored as its decimal text.
                            byte connectLevel = bs[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = connectLevel.ToString();
                            // The next two strings use the same length-prefix rule, so a wrong
                            // length byte shifts every field after it.
                            byte usernameLen = bs[index++];
                            string username = Encoding.ASCII.GetString(_rpack.Bytes, index, usernameLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = username;
                            index += usernameLen;
                            // Last field: index is not advanced afterwards because nothing more is
                            // read.
                            byte gsmsoftversionLen = bs[index++];
                            string gsmsoftversion = Encoding.ASCII.GetString(_rpack.Bytes, index, gsmsoftversionLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = gsmsoftversion;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            // Re-reads the first byte: 0 means not supported and shows ShowUnSup;
                            // any other value other than 1 shows ShowErr.
                            if (bs[0] == 0x00)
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
                #endregion
                #region 0x66
                // Serial ID reply with the same framing as 0x64: communication counter reset,
                // return-code check, then a support flag byte.
                case 0x66:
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
                            return;
                        }
                        byte[] bs = _rpack.Bytes;
                        int index = 0;
                        // A flag of 1 means a length-prefixed ASCII ID follows. A flag of 0 shows
                        // the not-supported flag, and any other value shows the error flag.
                        if (bs[index++] == 0x01)
                        {
                            // Example: a length byte of 12 reads the next 12 bytes as the ID,
                            // trimmed of NULs and spaces.
                            byte serialIDLen = bs[index++];
                            string serialID = Encoding.ASCII.GetString(_rpack.Bytes, index, serialIDLen).Replace("\0", "").Replace(" ", "");

                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = serialID;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (bs[0] == 0x00)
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
                #endregion
                #region 0x67
                // Wireless parameter reply. bs[5] is the result code, and bs[3..4] form a 16-bit
                // sub-command that chooses how the value at bs[8] is shown.
                case 0x67:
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
                            return;
                        }
                        byte[] bs = _rpack.Bytes;
                        // A result code of 0 means success and moves on to the sub-command
                        // dispatch. A value of 1 shows not supported, and any other value shows an
                        // error.
                        if (bs[5] == 0x00)
                        {
                            // High byte first: bs[3] = 0x0F, bs[4] = 0x04 gives 0x0F04.
                            switch ((bs[3] << 8) + bs[4])
                            {
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    return;
                                // Sub-command 0x0F04 writes the value into SystemCfgs[10]. A
                                // positive bs[8] is shown as "<value> dbm*(-1)", so 65 becomes "65
                                // dbm*(-1)". A zero shows the error text and the error flag.
                                case 0x0F04:
                                    if (bs[8] > 0)
                                    {
                                        // Only bs[8] is read for this sub-command.
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bs[8].ToString() + " dbm*(-1)";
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
                                    return;
                                // Sub-command 0x0F05 follows the same rule as 0x0F04 but writes
                                // into SystemCfgs[11] and uses the "SSID" resource in its error
                                // text.
                                case 0x0F05:
                                    if (bs[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bs[8].ToString() + " dbm*(-1)";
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
                                    return;
                                // Any other sub-command is treated as an error. The returns inside
                                // this switch end AnalyseData, not just the switch.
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
                        else if (bs[5] == 0x01)
                        {
                            // A result code of 1 at bs[5] means the feature is not supported.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else
                        {
                            // Any result code other than 0 or 1 shows the generic error.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                #endregion
                #region 0x69
                // Reads the first six bytes as ASCII into FangDaoPassword, with NULs and spaces
                // removed, so shorter values come out shorter than six characters.
                case 0x69:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A fixed length of 6 is read, so the payload needs at least six bytes.
                        string passWord = Encoding.ASCII.GetString(_rpack.Bytes, 0, 6).Replace("\0", "").Replace(" ", "");
                        BmsInstance.FangDaoPassword = passWord;
                    }
                    break;
                #endregion
                #region 0x80
                // MCU information reply, using the same counter reset and return-code check as
                // 0x64.
                case 0x80:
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
                            return;
                        }
                        byte[] bs = _rpack.Bytes;
                        int index = 0;
                        // A first byte of 0 shows "external"; any other value shows "internal".
                        // The second byte maps 0 to "normal" and other values to "abnormal".
                        BmsInstance.MCUFreqClockType = bs[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = bs[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        // The bitwise OR gives the same result as adding for these two byte-sized
                        // parts: 0x01, 0x2C gives 300, which is stored as text.
                        UInt16 runtime = (UInt16)(bs[index++] << 8 | bs[index++]);
                        BmsInstance.InternalMCUOperatingTime = runtime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 0xFF
                // Reply to the general 0xFF command. A reply longer than 25 bytes is first
                // compared against a fixed 25-byte prefix. Then a leading 0xE5 byte marks a
                // shutdown-setting read. Otherwise the return code decides between success and
                // error.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bs = _rpack.Bytes;
                        int index;
                        bool isShutText = false;
                        // The prefix comparison runs only for payloads longer than 25 bytes.
                        // Shorter payloads skip straight to the 0xE5 test with isShutText still
                        // false.
                        if (bs.Length > 25)
                        {
                            // Fixed byte sequence compared against the start of the reply.
                            byte[] sx = new byte[25]
                            {229, 164, 141,228, 189, 141, 229, 175, 132, 229,
        173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230,
        152, 175, 58};
                            // Take(25) followed by SequenceEqual requires all 25 leading bytes to
                            // match in order.
                            isShutText = bs.Take(25).SequenceEqual(sx);
                            // A match flashes success. A long reply that does not match flashes an
                            // error, and the checks below still run and may add a second flash.
                            if (isShutText)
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
                                // The error flash for a non-matching long reply runs in addition
                                // to whatever the code below raises.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                        // The 0xE5 read uses the byte right after the leading marker byte.
                        index = 1;//起始索引
                        // A first byte of 0xE5 makes the next byte the value for SystemCfgs[13],
                        // unless the reply is the fixed text above.
                        if (bs.Length > 0 && bs[0] == 0xe5)
                        {
                            // This is the shutdown setting value for SystemCfgs[13].
                            byte discharge = bs[index];
                            // Stored only when the reply is not the fixed text above, so a reply
                            // that matched that text and also starts with 0xE5 leaves the setting
                            // unchanged.
                            if (!isShutText) BmsInstance.SystemCfgs[13].Configs[0].SetValue = discharge;
                            // This path returns after its success flash, so the return code check
                            // below is not reached.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            return;
                        }
                        // Other replies rely on num alone: 0 shows success and anything else shows
                        // an error.
                        if (_rpack.num == 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            return;
                        }
                        // Reached only when num is non-zero and the first byte is not 0xE5.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                #endregion
                // Any command without its own case is treated as a plain acknowledgement. Status
                // is restored, and the return code chooses between the two-second error flash and
                // the one-second success flash. A null payload does nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Both paths restore status before raising their flag, so only the flag
                        // differs between them.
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
