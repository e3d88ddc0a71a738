/*
 * Decodes one parsed reply frame from a battery management board and stores the results in the
 * shared BmsInstance state, choosing a branch by the frame's command byte. Analog (0x42) and alarm
 * (0x44) replies refresh the MonitoringData slot and status texts of the pack chosen by
 * SelectPack, and 0x44 relies on the cell and temperature rows that 0x42 built. Parameter-table
 * replies fill FormCfg1, FormCfg2, BmsCfgs and SystemCfgs rows, most of them also setting a
 * "(n/17)" progress text, while version, info, record, clock, protocol, wireless and MCU replies
 * set their own properties; 0x61 and 0x62 depend on the protocol lists filled by 0x60. Collections
 * shown in the UI are rebuilt through DispatcherHelper, and short thread-pool tasks raise
 * ShowSuccess, ShowErr or ShowUnSup for a moment. Multi-byte fields are big-endian and read with a
 * running index, so each branch depends on the exact field lengths the board sends.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PL_V11 : RS232Protocal
    {
        /// <summary>
        /// Called with one parsed reply. cmd picks the branch and num is the device result code;
        /// most write and read branches treat a non-zero num as failure. Bytes is the payload and
        /// adr the device address, and InfoLen is handed to the pack parsers and halved by the 0xC2
        /// branch. A null Bytes makes nearly every branch return at once without changing state.
        /// Only the 0x44 and 0xa1 branches catch exceptions; elsewhere an index past the end of a
        /// short payload throws out of this method, with the fields read before it already stored.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            var cmd = _rpack.cmd;
            // Case labels mix upper- and lower-case hex digits but are plain byte values compared
            // against cmd. A command without its own case reaches the default branch at the end,
            // which treats the reply as a bare acknowledgement.
            switch (cmd)
            {
                case 0x63: //切换MOSorHeater
                    {
                        // Only num 0x09 counts as a failed toggle; it shows an error notice on the
                        // UI thread, built from localized strings. Every other num, including
                        // values that other branches treat as errors, takes the success path.
                        // RestoreStatus runs in both cases.
                        if (_rpack.num == 0x09)
                        {
                            GlobalMaster.RestoreStatus();
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // ShowSuccess is raised on a thread-pool task, held for one second
                            // with Thread.Sleep and lowered again, so the indicator is brief and
                            // this parser does not block. Every success flash in this method
                            // follows this pattern, and the error and unsupported flashes do the
                            // same with a two-second hold.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0x00: //通讯协议
                    {
                        // Replies with no payload or fewer than 20 bytes are dropped silently:
                        // nothing is stored and RestoreStatus is not called, so the previous
                        // OldProtocol text remains.
                        if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                        {
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // stripped, including ones inside the text, so the bytes of "PL 11"
                            // followed by padding NULs become "PL11". Payloads longer than 20
                            // bytes are taken in full.
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90: //设置板子号
                    {
                        if (_rpack.Bytes == null) return;
                        // Only the first payload byte is used, passed to InitPACKS; an empty but
                        // non-null payload throws here. The three TaskManager updates that follow
                        // reset the communication and timeout counters of the pack selected in
                        // SerialConnectViewModel and set Analysed. RestoreStatus is not called in
                        // this branch.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42: //模拟量
                    {
                        if (_rpack.Bytes == null) return;
                        var packAnalog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // PACKAnalog decodes the frame for this address; a null result or a null
                        // first pack counts as a bad length. The failure is logged only when
                        // SysConfig.Log is true, but errIndex is incremented either way. Nothing
                        // else changes on this path: CurrentAdr, MonitoringData and the status are
                        // left alone.
                        if (packAnalog == null || packAnalog.packs[0] == null)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;

                        }
                        else
                        {
                            double sum = 0;
                            // CurrentAdr is set before the voltage check below, so it takes this
                            // frame's address even when the frame is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var v in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sum += v;
                            }

                            // Plausibility check in raw units, before any scaling: the sum of the
                            // cell voltages must lie within 80% to 120% of the reported pack
                            // voltage. Example: PackAllVoltage 52000 accepts sums from 41600 to
                            // 62400, and a sum of 40000 is rejected. A rejected frame bumps
                            // errIndex and returns, so none of the monitoring fields below are
                            // touched. With no cell voltages and a pack voltage of 0 the check
                            // passes.
                            if (sum < packAnalog.packs[0].PackAllVoltage * 0.8 || sum > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Scaling when copying into the selected pack's slot: voltages are
                            // divided by 1000 and currents by 100, e.g. PackAllVoltage 53240 →
                            // 53.24 and PackCurrent 1520 → 15.2. SOH, SOC, cycles and all
                            // capacities are copied unscaled. The slot index SelectPack - 1 means
                            // SelectPack is 1-based and must lie between 1 and the number of
                            // MonitoringData entries.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeElectronic = packAnalog.packs[0].TotalDSGEctronic;

                            // Cell rows and the max/min statistics are refreshed only when at
                            // least one cell is reported; a frame with BatteryNum 0 leaves the
                            // previous list and figures in place.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is shown in the UI, so it is rebuilt through
                                // CheckBeginInvokeOnUI, which may queue the lambda to run later on
                                // the UI thread; the lambda reads packAnalog and SelectPack at
                                // that later moment. Per-cell alarm and balance flags are written
                                // by the 0x44 branch, not by this frame, so the rebuild copies
                                // them from the old rows before clearing the list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> collection1 = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> collection2 = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            collection1.Add(item.Alarm);
                                            collection2.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Old flags are reused only when the old list holds at
                                        // least BatteryNum rows; otherwise every new row starts
                                        // with AlarmEnum.无 and false. Example: 16 old rows and 16
                                        // cells keep all flags by position, while 15 old rows and
                                        // 16 cells reset all of them until the next 0x44 reply.
                                        // SingleBatteryVoltages must have at least BatteryNum
                                        // entries.
                                        for (int index = 0; index < packAnalog.packs[0].BatteryNum; ++index)
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index], packAnalog.packs[0].BatteryNum <= collection1.Count ? collection1[index] : PACKData.AlarmEnum.无, packAnalog.packs[0].BatteryNum <= collection2.Count ? collection2[index] : false));
                                        // This return leaves only the UI-thread lambda, skipping
                                        // the first-fill code below; AnalyseData itself has
                                        // already moved on.
                                        return;
                                    }
                                    // First fill: with an empty list there are no flags to keep,
                                    // so rows are built from the voltages alone, numbered from 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int index = 0; index < packAnalog.packs[0].BatteryNum; ++index)
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(index + 1, packAnalog.packs[0].SingleBatteryVoltages[index]));
                                });
                                // The statistics are computed from the raw voltage array, not from
                                // the UI list, so they are set at once even if the rebuild above
                                // is still queued. Values stay in raw units, unlike AllVoltage.
                                // Array.IndexOf returns the first match, so on a tie the lowest
                                // cell number wins. Example: [3300, 3312, 3298] gives max 3312 at
                                // cell 2, min 3298 at cell 3 and a difference of 14.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature rows are rebuilt on the UI thread in the same way.
                            // Labels depend on position: the last reading is the environment
                            // sensor, the one before it the MOS sensor, and all earlier ones are
                            // numbered from 1. Example: TemperatureNum 6 gives four numbered rows,
                            // then MOS, then environment; a single reading becomes the environment
                            // row, and two readings are MOS then environment.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell list, old temperature alarms are reused
                                        // per index whenever the old list has that index, so if
                                        // the new frame reports more sensors the earlier rows keep
                                        // their alarms and the extra rows start at AlarmEnum.无.
                                        ObservableCollection<PACKData.AlarmEnum> collection = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            collection.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int index = 0; index < packAnalog.packs[0].TemperatureNum; ++index)
                                        {
                                            if (index < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw temperatures are tenths of a kelvin with 2730
                                                // as zero: (value - 2730) × 0.1, rounded to one
                                                // decimal. Example: 2980 → 25.0 and 2630 → -10.0.
                                                // The MOS and environment rows use the same
                                                // conversion.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(((ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")) + (index + 1).ToString()), Math.Round(((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1), 1), index < collection.Count<PACKData.AlarmEnum>() ? collection[index] : PACKData.AlarmEnum.无));
                                            }
                                            else if (index == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1), 1), index < collection.Count<PACKData.AlarmEnum>() ? collection[index] : PACKData.AlarmEnum.无));
                                            }
                                            else if (index == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1), 1), index < collection.Count<PACKData.AlarmEnum>() ? collection[index] : PACKData.AlarmEnum.无));
                                            }
                                        }
                                        // As in the cell rebuild, this return only ends the UI
                                        // lambda.
                                        return;
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int index = 0; index < packAnalog.packs[0].TemperatureNum; ++index)
                                    {
                                        if (index < packAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(((ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")) + (index + 1).ToString()), Math.Round(((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1), 1)));

                                        }
                                        else if (index == packAnalog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1), 1)));
                                        }
                                        else if (index == packAnalog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((packAnalog.packs[0].Temperatures[index] - 2730) * 0.1), 1)));
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected slot once the
                            // scalar fields are set; the two collection rebuilds may still be
                            // queued on the UI thread at this point. RestoreStatus runs only on
                            // this successful path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;

                case 0x44: //告警状态
                    {
                        if (_rpack.Bytes == null) return;
                        // The whole alarm branch runs inside try, so a malformed frame is logged
                        // and counted in errIndex instead of leaving the method. The null-result
                        // check below uses break, which leaves the switch without calling
                        // RestoreStatus.
                        try
                        {
                            var packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms == null || packAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            //更新电压报警
                            BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded into per-cell balance flags;
                            // the result is indexed by cell number below, so it must hold at least
                            // as many entries as SingleBatteryAlarms.
                            var balanceStatus = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                            // Cell alarms and balance flags are applied only when the alarm count
                            // equals the number of cell rows built by the last 0x42 reply, so a
                            // 0x44 reply that arrives before the first 0x42 (empty list) changes
                            // no cell rows. Example: 16 rows and 16 alarms update all rows; 16
                            // rows and 15 alarms update none.
                            if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceStatus[i];
                                }
                            }
                            // Temperature alarms map one-to-one onto the temperature rows,
                            // including the MOS and environment rows at the end, under the same
                            // equal-count rule.
                            if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            //更新状态字
                            BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // Status flags are single bits. FullyCharge above is ProtectStates2
                            // bit 7; here ProtectStates3 bits 0 and 1 give BT and WIFI, and
                            // InstructionsStates gives limit (bit 0), charge MOS (bit 1),
                            // discharge MOS (bit 2), ACin (bit 5) and heater (bit 7). Example:
                            // InstructionsStates 0x86 sets charge MOS, discharge MOS and heater
                            // and clears the rest.
                            BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 1;
                            BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 1;
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge direction come from SelectCurrent stored by the
                            // last accepted 0x42 reply, not from this frame: a positive current
                            // sets the charge flag, a negative one the discharge flag, and zero
                            // clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // ControlStates bits 5 and 4 are inverted enables: a set bit turns the
                            // LED alarm or the limit feature off. Bit 0 is a plain beep enable and
                            // bit 6 the system lock. Example: ControlStates 0x31 gives LED alarm
                            // off, limit off, beep on and lock off.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                            // Fault, protection and warning texts are stored per pack and then
                            // copied to the Current* properties for the selected pack. This live
                            // path passes both fault bytes, while the 0xa1 record path passes 0 as
                            // the second fault byte.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus makes this a one-time update: the first 0x44 reply
                            // that gets this far sets the "0x99_0809" system config entry from
                            // ControlStates bit 3, inverted (a clear bit gives true), and clears
                            // DefaultStatus so later replies leave that entry alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }

                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Any exception, including an index past the end of the alarm arrays,
                            // is logged when logging is enabled and counted in errIndex. Fields
                            // assigned before the exception keep their new values, and
                            // RestoreStatus is not called.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0xC1: //设备软件版本
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // The first 20 payload bytes are decoded as ASCII with NULs and spaces
                        // removed; bytes after 20 are ignored, and a payload shorter than 20 bytes
                        // makes GetString throw after RestoreStatus has already run.
                        var SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = SoftWareVersion;
                    }
                    break;

                case 0xC6: //PACE软件版本+硬件版本
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // The payload is split from the end: the last 10 bytes are the hardware
                        // version and everything before them the software version. Example: 32
                        // bytes give a 22-byte software part and bytes 22 to 31 as hardware. Fewer
                        // than 10 bytes make lenSoftV negative and GetString throws.
                        var lenSoftV = _rpack.Bytes.Length - 10;
                        var PACESoftVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, lenSoftV)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = PACESoftVersion;

                        var HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, lenSoftV, 10)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = HardwareVersion;
                    }
                    break;

                case 0xC2: //BMS信息(ID/制造商/团队/团队说明/日期方式/PACK ID)
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // countInfo is half of InfoLen and is the number of payload characters
                        // used: the first 20 go to the BMS info and any beyond that to the pack
                        // info. Example: InfoLen 64 gives 32 characters, 20 for BMSInfo and 12 for
                        // PACKInfo; InfoLen 40 gives exactly 20 and leaves PACKInfo unchanged.
                        var countInfo = _rpack.InfoLen / 2;

                        byte[] bmsData = new byte[20];
                        bool hasPackData = false;
                        int countPackData = countInfo - 20;
                        byte[] packData = new byte[Math.Max(countPackData, 0)];
                        string strBMSInfo = String.Empty;
                        string strPackInfo = String.Empty;
                        for (int i = 0; i < countInfo; i++)
                        {
                            if (i <= 19)
                            {
                                // Each pass decodes the whole payload again and takes one
                                // character at position i, so byte i maps to character i; a
                                // countInfo larger than the payload length makes Substring throw.
                                string addStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strBMSInfo += addStr;
                            }
                            else
                            {
                                hasPackData = true;
                                if (i - 20 < countPackData)
                                {
                                    string addStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strPackInfo += addStr;
                                }
                            }
                        }
                        strBMSInfo = strBMSInfo?.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the frame carried more than 20
                        // characters, so a shorter reply keeps the previous pack string, while
                        // BMSInfo is replaced on every pass through this branch. Both have NULs
                        // and spaces removed.
                        if (hasPackData)
                        {
                            strPackInfo = strPackInfo?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strPackInfo;
                        }
                        BmsInstance.BMSInfo = strBMSInfo;
                    }
                    break;

                case 0xa1: //读取电池事件
                    {
                        // A null payload clears IsReadBoardRecords and returns before
                        // RestoreStatus; an empty payload clears it too, but after RestoreStatus.
                        // Either way no record is added.
                        if (_rpack.Bytes == null)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Record layout, read big-endian with a running index: six time bytes,
                            // a cell count and two bytes per cell, a temperature count and two
                            // bytes per sensor, then current, total voltage, remaining capacity
                            // and full capacity at two bytes each, five status bytes and optional
                            // trailing bytes. A record with N cells and T sensors needs at least
                            // 21 + 2N + 2T bytes, so 16 cells and 4 sensors need 61.
                            var bytes = _rpack.Bytes;
                            SinglePackData packData = new SinglePackData();
                            packData.PackNo = 0x01;
                            var index = 0;
                            var dataTime = String.Empty;
                            // The year byte is added to 2000 and the other parts are printed
                            // without padding, so a month byte of 3 gives "3", unlike the
                            // two-digit fields of the 0xB1 clock reply.
                            dataTime += (bytes[index++] + 2000).ToString();
                            dataTime += "-";
                            dataTime += bytes[index++].ToString();
                            dataTime += "-";
                            dataTime += bytes[index++].ToString();
                            dataTime += " ";
                            dataTime += bytes[index++].ToString();
                            dataTime += ":";
                            dataTime += bytes[index++].ToString();
                            dataTime += ":";
                            dataTime += bytes[index++].ToString();
                            packData.DataTime = dataTime;
                            // Index numbers rows from 1 in arrival order, using the BoardData
                            // count at parse time; the add itself runs later on the UI thread.
                            packData.Index = BmsInstance.BoardData.Count() + 1;
                            //电池采集电压节数
                            var voltageNum = bytes[index++];
                            for (int i = 0; i < voltageNum; i++)
                            {
                                // Both index++ operands are evaluated left to right, so the high
                                // byte comes first. Example: 0x0C, 0xE4 → 3300. Cell voltages are
                                // kept raw, while the temperatures below are converted.
                                double singleVol = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                                packData.SingleBMSVoltages.Add(singleVol);
                            }
                            //电池采集温度节数
                            var tempNum = bytes[index++];
                            for (int i = 0; i < tempNum; i++)
                            {
                                // Same tenths-of-a-kelvin encoding as the live readings, divided
                                // by 10.0: 0x0B, 0xBA → 3002 → 27.2.
                                double singleTemp = ((UInt16)((bytes[index++] << 8) + bytes[index++]) - 2730) / 10.0;
                                packData.Temperatures.Add(singleTemp);
                            }
                            //电流值
                            packData.Current = ((Int16)((bytes[index++] << 8) + bytes[index++])) / 100.0;
                            //电池总电压
                            packData.TotalVoltage = ((UInt16)((bytes[index++] << 8) + bytes[index++])) / 1000.0;
                            //剩余容量
                            packData.RemainingCapacity = ((UInt16)((bytes[index++] << 8) + bytes[index++])) * 10;
                            //满充容量
                            packData.FullCapacity = ((UInt16)((bytes[index++] << 8) + bytes[index++])) * 10;
                            //SOC
                            double SOCValue = Math.Round((packData.RemainingCapacity / packData.FullCapacity) * 100, 0);
                            // SOC is not read from the record but derived from the two capacities
                            // (each stored ×10 above), rounded to a whole percent and clamped into
                            // 0 to 100.
                            if (SOCValue > 100) SOCValue = 100;
                            if (SOCValue < 0) SOCValue = 0;
                            packData.SOC = SOCValue;
                            //过放保护告警标志
                            byte ProtectStates1 = bytes[index++];
                            //过放保护恢复标志
                            byte ProtectStates2 = bytes[index++];
                            //错误告警标志
                            byte ErrStates1 = bytes[index++];
                            //告警标志
                            byte AlarmStates1 = bytes[index++];
                            // The five status bytes are required; a record that ends earlier
                            // throws here or before, and the catch below ends the read.
                            byte AlarmStates2 = bytes[index++];
                            //指令状态
                            byte InstructionStates1 = 0x00;
                            // The instruction byte is read only if present and otherwise defaults
                            // to 0. The two following bytes are skipped, and ProtectStates3 is
                            // likewise read only if present.
                            if (bytes.Count() >= (index + 1))
                            {
                                InstructionStates1 = bytes[index++];
                            }
                            // The two bytes after the instruction byte are skipped unread. When
                            // the instruction byte is absent, index still moves by two, so the
                            // ProtectStates3 check then fails as well. Example: a record ending
                            // right after AlarmStates2 gets InstructionStates1 = 0 and
                            // ProtectStates3 = 0; one with three extra bytes gets the instruction
                            // byte and ProtectStates3 = 0; one with four extra bytes gets both.
                            index++;
                            index++;
                            byte ProtectStates3 = (bytes.Count() >= index + 1) ? bytes[index++] : (byte)0;

                            // Max and Min throw InvalidOperationException when the record lists
                            // zero cells, which the catch below handles like any other parse
                            // failure.
                            packData.SingleMaxVoltage = packData.SingleBMSVoltages.Max();
                            packData.SingleMinVoltage = packData.SingleBMSVoltages.Min();
                            packData.SingleVoltageDiff = packData.SingleMaxVoltage - packData.SingleMinVoltage;
                            // The record's status bytes go through the same text builders as the
                            // live 0x44 reply, with 0 in place of a second fault byte.
                            packData.ErrMsg = GetFaultStr(ErrStates1, 0);
                            packData.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, InstructionStates1, ProtectStates3);
                            packData.WarnningMsg = GetAlarmStr(AlarmStates1, AlarmStates2);
                            // Until isGenedSaveRecordsCloumn is true, each record sends
                            // "GenBoardColumn" with its cell and temperature counts; this branch
                            // does not set the flag itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(packData.SingleBMSVoltages.Count(), packData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is added to on the UI thread, and the "ScrollLast1"
                            // message is sent from the same callback, after the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(packData);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any parse failure clears IsReadBoardRecords; unlike the 0x44 branch,
                            // nothing is logged and errIndex is not changed.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;

                case 0xB1: //设置BMS时间
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var BMSTime = String.Empty;
                        // Same six-byte time layout as the record timestamp, but month, day, hour,
                        // minute and second are padded to two digits with "D2", so a month byte of
                        // 3 prints "03"; the year byte is added to 2000. Six payload bytes are
                        // required.
                        BMSTime += (bytes[index++] + 2000).ToString();
                        BMSTime += "-";
                        BMSTime += bytes[index++].ToString("D2");
                        BMSTime += "-";
                        BMSTime += bytes[index++].ToString("D2");
                        BMSTime += " ";
                        BMSTime += bytes[index++].ToString("D2");
                        BMSTime += ":";
                        BMSTime += bytes[index++].ToString("D2");
                        BMSTime += ":";
                        BMSTime += bytes[index++].ToString("D2");
                        BmsInstance.BMSTime = BMSTime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0: //通过快捷命令写电池参数表1
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // A non-zero num clears ShowExecuting and flashes ShowErr for two seconds.
                        // The progress text below is set either way, so a failed step still
                        // advances the displayed step count.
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
                        // Write acknowledgements carry no data. The step numbers in "(n/17)" are
                        // fixed per command rather than following the command codes: 0xD0 is step
                        // 1, 0xd2 step 2, 0xD6 step 3 and 0xd4 step 4.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(1/17)"}";
                    }
                    break;
                case 0xd1: // 通过快捷命令读取电池参数表1
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(1/17)"}";
                        // Read replies for FormCfg1 share a fixed 8-byte layout read with a
                        // running index: an enable byte (any non-zero value is true), three
                        // big-endian 16-bit thresholds and a delay byte. A shorter payload throws
                        // after the fields before it are set.
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //单体电压告警失能
                        BmsInstance.FormCfg1[0].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Thresholds are divided by 1000 and passed as text with three decimals.
                        // Example: 0x0E, 0x10 → 3600 → "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        //保护延时
                        byte val4 = bytes[index++];
                        // The delay byte is multiplied by 100 and passed as text: 20 → "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue(((int)val4 * 100).ToString());

                    }
                    break;
                case 0xd2: //通过快捷命令写电池参数表2
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(2/17)"}";
                    }
                    break;
                case 0xd3: // 通过快捷命令读取电池参数表2
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(2/17)"}";
                        // Same layout as 0xd1, filling FormCfg1[1]. The FormCfg1 rows are filled
                        // by 0xd1, 0xd3, 0xd5, 0xd7, 0xc8 and 0xca, in that row order.
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //单体电压恢复失能
                        BmsInstance.FormCfg1[1].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        //保护延时
                        byte val4 = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue(((int)val4 * 100).ToString());
                    }
                    break;
                case 0xd4: //通过快捷命令写电池参数表3
                    {
                        if (_rpack.Bytes == null) return;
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
                        // 0xd4 reports step 4 and 0xD6 below reports step 3, and the read replies
                        // 0xd5 and 0xd7 use the same numbers.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(4/17)"}";
                    }
                    break;
                case 0xd5: //通过快捷命令读取电池参数表3 
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(4/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //单体低压告警失能
                        BmsInstance.FormCfg1[2].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        //保护延时
                        byte val4 = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue(((int)val4 * 100).ToString());

                    }
                    break;
                case 0xD6: //通过快捷命令写电池参数表4
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(3/17)"}";
                    }
                    break;
                case 0xd7: //通过快捷命令读取电池参数表4 
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(3/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //单体低压租复失能
                        BmsInstance.FormCfg1[3].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        //保护延时
                        byte val4 = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue(((int)val4 * 100).ToString());

                    }
                    break;
                case 0xc7: // 写总电压高压告警失能
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(16/17)"}";
                    }
                    break;
                case 0xc8: // 读取总电压告警失能
                    {
                        if (_rpack.Bytes == null) return;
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
                        // This read reply empties ReadStatu instead of showing a step label, while
                        // its write reply 0xc7 shows step 16.
                        BmsInstance.ReadStatu = String.Empty;
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //总电压高压失能
                        BmsInstance.FormCfg1[4].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Same three-decimal scaling as 0xd1, filling FormCfg1[4].
                        BmsInstance.FormCfg1[4].SetWarnningValue((Math.Round(val1 / 1000.0, 3)).ToString("F3"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[4].SetProtectValue((Math.Round(val2 / 1000.0, 3)).ToString("F3"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[4].SetProtectionRecoveryValue((Math.Round(val3 / 1000.0, 3)).ToString("F3"));
                        //保护延时
                        byte val4 = bytes[index++];
                        BmsInstance.FormCfg1[4].SetProtectionDelayValue(((int)val4 * 100).ToString());
                    }
                    break;
                case 0xc9: // 写总电压低压告警
                    {
                        if (_rpack.Bytes == null) return;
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
                        // This write reply empties ReadStatu, while the matching 0xca read shows
                        // step 16.
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                case 0xca: // 读取总电压低压告警
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(16/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //总电压低压失能
                        BmsInstance.FormCfg1[5].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值（精度0.1K）
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Unlike the rows above, these thresholds are tenths of a kelvin: divided
                        // by 10, minus 273 (not 273.15), with two decimals. Example: 0x0C, 0x9F →
                        // 3231 → 323.1 - 273 → "50.10".
                        BmsInstance.FormCfg1[5].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[5].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[5].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                        //保护延时
                        byte val4 = bytes[index++];
                        BmsInstance.FormCfg1[5].SetProtectionDelayValue(((int)val4 * 100).ToString());
                    }
                    break;
                case 0xd8: //x写总电压表5
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(5/17)"}";
                    }
                    break;
                case 0xd9: //读取总电压表5 
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(5/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Table 5 fills BmsCfgs[0] from 6 bytes: an enable byte, two unsigned
                        // 16-bit thresholds passed on unscaled, and a delay byte multiplied by
                        // 100. Values go to SetValue as numbers, unlike the FormCfg rows, which
                        // take formatted text.
                        BmsInstance.BmsCfgs[0].IsEnable = (bytes[index++] != 0);
                        //充电过流一阶门限
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                        //充电过流二阶门限
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                        //保护延时
                        byte val3 = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                case 0xda: //写总电压表6
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(6/17)"}";
                    }
                    break;
                case 0xdb: //读取总电压表6 
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(6/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Table 6 fills BmsCfgs[2] with the same 6-byte layout, but the thresholds
                        // are signed 16-bit and stored as magnitudes. Example: 0xFC, 0x18 → -1000
                        // → 1000. A raw 0x80, 0x00 (-32768) makes Math.Abs throw
                        // OverflowException.
                        BmsInstance.BmsCfgs[2].IsEnable = (bytes[index++] != 0);
                        //放电过流一阶门限
                        Int16 val1 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val1));
                        //放电过流二阶门限
                        Int16 val2 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val2));
                        //保护延时
                        byte val3 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                case 0xdc: //写电池参数表9
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(9/17)"}";
                    }
                    break;
                case 0xdd: //读取电池参数表9
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(9/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Table 9 fills two rows from 13 bytes: one enable byte, then three
                        // temperatures for FormCfg2[0] and three for FormCfg2[2], all in the
                        // tenths-of-a-kelvin encoding used by 0xca.
                        BmsInstance.FormCfg2[0].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));

                        // The single enable byte is shared: FormCfg2[2] copies the flag just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //一级告警阈值
                        UInt16 val4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        //二级保护阈值
                        UInt16 val5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        UInt16 val6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde: //写电池参数表10
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(10/17)"}";
                    }
                    break;
                case 0xdf: //读取电池参数表10
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(10/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Table 10 mirrors table 9: FormCfg2[1] is read first and FormCfg2[3]
                        // second, sharing one enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = (bytes[index++] != 0);
                        //一级告警阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //二级保护阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //一级告警阈值
                        UInt16 val4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        //二级保护阈值
                        UInt16 val5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        //保护恢复阈值
                        UInt16 val6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2: //x写总电压表7
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(7/17)"}";
                    }
                    break;
                case 0xe3: //读取总电压表7
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(7/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //充电短路门限
                        Int16 val1 = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        // Table 7 continues the BmsCfgs[2] group from table 6: a signed threshold
                        // stored as a magnitude, then a delay byte multiplied by 25 rather than
                        // 100. Example: delay byte 12 → 300.
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val1));
                        //短路保护延时
                        byte val2 = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val2 * 25);
                    }
                    break;
                case 0xe4: //写总电压表8
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(11/17)"}";
                    }
                    break;
                case 0xe5: //读取总电压表8
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(11/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Table 8 reads just one byte, multiplied by 25 into
                        // BmsCfgs[2].Configs[5]; bytes after it are ignored.
                        byte val1 = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(val1 * 25);
                    }
                    break;
                case 0xa8: //写MOS温度值
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(13/17)"}";
                    }
                    break;
                case 0xa0: //读取MOS温度值 
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(13/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //MOSFET温度升温滞回
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // The first word is divided by 1000 and the second stored raw, filling
                        // BmsCfgs[3] entries 2 and 3; 0xb6 fills entries 0 and 1 of the same group
                        // in the same way. Example: 0x01, 0xF4 → 500 → 0.5.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val1 / 1000.0);
                        //MOSFET温度降温滞回
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val2);
                    }
                    break;
                case 0xb5: //x写环境温度
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(12/17)"}";
                    }
                    break;
                case 0xb6: //读取环境温度
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(12/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //环境温度升温滞回
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Entries 0 and 1 of BmsCfgs[3], with the same scaling as the 0xa0 reply.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(val1 / 1000.0);
                        //环境温度降温滞回
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val2);
                    }
                    break;
                case 0xae: //写SOC数值
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(8/17)"}";
                    }
                    break;
                case 0xaf: //读取SOC数值
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(8/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //备用
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // BmsCfgs[1] gets one word divided by 1000, one word raw and one byte raw,
                        // 5 bytes in all.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(val1 / 1000.0);
                        //电池额定容量
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val2);
                        //满电SOC
                        byte val3 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(val3);
                    }
                    break;
                case 0xe0: //写均衡启动
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(14/17)"}";
                    }
                    break;
                case 0xe1: //读取均衡启动 
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(14/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //均衡控制使能
                        BmsInstance.FormCfg2[4].IsEnable = (bytes[index++] != 0);
                        //开始均衡基准电压阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // All three balance values go through the same divide-by-10, minus-273
                        // conversion as the temperature rows, so a raw 2730 reads back as "0.00"
                        // and 3000 as "27.00".
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //压差阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //均衡启动电流阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6: //写均衡停止
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        // 0xe6 and 0xe7 clear ShowExecuting up front, whether num reports success
                        // or failure.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}{"(15/17)"}";
                    }
                    break;
                case 0xe7: //读取均衡停止
                    {
                        if (_rpack.Bytes == null) return;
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}{"(15/17)"}";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //均衡控制使能
                        BmsInstance.FormCfg2[6].IsEnable = (bytes[index++] != 0);
                        //开始均衡基准电压阈值
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // This reply fills FormCfg2[6] first and then FormCfg2[5], the reverse of
                        // the order used by tables 9 and 10, and FormCfg2[5] copies the enable
                        // flag read for FormCfg2[6]. 13 bytes are read.
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(val1 / 10.0, 2) - 273).ToString("F2"));
                        //压差阈值
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(val2 / 10.0, 2) - 273).ToString("F2"));
                        //均衡启动电流阈值
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(val3 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //开始均衡基准电压阈值
                        UInt16 val4 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(val4 / 10.0, 2) - 273).ToString("F2"));
                        //压差阈值
                        UInt16 val5 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(val5 / 10.0, 2) - 273).ToString("F2"));
                        //均衡启动电流阈值
                        UInt16 val6 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(val6 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6://查询通讯协议列表和选中项
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //通讯参数应用结果
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // Three big-endian words, each multiplied by 10, go to SystemCfgs[5]
                        // entries 0 to 2 by property assignment. Example: 0x00, 0x0A → 10 → 100.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = val1 * 10;
                        UInt16 val2 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = val2 * 10;
                        UInt16 val3 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = val3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xed://配置GPIO功能
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        //GPIO功能
                        UInt16 val1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        // One big-endian word, stored unscaled.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = val1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb://查询通讯协议列表和选中项
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Only a reply of exactly 3 bytes is accepted, giving the CAN protocol,
                        // RS485 protocol and mode as numbers; any other length sets all three to
                        // -1. The 0x62 reply uses -2 for Mode instead.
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
                case 0x60://查询通讯协议列表和选中项
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        // Layout: a CAN count, that many protocol id bytes, an RS485 count, that
                        // many id bytes. Example: 02 01 05 01 03 gives CAN ids 1 and 5 and RS485
                        // id 3. Entries are appended without clearing either list first, and 0x61
                        // and 0x62 look ids up in these lists.
                        var index = 0;
                        //CAN可用协议数量
                        byte len = bytes[index++];
                        BmsInstance.CANProtocolNumber = len;
                        for (byte j = 0; j < len; j++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }

                        //485可用协议数量
                        len = bytes[index++];
                        BmsInstance.RS485ProtocolNumber = len;
                        for (byte j = 0; j < len; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                case 0x61://查询通讯协议列表和选中项
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        byte len = bytes[index++];
                        // Three PACKCOMMAND bytes steer decoding: byte 0 equal to 0 means names
                        // are ASCII, byte 1 equal to 0x01 selects the RS485 list and anything else
                        // the CAN list, and byte 2 is the expected entry count. A reply whose own
                        // count byte differs from byte 2 updates nothing, though RestoreStatus has
                        // already run.
                        var isAscii = (_rpack.PACKCOMMAND[0] == 0);
                        if (len == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> observableProtoLsit = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (byte j = 0; j < len; j++)
                            {
                                //协议ID
                                byte protocolNumber = bytes[index++];
                                string protocolName = "";
                                if (isAscii)
                                {
                                    // Each entry is an id byte followed by a NUL-terminated name.
                                    // Reading stops at the NUL, which is consumed, or at the end
                                    // of the payload. Bytes above 0x7F decode to "?" through the
                                    // ASCII encoding.
                                    while (index < bytes.Length)
                                    {
                                        string aString = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (aString == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += aString;
                                    }
                                }
                                else
                                {
                                    List<byte> arrBytes = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        int aInt = bytes[index++];
                                        if (aInt == 0)
                                        {
                                            break;
                                        }
                                        arrBytes.Add((byte)aInt);

                                    }
                                    // The encoding is picked from the first hex digit of the raw
                                    // name: a first byte from 0xE0 to 0xEF selects UTF-8, anything
                                    // else GB2312. An empty name gives an empty hex string, so it
                                    // goes to GB2312 and decodes as an empty string.
                                    if (BitConverter.ToString(arrBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(arrBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(arrBytes.ToArray());
                                    }
                                }

                                // Names are attached to entries created by 0x60, matched by
                                // ProtocolSerial; an id with no entry is skipped, so a 0x61 reply
                                // handled before 0x60 changes nothing.
                                var item = observableProtoLsit.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62://查询通讯协议列表和选中项
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        if (bytes.Length == 2)
                        {
                            // A reply of exactly 2 bytes gives the selected CAN and RS485 protocol
                            // ids, which are turned into positions in the lists from 0x60.
                            // Example: CAN ids [1, 5, 9] and selected id 5 give CanProtocol 1. An
                            // id not in the list leaves the previous value. Mode becomes -2 in
                            // both outcomes, and a wrong length also sets both protocols to -1.
                            var CanProtocol = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CanProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var RS485Protocol = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485Protocol)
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

                case 0x64://WIFI状态读取
                    {
                        if (_rpack.Bytes == null) return;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // These replies reset the communication counter and set Analysed like
                        // 0x90, but leave TimeOutTimes and RestoreStatus alone. On a non-zero num
                        // the error flash starts and break skips the parsing below.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // First byte 1 means data follows. Otherwise the same byte tells the
                        // cases apart: 0 shows "unsupported" and anything else shows an error.
                        if (bytes[index++] == 0x01)
                        {
                            // The connection state byte picks a localized label for values 0 to 4;
                            // any other value shows the literal "Unknown".
                            var ByteVar = bytes[index++];
                            switch (ByteVar)
                            {
                                case 0:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 1:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 2:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 3:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 4:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }

                            //WIFI MAC地址
                            byte[] MACByte = new byte[6];
                            // The MAC is 6 raw bytes shown as 12 uppercase hex digits, with the
                            // dashes from BitConverter.ToString removed.
                            Array.Copy(_rpack.Bytes, index, MACByte, 0, 6);
                            string MACStr = BitConverter.ToString(MACByte).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = MACStr;
                            index += 6;
                            //WIFI名字长度
                            var NameLen = bytes[index++];
                            //WIFI名字
                            var NameStr = Encoding.ASCII.GetString(_rpack.Bytes, index, NameLen)?.Replace("\0", "").Trim();
                            // Name, IP and password are length-prefixed ASCII: each length byte
                            // says how many bytes to decode and index then skips exactly that
                            // many, so each field's position depends on every length before it.
                            // NULs are removed and outer whitespace trimmed.
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = NameStr;
                            index += NameLen;
                            //WIFI IP长度
                            var IPLen = bytes[index++];
                            //WIFI IP
                            var IPStr = Encoding.ASCII.GetString(_rpack.Bytes, index, IPLen)?.Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = IPStr;
                            index += IPLen;
                            //WIFI端口
                            var Port = bytes[index++];
                            // The port is a single byte, so it is shown in the range 0 to 255.
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = Port.ToString();
                            //WIFI密码长度
                            var PwdLen = bytes[index++];
                            //WIFI密码
                            var PwdStr = Encoding.ASCII.GetString(_rpack.Bytes, index, PwdLen)?.Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = PwdStr;
                            index += PwdLen;
                            //WIFI MAC长度
                            var MACLen = bytes[index++];
                            //WIFI MAC
                            var MACStrNew = Encoding.ASCII.GetString(_rpack.Bytes, index, MACLen)?.Replace("\0", "").Replace(" ", "");
                            // This second MAC field is length-prefixed text, not raw bytes like
                            // the first, and has every space removed instead of being trimmed.
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = MACStrNew;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (bytes[0] == 0x00)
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
                case 0x66: //模组WIFI SSID
                    {
                        if (_rpack.Bytes == null) return;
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
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        if (bytes[index++] == 0x01)
                        {
                            var ByteVar = bytes[index++];
                            // A status byte of 1 is followed by a length byte and that many ASCII
                            // bytes; NULs and all spaces are removed, so "My Net" shows as
                            // "MyNet". Status 0 flashes the unsupported indicator and any other
                            // value the error indicator, as in 0x64.
                            var NameStr = Encoding.ASCII.GetString(_rpack.Bytes, index, ByteVar)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = NameStr;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (bytes[0] == 0x00)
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
                case 0x67: //模组蓝牙信号质量
                    {
                        if (_rpack.Bytes == null) return;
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
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        // This reply is read at fixed offsets: byte 5 is the result (0 ok, 1
                        // unsupported, other error), bytes 3 and 4 form a big-endian selector, and
                        // byte 8 is the reading. Example: 0x0F, 0x04 → 3844 selects
                        // SystemCfgs[10], and 0x0F, 0x05 → 3845 selects SystemCfgs[11]. At least 9
                        // bytes are needed.
                        if (bytes[0x05] == 0x00)
                        {
                            var Quality = (bytes[0x03] << 8) + bytes[0x04];
                            switch (Quality)
                            {
                                case 3844: //蓝牙信号质量
                                    {
                                        if (bytes[0x08] > 0)
                                        {
                                            // A positive reading is shown as its number with the "
                                            // dbm*(-1)" suffix, e.g. 60 → "60 dbm*(-1)"; a reading
                                            // of 0 is shown as an error label and flashes ShowErr.
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = (bytes[0x08]).ToString() + " dbm*(-1)";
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
                                    }
                                    break;
                                case 3845: //WIFI信号质量
                                    {
                                        if (bytes[0x08] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = (bytes[0x08]).ToString() + " dbm*(-1)";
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
                                    }
                                    break;
                                // An unrecognised selector flashes ShowErr without changing any
                                // config text.
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;

                            }

                        }
                        else
                        {
                            if (bytes[0x05] == 0x01)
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
                case 0x80: //查询MCU状态
                    {
                        if (_rpack.Bytes == null) return;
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
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        var index = 0;

                        // Byte 0 equal to 0 shows the "external" label and anything else
                        // "internal"; byte 1 equal to 0 shows "normal"; bytes 2 and 3 are a
                        // big-endian count shown as decimal text. Example: 0x01, 0x2C → "300".
                        // Four bytes are needed.
                        BmsInstance.MCUFreqClockType = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        var runTime = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.InternalMCUOperatingTime = runTime.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xff:
                    {
                        if (_rpack.Bytes == null) return;
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            // Only a success reply (num 0) longer than 25 bytes and starting with
                            // 0xe5 is inspected: it flashes success when its first 25 bytes equal
                            // the fixed BootloaderData table and an error otherwise. Every other
                            // 0xff reply, including one with a non-zero num, calls RestoreStatus
                            // and shows nothing.
                            if (bytes.Length > 25 && bytes[0] == 0xe5)
                            {
                                byte[] BootloaderData = {
                                0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D,
                                0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98,
                                0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84,
                                0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A,
                            };
                                if (bytes.Take(25).SequenceEqual(BootloaderData))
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

                                break;
                            }
                        }
                    }
                    break;

                default:
                    {
                        if (_rpack.Bytes == null) return;
                        // Commands without their own case are treated as bare acknowledgements:
                        // RestoreStatus runs in both outcomes, and num picks a two-second error
                        // flash or a one-second success flash. A null payload returns before
                        // either.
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
