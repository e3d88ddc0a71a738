/*
 * Turns each decoded reply frame from the battery management unit into updates of the shared
 * BmsInstance model, the status flags and the TaskManager counters. The single override,
 * AnalyseData, switches on the reply's command code. Live telemetry arrives as 0x42 (analog values
 * plus the cell and temperature lists) and as 0x44 (alarm and state bits). Because 0x44 writes
 * into the lists that 0x42 built, a 0x42 frame must be handled first for per-cell and per-sensor
 * alarms to be applied. Setting read and write replies fill FormCfg1, FormCfg2, BmsCfgs and
 * SystemCfgs and drive a numbered progress text, while version, info, record, clock and
 * protocol-list replies fill their own properties. Collection changes go through the UI
 * dispatcher, and success or error indicators are timed on background tasks.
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

namespace LorlaTec.Protocols._485Protocol
{
    public partial class HS004_OT008_YN_UART_V10 : RS485Protocal
    {
        /// <summary>
        /// Dispatches one reply on _rpack.cmd. Every branch ignores a reply whose Bytes is null.
        /// Most branches that accept a payload call GlobalMaster.RestoreStatus and copy decoded
        /// values into BmsInstance. Telemetry failures increment TaskManager.errIndex, while
        /// settings and command replies instead flash ShowErr when _rpack.num is nonzero.
        /// Multi-byte fields are read high byte first throughout; the shift in (b[i++] &lt;&lt; 8)
        /// + b[i++] is evaluated before the addition's right operand, so the first byte read is the
        /// high byte.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0:
                {
                    // Replies shorter than 20 bytes are dropped without touching any state. A
                    // longer reply is decoded in full, not only its first 20 bytes. Every NUL and
                    // every space is removed, including any that sit inside the text.
                    if (_rpack.Bytes!=null && _rpack.Bytes.Length>=20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0","").Replace(" ","");
                    }
                    break;
                }
                case 0x90:
                {
                    if (_rpack.Bytes!=null)
                    {
                        // Only the first payload byte is used, as the argument to InitPACKS. The
                        // bookkeeping that follows indexes the communication array with
                        // SerialConnectViewModel.SelectPack as stored, without the minus one used
                        // for the BmsInstance arrays, and raises Analysed so the task loop sees a
                        // handled reply.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                }
                case 0x42:
                {
                    if (_rpack.Bytes!=null)
                    {
                        // PACKAnalog parses the payload using the reply address and InfoLen. Only
                        // packs[0] is read below. A missing first pack falls through to the else
                        // branch, which logs the frame and counts it as an error.
                        PACKAnalog _ch = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (_ch!=null && _ch.packs[0]!=null)
                        {
                            double SumBattery = 0;
                
                            // The address is recorded before the plausibility check, so it changes
                            // even when this frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // Sums the raw cell voltages. The total is compared with the reported
                            // pack voltage, in the same raw units, before anything is stored.
                            foreach (var item in _ch.packs[0].SingleBatteryVoltages)
                            {
                                SumBattery += item;
                            }

                            // Plausibility gate: the cell sum must lie within 80% to 120% of
                            // PackAllVoltage. For example, PackAllVoltage 52000 accepts sums from
                            // 41600 to 62400, and a sum of 40000 is rejected. On rejection the
                            // frame is logged when SysConfig.Log is on and errIndex is
                            // incremented. The early return leaves every MonitoringData field as
                            // it was and skips RestoreStatus.
                            if(SumBattery < _ch.packs[0].PackAllVoltage * 0.8 || SumBattery > _ch.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // All writes target MonitoringData[SelectPack - 1] because SelectPack
                            // is 1-based, so it must be at least 1 here. Pack voltage is divided
                            // by 1000, so a raw value of 52340 is stored as 52.34.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _ch.packs[0].PackAllVoltage / 1000d;

                            // Current is divided by 100 and keeps its sign, so a raw value of
                            // -1250 becomes -12.5. The 0x44 branch later derives the charge and
                            // discharge flags from this stored sign.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                _ch.packs[0].PackCurrent / 100d;
                
                            // SOH, SOC, cycle count and both capacities are copied unscaled. Only
                            // the voltages (divided by 1000) and the currents (divided by 100) are
                            // converted.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _ch.packs[0].SOH;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _ch.packs[0].SOC;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _ch.packs[0].Cycles;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _ch.packs[0].PackRemainingCapacity;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _ch.packs[0].PackFullyCapacity;
                
                            // The independent voltage and current use the same scales as the pack
                            // values: divided by 1000 and by 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _ch.packs[0].IndependentVoltage / 1000d;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _ch.packs[0].IndependentCurrent / 100d;
                            //解析单体电压
                            if (_ch.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt through CheckBeginInvokeOnUI. This runs
                                // the lambda at once when already on the UI thread and queues it
                                // otherwise. When the lambda is queued, the Max/Min lines below
                                // may run before the rebuild. They read _ch directly, not the
                                // collection, so their result does not depend on that order.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and IsBalanced are only ever set by the 0x44 branch.
                                    // The old values are therefore snapshotted and carried into
                                    // the new items, so a 0x42 frame does not reset them to
                                    // defaults before the next 0x44 arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var oldalarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        var oldbalanced = new ObservableCollection<bool>();
                                        foreach (var vol in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldalarm.Add(vol.Alarm);
                                            oldbalanced.Add(vol.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // The old flags are reused only when the new count does
                                        // not exceed the old one, and this is all or nothing. With
                                        // 16 old cells and 16 new, all flags carry over. With 16
                                        // old and 20 new, all twenty cells get Normal and false,
                                        // not just the four added ones. Cells are numbered j + 1.
                                        for (int j = 0; j < _ch.packs[0].BatteryNum; j++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(j + 1, _ch.packs[0].SingleBatteryVoltages[j]
                                                                           , _ch.packs[0].BatteryNum <= oldalarm.Count ? oldalarm[j] : PACKData.AlarmEnum.Normal
                                                                           , _ch.packs[0].BatteryNum <= oldbalanced.Count ? oldbalanced[j] : false
                                                                           , false));
                                        }
                                    }
                                    else
                                    {
                                        // This is the first fill, when the list is empty, so there
                                        // are no flags to keep. The two-argument constructor
                                        // supplies its own defaults for alarm and balancing.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < _ch.packs[0].BatteryNum; j++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(j + 1, _ch.packs[0].SingleBatteryVoltages[j]));
                                        }
                                    }
                                });

                                //计算最大最小数据
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    _ch.packs[0].SingleBatteryVoltages.Max();

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    _ch.packs[0].SingleBatteryVoltages.Min();

                                // Array.IndexOf returns the first match, so on a tie the lowest
                                // cell number is reported, and the + 1 makes it 1-based. Example:
                                // raw cells [3300, 3350, 3350, 3280] give a max of 3350 at cell 2
                                // and a min of 3280 at cell 4.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(_ch.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(_ch.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                // The difference stays in raw cell units, without the
                                // divide-by-1000 applied to pack voltage. With the example above
                                // it is 3350 − 3280 = 70.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt only when the frame reports at least one
                            // sensor. With zero sensors the previous list stays as it was.
                            if (_ch.packs[0].TemperatureNum > 0)
                            {
                                // Same UI-thread rebuild as for the cells. Only the alarm flags
                                // are carried over, because temperature items have no balancing
                                // state.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var oldalarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var vol in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldalarm.Add(vol.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Sensor layout for TemperatureNum N: entries 0..N−3 are
                                        // numbered sensors, entry N−2 gets the MOS label, and
                                        // entry N−1 gets the ENV label. With N = 6 that gives
                                        // sensors 1–4, then MOS, then ENV. With N = 1 only ENV is
                                        // produced, and with N = 2 only MOS and ENV.
                                        for (int j = 0; j < _ch.packs[0].TemperatureNum; j++)
                                        {
                                            // Each value is (raw − 2730) × 0.1, rounded to one
                                            // decimal, so raw 2980 becomes 25.0 and raw 2700
                                            // becomes −3.0. Unlike the cell list, old alarms are
                                            // reused per index: with 4 old entries and 6 new, the
                                            // first four keep their alarm and the last two start
                                            // at Normal.
                                            if (j < _ch.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(),
                                                        Math.Round((_ch.packs[0].Temperatures[j] - 2730) * 0.1, 1)
                                                        , j < oldalarm.Count() ? oldalarm[j] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (j == _ch.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((_ch.packs[0].Temperatures[j] - 2730) * 0.1, 1)
                                                        , j < oldalarm.Count() ? oldalarm[j] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (j == _ch.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((_ch.packs[0].Temperatures[j] - 2730) * 0.1, 1)
                                                        , j < oldalarm.Count() ? oldalarm[j] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This is the first fill with no previous alarms. It uses
                                        // the same label layout and the same formula, and the
                                        // constructor default applies for the alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < _ch.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < _ch.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((_ch.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                            else if (j == _ch.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_ch.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                            else if (j == _ch.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_ch.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                                
                            }

                            // CurrentMonitoringData is set after every scalar field has been
                            // written. The list rebuilds queued above may still be pending on the
                            // UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // RestoreStatus runs only on this success path. Both rejection paths
                            // skip it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack. The frame is logged
                            // when logging is enabled and counted in errIndex, and nothing is
                            // stored.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                }
                case 0x44:
                {
                    if (_rpack.Bytes!=null)
                    {
                        try
                        {
                            // Decoding and all writes run inside try. Any exception, for example
                            // an index error from a short payload or mismatched lists, is logged
                            // and counted in errIndex instead of propagating.
                            PACKAlarms _pa = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_pa != null && _pa.packs[0] != null)
                            {
                                BmsInstance.VAlarm = _pa.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one flag per cell
                                // by BalancedStatus2Array. The bit order is decided inside that
                                // helper.
                                bool[] balancedStatus = BalancedStatus2Array(new byte[] { _pa.packs[0].EqualisationStates1, _pa.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when their count equals the current
                                // SingleBatteries count built by 0x42. Before the first 0x42, or
                                // after a cell-count change not yet rebuilt, this frame's cell
                                // alarms are skipped. balancedStatus is indexed with the same k,
                                // so it needs at least that many entries.
                                if (_pa.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _pa.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int k = 0; k < _pa.packs[0].SingleBatteryAlarms.Length; k++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[k].Alarm = _pa.packs[0].SingleBatteryAlarms[k];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[k].IsBalanced = balancedStatus[k];
                                    }
                                }
                               
                                // Temperature alarms follow the same rule. Their length must equal
                                // Temperatures.Count, which includes the MOS and ENV entries at
                                // the end.
                                if (_pa.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _pa.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < _pa.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _pa.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Each state is a single bit test. In ProtectStates2, bit 0x80
                                // gives FullyCharge. In InstructionsStates: 0x02 is the charge
                                // MOS, 0x04 the discharge MOS, 0x80 the heater, 0x20 ACin and 0x01
                                // Limit. Example: InstructionsStates 0x26 gives charge MOS,
                                // discharge MOS and ACin on, with heater and Limit off.
                                BmsInstance.PackStates.FullyCharge = (_pa.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((_pa.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((_pa.packs[0].InstructionsStates & 0x04) == 0x04);

                                BmsInstance.PackStates.UpdateHeaterEnable((_pa.packs[0].InstructionsStates & 0x80) == 0x80);

                                // ControlStates bits: 0x40 is system lock and 0x01 is beep. Bits
                                // 0x20 and 0x10 are inverted, so a set bit turns LED alarm or
                                // limit enable off. Example: ControlStates 0x30 leaves both of
                                // those disabled.
                                BmsInstance.PackStates.UpdateSystemLockEnable((_pa.packs[0].ControlStates & 0x40) == 0x40);

                                BmsInstance.PackStates.ACin = (_pa.packs[0].InstructionsStates & 0x20) == 0x20;

                                BmsInstance.PackStates.Limit = (_pa.packs[0].InstructionsStates & 0x01) == 0x01;

                                // These two flags come from the current stored by the most recent
                                // 0x42 frame, not from this reply. A current of exactly zero
                                // clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_pa.packs[0].ControlStates & 0x20) == 0x20));

                                BmsInstance.PackStates.UpdateLimitEnable(!((_pa.packs[0].ControlStates & 0x10) == 0x10));

                                BmsInstance.PackStates.UpdateBeepAlarmEnable((_pa.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are built from the status
                                // bytes and stored per pack at SelectPack − 1. They are then
                                // mirrored into the Current* properties.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_pa.packs[0].ErrStates, _pa.packs[0].ErrStates2);

                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_pa.packs[0].ProtectStates1
                                    , _pa.packs[0].ProtectStates2, _pa.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_pa.packs[0].AlarmStates1, _pa.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus is a one-shot flag. The first successful 0x44
                                // after it is raised seeds system config "0x99_0809" from the
                                // inverted ControlStates bit 0x08, and the flag is then cleared,
                                // so later frames leave that setting untouched.
                                if (DefaultStatus)
                                {
                                    //声音指示：开始配正常 没有的默认正常
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_pa.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // Success bookkeeping for the pack chosen in
                                // SerialConnectViewModel: its communication and TimeOutTimes
                                // counters are reset to zero and Analysed is raised. This happens
                                // only when packs[0] decoded and no exception occurred.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // A missing first pack leaves all alarm and state values as they
                                // were and only counts the error.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                        
                    }
                    break;
                }
                case 0xC1:
                {
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Takes at most the first 20 bytes; a shorter payload is used whole. NUL
                        // and space characters are then stripped before the text is stored as the
                        // software version.
                        string sf_ver = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sf_ver;
                    }
                    break;
                }
                case 0xC6:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // the software version. A 30-byte payload splits as bytes 0–19 and 20–29.
                        // A 10-byte payload gives an empty software version. Under 10 bytes
                        // nothing is stored, although RestoreStatus has already run.
                        int devlen = _rpack.Bytes.Length - 10;
                        if (devlen >= 0)
                        {
                            string sf_ver = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, devlen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = sf_ver;
                            string hw_ver = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, devlen, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hw_ver;
                        }
                    }
                    break;
                }
                case 0xC2:
                {
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The usable length is half of InfoLen, capped at the payload length. The
                        // first 20 bytes become BMSInfo and the rest PACKInfo. Example: InfoLen 80
                        // with 50 bytes gives a length of 40, so bytes 0–19 go to BMS, bytes 20–39
                        // to PACK, and bytes 40–49 are ignored.
                        var len = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        var hasOther = false;
                        var otherLen = Math.Max(len - 20, 0);
                        var otherArr = new byte[otherLen];
                        var bmsInfo = string.Empty;
                        var packInfo = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding yields one character per byte, with bytes above
                                // 0x7F becoming '?', so character i lines up with byte i and
                                // Substring(i, 1) picks that byte's character.
                                string bms = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += bms;
                            }
                            else
                            {
                                hasOther = true;
                                if (i - 20 < otherLen)
                                {
                                    string pack = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += pack;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when the reply extends past 20 bytes. A 20-byte
                        // reply leaves any earlier PACKInfo in place, while BMSInfo is always
                        // replaced.
                        if (hasOther)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                }
                case 0xA1:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records. Clearing
                        // IsReadBoardRecords stops the record reading.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                // Record layout: six time bytes; a cell count followed by two
                                // bytes per cell; a sensor count followed by two bytes per sensor;
                                // then current, total voltage, remaining and full capacity at two
                                // bytes each; then five status bytes and an optional sixth. A
                                // 16-cell, 4-sensor record therefore needs 6+1+32+1+8+8+5 = 61
                                // bytes. Anything shorter throws and is caught below.
                                byte[] b = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                data.PackNo = BmsInstance.SelectPack;
                                int iindex = 0;
                                data.DataTime = string.Empty;
                                // The year byte is offset by 2000. The other parts are written
                                // without zero padding, so single-digit months, hours or minutes
                                // stay one digit, unlike the padded clock text in the 0xB1 branch.
                                data.DataTime += (b[iindex++] + 2000).ToString();
                                data.DataTime += "-";
                                data.DataTime += b[iindex++].ToString();
                                data.DataTime += "-";
                                data.DataTime += b[iindex++].ToString();
                                data.DataTime += " ";
                                data.DataTime += b[iindex++].ToString();
                                data.DataTime += ":";
                                data.DataTime += b[iindex++].ToString();
                                data.DataTime += ":";
                                data.DataTime += b[iindex++].ToString();
                                // Index is a 1-based row number taken from how many records
                                // BoardData already holds.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                int voltagecount = b[iindex++];
                                for (int i = 0; i < voltagecount; i++)
                                {
                                    // Cell voltages stay in raw units. Bytes 0x0C 0xE4 give 3300.
                                    data.SingleBMSVoltages.Add((UInt16)((b[iindex++] << 8) + b[iindex++]));
                                }
                                int tempcount = b[iindex++];
                                for (int i = 0; i < tempcount; i++)
                                {
                                    // Temperatures use (raw − 2730) / 10, so raw 2990 becomes 26.0
                                    // and raw 2680 becomes −5.0.
                                    double temp = ((UInt16)((b[iindex++] << 8) + b[iindex++]) - 2730) / 10.0;
                                    data.Temperatures.Add(temp);
                                }
                                // The Int16 cast makes current signed before dividing by 100.
                                // Bytes 0xFF 0x9C give −100, which becomes −1.00.
                                data.Current = ((Int16)((b[iindex++] << 8) + b[iindex++])) / 100.0;
                                data.TotalVoltage = ((UInt16)((b[iindex++] << 8) + b[iindex++])) / 1000.0;
                                // Both capacities are multiplied by 10. A raw 4500 is stored as
                                // 45000.
                                data.RemainingCapacity = ((UInt16)((b[iindex++] << 8) + b[iindex++])) * 10;
                                data.FullCapacity = ((UInt16)((b[iindex++] << 8) + b[iindex++])) * 10;
                                // SOC is remaining / full × 100, rounded to a whole number and
                                // clamped to 0..100. Example: 45000 remaining and 100000 full give
                                // 45.
                                double amount = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                                if (amount > 100)
                                {
                                    amount = 100;
                                }
                                if (amount < 0)
                                {
                                    amount = 0;
                                }
                                data.SOC = amount;
                                // The five status bytes are read in the order protect, protect2,
                                // err, warn, chk. err goes to the fault text with a zero second
                                // byte, warn and chk to the warning text, and protect and protect2
                                // together with the optional trailing byte to the protection text.
                                byte protect = b[iindex++];
                                byte protect2 = b[iindex++];
                                byte err = b[iindex++];
                                byte warn = b[iindex++];
                                byte chk = b[iindex++];
                                byte cmd = 0;
                                // The trailing byte is read only if at least one byte remains.
                                // Otherwise cmd stays 0 for the protection text.
                                if (b.Count() >= iindex + 1)
                                {
                                    cmd = b[iindex++];
                                }
                                //计算最高最低电压
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                // Max and Min throw on an empty list, so a record with zero cells
                                // ends in the catch block and stops the record reading.
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(err, 0);
                                data.ProtectMsg = GetProtectStr(protect, protect2, cmd);
                                data.WarnningMsg = GetAlarmStr(warn, chk);
                                // While isGenedSaveRecordsCloumn is false, a "GenBoardColumn"
                                // message carrying the cell and sensor counts of this record is
                                // sent before the row is queued. This branch does not set the flag
                                // itself.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is added on the UI thread, and "ScrollLast1" is sent
                                // after the add, from the same dispatched block.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(data);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    }
                                );
                            }
                            catch (Exception)
                            {
                                // Any decoding failure, such as a record shorter than its counts
                                // promise, ends the record reading instead of skipping to the next
                                // record.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        BootStrapper.Resolve<TaskManager>();
                        // A reply without a payload also ends the record reading.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                }
                case 0xB1:
                {
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        var b = _rpack.Bytes;
                        string Timestr = string.Empty;
                        // The clock reply needs at least six bytes: the year offset by 2000, then
                        // month, day, hour, minute and second. Each part after the year is
                        // zero-padded to two digits with "D2".
                        Timestr += (b[0] + 2000).ToString();
                        Timestr += "-";
                        Timestr += b[1].ToString("D2");
                        Timestr += "-";
                        Timestr += b[2].ToString("D2");
                        Timestr += " ";
                        Timestr += b[3].ToString("D2");
                        Timestr += ":";
                        Timestr += b[4].ToString("D2");
                        Timestr += ":";
                        Timestr += b[5].ToString("D2");
                        BmsInstance.BMSTime = Timestr;
                        // ShowSuccess stays on for about one second. The Sleep blocks a
                        // thread-pool worker, not the thread that called AnalyseData.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                }
                case 0xD0:
                {//写串口设置
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Write acknowledgement pattern, repeated in every settings case: a
                        // nonzero num clears ShowExecuting and shows ShowErr for about two
                        // seconds. The progress text is set in both outcomes. Steps by command
                        // pair are: D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7,
                        // AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14.
                        // E6/E7 clear the text instead.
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
                        // Only the progress text changes. A write acknowledgement carries no
                        // values to store.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                }
                case 0xD1:
                {//读串口设置
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Read replies apply the same error flash. Decoding below still proceeds
                        // regardless of num.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Layout for FormCfg1 reads: one enable byte (nonzero means on), three
                        // two-byte values divided by 1000 and shown with three decimals, and one
                        // delay byte multiplied by 100. That needs 8 bytes. Example: 0x0E 0x10
                        // gives "3.600", and a delay byte of 20 gives "2000".
                        BmsInstance.FormCfg1[0].IsEnable = b[iindex++] == 0 ? false : true;
                        UInt16 data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        var len2 = b[iindex++];
                        // Delay is the raw byte times 100, so it ranges from 0 to 25500.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((len2 * 100).ToString());
                    }

                    break;
                }
                case 0xD2:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                }
                case 0xD3:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Same 8-byte layout as the 0xD1 reply, stored in FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = b[iindex++] == 0 ? false : true;
                        UInt16 data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        var len2 = b[iindex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((len2 * 100).ToString());
                    }
                    break;
                }
                case 0xD4:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }

                    break;
                }
                case 0xD5:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Same layout, stored in FormCfg1[2], although this exchange is shown as
                        // step 4 of 15.
                        BmsInstance.FormCfg1[2].IsEnable = b[iindex++] == 0 ? false : true;
                        UInt16 data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        var len2 = b[iindex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((len2 * 100).ToString());
                    }
                    break;
                }
                case 0xD6:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                }
                case 0xD7:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Same layout, stored in FormCfg1[3], shown as step 3 of 15.
                        BmsInstance.FormCfg1[3].IsEnable = b[iindex++] == 0 ? false : true;
                        UInt16 data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(data / 1000.0, 3).ToString("F3"));
                        var len2 = b[iindex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((len2 * 100).ToString());
                    }
                    break;
                }
                case 0xD8:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                }
                case 0xD9:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // BmsCfgs[0] reads: an enable byte, then two two-byte values passed to
                        // SetValue unscaled, then a delay byte multiplied by 100. That needs 7
                        // bytes.
                        BmsInstance.BmsCfgs[0].IsEnable = b[iindex++] == 0 ? false : true;
                        UInt16 data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(data);
                        data = (UInt16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(data);
                        var len2 = b[iindex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(len2 * 100);
                    }
                    break;
                }
                case 0xDA:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                }
                case 0xDB:
                {////读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = b[iindex++] == 0 ? false : true;
                        // Values are read as signed Int16 and stored as absolute values, so the
                        // sign is dropped. Bytes 0xFF 0x38 give −200, stored as 200. This fills
                        // configs 0–2 of BmsCfgs[2]; configs 3–5 come from the 0xE3 and 0xE5
                        // replies.
                        Int16 data = (Int16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(data));
                        data = (Int16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(data));
                        var len2 = b[iindex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(len2 * 100);
                    }
                    break;
                }
                //环境保护
                case 0xDC:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                }
                case 0xDD:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // One enable byte governs two entries, FormCfg2[0] and FormCfg2[2]. Six
                        // two-byte values follow, three for each entry, for 13 bytes in all. Each
                        // value is divided by 10, rounded and reduced by 273, then shown with two
                        // decimals: 3230 becomes "50.00" and 2630 becomes "-10.00".
                        BmsInstance.FormCfg2[0].IsEnable = b[iindex++] == 0 ? false : true;
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));

                        // The second entry has no enable byte of its own and mirrors the first
                        // one.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                }
                case 0xDE:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                }
                case 0xDF:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Same 13-byte paired layout as the 0xDD reply, for FormCfg2[1] and
                        // FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = b[iindex++] == 0 ? false : true;
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                }

                case 0xE2:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                }
                case 0xE3:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // No enable byte here. A signed value is stored as its absolute value in
                        // Configs[3], and the delay byte is multiplied by 25 into Configs[4], so
                        // 40 becomes 1000.
                        Int16 data = (Int16)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(data));
                        var len2 = b[iindex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(len2 * 25);
                    }
                    break;
                }

                case 0xE4:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                }
                case 0xE5:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // The payload is a single byte, multiplied by 25 into Configs[5]. The
                        // index is not advanced because nothing follows it.
                        var len2 = b[iindex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(len2 * 25);
                    }
                    break;
                }


                case 0xA8:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                }
                case 0xA0:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Four bytes for BmsCfgs[3]: the first value is divided by 1000 into
                        // Configs[2], the second is raw into Configs[3]. Bytes 0x0D 0x48 give
                        // 3400, stored as 3.4.
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(data / 1000.0);
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(data);
                    }

                    break;
                }
                case 0xB5:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                }
                case 0xB6:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Same two-value layout as the 0xA0 reply, but written to Configs[0] and
                        // Configs[1] of BmsCfgs[3].
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(data / 1000.0);
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(data);
                    }
                    break;
                }

                case 0xAE:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                }
                case 0xAF:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // BmsCfgs[1]: a value divided by 1000, a raw value, then a third byte
                        // passed unscaled. This differs from the ×100 delay bytes of the other
                        // read replies.
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(data / 1000.0);
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(data);
                        var len2 = b[iindex++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(len2);
                    }
                    break;
                }
                case 0xE0:
                {//写串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;
                }
                case 0xE1:
                {//读串口设置
                    if (_rpack.Bytes!=null)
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // FormCfg2[4] has no paired entry, so the reply is 7 bytes: an enable byte
                        // and three temperature values scaled as in the 0xDD reply.
                        BmsInstance.FormCfg2[4].IsEnable = b[iindex++] == 0 ? false : true;
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                    }

                    break;
                }
                case 0xE6:
                {//写串口设置
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last write of the sequence. ShowExecuting is cleared
                        // immediately on this thread whatever num is, and ReadStatu is emptied to
                        // end the progress text.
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

                        BmsInstance.ReadStatu = "";
                    }
                    break;
                }
                
                case 0xE7:
                {//读串口设置
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last read of the sequence, so the executing indicator is
                        // cleared here before the error check rather than inside the error task.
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

                        BmsInstance.ReadStatu = "";

                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // Paired layout read in the order FormCfg2[6] first and then FormCfg2[5],
                        // with [5] copying [6]'s enable flag. It needs 13 bytes.
                        BmsInstance.FormCfg2[6].IsEnable = b[iindex++] == 0 ? false : true;
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                        data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(data / 10.0, 2) - 273.0).ToString("F2"));
                    }

                    break;
                }

                case 0xA6:
                {
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        int data = (b[iindex++] << 8) + b[iindex++];
                        // Three two-byte values are each multiplied by 10 and assigned to the
                        // SetValue property. Bytes 0x01 0xF4 give 500, stored as 5000. The success
                        // flash follows without any check of num.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = data * 10;
                        data = (b[iindex++] << 8) + b[iindex++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = data * 10;
                        data = (b[iindex++] << 8) + b[iindex++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = data * 10;
                        //保存成功提示
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                }
                //------------ updateTime

                case 0xED:
                {//写串口设置
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] b = _rpack.Bytes;
                        int iindex = 0;
                        // A single raw two-byte value for SystemCfgs[3]. The success flash runs
                        // without checking num.
                        ushort data = (ushort)((b[iindex++] << 8) + b[iindex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = data;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                }
                //------------ command set
                case 0xEB:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] cmd = _rpack.Bytes;
                        var index = 0;
                        // Only an exact 3-byte payload is decoded, into the CAN protocol, RS-485
                        // protocol and mode. Any other length sets all three to −1.
                        if (cmd.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = cmd[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = cmd[index++];
                            BmsInstance.ProtocolSetting.Mode = cmd[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                }
                //COMMAND 0X60 CAN协议命令
                case 0x60:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] cmd = _rpack.Bytes;
                        var index = 0;
                        // Count-prefixed lists: a CAN count followed by that many serial bytes,
                        // then an RS-485 count followed by its serials. Example: [2, 5, 7, 1, 3]
                        // gives CAN serials 5 and 7 and RS-485 serial 3. Entries are appended, and
                        // this branch does not clear either list first.
                        var canNumber = cmd[index++];
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int i = 0; i < canNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(cmd[index++]));
                        }

                        //485协议数量
                        var y85Number = cmd[index++];
                        BmsInstance.RS485ProtocolNumber = y85Number;
                        for (int i = 0; i < y85Number; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(cmd[index++]));
                        }

                    }
                    break;
                }
                //Command 0x61
                case 0x61:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var cmd = _rpack.Bytes;
                        var index = 0;
                        //数目
                        var num = cmd[index++];
                        // PACKCOMMAND drives decoding. Element 0 equal to 0 selects the
                        // byte-by-byte ASCII path. Element 1 equal to 1 selects the RS-485 list,
                        // and anything else the CAN list. Element 2 is the expected entry count:
                        // if the reply's count differs, no names are stored, although
                        // RestoreStatus has already run.
                        bool isGb = _rpack.PACKCOMMAND[0] == 0;
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            var protoList = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num; i++)
                            {
                                // Each entry is one serial byte followed by a NUL-terminated name.
                                // The name loop also stops at the end of the payload, so the last
                                // name needs no terminator.
                                byte protocolNumber = cmd[index++];
                                String message = "";
                                
                                //读取设备名称 因为不知道设备名称的长度所以需要读取到\0时为止
                                if (isGb)
                                {
                                    while (index < cmd.Length)
                                    {
                                        string c = Encoding.ASCII.GetString(cmd, index++, 1);
                                        if (c == "\0")
                                        {
                                            break;
                                        }
                                        message = message + c;
                                    }
                                }
                                else
                                {
                                    var utfLst = new List<byte>();
                                    //读取设备名称 因为不知道设备名称的长度所以需要读取到\0时为止
                                    while (index < cmd.Length)
                                    {
                                        var bit = cmd[index++];
                                        if ( bit== 0)
                                        {
                                            break;
                                        }
                                        utfLst.Add(bit);
                                    }
                                    
                                    // The hex text starts with "E" exactly when the first name
                                    // byte is between 0xE0 and 0xEF, and such names are decoded as
                                    // UTF-8. Any other first byte, or an empty name, uses GB2312.
                                    // Example: a first byte of 0xE4 selects UTF-8, and 0xC4
                                    // selects GB2312.
                                    if (BitConverter.ToString(utfLst.ToArray()).Replace("-","").StartsWith("E"))
                                    {
                                        message = Encoding.UTF8.GetString(utfLst.ToArray());
                                    }
                                    else
                                    {
                                        message = Encoding.GetEncoding("GB2312").GetString(utfLst.ToArray());
                                    }
                                }
                                // Names are matched by ProtocolSerial. A serial not already in the
                                // list, for example before a 0x60 reply has filled it, has its
                                // name discarded.
                                var target = protoList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (target != null)
                                {
                                    target.ProtocolName = message;
                                }
                            }  
                            
                        }
                    }
                    break;
                }
                //Command 0x62
                case 0x62:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var cmd = _rpack.Bytes;
                        var index = 0;
                        // Two bytes: a CAN serial and an RS-485 serial. Each is turned into its
                        // position in the matching list. Example: CAN serials [5, 7] and a reply
                        // byte of 7 give CanProtocol 1. When a serial is not found, that setting
                        // keeps its previous value.
                        if (cmd.Length == 2)
                        {
                            var canProtocalNumber = cmd[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count; i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocalNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485ProtocalNumber = cmd[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485ProtocalNumber)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to −2 on both paths, unlike the 0xEB reply, which sets
                            // −1 when the length is wrong.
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
                }
                case 0xFF:
                {
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var data = _rpack.Bytes;
                            // Only a successful reply (num 0) longer than 25 bytes whose first
                            // byte is 0xE5 gets feedback. Its first 25 bytes are compared with the
                            // fixed table: a match flashes success for about one second, anything
                            // else flashes error for about two. Every other 0xFF reply shows
                            // nothing.
                            if (data.Length > 25)
                            {
                                if (data[0] == 0xE5)
                                {
                                    var tar = new byte[]
                                    {
                                        0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5,
                                        0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                    };
                                    var result = data.Take(25).SequenceEqual(tar);
                                    if (result)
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
                    }
                    break;
                }
                default:
                {
                    if (_rpack.Bytes != null)
                    {
                        // Any command not listed above is treated as a plain acknowledgement. A
                        // nonzero num flashes ShowErr for about two seconds and zero flashes
                        // ShowSuccess for about one. RestoreStatus runs in both cases, and nothing
                        // else is stored.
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
}
