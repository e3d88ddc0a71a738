/*
 * Turns each reply packet from the pack controller into updates of the shared BmsInstance model,
 * choosing the work by the reply's command byte. Live readings go into the MonitoringData entry
 * picked by SelectPack and are copied into the Current* properties; 0x42 carries analog values and
 * 0x44 carries alarm and state bits. Bound collections are rebuilt on the UI dispatcher. Parameter
 * replies come as numbered write/read pairs that advance a progress text and fill FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs, while record, time and version replies fill their own fields.
 * Malformed 0x42/0x44 frames are logged when logging is on and counted in TaskManager.errIndex;
 * many other replies flash ShowErr or ShowSuccess from a background task.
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
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_BP_GALNETIX_V10 : RS232Protocal
    {
        /// <summary>
        /// Dispatches on _rpack.cmd, and every branch first checks that _rpack.Bytes is non-null.
        /// Multi-byte fields are big-endian throughout: in (b[i++] &lt;&lt; 8) + b[i++] C#
        /// evaluates the left operand first, so bytes 0x0C, 0xE4 give 3300. Read branches index
        /// every field they expect without checking the length first, so a shorter payload throws
        /// out of this method unless a try block in that branch catches it.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x00:
                    // A null payload falls through to break, while a non-null one always returns.
                    // RestoreStatus and OldProtocol are only touched when the payload holds 20
                    // bytes or more.
                    if (_rpack.Bytes != null)
                    {
                        // The whole payload is decoded as ASCII and every NUL and space is removed
                        // before it is stored, so "V1.0 \0\0" becomes "V1.0".
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // 按照字符串编码转换为字符串
                            string _result = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = _result;
                        }
                        return;
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used; it is handed to InitPACKS before
                        // RestoreStatus runs.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload, and its second argument is true only when
                        // the first PACKCOMMAND byte is 0xFF. Only the first parsed pack
                        // (packindex 0) is used. If there is no parse result or no first pack,
                        // control goes to the discard branch at the end of this case.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        //应该一组pack返回数据
                        int packindex = 0;
                        if (analog != null && analog.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null)
                        {
                            // CurrentAdr is set before the voltage check, so a frame later dropped
                            // for a bad sum still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            double _all = 0;
                            foreach (var _item in analog.packs[packindex].SingleBatteryVoltages)
                            {
                                _all += _item;
                            }
                            // Sanity check: the summed cell voltages must lie within 80 %–120 % of
                            // the reported pack voltage, in the same raw units. For a pack voltage
                            // of 52000 the sum must fall in 41600–62400. Outside that range the
                            // frame is logged if logging is on, counted in errIndex and dropped
                            // before any MonitoringData field changes.
                            if (_all < analog.packs[packindex].PackAllVoltage * 0.8
                                || _all > analog.packs[packindex].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // Every write below targets MonitoringData[SelectPack - 1], so
                            // SelectPack is treated as 1-based and must be at least 1. Pack
                            // voltage is divided by 1000 and current by 100.0, so a raw current of
                            // 1500 becomes 15.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;
                            // Independent current and voltage use factors 0.01 and 0.001, so a raw
                            // 1234 becomes 12.34 and 1.234 respectively.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[packindex].IndependentCurrent * 0.01;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[packindex].IndependentVoltage * 0.001;
                            // Cell rows and the max/min summary are rebuilt only when at least one
                            // cell is reported; with zero cells they keep their previous values.
                            if (analog.packs[packindex].BatteryNum > 0)
                            {
                                // The bound SingleBatteries collection is changed through the UI
                                // dispatcher. The action runs at once on the UI thread, but from
                                // any other thread it is queued and runs later, so the summary
                                // lines after this block can run before the rows are rebuilt.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // On the first fill, an empty collection gets one
                                    // SingleBatteryVoltage per cell, numbered from 1, with no
                                    // alarm or balance state.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == 0)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                        {
                                            SingleBatteryVoltage _sbv = new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]);
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(_sbv);
                                        }
                                    }
                                    else
                                    {
                                        // Before the rows are replaced, each row's Alarm and
                                        // IsBalanced value, set by the last 0x44 reply, is saved
                                        // in row order.
                                        ObservableCollection<PACKData.AlarmEnum> _cur_alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> _cur_balances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _cur_alarms.Add(item.Alarm);
                                            _cur_balances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                        {
                                            // Saved states are reused only when the old list had
                                            // at least BatteryNum rows; otherwise every new row
                                            // starts with alarm 0 and not balanced. For example,
                                            // 16 old rows and 16 cells keep each row's state by
                                            // position, while 15 old rows and 16 cells reset all
                                            // 16.
                                            SingleBatteryVoltage _sbv = new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= _cur_alarms.Count ? (int)_cur_alarms[i] : 0),
                                                analog.packs[0].BatteryNum <= _cur_balances.Count ? _cur_balances[i] : false);
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(_sbv);
                                        }
                                    }
                                });


                                // Summary values come straight from the parsed array on the
                                // calling thread. Array.IndexOf returns the first match, so for
                                // voltages {3300, 3350, 3350} the max of 3350 is reported as cell
                                // 2 (1-based) and VoltageDifference is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }
                            // Temperature rows are filled or rebuilt the same way as the cell
                            // rows, on the dispatcher and only when at least one sensor is
                            // reported.
                            if (analog.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == 0)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                        {
                                            // Labels depend on position: the last two sensors are
                                            // the MOS and environment readings, and the rest are
                                            // numbered. With TemperatureNum 6, indices 0–3 become
                                            // header1…header4, index 4 is MOS and index 5 is
                                            // environment; with a count of 1 only the environment
                                            // row appears. Values are (raw - 2730) * 0.1 rounded
                                            // to one decimal, so raw 2980 gives 25.0.
                                            if (i < analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Saved temperature alarms are matched by index: new row i
                                        // takes the old alarm when i is below the old row count,
                                        // else 0. A longer sensor list therefore keeps the alarms
                                        // at the positions that already existed.
                                        ObservableCollection<PACKData.AlarmEnum> _cur_alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _cur_alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < _cur_alarms.Count() ? _cur_alarms[i] : 0));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < _cur_alarms.Count() ? _cur_alarms[i] : 0));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < _cur_alarms.Count() ? _cur_alarms[i] : 0));
                                            }
                                        }
                                    }
                                });

                            }
                            // Publishes the updated pack entry as the current monitoring data;
                            // this line is reached only by frames that passed both checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no usable first pack: the frame is
                            // logged if logging is on, counted in errIndex and dropped without
                            // calling RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        // RestoreStatus runs only after a 0x42 frame passes both the structure
                        // check and the voltage-sum check.
                        GlobalMaster.RestoreStatus();
                    }
                    #endregion
                    break;
                case 0x44:
                    #region OK                               
                    if (_rpack.Bytes != null)
                    {
                        // Any exception while decoding or applying the alarm frame is caught
                        // below, logged with its details when logging is on, and counted in
                        // errIndex, so a bad 0x44 frame does not throw out of this method.
                        try
                        {
                            PACKAlarms _pack_alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack is handled like a parse failure: it is logged,
                            // counted in errIndex and dropped before any state changes.
                            if (_pack_alarms == null || _pack_alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // BalancedStatus2Array unpacks the two equalisation bytes into
                            // per-cell balance flags, which are indexed in the same order as the
                            // cell rows.
                            BmsInstance.VAlarm = _pack_alarms.packs[0].PACKAllVoltage;
                            bool[] _balanceds = BalancedStatus2Array(new byte[] { _pack_alarms.packs[0].EqualisationStates1, _pack_alarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balance flags are copied only when the number of
                            // rows built by the last 0x42 reply equals the alarm count. Before any
                            // 0x42 reply there are no rows, and after a change in cell count the
                            // counts differ, so in both cases the copy is skipped.
                            if (_pack_alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _pack_alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < _pack_alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _pack_alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = _balanceds[i];
                                }
                            }
                            // Temperature alarms follow the same rule: the row count from the last
                            // 0x42 reply must equal the number of temperature alarms.
                            if (_pack_alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _pack_alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < _pack_alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _pack_alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            //1、PACK状态
                            BmsInstance.PackStates.FullyCharge = (_pack_alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            ///2)、DI/DO情况
                            //①充电告警MOS状态
                            BmsInstance.PackStates.BTStatus = (_pack_alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                            // Each flag is one bit tested with (value & mask) == mask; for
                            // example, ProtectStates3 = 0x03 sets both BTStatus and WIFIStatus.
                            // The Update* methods are given the bit value.
                            BmsInstance.PackStates.WIFIStatus = (_pack_alarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                            BmsInstance.PackStates.UpdateChargeMOSState((_pack_alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            //②放电告警MOS状态
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_pack_alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            //③加热片告警(DI2)
                            BmsInstance.PackStates.UpdateHeaterEnable((_pack_alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            //④交流输入
                            BmsInstance.PackStates.ACin = (_pack_alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            //⑤限流输入
                            BmsInstance.PackStates.Limit = (_pack_alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            //4)、系统锁定功能
                            BmsInstance.PackStates.UpdateSystemLockEnable((_pack_alarms.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge flags come from the sign of SelectCurrent,
                            // which was stored by the latest accepted 0x42 frame rather than by
                            // this frame. A current of exactly 0 clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            //5)、告警灯功能
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_pack_alarms.packs[0].ControlStates & 0x20) == 0x20));
                            //6)、限流控制功能
                            BmsInstance.PackStates.UpdateLimitEnable(!((_pack_alarms.packs[0].ControlStates & 0x10) == 0x10));
                            //7)、蜂鸣报警功能
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_pack_alarms.packs[0].ControlStates & 0x01) == 0x01);
                            // The fault, protection and warning texts are stored per pack at
                            // SelectPack - 1 and then copied into the Current* properties. The
                            // protection text uses the six-argument GetProtectStr, and the warning
                            // text also takes the second active-equalisation byte.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_pack_alarms.packs[0].ErrStates, _pack_alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_pack_alarms.packs[0].ProtectStates1, _pack_alarms.packs[0].ProtectStates2,
                                _pack_alarms.packs[0].InstructionsStates, _pack_alarms.packs[0].ProtectStates3, _pack_alarms.packs[0].ActiveEqualisationStates1, _pack_alarms.packs[0].ActiveEqualisationStates2);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_pack_alarms.packs[0].AlarmStates1, _pack_alarms.packs[0].AlarmStates2, _pack_alarms.packs[0].ActiveEqualisationStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            #region 板子默认状态不影响整体页面数据
                            // DefaultStatus acts as a one-shot flag. The first 0x44 reply after it
                            // is set writes the inverted ControlStates bit 0x08 into system config
                            // "0x99_0809" and clears the flag, so later replies leave that entry
                            // alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_pack_alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            #endregion
                            // RestoreStatus is reached only when the whole alarm frame was applied
                            // without an exception.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    #endregion
                    break;
                case 0xC1:
                    #region OK
                    // The version reply must be exactly 20 bytes; any other length is ignored, and
                    // RestoreStatus is not called. NULs and spaces are stripped, so "BMS
                    // V2.1\0\0…" becomes "BMSV2.1". Unlike 0x00, this reply also updates
                    // CurrentAdr.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string _result = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = _result;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                #endregion
                #region OK
                case 0xC2:
                    // hwFlag records whether any characters lay beyond the software field; if none
                    // did, PACKInfo keeps its previous value.
                    bool hwFlag = false;
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        // The character count is InfoLen / 2. The first 20 characters (i = 0…19)
                        // form the software string and any later ones form the hardware string.
                        // With InfoLen 80 that is 40 characters, 20 in each; with InfoLen 40, only
                        // BMSInfo changes.
                        int Int_Len = _rpack.InfoLen / 2;
                        string _result = string.Empty;
                        string _result1 = string.Empty;
                        // Each pass decodes the whole payload as ASCII again and appends the
                        // single character at position i, so character order follows byte order.
                        for (int i = 0; i < Int_Len; i++)
                        {
                            if (i <= 19)
                            {
                                //软件版本号
                                string tmp2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _result += tmp2;
                            }
                            else
                            {
                                hwFlag = true;
                                //硬件版本号
                                string tmp2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _result1 += tmp2;
                            }
                        }
                        // NULs and spaces are removed from both strings only after they are fully
                        // assembled, the same cleanup used for 0x00 and 0xC1.
                        _result = _result.Replace("\0", "").Replace(" ", "");
                        if (hwFlag == true)
                        {
                            _result1 = _result1.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _result1;
                        }
                        BmsInstance.BMSInfo = _result;



                    }
                    break;
                #endregion
                // Board-record reply: each reply holds one stored record, which is appended to
                // BoardData. IsReadBoardRecords is cleared on an empty, null or undecodable
                // payload.
                case 0xA1:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and returns; RestoreStatus
                        // has already run by this point.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        #region 相关数据解析
                        try
                        {
                            var Infos = _rpack.Bytes;
                            // Every record is filed as pack 1 and numbered one past the records
                            // currently in BoardData, so it gets 7 after six records.
                            SinglePackData data = new SinglePackData() { PackNo = 1 };
                            int _iIndex = 0;
                            string time = string.Empty;
                            // The record starts with six bytes: year offset from 2000, then month,
                            // day, hour, minute and second, none zero-padded. Bytes 24, 3, 5, 9,
                            // 7, 2 give "2024-3-5 9:7:2"; the byte plus 2000 is an int, which
                            // string concatenation turns into "2024".
                            time += Infos[_iIndex++] + 2000;
                            time += "-";
                            time += Infos[_iIndex++].ToString();
                            time += "-";
                            time += Infos[_iIndex++].ToString();
                            time += " ";
                            time += Infos[_iIndex++].ToString();
                            time += ":";
                            time += Infos[_iIndex++].ToString();
                            time += ":";
                            time += Infos[_iIndex++].ToString();
                            data.DataTime = time;
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // A cell count byte N is followed by N big-endian 16-bit voltages,
                            // stored unscaled; bytes 0x0C, 0xE4 give 3300.
                            int SingleBatteryNum = Infos[_iIndex++];
                            for (int i = 0; i < SingleBatteryNum; i++)
                            {
                                double _singlevol = ((Infos[_iIndex++] << 8) + Infos[_iIndex++]);
                                data.SingleBMSVoltages.Add(_singlevol);
                            }
                            // A temperature count byte M is followed by M 16-bit readings
                            // converted as (raw - 2730) / 10.0, so raw 2980 gives 25.0. The
                            // division is by a double, which keeps the tenths.
                            int TemperatureNum = Infos[_iIndex++];
                            for (int i = 0; i < TemperatureNum; i++)
                            {
                                var _tem = ((Infos[_iIndex++] << 8) + Infos[_iIndex++] - 2730) / 10.0;
                                data.Temperatures.Add(_tem);
                            }
                            // Current is cast to short before scaling, so raw values above 0x7FFF
                            // turn negative: bytes 0xFF, 0x9C give -100, i.e. -1.00. Total voltage
                            // is divided by 1000.0, and both capacities are multiplied by 10.
                            data.Current = (short)((Infos[_iIndex++] << 8) + Infos[_iIndex++]) / 100.0;
                            data.TotalVoltage = ((Infos[_iIndex++] << 8) + Infos[_iIndex++]) / 1000.0;
                            data.RemainingCapacity = ((Infos[_iIndex++] << 8) + Infos[_iIndex++]) * 10;
                            data.FullCapacity = ((Infos[_iIndex++] << 8) + Infos[_iIndex++]) * 10;
                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number and clamped to the range 0–100.
                            data.SOC = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (data.SOC > 100) data.SOC = 100;
                            if (data.SOC < 0) data.SOC = 0;

                            //6、PACK 状态 
                            //PACK前两位为充放电MOS状态
                            byte _iGTStatus = Infos[_iIndex++];
                            byte _iProtectState = Infos[_iIndex++];
                            //PACK第3位为几个状态特殊状态
                            byte _iAdrState3 = Infos[_iIndex++];

                            //PACK第4位为告警状态，默认0
                            byte _iAlarmState4 = Infos[_iIndex++];
                            byte _iAlarmState5 = Infos[_iIndex++];
                            byte _iWorkState6 = 0;
                            if ((Infos.Length - _iIndex) >= 1)
                            {
                                _iWorkState6 = Infos[_iIndex++];
                            }
                            // Enumerable.Max and Min throw on an empty sequence, so a record with
                            // zero cells ends in the catch below, which clears IsReadBoardRecords.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            //报警信息处理
                            data.ErrMsg = GetFaultStr(_iAdrState3, 0);
                            data.ProtectMsg = GetProtectStr(_iGTStatus, _iProtectState, _iWorkState6);
                            data.WarnningMsg = GetAlarmStr(_iAlarmState4, _iAlarmState5);
                            // While isGenedSaveRecordsCloumn is false, each record sends
                            // "GenBoardColumn" with its own cell and temperature counts.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is appended through the UI dispatcher, and "ScrollLast1"
                            // is sent from the same action, so the message follows the append.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding error, including a payload shorter than its own counts
                            // require, clears IsReadBoardRecords and discards the record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        #endregion
                    }
                    else
                    {
                        // A null 0xA1 payload also clears IsReadBoardRecords.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                #endregion
                case 0xB1:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The time reply holds six bytes: a year offset from 2000, then fields
                        // padded to two digits by "D2". Bytes 24, 3, 5, 9, 7, 2 give "2024-03-05
                        // 09:07:02".
                        var data = _rpack.Bytes;
                        string time = string.Empty;
                        time += data[0] + 2000;
                        time += "-";
                        time += data[1].ToString("D2");
                        time += "-";
                        time += data[2].ToString("D2");
                        time += " ";
                        time += data[3].ToString("D2");
                        time += ":";
                        time += data[4].ToString("D2");
                        time += ":";
                        time += data[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // The success indicator is set, held for about one second on a thread-pool
                        // task that sleeps, then cleared, so neither the caller nor the dispatcher
                        // waits.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                case 0xD0:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgement, step 1 of 15. A nonzero num clears ShowExecuting
                        // and flashes ShowErr for two seconds. The progress text is set in both
                        // cases.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                #endregion
                case 0xD1:
                    #region OK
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
                        // Reads the first FormCfg1 block. The layout is an enable byte, then
                        // warning, protection and recovery as 16-bit values in thousandths, then a
                        // delay byte in steps of 100. It is parsed even when num is nonzero.
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        BmsInstance.FormCfg1[0].IsEnable = datas[packindex++] != 0;
                        UInt16 cellHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        // Warning and protection values are rounded to three decimals with default
                        // formatting, while recovery uses "F3". Raw 3600 shows as "3.6" for the
                        // first two and "3.600" for recovery; a delay byte of 5 gives "500".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(cellHighWarning / 1000.0, 3).ToString());
                        UInt16 cellHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(cellHighprotect / 1000.0, 3).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);   //恢复
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(protectionRecover / 1000.0, 3)).ToString("F3"));
                        byte protectionDelay = datas[packindex++];                                             //延时
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                #endregion
                #region OK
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
                        // Write acknowledgement for the second FormCfg1 block, labelled step 2 of
                        // 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                #endregion
                case 0xD3:
                    #region OK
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
                        // Same 8-byte layout and scaling as 0xD1, filling FormCfg1[1], labelled
                        // step 2.
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = datas[packindex++] != 0;
                        UInt16 cellHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(cellHighWarning / 1000.0, 3).ToString());
                        UInt16 cellHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(cellHighprotect / 1000.0, 3).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(protectionRecover / 1000.0, 3)).ToString("F3"));
                        byte protectionDelay = datas[packindex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                #endregion
                case 0xD4:
                    #region OK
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
                        // Write acknowledgement labelled step 4 of 15, the same label as the 0xD5
                        // read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                #endregion
                case 0xD5:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Fills FormCfg1[2] with the 0xD1 layout. This pair is labelled step 4,
                        // while 0xD6/0xD7 are labelled step 3.
                        BmsInstance.FormCfg1[2].IsEnable = datas[packindex++] != 0;
                        UInt16 wanningHigh = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(wanningHigh / 1000.0, 3)).ToString());
                        UInt16 protectHigh = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protectHigh / 1000.0, 3)).ToString());
                        UInt16 recover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recover / 1000.0, 3)).ToString("F3"));
                        byte dalay = datas[packindex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((dalay * 100).ToString());
                    }
                    break;
                #endregion
                #region OK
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
                        // Write acknowledgement labelled step 3 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                #endregion
                case 0xD7:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Fills FormCfg1[3] with the 0xD1 layout and scaling, labelled step 3.
                        BmsInstance.FormCfg1[3].IsEnable = datas[packindex++] != 0;
                        UInt16 cellHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(cellHighWarning / 1000.0, 3)).ToString());
                        UInt16 cellHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(cellHighprotect / 1000.0, 3)).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(protectionRecover / 1000.0, 3)).ToString("F3"));
                        byte protectionDelay = datas[packindex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelay * 100).ToString());
                    }
                    break;
                #endregion
                case 0xD8:
                    #region OK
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
                        // Write acknowledgement labelled step 5 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                #endregion
                case 0xD9:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Fills BmsCfgs[0] from 6 bytes: an enable byte, two unsigned 16-bit
                        // values passed raw to SetValue, then a delay byte times 100, so 4 gives
                        // 400.
                        BmsInstance.BmsCfgs[0].IsEnable = datas[packindex++] != 0;
                        UInt16 pressureHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(pressureHighWarning);
                        UInt16 pressureHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(pressureHighprotect);
                        byte protectionDelay = datas[packindex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(protectionDelay * 100);
                    }
                    break;
                #endregion
                case 0xDA:
                    #region OK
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
                        // Write acknowledgement labelled step 6 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                #endregion
                case 0xDB:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Same layout as 0xD9, filling BmsCfgs[2], except that both 16-bit values
                        // are read as signed and stored as their magnitudes: bytes 0xFF, 0x38 read
                        // as -200 and store 200.
                        BmsInstance.BmsCfgs[2].IsEnable = datas[packindex++] != 0;
                        Int16 pressureLowWarning = (Int16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(pressureLowWarning));
                        Int16 pressureLowprotect = (Int16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(pressureLowprotect));
                        byte protectionDelay = datas[packindex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(protectionDelay * 100);
                    }
                    break;
                #endregion
                #region OK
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
                        // Write acknowledgement labelled step 9 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                #endregion
                case 0xDD:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // One shared enable byte is followed by six 16-bit temperatures in tenths,
                        // 13 bytes in all. The first three go to FormCfg2[0] and the next three to
                        // FormCfg2[2], which copies the same enable flag.
                        BmsInstance.FormCfg2[0].IsEnable = datas[packindex++] != 0;
                        UInt16 temperatureChargeHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        // Each value is raw / 10 minus 273, so raw 3230 gives 50. Warning and
                        // recovery use "F2" ("50.00"), while protection uses default formatting
                        // ("50").
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(temperatureChargeHighWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 temperatureChargeHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(temperatureChargeHighprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(protectionRecover / 10.0, 2)) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 temperatureDisChargeHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(temperatureDisChargeHighWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 temperatureDisChargeHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(temperatureDisChargeHighprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover2 = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(protectionRecover2 / 10.0, 2)) - 273.0).ToString("F2"));
                    }
                    break;
                #endregion
                case 0xDE:
                    #region OK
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
                        // Write acknowledgement labelled step 10 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                #endregion





                case 0xDF:
                    #region OK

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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Same 13-byte layout as 0xDD: the first three values fill FormCfg2[1] and
                        // the next three fill FormCfg2[3], which copies the enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = datas[packindex++] != 0;
                        UInt16 chargeLowWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(chargeLowWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 chargeLowprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(chargeLowprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(protectionRecover / 10.0, 2)) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 disChargeLowWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(disChargeLowWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 disChargeLowprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(disChargeLowprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover2 = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(protectionRecover2 / 10.0, 2)) - 273.0).ToString("F2"));
                    }

                    break;
                #endregion
                case 0xE2:
                    #region OK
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
                        // Write acknowledgement labelled step 7 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                #endregion
                case 0xE3:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // This reply has no enable byte. It holds a signed 16-bit value stored as
                        // its magnitude in BmsCfgs[2].Configs[3], then a delay byte times 25 in
                        // Configs[4], so 4 gives 100; 3 bytes in all.
                        Int16 currentLowWarning = (Int16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(currentLowWarning));
                        byte currentWarningDelay = datas[packindex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(currentWarningDelay * 25);
                    }
                    break;
                #endregion
                case 0xE4:
                    #region OK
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
                        // Write acknowledgement labelled step 11 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                #endregion
                case 0xE5:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Single-byte reply: the byte times 25 goes to BmsCfgs[2].Configs[5], so 2
                        // gives 50.
                        byte currentCapacityWarningSOC = datas[packindex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(currentCapacityWarningSOC * 25);
                    }
                    break;
                #endregion
                case 0xA8:
                    #region OK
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
                        // Write acknowledgement labelled step 13 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                #endregion
                case 0xA0:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Two unsigned 16-bit values: the first is divided by 1000.0 into
                        // BmsCfgs[3].Configs[2], so raw 50000 gives 50.0, and the second is stored
                        // raw in Configs[3].
                        UInt16 ratedCapacity = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(ratedCapacity / 1000.0);
                        UInt16 ratedVoltage = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(ratedVoltage);
                    }
                    break;
                #endregion
                case 0xB5:
                    #region OK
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
                        // Write acknowledgement labelled step 12 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                #endregion
                case 0xB6:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Same two-value layout as 0xA0, filling BmsCfgs[3].Configs[0] and
                        // Configs[1]; a raw 2500 in the first value gives 2.5.
                        UInt16 firstCapacityUtilize = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(firstCapacityUtilize / 1000.0);
                        UInt16 firstVoltageUtilize = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(firstVoltageUtilize);
                    }
                    break;
                #endregion
                case 0xAE:
                    #region OK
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
                        // Write acknowledgement labelled step 8 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                #endregion
                case 0xAF:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Fills BmsCfgs[1] from 5 bytes: a 16-bit value divided by 1000.0, a raw
                        // 16-bit value, then one byte stored as it is.
                        UInt16 pressureOneUtilize = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(pressureOneUtilize / 1000.0);
                        UInt16 pressureNumUtilize = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(pressureNumUtilize);
                        byte soc = datas[packindex++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(soc);
                    }
                    break;
                #endregion
                case 0xE0:
                    #region OK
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
                        // Write acknowledgement labelled step 14 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                #endregion
                case 0xE1:
                    #region OK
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Fills FormCfg2[4] from 7 bytes: an enable byte and three 16-bit values
                        // with the raw / 10 - 273 conversion used by 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = datas[packindex++] != 0;
                        UInt16 mosHighWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(mosHighWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 mosHighprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(mosHighprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(protectionRecover / 10.0, 2)) - 273.0).ToString("F2"));
                    }
                    break;
                #endregion
                #region OK
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last write acknowledgement: ShowExecuting is cleared whatever num is and
                        // the progress text is emptied. The earlier steps clear ShowExecuting only
                        // on error.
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
                #endregion
                case 0xE7:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last read reply: ShowExecuting and the progress text are cleared, as for
                        // 0xE6, before the payload is parsed.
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
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Fills FormCfg2[6] and then FormCfg2[5] using the 13-byte layout of 0xDD;
                        // FormCfg2[5] copies the enable flag from FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = datas[packindex++] != 0;
                        UInt16 environmentTemperatureHightWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(environmentTemperatureHightWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 environmentTemperatureHightprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(environmentTemperatureHightprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(protectionRecover / 10.0, 2)) - 273.0).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 environmentTemperatureLowWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(environmentTemperatureLowWarning / 10.0, 2)) - 273.0).ToString("F2"));
                        UInt16 environmentTemperatureLowprotect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(environmentTemperatureLowprotect / 10.0, 2)) - 273.0).ToString());
                        UInt16 protectionRecover2 = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(protectionRecover2 / 10.0, 2)) - 273.0).ToString("F2"));
                    }
                    break;
                #endregion
                case 0xA6:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        int packindex = 0;
                        // Three unsigned 16-bit values, each multiplied by 10, are assigned to
                        // SystemCfgs[5].Configs[0..2].SetValue, so raw 15 gives 150. This reply
                        // shows success without looking at num.
                        UInt16 deltaVoltageWarning = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = deltaVoltageWarning * 10;
                        UInt16 deltaVoltageProtect = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = deltaVoltageProtect * 10;
                        UInt16 deltaVoltageDuring = (UInt16)((datas[packindex++] << 8) + datas[packindex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = deltaVoltageDuring * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                case 0xED:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdatas = _rpack.Bytes;
                        int rpackindex1 = 0;
                        // One 16-bit value is assigned raw to SystemCfgs[3].Configs[0].SetValue,
                        // followed by a success flash that does not depend on num.
                        UInt16 primarilyUndervoltageProtect = (UInt16)((rdatas[rpackindex1++] << 8) + rdatas[rpackindex1++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = primarilyUndervoltageProtect;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                case 0xEB:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        // A one-byte reply selects the RS485ProtocolCodes entry whose Code equals
                        // that byte, and RS485Protocol takes its index. If several entries share
                        // the code the last one wins, and if none match the old value is kept. A
                        // payload of any other length sets -1.
                        if (datas.Length == 1)
                        {
                            byte type = datas[0];
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == type)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        }
                    }
                    break;
                #endregion
                case 0xFF:
                    #region OK
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0 is checked further; any other reply only
                        // triggers RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            var datas = _rpack.Bytes;
                            // The payload must be longer than 25 bytes and start with 0xE5. Its
                            // first 25 bytes are then compared with the fixed table, flashing
                            // success on an exact match and error otherwise. A payload that fails
                            // the length or first-byte test shows nothing.
                            if (datas.Length > 25 && datas[0] == 0xE5)
                            {
                                byte[] structRs485 = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (datas.Take(25).SequenceEqual(structRs485))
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
                    break;
                #endregion
                default:
                    #region 其他功能写入命令
                    // Any other command is handled as a write acknowledgement. If num is 0,
                    // ShowSuccess flashes for one second; otherwise ShowErr flashes for two.
                    // RestoreStatus runs in both cases, and a null payload does nothing.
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
                    #endregion
                    break;
            }
        }
    }
}
