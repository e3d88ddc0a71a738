/*
 * Decodes reply frames from a battery management board on the RS232 link and writes the results
 * into the shared BmsInstance model, the UI and TaskManager bookkeeping. AnalyseData switches on
 * the reply's command byte. Each branch checks that a payload exists, reads big-endian fields at
 * fixed or length-prefixed offsets, and stores scaled values in monitoring data, configuration
 * rows or device-info properties; most branches also call GlobalMaster.RestoreStatus. Collections
 * that are rebuilt or appended to on screen are changed through DispatcherHelper, while
 * short-lived success, error and unsupported flags are raised and cleared on background tasks.
 * ByteAt and AsciiAt give bounds-tolerant reads for the variable-length layouts.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace LorlaTec.Protocols._232Protocol
{
	public partial class HS001_PC_232_BP_UN_DATA_V38 : RS232Protocal
	{
		/// <summary>
		/// Handles one received pack. Only _rpack.cmd chooses the branch. _rpack.Bytes is the
		/// payload, and in many branches _rpack.num acts as a return code, where non-zero means
		/// failure. Per-pack data is indexed with BmsInstance.SelectPack - 1, so SelectPack is
		/// treated as 1-based. Most branches index Bytes at fixed offsets with no length check, so
		/// a payload shorter than a branch's layout raises an exception unless that branch catches
		/// it, as 0x44 and 0xa1 do. The 0x68 and 0x69 branches rethrow what they catch.
		/// </summary>
		public override void AnalyseData(RecivePack _rpack)
		{
            // Reply codes used by the multi-step configuration transfer come in write/read pairs,
            // such as 0xd0/0xd1 and 0xd2/0xd3. Each member of a pair reports the same "n/15" step
            // in ReadStatu, with the word Writing or Reading before it. 0xe6/0xe7 end the sequence
            // by clearing ReadStatu.
            switch (_rpack.cmd)
            {
                // Toggle-command reply. A num of 9 is shown as a fault notice. Any other num
                // restores status and pulses the success flag.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is queued onto the UI dispatcher, because Notice.Show creates
                        // UI elements and this handler runs on whatever thread delivered the pack.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3
                                            , MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        // Status is restored in both the fault path and the success path, so only
                        // the user feedback differs.
                        GlobalMaster.RestoreStatus();
                        // Pulse pattern used throughout this method: a pool task sets the flag,
                        // sleeps, and clears it, so the parser thread is never blocked. Success
                        // pulses last 1000 ms. Error and unsupported pulses last 2000 ms.
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Old-protocol identification reply. A payload shorter than 0x14 (20) bytes is
                // ignored completely, so RestoreStatus is not called for it.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 0x14)
                    {
                        GlobalMaster.RestoreStatus();
                        // The entire payload is decoded, not only the first 20 bytes. NUL padding
                        // and spaces are then removed, so "V 1.0\0\0" becomes "V1.0".
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Pack-count reply. Only byte 0 is used, and it is passed to InitPACKS before
                // status is restored. An empty but non-null payload throws here.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Analog data reply: pack voltage, current, capacity, cell voltages and
                // temperatures for the pack whose address is in _rpack.adr. Results are written
                // into the MonitoringData slot chosen by SelectPack, not the slot for the address.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the address and the declared info
                        // length. A frame whose layout does not match leaves packs[0] null, and
                        // the else branch at the bottom then counts it as an error.
                        PACKAnalog lpa = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (lpa != null && lpa.packs[0] != null)
                        {
                            //判断maxVoltage是否和总压一致
                            double maxVoltageTmp = 0;
                            // CurrentAdr is updated before validation, so a frame rejected by the
                            // voltage check below still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The cell voltages are summed for a plausibility check against the
                            // reported pack total. Both values are in the same raw unit.
                            foreach (var voltageItem in lpa.packs[0].SingleBatteryVoltages)
                            {
                                maxVoltageTmp += voltageItem;
                            }
                            // The frame is accepted only if the cell sum is within ±20% of
                            // PackAllVoltage. For a total of 52000 the accepted sums are 41600 to
                            // 62400. A frame outside that range is logged when logging is on and
                            // counted in errIndex.
                            if (maxVoltageTmp < lpa.packs[0].PackAllVoltage * 0.8 || maxVoltageTmp > lpa.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // return, not break, leaves the handler before any monitoring
                                // field is written and before RestoreStatus, so a rejected frame
                                // leaves the previous display unchanged.
                                return;
                            }
                            // Raw values are scaled as they are copied. Voltages are divided by
                            // 1000, so 52000 becomes 52.0. Currents are divided by 100, so -1250
                            // becomes -12.5. SOH, SOC, cycles and capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = lpa.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = lpa.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = lpa.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = lpa.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = lpa.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = lpa.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = lpa.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same /1000 and /100
                            // scaling as the pack totals above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = lpa.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = lpa.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = lpa.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = lpa.packs[0].AllRemainingCapacity;
                            // The cell list is rebuilt only when the frame reports at least one
                            // cell. Otherwise the previous list, including its max/min statistics,
                            // stays as it was.
                            if (lpa.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection, so clearing and
                                // refilling it is queued to the UI thread. The delegate reads lpa
                                // and SelectPack when it runs, not when it is queued.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before clearing, each cell's alarm and balance flags, which
                                    // are set by 0x44 replies, are saved by position. This keeps
                                    // them visible across rebuilds until the next 0x44 arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Temporary snapshots, used only for positional lookup
                                        // while the list is rebuilt.
                                        ObservableCollection<PACKData.AlarmEnum> prealarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> prebalanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            prealarms.Add(item.Alarm);
                                            prebalanced.Add(item.IsBalanced);
                                        }
                                        // The list is cleared and rebuilt, not updated in place,
                                        // so it always ends with exactly BatteryNum entries even
                                        // if the cell count changed.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < lpa.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the new cell count
                                            // is not larger than the old one. Going from 15 to 16
                                            // cells resets every cell to NORMAL and not balanced.
                                            // Going from 16 to 15 keeps the first 15 old flags by
                                            // position. Cells are numbered from 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, lpa.packs[0].SingleBatteryVoltages[i], (lpa.packs[0].BatteryNum > prealarms.Count ? PACKData.AlarmEnum.NORMAL : prealarms[i]), (lpa.packs[0].BatteryNum > prebalanced.Count ? false : prebalanced[i])));
                                        }
                                    }
                                    else
                                    {
                                        // This path runs when there were no cells yet, so cells
                                        // start with the constructor's default flags.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < lpa.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, lpa.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }

                                });
                                // Max and min are computed from the parsed array on this thread,
                                // not from the rebuilt collection, so they are correct even before
                                // the queued UI rebuild has run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = lpa.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = lpa.packs[0].SingleBatteryVoltages.Min();
                                // IndexOf finds the first cell with the extreme value, and +1
                                // makes it a 1-based cell number. For voltages [3300, 3350, 3350]
                                // the max is 3350 at cell 2, and the min is 3300 at cell 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(lpa.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(lpa.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The spread is max minus min in raw units. In the example above
                                // it is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // The temperature list is rebuilt the same way as the cell list, and
                            // only when at least one sensor is reported.
                            if (lpa.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Previous temperature alarms are kept by position, so a
                                    // rebuild does not drop alarm colours set by the last 0x44.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> prealarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            prealarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < lpa.packs[0].TemperatureNum; i++)
                                        {
                                            // Labelling rule: every sensor except the last two
                                            // gets TemperatureHeader plus a 1-based number. The
                                            // second-to-last is the MOS sensor and the last is the
                                            // environment sensor. With TemperatureNum 6, sensors
                                            // 1–4 are numbered, i = 4 is MOS and i = 5 is ENV.
                                            // With TemperatureNum 1, the only sensor is labelled
                                            // ENV.
                                            if (i < lpa.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw value conversion: subtract 2730, multiply by
                                                // 0.1, round to one decimal, so 2980 gives 25.0.
                                                // Unlike the cell list, alarms fall back to NORMAL
                                                // only for indices past the old count, so earlier
                                                // sensors keep their alarms when the count grows.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((lpa.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i >= prealarms.Count() ? PACKData.AlarmEnum.NORMAL : prealarms[i])));
                                            }
                                            else if (i == lpa.packs[0].TemperatureNum - 2)
                                            {
                                                // Same conversion and alarm fallback, with the MOS
                                                // resource label instead of a number.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((lpa.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i >= prealarms.Count() ? PACKData.AlarmEnum.NORMAL : prealarms[i])));
                                            }
                                            else if (i == lpa.packs[0].TemperatureNum - 1)
                                            {
                                                // Same conversion and alarm fallback, with the
                                                // environment resource label.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((lpa.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i >= prealarms.Count() ? PACKData.AlarmEnum.NORMAL : prealarms[i])));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This path runs when there were no sensors yet. It uses
                                        // the same labels and conversion as above, with default
                                        // alarms.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < lpa.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < lpa.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((lpa.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == lpa.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((lpa.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == lpa.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((lpa.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // The shared "current" reference is pointed at the selected pack's
                            // entry, so views bound to CurrentMonitoringData see the fields just
                            // written.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Status is restored only when a frame was applied. The rejection
                            // paths above skip it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // packs[0] is null here, meaning the payload could not be parsed as
                            // analog data. The frame is logged as a length error and counted in
                            // errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }

                    break;
                // Alarm and status reply. It sets per-cell and per-sensor alarms, balance flags,
                // many bit-mapped pack states, and the fault, protection and warning text for the
                // selected pack.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Any exception during parsing or applying is logged when logging is on
                        // and counted in errIndex, so a malformed alarm frame never leaves this
                        // handler as an exception.
                        try
                        {
                            // PACKAlarms parses with the same address and info-length inputs as
                            // the analog parser. A null packs[0] means the frame was not usable.
                            PACKAlarms lpa = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (lpa != null && lpa.packs[0] != null)
                            {
                                BmsInstance.VAlarm = lpa.packs[0].PACKAllVoltage;

                                // The two equalisation bytes are passed to BalancedStatus2Array as
                                // one array. Its result is indexed per cell below, so it must have
                                // at least as many entries as the alarm array.
                                bool[] be = BalancedStatus2Array(new byte[] { lpa.packs[0].EqualisationStates1, lpa.packs[0].EqualisationStates2 });

                                // Cell alarms are applied only when the alarm count equals the
                                // number of cells currently listed. A mismatch, for example before
                                // any 0x42 has filled the list, or while a queued 0x42 rebuild has
                                // not yet run, skips cell alarms and balance flags for this frame.
                                if (lpa.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == lpa.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < lpa.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = lpa.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = be[i];
                                    }
                                }
                                // Temperature alarms follow the same rule: they are applied only
                                // when the counts match exactly.
                                if (lpa.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == lpa.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < lpa.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = lpa.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Bit tests on the status bytes: ProtectStates2 bit 7 sets
                                // FullyCharge, ProtectStates3 bit 0 sets BT and bit 1 sets WIFI. A
                                // state is true only when its mask bit is set.
                                BmsInstance.PackStates.FullyCharge = (lpa.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (lpa.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (lpa.packs[0].ProtectStates3 & 0x02) == 0x02;
                                // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS,
                                // 0x80 heater enable, 0x20 ACin, 0x01 Limit. For example, 0x26
                                // turns on charge MOS, discharge MOS and ACin.
                                BmsInstance.PackStates.UpdateChargeMOSState((lpa.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((lpa.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((lpa.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (lpa.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (lpa.packs[0].InstructionsStates & 0x01) == 0x01;

                                // ControlStates bit 0x40 drives the system-lock enable.
                                BmsInstance.PackStates.UpdateSystemLockEnable((lpa.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge indications come from the sign of
                                // SelectCurrent, which was stored by the latest 0x42, not from
                                // this frame. A current of exactly 0 sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // The LED-alarm and limit enables are inverted: a set bit (0x20 or
                                // 0x10) means disabled. The beep enable at bit 0x01 is not
                                // inverted.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((lpa.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((lpa.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((lpa.packs[0].ControlStates & 0x01) == 0x01);
                                // The three helpers turn the raw state bytes into display text,
                                // which is stored per pack. The protection helper gets four bytes
                                // here but only three in the 0xa1 record path.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(lpa.packs[0].ErrStates, lpa.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(lpa.packs[0].ProtectStates1, lpa.packs[0].ProtectStates2, lpa.packs[0].InstructionsStates, lpa.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(lpa.packs[0].AlarmStates1, lpa.packs[0].AlarmStates2);

                                // The selected pack's texts are mirrored into the Current*
                                // properties, so views do not need to index by SelectPack.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //仅读取一次
                                if (DefaultStatus)
                                {
                                    // The config value "0x99_0809" is taken from ControlStates bit
                                    // 0x08, inverted, only while DefaultStatus is true.
                                    // DefaultStatus is then cleared, so later alarm replies leave
                                    // that config value alone until something sets the flag again.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((lpa.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // Status is restored only on the success path. The null-pack and
                                // exception paths leave it alone.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // packs[0] is null. The frame is discarded and counted in
                                // errIndex, with the same accounting as a 0x42 rejection.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Catch-all for index or parse failures. Unlike the log call above,
                            // this one also writes the exception text.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The board software version is taken from at most the first 20 bytes. AsciiAt
                // truncates a shorter payload instead of throwing, and an empty payload gives an
                // empty string.
                case 0xc1:  //解析softwareVersion
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.SoftWareVersion = AsciiAt(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0xc6: //解析PACESoftwareVersion  HardwareVersion
                    // The payload must be at least 10 bytes long. The last 10 bytes are the
                    // hardware version and everything before them is the software version. A
                    // 30-byte payload splits into 20 + 10, and a payload of exactly 10 bytes
                    // leaves the software version empty.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
                    {
                        GlobalMaster.RestoreStatus();
                        int len = _rpack.Bytes.Length - 10;
                        BmsInstance.PACESoftWareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // BMS and pack information split across one payload. The first 20 characters are
                // BMS info and any characters after that are pack info.
                case 0xc2:  //开机检测中的BmsInfo
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The usable length is InfoLen halved and then capped at the payload size.
                        // InfoLen 80 with a 50-byte payload gives 40 bytes. InfoLen 80 with a
                        // 30-byte payload gives 30.
                        int bytelen = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        var bmsbytes = new byte[20];
                        bool isRead = false;
                        // The pack info length is whatever follows the 20 BMS bytes, and never
                        // negative. A bytelen of 40 gives 20, and a bytelen of 15 gives 0.
                        int remainder = Math.Max(bytelen - 20, 0);
                        var packbytes = new byte[remainder];
                        string bmsstr = string.Empty;
                        string packstr = string.Empty;
                        // Characters are collected one at a time into two strings. Indices 0–19 go
                        // to the BMS string and later indices go to the pack string.
                        for (int i = 0; i < bytelen; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding gives exactly one character per byte, so
                                // character i of the decoded string matches payload byte i. The
                                // whole payload is decoded again on each iteration.
                                string s = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsstr += s;
                            }
                            else
                            {
                                // isRead is set only when the loop goes past index 19, so PACKInfo
                                // is updated only for payloads longer than 20 usable bytes. A
                                // shorter reply keeps the previous PACKInfo.
                                isRead = true;
                                if (i - 20 < remainder)
                                {
                                    string s = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstr += s;
                                }
                            }
                        }
                        bmsstr = bmsstr.Replace("\0", "").Replace(" ", "");
                        if (isRead)
                        {
                            packstr = packstr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packstr;
                        }
                        // BMSInfo is always replaced, with padding NULs and spaces removed, even
                        // when pack info was not present.
                        BmsInstance.BMSInfo = bmsstr;
                    }
                    break;
                // Stored history record reply. Each non-empty payload adds one row to BoardData.
                // An empty payload, a null payload or any parsing failure ends record reading by
                // clearing IsReadBoardRecords.
                case 0xa1:  //读数据记录
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload is the end-of-records marker. This break is inside
                            // the try block and exits the switch.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            var content = _rpack.Bytes;

                            var item = new SinglePackData();
                            // Every record is assigned to pack 1, whatever pack is selected.
                            item.PackNo = 1;
                            int index = 0;
                            //记录起始时间
                            var dtStr = string.Empty;
                            // The timestamp uses six bytes: the year offset by 2000, then month,
                            // day, hour, minute and second, printed as plain numbers without
                            // padding. So 2 prints as "2", unlike the zero-padded 0xb1 clock
                            // reply.
                            dtStr += (content[index++] + 2000);
                            dtStr += "-";
                            dtStr += content[index++];
                            dtStr += "-";
                            dtStr += content[index++];
                            dtStr += " ";
                            dtStr += content[index++];
                            dtStr += ":";
                            dtStr += content[index++];
                            dtStr += ":";
                            dtStr += content[index++];
                            item.DataTime = dtStr;
                            // Rows are numbered from 1 in arrival order. The number is one more
                            // than the rows already in BoardData when this record is parsed.
                            item.Index = BmsInstance.BoardData.Count() + 1;
                            {
                                //单体电压数目
                                int numberOfSingleBatteryVoltage = content[index++];
                                // Cell voltages are count-prefixed. A count byte N is followed by
                                // N big-endian 16-bit values.
                                for (int i = 0; i < numberOfSingleBatteryVoltage; i++)
                                {
                                    // C# evaluates operands from left to right, so the first
                                    // index++ reads the high byte. Bytes 0x0C 0xE4 give 3300.
                                    item.SingleBMSVoltages.Add((content[index++] << 8) + content[index++]);
                                }
                            }

                            {
                                //温度电压数目
                                int numberOfTemperature = content[index++];
                                // Temperatures are also count-prefixed pairs. They use the same
                                // offset-and-scale conversion as the live data: 2980 gives 25.0.
                                for (int i = 0; i < numberOfTemperature; i++)
                                {
                                    int rawTemperature = (content[index++] << 8) + content[index++];
                                    double temperature = (rawTemperature - 2730) / 10.0;
                                    item.Temperatures.Add(temperature);
                                }
                            }
                            //电流
                            item.Current = ((short)((content[index++] << 8) + content[index++])) / 100.0;
                            //总压
                            item.TotalVoltage = ((ushort)((content[index++] << 8) + content[index++])) / 1000.0;
                            //剩余容量
                            item.RemainingCapacity = ((ushort)((content[index++] << 8) + content[index++])) * 10;
                            //满电容量
                            item.FullCapacity = ((ushort)((content[index++] << 8) + content[index++])) * 10;

                            //剩余容量/满电容量
                            double soc = Math.Round((item.RemainingCapacity / item.FullCapacity) * 100);
                            // SOC is the remaining capacity as a rounded percentage of full
                            // capacity, clamped to 0–100.
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            item.SOC = soc;
                            // Five status bytes always follow the measurements. They are read
                            // without a bounds check, so a record that ends early throws, and the
                            // catch stops the reading.
                            byte protectState1 = content[index++];
                            byte protectState2 = content[index++];
                            byte errState1 = content[index++];
                            byte alarmState1 = content[index++];
                            byte alarmState2 = content[index++];
                            // The fields from here on are optional. Each one is read only if its
                            // byte exists, and stays 0 if it does not, so older, shorter records
                            // still parse.
                            byte instructionState = 0x00;
                            // content.Count() >= index + 1 is true exactly when a byte exists at
                            // position index.
                            if (content.Count() >= index + 1)
                            {
                                instructionState = content[index++]; //0-BMS_CMD
                            }

                            //保留
                            index++;
                            //保留
                            index++;
                            //板级错误状态
                            byte errState2 = 0x00;
                            // The two reserved bytes above are skipped without a bounds check.
                            // Index may pass the end, in which case this and the following
                            // optional fields all stay 0.
                            if (content.Count() >= index + 1)
                            {
                                errState2 = content[index++]; //0-ERR_MSG2
                            }
                            //板级风扇状态
                            byte fanState = 0x00;
                            if (content.Count() >= index + 1)
                            {
                                fanState = content[index++]; //0-FAN_CMD
                            }
                            //记录判定原因
                            byte segment = 0x00;
                            if (content.Count() >= index + 1)
                            {
                                segment = content[index++];
                            }
                            //温度差值
                            byte temperatureDiff = 0x00;
                            if (content.Count() >= index + 1)
                            {
                                temperatureDiff = content[index++];
                            }
                            // Max, min and spread for the row are computed from this record's own
                            // cell list, in raw units.
                            item.SingleMaxVoltage = item.SingleBMSVoltages.Max();
                            item.SingleMinVoltage = item.SingleBMSVoltages.Min();
                            item.SingleVoltageDiff = item.SingleMaxVoltage - item.SingleMinVoltage;

                            //处理告警信息、保护信息
                            item.ErrMsg = GetFaultStr(errState1, errState2, fanState);
                            // The record path calls the three-byte protection helper, without the
                            // fourth state byte used by live 0x44 data.
                            item.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                            item.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

                            //判定原因
                            item.RecordReason = GetStatusStr(segment, temperatureDiff);

                            // Until the record grid's columns exist, each record asks for them to
                            // be generated, sending its own cell and temperature counts. This
                            // handler never sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(item.SingleBMSVoltages.Count(), item.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added on the UI thread, and then a scroll-to-last message
                            // is sent. Both run in the same queued delegate, so the scroll always
                            // follows the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(item);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        else
                        {
                            // A null payload also ends record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any parsing failure, including a short or truncated record, ends record
                        // reading instead of leaving it running.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // BMS clock reply. The first six bytes are read without a length check.
                case 0xb1:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //读取完时间返回的字节数据
                        var content = _rpack.Bytes;
                        var dtStr = string.Empty;
                        // The year byte is offset by 2000. Every later field is zero-padded to two
                        // digits, so a minute byte of 7 prints as "07".
                        dtStr += (content[0] + 2000);
                        dtStr += "-";
                        dtStr += content[1].ToString("D2");
                        dtStr += "-";
                        dtStr += content[2].ToString("D2");
                        dtStr += " ";
                        dtStr += content[3].ToString("D2");
                        dtStr += ":";
                        dtStr += content[4].ToString("D2");
                        dtStr += ":";
                        dtStr += content[5].ToString("D2");
                        BmsInstance.BMSTime = dtStr;
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Acknowledgement of write step 1. A non-zero num hides the executing indicator
                // and pulses the error flag for two seconds. ReadStatu moves to step 1 whatever
                // the result, so the sequence display keeps advancing after a failure.
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read step 1 fills FormCfg1[0]. The 8-byte layout is: enable byte, warning u16,
                // protection u16, recovery u16, delay byte.
                case 0xd1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        // Any non-zero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        // Threshold values are divided by 1000 and formatted with three decimals,
                        // so 3650 gives "3.650". Protection and recovery below follow the same
                        // rule.
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                        byte delay = content[index++];
                        // The delay byte is multiplied by 100, so 20 gives "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Acknowledgement of write step 2. Same error handling as write step 1.
                case 0xd2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // Read step 2 uses the same 8-byte layout and scaling as step 1, into FormCfg1[1].
                case 0xd3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                        byte delay = content[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                // Acknowledgement of write step 4. The 0xd4/0xd5 pair reports step 4 and the
                // 0xd6/0xd7 pair reports step 3, so the step numbers do not follow the command
                // codes.
                case 0xd4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";

                    }
                    break;
                // Read step 4 uses the step-1 layout and scaling, into FormCfg1[2].
                case 0xd5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                        byte delay = content[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Acknowledgement of write step 3.
                case 0xd6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // Read step 3 uses the step-1 layout and scaling, into FormCfg1[3].
                case 0xd7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                        byte delay = content[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Acknowledgement of write step 5.
                case 0xd8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";

                    }
                    break;
                // Read step 5 fills BmsCfgs[0]. The 6-byte layout is enable, warning u16,
                // protection u16, delay byte. Unlike FormCfg1, the thresholds are stored as raw
                // integers.
                case 0xd9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);

                        byte delay = content[index++];

                        // The delay is stored as a number multiplied by 100, so 15 gives 1500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Acknowledgement of write step 6.
                case 0xda:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";

                    }
                    break;
                // Read step 6 fills BmsCfgs[2]. The thresholds are read as signed 16-bit values
                // and stored as magnitudes, so bytes FF 9C give -100, which is stored as 100.
                case 0xdb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = content[index++] != 0;

                        short warning = (short)((content[index++] << 8) + content[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));

                        short protection = (short)((content[index++] << 8) + content[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));

                        byte delay = content[index++];

                        // The delay is multiplied by 100, as in step 5.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Acknowledgement of write step 9.
                case 0xdc:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // Read step 9 fills FormCfg2[0] and FormCfg2[2] from one 13-byte payload: an
                // enable byte, then two triples of warning, protection and recovery u16 values.
                case 0xdd:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        // Each raw value is divided by 10, rounded to two decimals, reduced by
                        // 273.0 and shown with two decimals, so 2981 gives "25.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));


                        // The second triple has no enable byte of its own and copies the enable
                        // flag of the first.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        // The second triple uses the same offset conversion.
                        int secondWarning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));

                        int secondProtection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2"));

                        int secondRecovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));

                    }
                    break;
                // Acknowledgement of write step 10.
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // Read step 10 uses the same 13-byte layout as step 9, into FormCfg2[1] and
                // FormCfg2[3].
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));

                        // FormCfg2[3] takes its enable flag from FormCfg2[1], matching the pairing
                        // in step 9.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        int secondWarning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));

                        int secondProtection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2"));

                        int secondRecovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Acknowledgement of write step 7.
                case 0xe2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";

                    }
                    break;
                // Read step 7 extends BmsCfgs[2]. It has no enable byte: a signed threshold stored
                // as a magnitude, then a delay byte.
                case 0xe3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                        var content = _rpack.Bytes;
                        int index = 0;


                        short protection = (short)((content[index++] << 8) + content[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));

                        byte delay = content[index++];

                        // This delay is multiplied by 25, not 100, so 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                // Acknowledgement of write step 11.
                case 0xe4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";

                    }
                    break;
                // Read step 11 uses only byte 0, a delay scaled by 25 into BmsCfgs[2].Configs[5].
                // 8 gives 200.
                case 0xe5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        byte shortCircuitDelay = content[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                // Acknowledgement of write step 13. Its read pair is 0xa0.
                case 0xa8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";

                    }
                    break;
                // Read step 13 fills BmsCfgs[3].Configs[2] and [3]. The first u16 is divided by
                // 1000, so 3000 gives 3.0. The second is stored raw.
                case 0xa0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        int sleepVoltage = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);

                        int sleepDelay = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                // Acknowledgement of write step 12.
                case 0xb5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";

                    }
                    break;
                // Read step 12 fills BmsCfgs[3].Configs[0] and [1]. The first u16 is divided by
                // 1000 and the second is stored raw.
                case 0xb6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        int balanceStartVoltage = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartVoltage / 1000.0);

                        int balanceVoltageDiff = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                // Acknowledgement of write step 8.
                case 0xae:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";

                    }
                    break;
                // Read step 8 fills BmsCfgs[1]. The 5-byte layout is a u16 divided by 1000, a raw
                // u16, and a single raw byte.
                case 0xaf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        int cutOffVoltage = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);

                        int cutOffCurrent = (content[index++] << 8) + content[index++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);

                        int lowSocWarning = content[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
                    }
                    break;
                // Acknowledgement of write step 14.
                case 0xe0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";

                    }
                    break;
                // Read step 14 is a single triple with an enable byte, using the offset conversion
                // of step 9, into FormCfg2[4].
                case 0xe1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. ShowExecuting is cleared at once, not only on
                // error, and ReadStatu is emptied to end the progress display.
                case 0xe6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;

                    }
                    break;
                // Final read step. It clears the executing indicator and progress text first, then
                // fills FormCfg2[6] from the first triple and FormCfg2[5] from the second. This is
                // the reverse of the index order used in steps 9 and 10.
                case 0xe7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {


                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;

                        var content = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = content[index++] != 0;

                        int warning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273.0).ToString("F2"));

                        int protection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273.0).ToString("F2"));

                        int recovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273.0).ToString("F2"));


                        // FormCfg2[5] takes its enable flag from FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        int secondWarning = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273.0).ToString("F2"));

                        int secondProtection = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273.0).ToString("F2"));

                        int secondRecovery = (content[index++] << 8) + content[index++];
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;


                // Capacity settings reply. Three big-endian u16 values, remaining, full and design
                // capacity, are each multiplied by 10 into SystemCfgs[5]. A raw 500 becomes 5000.
                // SetValue is assigned here as a property, not called as a method.
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var content = _rpack.Bytes;
                        int index = 0;
                        int remainingCapacity = (content[index++] << 8) + content[index++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (remainingCapacity * 10);
                        int fullCapacity = (content[index++] << 8) + content[index++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (fullCapacity * 10);
                        int designCapacity = (content[index++] << 8) + content[index++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (designCapacity * 10);
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Startup-current reply. One u16 is stored raw in SystemCfgs[3].Configs[0].
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var content = _rpack.Bytes;
                        int index = 0;
                        int startUpCurrent = (content[index++] << 8) + content[index++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol selection reply. Exactly three bytes set the CAN protocol, the RS485
                // protocol and the mode. Any other length sets all three to -1.
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var content = _rpack.Bytes;
                        int index = 0;
                        if (content.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = content[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = content[index++];
                            BmsInstance.ProtocolSetting.Mode = content[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol lists reply, in two count-prefixed sections: the CAN serials, then the
                // RS485 serials. The entries are appended to the existing lists, and nothing here
                // clears them first.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var content = _rpack.Bytes;
                        int index = 0;


                        //Can
                        byte canNumber = ByteAt(content, index++);
                        BmsInstance.CANProtocolNumber = canNumber;
                        // The loop also stops at the payload end, so a count larger than the bytes
                        // that follow adds only the serials actually present. The stored count
                        // keeps the value the device declared.
                        for (int i = 0; i < canNumber && index < content.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(content[index++]));
                        }


                        //RS485
                        byte rs485Number = ByteAt(content, index++);
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (int i = 0; i < rs485Number && index < content.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(content[index++]));
                        }

                    }
                    break;
                // Protocol names reply, matched against the request in PACKCOMMAND. Byte 0 of the
                // request chooses ASCII names when it is 0. Byte 1 chooses the RS485 list when it
                // is 0x01 and the CAN list otherwise. Byte 2 is the expected entry count.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var content = _rpack.Bytes;
                        int index = 0;
                        string name = string.Empty;
                        byte number = ByteAt(content, index++);
                        bool english = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                        // The reply is ignored entirely unless its leading count equals the count
                        // that was requested.
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            var items = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < number && index < content.Length; i++)
                            {
                                // Each entry is a serial byte followed by a name ending in NUL. A
                                // name that runs to the payload end without a NUL is still
                                // accepted.
                                byte protocolNumber = content[index++];
                                string Name = "";
                                if (english)
                                {
                                    while (index < content.Length)
                                    {
                                        var chr = System.Text.Encoding.ASCII.GetString(content, index++, 1);
                                        if (chr == "\0")
                                            break;
                                        Name += chr;
                                    }
                                }
                                else
                                {
                                    var list = new List<byte>();
                                    while (index < content.Length)
                                    {
                                        var chr = content[index++];
                                        if (chr == 0)
                                            break;
                                        list.Add(chr);
                                    }
                                    // The hex text starts with "E" exactly when the first name
                                    // byte is in 0xE0–0xEF, the UTF-8 lead-byte range for
                                    // three-byte characters. Those names are decoded as UTF-8 and
                                    // all others as gb2312. An empty name produces an empty hex
                                    // string and goes to gb2312.
                                    if (BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        Name = System.Text.Encoding.UTF8.GetString(list.ToArray());
                                    }
                                    else
                                    {
                                        Name = System.Text.Encoding.GetEncoding("gb2312").GetString(list.ToArray());
                                    }
                                }
                                // Names are matched to list items by serial number. A name whose
                                // serial is not in the list is dropped.
                                var item = items.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = Name;
                                }
                            }

                        }
                    }
                    break;
                // Current protocol reply. Exactly two bytes give the active CAN and RS485 serials.
                // Each is converted to its position in the matching list.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var content = _rpack.Bytes;
                        int index = 0;
                        if (content.Length == 2)
                        {
                            //Can通讯协议(CAN)
                            byte canNumber = content[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                // Only the first matching position is used. If no item has the
                                // serial, the previous CanProtocol value stays.
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }


                            //RS485通讯协议
                            byte rs485Number = content[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Number)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both the found and malformed paths. 0xeb
                            // instead reads Mode from its payload or sets it to -1.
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
                // Network module information reply. Like 0x66, 0x67 and 0x80, it clears the
                // communication entry for the pack selected in SerialConnectViewModel and sets
                // Analysed instead of calling RestoreStatus.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        else
                        {


                            var content = _rpack.Bytes;
                            int index = 0;
                            // A supported reply has byte 0 equal to 1 and more than 8 bytes in
                            // total. That length guarantees the flag, the link-status byte and all
                            // six MAC bytes exist before Array.Copy reads them.
                            if (content.Length > 8 && content[index++] == 1)
                            {
                                var linkStatus = content[index++];
                                // Link status codes 0–4 map to localized state names. Any other
                                // value is shown as the literal "Unknown".
                                switch (linkStatus)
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
                                var macBytes = new byte[6];
                                Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
                                // The MAC is shown as continuous uppercase hex with the dashes
                                // removed, so bytes 0A 1B 2C 3D 4E 5F give "0A1B2C3D4E5F".
                                var macStr = BitConverter.ToString(macBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macStr;
                                index += 6;
                                // Each later field is a length byte followed by ASCII text. ByteAt
                                // and AsciiAt give 0 or an empty string when the payload ends
                                // early, so a truncated tail leaves later fields empty instead of
                                // throwing.
                                var snLen = ByteAt(content, index++);
                                var snStr = (AsciiAt(_rpack.Bytes, index, snLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = snStr;
                                index += snLen;
                                var userLen = ByteAt(content, index++);
                                // Line feeds in the user field are turned into CR LF before NULs
                                // and spaces are stripped, so multi-line text keeps its breaks.
                                var userStr = (AsciiAt(_rpack.Bytes, index, userLen)).Replace("\n", "\r\n").Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = userStr;
                                index += userLen;
                                var downloadStatus = ByteAt(content, index++);
                                // The download status is a single byte shown as its decimal
                                // number.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = (downloadStatus).ToString();
                                var softLen = ByteAt(content, index++);
                                var softStr = (AsciiAt(_rpack.Bytes, index, softLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = softStr;
                                index += softLen;
                                var hardLen = ByteAt(content, index++);
                                var hardStr = (AsciiAt(_rpack.Bytes, index, hardLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = hardStr;

                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });

                            }
                            else if (content.Length > 0 && content[0] == 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }

                    }
                    break;

                // Server address reply. Byte 0 equal to 1 means supported, byte 1 is the address
                // length, and the address text follows, clipped to the payload by AsciiAt.
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        else
                        {
                            var content = _rpack.Bytes;
                            int index = 0;
                            if (content.Length > 1 && content[index++] == 1)
                            {
                                var serverLen = content[index++];
                                var serverStr = (AsciiAt(_rpack.Bytes, index, serverLen)).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = serverStr;
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (content.Length > 0 && content[0] == 0)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }


                        }
                    }
                    break;

                // Wireless command reply. Byte 5 is the result: 0 means success, 1 means
                // unsupported, anything else means error. Bytes 3–4 form the sub-command. There is
                // no length check, so a payload of 5 bytes or fewer throws.
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        else
                        {
                            var content = _rpack.Bytes;
                            if (content[5] == 0)
                            {
                                // The sub-command is big-endian, so bytes 0F 04 give 0x0f04.
                                int tempCmd = (content[3] << 8) + content[4];
                                switch (tempCmd)
                                {
                                    case 0x0f03:
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0f04:
                                        // A non-zero byte 8 is shown as that number with the text
                                        // " dbm*(-1)", for example 60 gives "60 dbm*(-1)". Zero
                                        // shows a localized error text and the error pulse.
                                        if (content[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{content[8]} dbm*(-1)";
                                            Task.Factory.StartNew(() => {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                            Task.Factory.StartNew(() => {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    // Same handling as 0x0f04, written to SystemCfgs[11] with the
                                    // SSID label instead of the Bluetooth name.
                                    case 0x0f05:
                                        if (content[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{content[8]} dbm*(-1)";
                                            Task.Factory.StartNew(() => {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("SSID")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                            Task.Factory.StartNew(() => {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    // An unrecognized sub-command with a success result is still
                                    // reported as an error.
                                    default:
                                        Task.Factory.StartNew(() => {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (content[5] == 1)
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;

                // Pass-through reply from a device module. It needs at least 7 bytes: bytes 2–3
                // are the sub-command, byte 4 is the status, bytes 5–6 are the data length, and
                // data starts at byte 7.
                case 0x68:
                    try
                    {


                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 7)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            // Communication and timeout counters for the pack selected in
                            // SerialConnectViewModel are reset, and IsPassThrough is set, before
                            // the data is read.
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var content = _rpack.Bytes;
                            var statu = content[4];
                            string info = "";
                            // The length is big-endian, so bytes 00 14 give 20. It bounds the text
                            // fields read with AsciiAt, and AsciiAt clips it again to the payload
                            // size.
                            var len = (content[5] << 8 | content[6]);
                            var cmd = (content[2] << 8 | content[3]);
                            switch (cmd)
                            {
                                case 0x0500:
                                    // Status bytes 7–18 are mapped to localized Valid/None, Yes/No
                                    // or Restarting/Normal texts, with 0x01 as the only positive
                                    // value. Byte 13 is skipped. A payload shorter than 19 bytes
                                    // throws here.
                                    BmsInstance.DMParameter.GpsSignal = content[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = content[8].ToString();
                                    BmsInstance.DMParameter.SimCard = content[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = content[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = content[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = content[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = content[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = content[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = content[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = content[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = content[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // The fixed-width layout is a 40-byte address field at offset
                                    // 7 and a 6-byte port field at offset 47, joined with ":".
                                    // AsciiAt does not strip the padding inside these fields.
                                    var ip = (AsciiAt(content, 7, 40) ?? "");
                                    var port = (AsciiAt(content, 47, 6) ?? "");
                                    BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                    break;
                                case 0x0503:
                                    // This value and the mileage below are big-endian 16-bit
                                    // numbers, so bytes 01 2C give 300.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (content[7] << 8 | content[8]);
                                    break;
                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = (content[7] << 8 | content[8]);
                                    break;
                                case 0x0506:
                                    BmsInstance.DMParameter.ReadICCID = (AsciiAt(content, 7, len) ?? "");
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = (AsciiAt(content, 7, len) ?? "");
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = (AsciiAt(content, 7, len) ?? "");
                                    break;
                                case 0x050b:
                                    BmsInstance.DMParameter.ReadLoggingTime = (content[7]);
                                    break;
                                case 0x050c:
                                    BmsInstance.DMParameter.ReadCommandData = (AsciiAt(content, 7, len) ?? "");
                                    break;
                                case 0x050f:
                                    var otherIp = (AsciiAt(content, 7, 40) ?? "");
                                    var otherPort = (AsciiAt(content, 47, 6) ?? "");
                                    BmsInstance.DMParameter.ReadOtherIp = otherIp + ":" + otherPort;
                                    break;
                                case 0x0511:
                                    // Two big-endian 32-bit values, at bytes 7–10 and 11–14. Bytes
                                    // 00 00 00 3C give 60.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (content[7] << 24) + (content[8] << 16) + (content[9] << 8) + content[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (content[11] << 24) + (content[12] << 16) + (content[13] << 8) + content[14];
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = (AsciiAt(content, 7, len) ?? "");
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = (AsciiAt(content, 7, len) ?? "");
                                    break;
                                case 0x0581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = (AsciiAt(content, 7, len) ?? "");
                                    // For this sub-command, the status byte is also turned into
                                    // descriptive text for the failure notice. Unknown codes leave
                                    // the text empty.
                                    switch (statu)
                                    {
                                        case 0x00:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 0x01:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 0x02:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 0x03:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 0x04:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 0x05:
                                            info = "OTHER ERROR";
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                // These sub-commands have no data to store. They still fall
                                // through to the success or failure notice below.
                                case 0x0501:
                                    break;
                                case 0x0504:
                                    break;
                                case 0x0508:
                                    break;
                                case 0x050a:
                                    break;
                                case 0x050d:
                                    break;
                                case 0x050e:
                                    break;
                                case 0x0510:
                                    break;
                                case 0x0512:
                                    break;

                                default:
                                    break;
                            }
                            // One notice per reply, decided only by the status byte. Status 0
                            // shows success. Anything else shows failure together with any text
                            // from the 0x0581 mapping.
                            if (statu == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess")}", $"{ResourceManager.Current.GetStringResourceByKey("Execute")}", 3
                                            , MessageBoxIcon.Success);
                                });

                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show($"{ResourceManager.Current.GetStringResourceByKey("ExecutionFailed")} {info}", $"{ResourceManager.Current.GetStringResourceByKey("Execute")}", 3
                                            , MessageBoxIcon.Error);
                                });
                            }
                            // The executing indicator is cleared once the reply is handled,
                            // whatever the status.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {

                        throw;
                    }
                    break;

                // Pass-through reply in the Xc format. Byte 0 is a flag choosing the field, bytes
                // 1–2 give the length, and the data follows from byte 3.
                case 0x69:
                    try
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 3)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var content = _rpack.Bytes.ToArray();
                            var flag = (int)content[0];
                            // The length is the bitwise OR of bytes 1 and 2, not a shifted 16-bit
                            // value, so 00 20 gives 32. Take then clips the data to the bytes
                            // actually present.
                            var len = (content[1] | content[2]);
                            content = content.Skip(3).Take(len).ToArray();

                            var str = System.Text.Encoding.ASCII.GetString(content);

                            string xcResult = null;
                            switch (flag)
                            {
                                case 0x01:
                                    break;
                                case 0x02:
                                    BmsInstance.DMParameter.XcReadDid = str.Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x03:
                                    #region 读取网络状态
                                    // Network status codes 0–5 map to localized messages. Other
                                    // codes leave xcResult null, and null is then stored.
                                    switch (ByteAt(content, 0))
                                    {
                                        case 0:
                                            xcResult = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                            break;
                                        case 1:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                            break;
                                        case 2:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                            break;
                                        case 3:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                            break;
                                        case 4:
                                            xcResult = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                            break;
                                        case 5:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                            break;
                                        default:
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadNetWorkStatus = xcResult;

                                    // The data layout after the status byte is: MAC length at byte
                                    // 1 and MAC text from byte 2, then serial-number length at
                                    // byte 2 + macLen and serial text after it.
                                    var xcMac = System.Text.Encoding.ASCII.GetString(content.Skip(2).Take(ByteAt(content, 1)).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    // The MAC text is split into two-character groups joined by
                                    // colons, so "A1B2C3" gives "A1:B2:C3". An odd trailing
                                    // character is dropped.
                                    var mac = string.Join(":", Enumerable.Range(0, xcMac.Length / 2).Select(i => xcMac.Substring(i * 2, 2)));
                                    BmsInstance.DMParameter.XcReadMac = mac;

                                    // With a 12-character MAC, the serial length is read at byte
                                    // 14 and the serial text starts at byte 15.
                                    BmsInstance.DMParameter.XcReadDistributionNetworkSn = System.Text.Encoding.ASCII.GetString(content.Skip(3 + ByteAt(content, 1)).Take(ByteAt(content, 2 + ByteAt(content, 1))).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    #endregion
                                    break;
                                case 0x04:
                                    BmsInstance.DMParameter.XcSoftwareVersion = str.Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x05:
                                    // Two length-prefixed strings in a row. The SSID length is at
                                    // byte 0 with text from byte 1. The password length follows
                                    // the SSID, and the password text follows that length. With a
                                    // 4-byte SSID, the password length is at byte 5 and the text
                                    // starts at byte 6.
                                    BmsInstance.DMParameter.XcReadSsid = System.Text.Encoding.ASCII.GetString(content.Skip(1).Take(ByteAt(content, 0)).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.DMParameter.XcReadPassword = System.Text.Encoding.ASCII.GetString(content.Skip(1 + ByteAt(content, 0) + 1).Take(ByteAt(content, 1 + ByteAt(content, 0))).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x06:
                                    break;
                                case 0x07:
                                    BmsInstance.DMParameter.XcReadLicense = str.Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x30:
                                    #region 读取WiFi名和RSSI
                                    // The test-state code is at byte 2 of the data. Codes 1–7 map
                                    // to localized messages, and any other code stores null.
                                    switch (ByteAt(content, 2))
                                    {
                                        case 1:
                                            xcResult = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                            break;
                                        case 2:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                            break;
                                        case 3:
                                            xcResult = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                            break;
                                        case 4:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                            break;
                                        case 5:
                                            xcResult = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                            break;
                                        case 6:
                                            xcResult = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                            break;
                                        case 7:
                                            xcResult = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                            break;
                                        default:
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadRssi = xcResult;
                                    #endregion
                                    break;
                                case 0x31:
                                    if (content.Length >= 4)
                                    {
                                        // Reversing the whole data array and reading from offset 0
                                        // decodes the last four bytes as a big-endian integer on
                                        // little-endian hosts. With exactly four bytes 00 00 00 2A
                                        // the value is 42.
                                        if (BitConverter.IsLittleEndian)
                                        {
                                            Array.Reverse(content);
                                        }
                                        int rssi = BitConverter.ToInt32(content, 0);
                                        BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                    catch (Exception)
                    {

                        throw;
                    }
                    break;

                // MCU information reply. Byte 0 equal to 0 means external clock and anything else
                // means internal. Byte 1 equal to 0 means normal. Bytes 2–3 are an unsigned
                // big-endian operating time, so 01 F4 gives "500".
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        else
                        {
                            var content = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.MCUFreqClockType = content[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = content[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort operatingTime = (ushort)((content[index++] << 8) + content[index++]);
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                // Generic text reply. Only when num is 0, the payload is longer than 25 bytes and
                // byte 0 is 0xE5 are the first 25 bytes compared with a fixed sequence. A match
                // shows success and a mismatch shows error. Every other payload gives no feedback.
                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;

                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                var selectBytes = bytes.Take(25);
                                var compareBytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF,
    0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (selectBytes.SequenceEqual(compareBytes))
                                {
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;

                // Any other command counts as a plain acknowledgement. A non-zero num shows the
                // error pulse and zero shows the success pulse. Status is restored in both cases.
                // A null payload does neither.
                default:


                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Bounds-tolerant byte read. A negative or past-the-end index returns 0 instead of
        /// throwing, so ByteAt(new byte[] { 5 }, 3) gives 0. The length-prefixed parsers rely on
        /// this so that a truncated payload reads as an empty field.
        /// </summary>
        private static byte ByteAt(byte[] bytes, int index)
        {
            return index >= 0 && index < bytes.Length ? bytes[index] : (byte)0;
        }

        /// <summary>
        /// Bounds-tolerant ASCII read. It returns an empty string for a negative index, a
        /// non-positive count or a start past the end, and otherwise clips count to the bytes
        /// available. For a 10-byte array, index 8 with count 5 decodes 2 characters. It never
        /// returns null.
        /// </summary>
        private static string AsciiAt(byte[] bytes, int index, int count)
        {
            if (index < 0 || count <= 0 || index >= bytes.Length)
            {
                return string.Empty;
            }
            return System.Text.Encoding.ASCII.GetString(bytes, index, Math.Min(count, bytes.Length - index));
        }

    }
}
