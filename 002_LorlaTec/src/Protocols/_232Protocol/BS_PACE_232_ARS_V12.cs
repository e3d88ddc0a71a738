/*
 * Decodes reply packets from a battery management board on the serial link and stores the results
 * in the shared BmsInstance state that the monitoring, history and settings views read.
 * AnalyseData switches on the packet's command byte, reads the payload as big-endian 16-bit fields
 * and single bytes, and scales each value. Most branches that accept a payload call
 * GlobalMaster.RestoreStatus. Rejected live-data frames instead increment TaskManager.errIndex.
 * Changes to bound collections are posted to the UI thread through DispatcherHelper, and short
 * background tasks pulse the ShowSuccess and ShowErr flags. Settings replies form a numbered
 * sequence whose progress text goes into ReadStatu, and the alarm reply relies on lists built by
 * an earlier analog reply.
 */
using System;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// PACE 232协议 软件版本标识
    /// </summary>
    public class BS_PACE_232_ARS_V12 : RS232Protocal
    {
        #region method

        /// <summary>
        /// 解析 RS232协议
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            #region Analyse Analyse

            // The command byte picks the branch. A null payload is ignored everywhere except 0xA1,
            // which also clears IsReadBoardRecords. Branches that index into Bytes assume the
            // payload is long enough for their layout. A shorter payload throws out of this method
            // unless the branch wraps its parsing in try/catch, as 0x44 and 0xA1 do.
            var _cmd = _rpack.cmd;
            switch (_cmd)
            {
                case 0x00://简版协议
                    if (_rpack.Bytes != null)
                    {
                        // Payloads under 20 bytes are dropped without calling RestoreStatus.
                        // Longer payloads are decoded whole, not cut at 20 bytes, and null
                        // characters and spaces are stripped so padded text collapses into one
                        // string.
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol =
                                Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;

                case 0x90://设置设备工作模式
                    if (_rpack.Bytes != null)
                    {
                        //马上读取加载模块信息(获取BMSInfo时有初始CommTimeOutTimes超时计时器)
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // This branch indexes the TaskManager arrays with
                        // SerialConnectViewModel.SelectPack as it stands, while the other branches
                        // use BmsInstance.SelectPack minus one. It also reads Bytes[0], so an
                        // empty payload throws here. It never calls RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] =
                            0;
                    }
                    break;
                case 0x42://获取模拟量 电流 电压 温度数据
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload. Its second argument is true when the
                        // first PACKCOMMAND byte is 0xFF, and the address and InfoLen pass through
                        // unchanged. Only packs[0] is used below, and a missing first pack goes to
                        // the else branch as a length error. Results go into the MonitoringData
                        // slot for BmsInstance.SelectPack, which is offset by one to index the
                        // array.
                        var _analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr,
                            _rpack.InfoLen);
                        if (_analog != null && _analog.packs[0] != null)
                        {
                            double _totalVoltage = 0;
                            // CurrentAdr is updated before the sanity check, so a frame that is
                            // then discarded still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var _vol in _analog.packs[0].SingleBatteryVoltages)
                            {
                                _totalVoltage += _vol;
                            }

                            // Sanity check: the sum of the cell voltages must lie between 80% and
                            // 120% of the reported pack voltage, in the same raw units. For
                            // example, PackAllVoltage 52000 accepts sums from 41600 to 62400. A
                            // sum of 30000 is logged when logging is on, counted in errIndex, and
                            // the method returns before any MonitoringData field or RestoreStatus
                            // is touched. With no cells the sum is 0, which passes only if the
                            // pack voltage is also 0.
                            if (_totalVoltage < _analog.packs[0].PackAllVoltage * .8 ||
                                _totalVoltage > _analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // errIndex is the only trace of the rejected frame when logging is
                                // switched off.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Raw values are scaled for display: pack voltage is divided by 1000
                            // and current by 100, so 52340 becomes 52.34 and -1250 becomes -12.5.
                            // SOH, SOC, cycles and both capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                _analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                _analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                                _analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                                _analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                                _analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                _analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                _analog.packs[0].PackFullyCapacity;

                            // The cell block and the temperature block each run only when the
                            // frame reports at least one entry. A frame with zero cells therefore
                            // leaves the earlier cell list and its statistics in place.
                            if (_analog.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is rebuilt through CheckBeginInvokeOnUI.
                                // That call runs the action at once when already on the UI thread
                                // and queues it otherwise. In the queued case the statistics
                                // assigned below can be set before the list changes.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before clearing, the old alarm and balance flags are copied
                                    // by position so a new voltage frame does not wipe states set
                                    // by the 0x44 reply. They are reused only when the old list
                                    // had at least as many cells as the new frame; otherwise every
                                    // new cell starts with NomalAlarm and not balanced. Example:
                                    // 16 old cells and 16 new keep all flags, but 15 old and 16
                                    // new reset all 16.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count >
                                        0)
                                    {
                                        var _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var _balances = new ObservableCollection<bool>();
                                        foreach (var _single in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .SingleBatteries)
                                        {
                                            _alarms.Add(_single.Alarm);
                                            _balances.Add(_single.IsBalanced);
                                        }

                                        // Rows are numbered from 1 and take voltages in decoded
                                        // order, starting at SingleBatteryVoltages[0].
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < _analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                    _analog.packs[0].SingleBatteryVoltages[i],
                                                    _analog.packs[0].BatteryNum <= _alarms.Count
                                                        ? _alarms[i]
                                                        : PACKData.AlarmEnum.NomalAlarm,
                                                    _analog.packs[0].BatteryNum <= _balances.Count
                                                        ? _balances[i]
                                                        : false));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous cells, entries are built with the
                                        // two-argument constructor, so alarm and balance are not
                                        // supplied here.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < _analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                    _analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Statistics come from the decoded array, not the rebuilt
                                // collection, so they are ready at once. Indices are 1-based, and
                                // Array.IndexOf returns the first match on ties. For voltages
                                // {3300, 3310, 3290}, the max is 3310 at index 2, the min is 3290
                                // at index 3, and the difference is 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    _analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    _analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(_analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) +
                                    1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(_analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) +
                                    1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // The last two readings are labelled with the MOS and ENV resource
                            // headers, and the ones before them are numbered from 1 after
                            // TemperatureHeader. With TemperatureNum 6, indices 0–3 become
                            // header+1 to header+4, index 4 is the MOS entry and index 5 the ENV
                            // entry. With TemperatureNum 1 the only reading gets the ENV label,
                            // because 0 equals TemperatureNum - 1.
                            if (_analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Old temperature alarms are kept per position: entry i
                                        // reuses the old alarm when the old list had more than i
                                        // entries. The cell list differs, since it resets all
                                        // flags when any are missing. Example: 4 old entries and 6
                                        // new keep the alarms for indices 0–3 and give NomalAlarm
                                        // to 4 and 5.
                                        var _alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var _temp in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .Temperatures)
                                        {
                                            _alarms.Add(_temp.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < _analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings are converted as (raw - 2730) × 0.1,
                                                // rounded to one decimal: 2980 gives 25.0 and 2630
                                                // gives -10.0. The MOS and ENV entries below use the
                                                // same conversion.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "TemperatureHeader") + (i + 1).ToString(),
                                                        Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < _alarms.Count() ? _alarms[i] : PACKData.AlarmEnum.NomalAlarm));
                                            }
                                            else if (i == _analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < _alarms.Count() ? _alarms[i] : PACKData.AlarmEnum.NomalAlarm));
                                            }
                                            else if (i == _analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < _alarms.Count() ? _alarms[i] : PACKData.AlarmEnum.NomalAlarm));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no previous entries, the labels and conversion are
                                        // the same, but each TemperatureInfo is built without an
                                        // alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < _analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "TemperatureHeader") + (i + 1).ToString(),
                                                        Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == _analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == _analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is set to the same slot object just filled.
                            // RestoreStatus runs only on this accepted path, never after a
                            // rejected frame.
                            BmsInstance.CurrentMonitoringData =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the decoder yields no first pack. The frame is logged
                            // if logging is enabled and counted in errIndex, and neither
                            // MonitoringData nor RestoreStatus is touched.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44://告警信息
                    if (_rpack.Bytes != null)
                    {
                        // Parsing runs inside try/catch, so an exception from the decoder or the
                        // indexing below is logged and counted instead of leaving the method. Any
                        // state assigned before the exception stays applied.
                        try
                        {
                            // PACKAlarms takes the same arguments as PACKAnalog in 0x42: the
                            // payload, whether the first PACKCOMMAND byte is 0xFF, the address and
                            // InfoLen.
                            var _pack = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff,
                                _rpack.adr, _rpack.InfoLen);
                            // A missing first pack ends the branch with break, so none of the
                            // state below changes and RestoreStatus is skipped.
                            if (_pack == null || _pack.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // VAlarm takes the pack-voltage alarm field without scaling.
                            BmsInstance.VAlarm = _pack.packs[0].PACKAllVoltage;

                            // The balance array is indexed by cell position in the loop below. It
                            // needs at least as many entries as SingleBatteryAlarms; otherwise
                            // that loop throws and the catch counts the frame as an error.
                            var _balances = BalancedStatus2Array(_pack.packs[0].EqualisationStates1,
                                _pack.packs[0].EqualisationStates2);

                            // Per-cell alarms are applied only when the live cell list already has
                            // exactly as many entries as the alarm array, so a 0x42 reply must
                            // have built the list first. On any mismatch the cells keep their
                            // earlier flags and no error is counted.
                            if (_pack.packs[0].SingleBatteryAlarms != null &&
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==
                                _pack.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (var i = 0; i < _pack.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm =
                                        _pack.packs[0].SingleBatteryAlarms[i];

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
                                        .IsBalanced = _balances[i];
                                }
                            }

                            // Temperature alarms follow the same exact-count rule against the
                            // Temperatures collection built by 0x42.
                            if (_pack.packs[0].TemperatureAlarms != null &&
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
                                _pack.packs[0].TemperatureAlarms.Length)
                            {
                                for (var i = 0; i < _pack.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
                                        _pack.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Status flags are single-bit tests. Bit 7 of ProtectStates2 sets
                            // FullyCharge, and InstructionsStates bits 1, 2, 7, 5 and 0 feed
                            // charge MOS, discharge MOS, heater enable, ACin and Limit. For
                            // example, InstructionsStates 0x86 sets bits 1, 2 and 7, so both MOS
                            // states and the heater are on while ACin and Limit are off.
                            BmsInstance.PackStates.FullyCharge =
                                (_pack.packs[0].ProtectStates2 & (1 << 7)) == (1 << 7);

                            BmsInstance.PackStates.UpdateChargeMOSState(
                                (_pack.packs[0].InstructionsStates & (1 << 1)) == (1 << 1));

                            BmsInstance.PackStates.UpdateDisChargeMOSState(
                                (_pack.packs[0].InstructionsStates & (1 << 2)) == (1 << 2));

                            BmsInstance.PackStates.UpdateHeaterEnable(
                                (_pack.packs[0].InstructionsStates & (1 << 7)) == (1 << 7));

                            BmsInstance.PackStates.ACin =
                                (_pack.packs[0].InstructionsStates & (1 << 5)) == (1 << 5);

                            BmsInstance.PackStates.Limit =
                                (_pack.packs[0].InstructionsStates & (1 << 0)) == (1 << 0);

                            // The charge and discharge indicators use the current stored by the
                            // latest accepted 0x42 reply, not anything in this frame. A current of
                            // exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                            BmsInstance.PackStates.NomalDisChargeCurrent =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // In ControlStates & 1 << 5 the shift binds tighter than &, so this
                            // tests bit 5 (0x20). Bits 5 and 4 are inverted, so a set bit turns
                            // the LED alarm or limit option off, while a set bit 0 turns the beep
                            // alarm on. ControlStates 0x21 therefore gives LED alarm off, limit on
                            // and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_pack.packs[0].ControlStates & 1 << 5) ==
                                                                           (1 << 5)));
                            BmsInstance.PackStates.UpdateLimitEnable(!((_pack.packs[0].ControlStates & 1 << 4) ==
                                                                       (1 << 4)));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable(
                                (_pack.packs[0].ControlStates & (1 << 0)) == (1 << 0));

                            // The three summary strings are built by GetFaultStr, GetProtectStr
                            // and GetAlarmStr, stored in the per-pack arrays at SelectPack minus
                            // one, then copied into the Current properties. The 0xA1 history
                            // branch uses the same three helpers on its record bytes.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                GetFaultStr(_pack.packs[0].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                GetProtectStr(_pack.packs[0].ProtectStates1, _pack.packs[0].ProtectStates2,
                                    _pack.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                GetAlarmStr(_pack.packs[0].AlarmStates1, _pack.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState =
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState =
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus works as a one-shot. The first alarm reply after it is
                            // set copies the inverse of ControlStates bit 3 into system config
                            // 0x99_0809, so 0x08 stores false and 0x00 stores true. Clearing the
                            // flag leaves that config value alone on later replies.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_pack.packs[0].ControlStates &
                                                                                      (1 << 3)) ==
                                                                                     (1 << 3));
                                DefaultStatus = false;
                            }

                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // The exception text is logged when logging is enabled and the frame
                            // is counted in errIndex. RestoreStatus is not reached for such a
                            // frame.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1://BMS-SEC版本号获取 0xC1
                    if (_rpack.Bytes != null)
                    {
                        // Exactly the first 20 bytes are decoded as ASCII. A payload shorter than
                        // 20 bytes makes GetString throw, and bytes past 20 are ignored.
                        GlobalMaster.RestoreStatus();
                        var _writeVSoftName =
                            Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = _writeVSoftName;
                    }

                    break;
                case 0xC7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The byte count is InfoLen / 2, so InfoLen 100 gives 50 bytes. The first
                        // 30 characters form the board string stored in BMSInfo, and the remaining
                        // 20 form the PACKInfo string. With a count of exactly 30, nothing follows
                        // the board string, and PACKInfo keeps its old value.
                        var _len = _rpack.InfoLen / 2;
                        var _data = new byte[30];
                        var _hasSn = false;
                        var _numOfSn = _len - 30;
                        var _dataOfSn = new byte[_numOfSn];
                        var _boardSNStr = string.Empty;
                        var _pack_info_str = string.Empty;
                        for (var i = 0; i < _len; i++)
                        {
                            if (i <= 29)
                            {
                                // Each character is cut from an ASCII decode of the whole payload,
                                // so string index i matches byte i. Nulls and spaces are removed
                                // only after the loop, once the strings are complete.
                                var _getStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                _boardSNStr += _getStr;
                            }
                            else
                            {
                                _hasSn = true;
                                if ((i - 30) < _numOfSn)
                                {
                                    var _getStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _pack_info_str += _getStr;
                                }
                            }
                        }

                        _boardSNStr = _boardSNStr.Replace("\0", "").Replace(" ", "");

                        if (_hasSn)
                        {
                            _pack_info_str = _pack_info_str.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = _pack_info_str;
                        }

                        BmsInstance.BMSInfo = _boardSNStr;
                    }

                    break;
                case 0xC6://PACE软件版本0xC6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and the bytes before them
                        // the software version; a 30-byte payload splits into bytes 0–19 and
                        // 20–29. Both strings lose null characters and spaces before they are
                        // stored.
                        var _len = _rpack.Bytes.Length - 10;
                        var _writeVSoftName =
                            Encoding.ASCII.GetString(_rpack.Bytes, 0, _len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = _writeVSoftName;
                        var _hard_version = Encoding.ASCII.GetString(_rpack.Bytes, _len, 10).Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.HardwareVersion = _hard_version;
                    }


                    break;
                case 0xA1://读取历史记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords and returns. A null payload
                        // in the else branch below and any exception thrown while parsing clear
                        // the same flag.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            var _bytes = _rpack.Bytes;
                            var _singlePackData = new SinglePackData();
                            _singlePackData.PackNo = 1;
                            // index walks the record in order, so each field's offset depends on
                            // the cell and temperature counts read before it. The record holds six
                            // date-time bytes, then a cell count with two bytes per cell, then a
                            // temperature count with two bytes each. After those come current,
                            // total voltage, remaining capacity and full capacity as big-endian
                            // 16-bit values, then protect1, protect2, fault, alarm1, alarm2 and an
                            // optional instructions byte.
                            var index = 0;

                            var _datetemp = string.Empty;
                            // The year byte is offset by 2000 and the other parts are written
                            // without padding, so month 3 appears as 3 here, while the 0xB1 branch
                            // writes 03.
                            _datetemp += (_bytes[index++] + 2000).ToString();
                            _datetemp += "-";
                            _datetemp += _bytes[index++];
                            _datetemp += "-";
                            _datetemp += _bytes[index++];
                            _datetemp += " ";
                            _datetemp += _bytes[index++];
                            _datetemp += ":";
                            _datetemp += _bytes[index++];
                            _datetemp += ":";
                            _datetemp += _bytes[index++];

                            _singlePackData.DataTime = _datetemp;
                            // The record number is the current BoardData count plus one, read here
                            // on the calling thread. The add itself happens later, in the
                            // UI-thread callback.
                            _singlePackData.Index = BmsInstance.BoardData.Count() + 1;

                            var _bmsvn = _bytes[index++];
                            for (var i = 0; i < _bmsvn; i++)
                            {
                                // Cell voltages are kept raw: bytes 0x0C and 0xE4 give (12 << 8) +
                                // 228 = 3300. A cell count of 0 leaves the list empty and moves
                                // index straight on to the temperature count.
                                _singlePackData.SingleBMSVoltages.Add(((_bytes[index++] << 8) + _bytes[index++]));
                            }

                            var _tempnum = _bytes[index++];
                            for (var i = 0; i < _tempnum; i++)
                            {
                                // Temperatures use (raw - 2730) / 10.0 without rounding, so raw
                                // 2985 gives 25.5.
                                var _temp = (((_bytes[index++] << 8) + _bytes[index++]) - 2730) / 10.0;
                                _singlePackData.Temperatures.Add(_temp);
                            }

                            // Current is cast to Int16 before scaling, so values above 0x7FFF read
                            // as negative: bytes 0xFF and 0x06 give -250, which becomes -2.5.
                            // Total voltage is divided by 1000, and both capacities are multiplied
                            // by 10, so 0x01 and 0xF4 (500) become 5000.
                            _singlePackData.Current = ((Int16) ((_bytes[index++] << 8) + _bytes[index++])) / 100.0;
                            _singlePackData.TotalVoltage = ((_bytes[index++] << 8) + _bytes[index++]) / 1000.0;

                            _singlePackData.RemainingCapacity = ((_bytes[index++] << 8) + _bytes[index++]) * 10;
                            _singlePackData.FullCapacity = ((_bytes[index++] << 8) + _bytes[index++]) * 10;
                            // SOC is remaining capacity over full capacity as a percentage,
                            // rounded to a whole number and clamped to 0–100; 4500 of 5000 gives
                            // 90.
                            var _socStr =
                                Math.Round(_singlePackData.RemainingCapacity / _singlePackData.FullCapacity * 100, 0);
                            if (_socStr > 100)
                            {
                                _socStr = 100;
                            }

                            if (_socStr < 0)
                            {
                                _socStr = 0;
                            }

                            _singlePackData.SOC = _socStr;

                            var _protect1 = _bytes[index++];
                            var _protect2 = _bytes[index++];
                            var _fault = _bytes[index++];
                            byte _alarm1 = _bytes[index++];
                            byte _alarm2 = _bytes[index++];
                            byte _instructions = 0x00;
                            // The instructions byte is read only if at least one byte remains
                            // after the alarm bytes. A record without it passes 0x00 to
                            // GetProtectStr.
                            if (_bytes.Count() >= index + 1)
                            {
                                _instructions = _bytes[index++];
                            }

                            // Max, min and their spread are taken over the raw cell values decoded
                            // above, not over scaled volts.
                            _singlePackData.SingleMaxVoltage = _singlePackData.SingleBMSVoltages.Max();
                            _singlePackData.SingleMinVoltage = _singlePackData.SingleBMSVoltages.Min();
                            _singlePackData.SingleVoltageDiff =
                                _singlePackData.SingleMaxVoltage - _singlePackData.SingleMinVoltage;
                            _singlePackData.ErrMsg = GetFaultStr(_fault);
                            _singlePackData.ProtectMsg = GetProtectStr(_protect1, _protect2, _instructions);
                            _singlePackData.WarnningMsg = GetAlarmStr(_alarm1, _alarm2);

                            //触发生成记录表列与表格列
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                // While isGenedSaveRecordsCloumn is false, each record sends a
                                // GenBoardColumn message carrying its own cell and temperature
                                // counts. This branch never sets that flag, so the messages
                                // continue until other code sets it.
                                Messenger.Default.Send(new DynamicBMSTEM(_singlePackData.SingleBMSVoltages.Count(),
                                    _singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is appended to BoardData on the UI thread, and the
                            // ScrollLast1 message is sent in the same callback right after the
                            // add.
                            DispatcherHelper.CheckBeginInvokeOnUI(
                                () =>
                                {
                                    BmsInstance.BoardData.Add(_singlePackData);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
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
                        return;
                    }

                    break;
                case 0xB1://读取BMS时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var _bytes = _rpack.Bytes;
                        var _time = string.Empty;
                        // Month, day and time parts are padded to two digits with D2, unlike the
                        // history branch, and the year byte is offset by 2000. The payload must
                        // hold at least six bytes.
                        _time += (_bytes[0] + 2000);
                        _time += "-";
                        _time += _bytes[1].ToString("D2");
                        _time += "-";
                        _time += _bytes[2].ToString("D2");
                        _time += " ";
                        _time += _bytes[3].ToString("D2");
                        _time += ":";
                        _time += _bytes[4].ToString("D2");
                        _time += ":";
                        _time += _bytes[5].ToString("D2");

                        BmsInstance.BMSTime = _time;
                        // ShowSuccess is raised for one second by a pool task that sleeps, so the
                        // caller is not blocked while the flag is shown.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0://写入设置(1/15)
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // A nonzero num marks the reply as failed, and a background task then
                        // shows ShowErr for two seconds. The progress text below is set whether or
                        // not num is zero.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                // ShowExecuting is cleared only on this failure path, inside the
                                // task. A step with num 0 leaves it as it was.
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // ReadStatu shows the localized Writing text followed by the step label
                        // tied to this command.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }

                    break;
                case 0xD1://读取设置(1/15)
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Read replies handle num the same way as write replies. The payload is
                        // still parsed into the form afterwards, even when num is nonzero.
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Layout for a FormCfg1 entry: an enable byte, where nonzero means
                        // enabled, then three big-endian 16-bit values for warning, protection and
                        // recovery, then a delay byte. Values are divided by 1000 and shown with
                        // three decimals, so 0x0E, 0x10 (3600) becomes 3.600. The delay byte is
                        // multiplied by 100, so 30 becomes 3000.
                        BmsInstance.FormCfg1[0].IsEnable = _bytes[_index++] != 0;
                        var _warnningV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(_warnningV / 1000.0, 3).ToString("F3"));
                        var _protectV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(_protectV / 1000.0, 3).ToString("F3"));
                        var _protectrcvV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[0]
                            .SetProtectionRecoveryValue(Math.Round(_protectrcvV / 1000.0, 3).ToString("F3"));
                        var _protectDelay = _bytes[_index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_protectDelay * 100).ToString());
                    }

                    break;
                case 0xD2://写入设置(2/15)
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
                case 0xD3://读取设置(2/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Same layout and scaling as 0xD1, written to FormCfg1[1]. The read
                        // replies fill one slot each: 0xD1 slot 0, 0xD3 slot 1, 0xD5 slot 2 and
                        // 0xD7 slot 3.
                        BmsInstance.FormCfg1[1].IsEnable = _bytes[_index++] != 0;
                        var _warnningV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(_warnningV / 1000.0, 3).ToString("F3"));
                        var _protectV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(_protectV / 1000.0, 3).ToString("F3"));
                        var _protectrcvV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[1]
                            .SetProtectionRecoveryValue(Math.Round(_protectrcvV / 1000.0, 3).ToString("F3"));
                        var _protectDelay = _bytes[_index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_protectDelay * 100).ToString());
                    }

                    break;
                case 0xD4://写入设置(4/15)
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

                        // Step labels do not rise with the command value: 0xD4 reports step 4
                        // while 0xD6 reports step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }

                    break;
                case 0xD5://读取设置(4/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Fills FormCfg1[2] with the 0xD1 layout and scaling, under step label
                        // 4/15.
                        BmsInstance.FormCfg1[2].IsEnable = _bytes[_index++] != 0;
                        var _warnningV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(_warnningV / 1000.0, 3).ToString("F3"));
                        var _protectV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(_protectV / 1000.0, 3).ToString("F3"));
                        var _protectrcvV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[2]
                            .SetProtectionRecoveryValue(Math.Round(_protectrcvV / 1000.0, 3).ToString("F3"));
                        var _protectDelay = _bytes[_index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_protectDelay * 100).ToString());
                    }

                    break;
                case 0xD6://写入设置(3/15)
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
                case 0xD7://读取设置(3/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Fills FormCfg1[3] with the 0xD1 layout and scaling, under step label
                        // 3/15.
                        BmsInstance.FormCfg1[3].IsEnable = _bytes[_index++] != 0;
                        var _warnningV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(_warnningV / 1000.0, 3).ToString("F3"));
                        var _protectV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(_protectV / 1000.0, 3).ToString("F3"));
                        var _protectrcvV = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg1[3]
                            .SetProtectionRecoveryValue(Math.Round(_protectrcvV / 1000.0, 3).ToString("F3"));
                        var _protectDelay = _bytes[_index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_protectDelay * 100).ToString());
                    }

                    break;
                case 0xD8://写入设置(5/15)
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
                case 0xD9://读取设置(5/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // BmsCfgs[0] gets an enable byte, then charge current and peak current as
                        // unsigned 16-bit values passed on unscaled, then a delay byte multiplied
                        // by 100. So 0x00, 0x64 gives 100, and a delay byte of 5 gives 500.
                        BmsInstance.BmsCfgs[0].IsEnable = _bytes[_index++] != 0;
                        var chg_current = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(chg_current);

                        var chg_preakCurrent = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(chg_preakCurrent);

                        var chg_delay = _bytes[_index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(chg_delay * 100);
                    }

                    break;
                case 0xDA://写入设置(6/15)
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
                case 0xDB://读取设置(6/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Discharge values are read as signed Int16 and stored as absolute values,
                        // so 0xFF, 0x38 (-200) and 0x00, 0xC8 (200) both become 200. They go into
                        // BmsCfgs[2], whose later slots are filled by 0xE3 and 0xE5.
                        BmsInstance.BmsCfgs[2].IsEnable = _bytes[_index++] != 0;
                        var _dsg_current = (Int16) ((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue((Math.Abs(_dsg_current)));

                        var _dsg_peakCurrent = (Int16) ((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue((Math.Abs(_dsg_peakCurrent)));

                        var _dsg_delay = _bytes[_index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_dsg_delay * 100);
                    }

                    break;
                case 0xDC://写入设置(9/15)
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
                case 0xDD://读取设置(9/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // One enable byte governs two rows: FormCfg2[0] takes it directly and
                        // FormCfg2[2] copies it. Six 16-bit values follow, three per row, each
                        // converted as raw / 10 rounded to two decimals minus 273 and shown with
                        // two decimals. So 3230 gives 50.00 and 2630 gives -10.00.
                        BmsInstance.FormCfg2[0].IsEnable = _bytes[_index++] != 0;
                        var _chg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(_chg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _chg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(_chg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _chg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(_chg_ProtectionRecovery / 10.0, 2) - 273)
                            .ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var _dsg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[2]
                            .SetWarnningValue((Math.Round(_dsg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _dsg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[2]
                            .SetProtectValue((Math.Round(_dsg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _dsg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[2]
                            .SetProtectionRecoveryValue((Math.Round(_dsg_ProtectionRecovery / 10.0, 2) - 273)
                                .ToString("F2"));
                    }

                    break;
                case 0xDE://写入设置(10/15)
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
                case 0xDF://读取设置(10/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Same layout as 0xDD: FormCfg2[1] takes the enable byte and first triple,
                        // and FormCfg2[3] copies that flag and takes the second triple.
                        BmsInstance.FormCfg2[1].IsEnable = _bytes[_index++] != 0;
                        var _chg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(_chg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _chg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(_chg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _chg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(_chg_ProtectionRecovery / 10.0, 2) - 273)
                            .ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var _dsg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[3]
                            .SetWarnningValue((Math.Round(_dsg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _dsg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[3]
                            .SetProtectValue((Math.Round(_dsg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _dsg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[3]
                            .SetProtectionRecoveryValue((Math.Round(_dsg_ProtectionRecovery / 10.0, 2) - 273)
                                .ToString("F2"));
                    }

                    break;
                case 0xE2://写入设置(7/15)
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
                case 0xE3://读取设置(7/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // There is no enable byte here. The payload starts with a signed 16-bit
                        // value, stored as its absolute value in BmsCfgs[2].Configs[3]. A delay
                        // byte follows, scaled by 25 instead of 100, so 4 becomes 100.
                        var _dsg_pwm = (Int16) ((_bytes[_index++] << 8) + _bytes[_index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(_dsg_pwm));

                        var _dsg_delay = _bytes[_index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_dsg_delay * 25);
                    }

                    break;
                case 0xE4://写入设置(11/15)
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
                case 0xE5://读取设置(11/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // Only the first byte is used. It is scaled by 25 into
                        // BmsCfgs[2].Configs[5], so 8 gives 200.
                        var _release_time = _bytes[_index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_release_time * 25);
                    }

                    break;
                case 0xA8://写入设置(13/15)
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
                case 0xA0://读取设置(13/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // The first 16-bit value is divided by 1000 before storing, so 2800 gives
                        // 2.8, while the second is stored raw. Both go to BmsCfgs[3] slots 2 and
                        // 3; slots 0 and 1 of the same group come from 0xB6.
                        var SOC_UNDER_VOL_SOC_PROTECT = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(SOC_UNDER_VOL_SOC_PROTECT / 1000.0);

                        var SOC_UNDER_VOL_SOC_RELASE = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(SOC_UNDER_VOL_SOC_RELASE);
                    }

                    break;
                case 0xB5://写入设置(12/15)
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
                case 0xB6://读取设置(12/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // BmsCfgs[3] slots 0 and 1: the first 16-bit value is divided by 1000, and
                        // the second is stored as read.
                        var SOC_UNDER_VOL_PROTECT = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(SOC_UNDER_VOL_PROTECT / 1000.0);

                        var SOC_UNDER_VOL_DELAY = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(SOC_UNDER_VOL_DELAY);
                    }

                    break;
                case 0xAE://写入设置(8/15)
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
                case 0xAF://读取设置(8/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // BmsCfgs[1]: the first 16-bit value is divided by 1000, the second 16-bit
                        // value is stored raw, and a trailing single byte fills slot 2, so the
                        // payload needs five bytes.
                        var SOC_CHG_STOP_PROTECT = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(SOC_CHG_STOP_PROTECT / 1000.0);
                        var SOC_CHG_STOP_DELAY = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(SOC_CHG_STOP_DELAY);
                        var SOC_CHG_STOP_RELEASE = _bytes[_index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(SOC_CHG_STOP_RELEASE);
                    }

                    break;
                case 0xE0://写入设置(14/15)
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
                case 0xE1://读取设置(14/15)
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
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // Only one triple follows the enable byte. It goes to FormCfg2[4] with the
                        // same temperature conversion as 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = _bytes[_index++] != 0;
                        var _chg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(_chg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _chg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(_chg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _chg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(_chg_ProtectionRecovery / 10.0, 2) - 273)
                            .ToString("F2"));
                    }

                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Unlike the numbered write replies, ShowExecuting is cleared here
                        // directly, on every reply, not just inside the failure task. ReadStatu is
                        // also emptied instead of getting a step label.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // After the same ShowExecuting and ReadStatu handling as 0xE6, the payload
                        // uses the 0xDD layout with the slot order reversed. FormCfg2[6] takes the
                        // enable byte and the first triple, and FormCfg2[5] copies the flag and
                        // takes the second.
                        BmsInstance.FormCfg2[6].IsEnable = _bytes[_index++] != 0;
                        var _chg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(_chg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _chg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(_chg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _chg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(_chg_ProtectionRecovery / 10.0, 2) - 273)
                            .ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var _dsg_Warnning = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[5]
                            .SetWarnningValue((Math.Round(_dsg_Warnning / 10.0, 2) - 273).ToString("F2"));
                        var _dsg_Protection = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[5]
                            .SetProtectValue((Math.Round(_dsg_Protection / 10.0, 2) - 273).ToString("F2"));
                        var _dsg_ProtectionRecovery = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.FormCfg2[5]
                            .SetProtectionRecoveryValue((Math.Round(_dsg_ProtectionRecovery / 10.0, 2) - 273)
                                .ToString("F2"));
                    }

                    break;
                case 0xA6://阅读C4设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        var _index = 0;

                        // SystemCfgs[5] values are assigned through a SetValue property, not a
                        // call. Each raw 16-bit value is multiplied by 10, so 0x01, 0x5E (350)
                        // becomes 3500. The success flag follows without any num check.
                        var taskMaxVol = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = taskMaxVol * 10;
                        var taskMinVol = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = taskMinVol * 10;
                        var taskFinishedVol = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = taskFinishedVol * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xED://阅读C1设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // SystemCfgs[3].Configs[0] takes the first 16-bit value unscaled, and any
                        // further bytes are ignored.
                        var balanceVol = (_bytes[_index++] << 8) + _bytes[_index++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = balanceVol;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xEB://读取所有设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _bytes = _rpack.Bytes;
                        var _index = 0;
                        // Only a payload of exactly three bytes is decoded, holding the CAN code,
                        // the RS485 code and the mode. Any other length sets all three settings to
                        // -1.
                        if (_bytes.Length == 3)
                        {
                            byte CAN_code = _bytes[_index++];
                            byte _communicate_code = _bytes[_index++];
                            BmsInstance.ProtocolSetting.Mode = _bytes[_index++];

                            // Codes are mapped to list positions by scanning the whole table. With
                            // duplicate codes the last matching position wins, and a code with no
                            // match leaves the previous selection unchanged. Mode is stored as the
                            // raw byte.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == CAN_code)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == _communicate_code)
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
                        // Success is shown only when num is 0, the payload is longer than 25
                        // bytes, it starts with 0xE5, and its first 25 bytes equal the fixed
                        // table. A long enough payload that starts with 0xE5 but differs shows the
                        // error flag. Every other case does nothing beyond RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            var _bytes = _rpack.Bytes;
                            if (_bytes.Length > 25 && _bytes[0] == 0xe5)
                            {
                                var _strings = new byte[]
                                {
                                    0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99,
                                    0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a
                                };
                                // SequenceEqual compares the 25 leading bytes position by position
                                // against the fixed table, which also begins with 0xE5.
                                if (_bytes.Take(25).SequenceEqual(_strings))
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

                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other command is treated as a bare acknowledgement. num 0 shows
                        // ShowSuccess for one second, any other value shows ShowErr for two
                        // seconds, and RestoreStatus runs in both cases.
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

            #endregion Analyse Analyse
        }

        #endregion method
    }
}
