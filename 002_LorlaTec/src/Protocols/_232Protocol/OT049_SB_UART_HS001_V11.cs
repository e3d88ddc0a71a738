/*
 * Turns reply packets from a battery management board into values on the shared BMS model that the
 * monitoring and settings views read. AnalyseData switches on the packet's command byte. Each
 * branch reads its payload as big-endian fields at a running offset and writes the results into
 * BmsInstance, Common.GlobalMaster or TaskManager; most branches also call RestoreStatus.
 * Collections bound to the UI are rebuilt through the dispatcher, while success, error and
 * unsupported flags are pulsed briefly on pool threads. SelectSaveRecordTitle and
 * FillSaveRecordData add one trailing self-consumption column to saved history records and must
 * keep the same column order.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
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
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// Extends the V10 parser and overrides AnalyseData and the two saved-record column methods.
    /// Anything not overridden here keeps the base behaviour, including the helpers called below:
    /// GetFaultStr, GetProtectStr, GetAlarmStr, BalancedStatus2Array, DefaultStatus and the header
    /// and data-table helpers.
    /// </summary>
    public class OT049_SB_UART_HS001_V11 : OT049_SB_UART_HS001_V10
    {
        /// <summary>
        /// The base constructor runs first with the same BMS, so BmsInstance is already set when
        /// the identifier bytes are assigned. The Contains check keeps this object from being added
        /// to BmsInstance.Protocols a second time if the list already holds it.
        /// </summary>
        public OT049_SB_UART_HS001_V11(BMS bms) : base(bms)
        {
            ProtocolSerial = (byte)73;
            ProtocolVersion = (byte)17;
            CustomSerial = (byte)0;
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }

        /// <summary>
        /// Each call handles one received packet. _rpack.cmd picks the branch, _rpack.Bytes is the
        /// payload, and _rpack.num is treated as a status code: most branches take zero as success
        /// and anything else as an error. A null payload makes nearly every branch do nothing, and
        /// command bytes that are not listed fall through to a generic acknowledgement at the end.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte command = _rpack.cmd;
            switch (command)
            {
                // A status of 9 shows an error notice. Any other status counts as success and
                // raises ShowSuccess for about one second. RestoreStatus is called on both paths,
                // so the busy state is cleared whatever the outcome.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            Common.GlobalMaster.RestoreStatus();
                            // The Panuon notice must be created on the UI thread.
                            // CheckBeginInvokeOnUI runs the delegate at once when the caller is
                            // already on that thread, and otherwise queues it, so the parser does
                            // not wait for the notice.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                Panuon.UI.Silver.Notice.Show(Common.GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            Common.GlobalMaster.RestoreStatus();
                            // Pulses ShowSuccess true for about one second on a pool thread.
                            // Thread.Sleep therefore blocks that worker and not the thread that is
                            // parsing replies, which returns straight away.
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Payloads shorter than 20 bytes are dropped without any status change. A longer
                // payload is decoded as ASCII with all NUL and space characters removed, so the
                // bytes "AB 12" followed by two NULs become "AB12".
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Only the first payload byte is passed to InitPACKS. RestoreStatus is called
                // afterwards, so the busy state clears only after the packs have been set up.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        Common.GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The analog block is decoded from the payload, the board address and the
                        // info length, and only entry 0 of packs is used below. A null entry 0
                        // sends control to the else branch, which logs the failure and counts it.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // BmsInstance.SelectPack is 1-based, so every write in this block goes
                            // to MonitoringData[SelectPack - 1]. Selecting pack 1 fills element 0.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Total voltage is divided by 1000 and current by 100. A raw voltage
                            // of 52800 becomes 52.8, and a raw current of 1250 becomes 12.5. The
                            // current is cast to int before the division.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)(int)analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = (double)analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = (double)analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = (double)analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = (double)analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scales as the pack
                            // totals above: /1000 for voltage and /100 for current, with the
                            // current cast to int first.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)(int)analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = (double)analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = (double)analog.packs[0].AllRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalChargeCapacity = (double)analog.packs[0].TotalCHGCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TotalDischargeCapacity = (double)analog.packs[0].TotalDSGCapacity;
                            // The cell list and the max/min statistics are refreshed only when the
                            // reply reports at least one cell. With BatteryNum 0, the previous
                            // cells and statistics stay as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection that views bind to,
                                // so it is rebuilt on the UI thread. The delegate reads
                                // BmsInstance.SelectPack when it runs, not when it is queued.
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    // Before the list is cleared, each existing cell's Alarm and
                                    // IsBalanced values are saved. The rebuilt cells can then keep
                                    // the flags set by the last 0x44 reply until the next 0x44
                                    // arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldBalances = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage singleBattery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(singleBattery.Alarm);
                                            oldBalances.Add(singleBattery.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // The old flags are reused only when the old list had
                                            // at least as many cells as the new count. If 16 cells
                                            // replace 16, each keeps its flags. If 16 replace 8,
                                            // all 16 start as Normal and not balanced.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (analog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[i] : PACKData.AlarmEnum.Normal, (analog.packs[0].BatteryNum <= oldBalances.Count) ? oldBalances[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // With no cells shown yet, there are no flags to keep, so
                                        // the cells are built with the shorter constructor. Their
                                        // alarm and balance values then come from that
                                        // constructor's defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int cell = 0; cell < analog.packs[0].BatteryNum; cell++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(cell + 1, analog.packs[0].SingleBatteryVoltages[cell]));
                                        }
                                    }
                                });
                                // The statistics are computed on the calling thread from the
                                // parsed array rather than from the rebuilt collection. They are
                                // therefore set at once, even though the collection update is
                                // still queued on the UI thread.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = Enumerable.Max((IEnumerable<double>)analog.packs[0].SingleBatteryVoltages);
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = Enumerable.Min((IEnumerable<double>)analog.packs[0].SingleBatteryVoltages);
                                // Array.IndexOf returns the first matching position, and 1 is
                                // added to give a 1-based cell number. For voltages {3301, 3310,
                                // 3290}, the max is 3310 at cell 2, the min is 3290 at cell 3, and
                                // the difference is 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // The temperature list is rebuilt on the UI thread in the same way as
                            // the cells. The last two readings get fixed labels, and the earlier
                            // ones are numbered in order.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell flags, old temperature alarms are reused
                                        // one index at a time. Any index below the old count keeps
                                        // its alarm, and only indexes beyond it start as Normal.
                                        ObservableCollection<PACKData.AlarmEnum> oldTemperatureAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldTemperatureAlarms.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int k = 0; k < analog.packs[0].TemperatureNum; k++)
                                        {
                                            // With TemperatureNum 6, indexes 0–3 are labelled with
                                            // the TemperatureHeader text plus 1–4, index 4 gets
                                            // the MOS label and index 5 the ENV label. With
                                            // TemperatureNum 1, the only reading gets the ENV
                                            // label.
                                            if (k < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Each reading is converted as (raw - 2730) * 0.1
                                                // and rounded to one decimal place. A raw value of
                                                // 2980 becomes 25.0, and 2725 becomes -0.5.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1), Math.Round(((double)analog.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (k < Enumerable.Count(oldTemperatureAlarms)) ? oldTemperatureAlarms[k] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (k == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (k < Enumerable.Count(oldTemperatureAlarms)) ? oldTemperatureAlarms[k] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (k == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[k] - 2730.0) * 0.1, 1), (k < Enumerable.Count(oldTemperatureAlarms)) ? oldTemperatureAlarms[k] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int l = 0; l < analog.packs[0].TemperatureNum; l++)
                                        {
                                            if (l < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (l + 1), Math.Round(((double)analog.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (l == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (l == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[l] - 2730.0) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // Publishes the selected pack's entry as the current monitoring data.
                            // This happens before the queued UI delegates have replaced its cell
                            // and temperature lists.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            Common.GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Logging depends on the Log setting in SysConfig, but errIndex in
                            // TaskManager is incremented on every failed decode, whether or not
                            // the log line is written.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                Common.LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm replies update per-cell and per-temperature alarms, the pack state flags
                // and the three status strings. Any exception during the decode is caught and
                // counted in the same way as a null entry.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms alarmPack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarmPack != null && alarmPack.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarmPack.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into one flag per cell. The loop below reads that array at the
                                // same index as the cell.
                                bool[] balanced = BalancedStatus2Array(new byte[2] { alarmPack.packs[0].EqualisationStates1, alarmPack.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the displayed cell count
                                // equals the alarm count. Cells therefore need to be built by a
                                // 0x42 reply with a matching count first; otherwise the cell
                                // alarms in this reply are skipped.
                                if (alarmPack.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmPack.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarmPack.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmPack.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                    }
                                }
                                // Temperature alarms follow the same rule. They are applied only
                                // when the displayed temperature list has exactly as many entries
                                // as the alarm array.
                                if (alarmPack.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmPack.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int j = 0; j < alarmPack.packs[0].TemperatureAlarms.Length; j++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[j].Alarm = alarmPack.packs[0].TemperatureAlarms[j];
                                    }
                                }
                                // Each flag is a single bit of a status byte. A ProtectStates3
                                // value of 0x03 sets both BTStatus and WIFIStatus, and a
                                // ProtectStates2 value of 0x80 sets FullyCharge.
                                BmsInstance.PackStates.FullyCharge = (alarmPack.packs[0].ProtectStates2 & 0x80) == 128;
                                BmsInstance.PackStates.BTStatus = (alarmPack.packs[0].ProtectStates3 & 1) == 1;
                                BmsInstance.PackStates.WIFIStatus = (alarmPack.packs[0].ProtectStates3 & 2) == 2;
                                // InstructionsStates bits map to state updates as follows: bit 1
                                // is the charge MOS, bit 2 the discharge MOS, bit 7 the heater,
                                // bit 5 ACin and bit 0 Limit. An InstructionsStates value of 0x06
                                // reports both MOS flags as true.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarmPack.packs[0].InstructionsStates & 2) == 2);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarmPack.packs[0].InstructionsStates & 4) == 4);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarmPack.packs[0].InstructionsStates & 0x80) == 128);
                                BmsInstance.PackStates.ACin = (alarmPack.packs[0].InstructionsStates & 0x20) == 32;
                                BmsInstance.PackStates.Limit = (alarmPack.packs[0].InstructionsStates & 1) == 1;
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarmPack.packs[0].ControlStates & 0x40) == 64);
                                // The charge and discharge direction comes from the sign of
                                // SelectCurrent stored by the last 0x42 reply, not from this
                                // packet. A current of exactly 0 sets both flags to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                                // These two ControlStates bits have inverted sense: a set bit
                                // turns the enable off. A ControlStates value of 0x20 disables the
                                // LED alarm, and 0x10 disables the limit. Bit 0 for the beep alarm
                                // has the usual sense.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((alarmPack.packs[0].ControlStates & 0x20) != 32);
                                BmsInstance.PackStates.UpdateLimitEnable((alarmPack.packs[0].ControlStates & 0x10) != 16);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmPack.packs[0].ControlStates & 1) == 1);
                                // The three status strings are stored per pack at SelectPack - 1
                                // and then copied to the Current* properties.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmPack.packs[0].ErrStates, alarmPack.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmPack.packs[0].ProtectStates1, alarmPack.packs[0].ProtectStates2, alarmPack.packs[0].InstructionsStates, alarmPack.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmPack.packs[0].AlarmStates1, alarmPack.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus works as a one-shot. The first alarm reply after
                                // it is set copies the inverse of ControlStates bit 3 into the
                                // system config 0x99_0809 and then clears the flag. Later replies
                                // leave that setting alone until DefaultStatus is set again.
                                if (base.DefaultStatus)
                                {
                                    Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmPack.packs[0].ControlStates & 8) == 8);
                                    base.DefaultStatus = false;
                                }
                                Common.GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    Common.LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception e)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                Common.LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The software version is read from exactly the first 20 bytes, so the payload
                // must be at least 20 bytes long. Encoding.GetString throws on a shorter array,
                // and that exception is not caught here.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                // The last 10 bytes hold the hardware version, and everything before them holds
                // the pack software version. In a 30-byte payload, bytes 0–19 are the software
                // version and bytes 20–29 the hardware version. NULs and spaces are removed from
                // both.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        int versionLength = _rpack.Bytes.Length - 10;
                        string packSoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, versionLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = packSoftwareVersion;
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, versionLength, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                // The character count is half of InfoLen. The first 20 characters form BMSInfo,
                // and any characters after them form PACKInfo. With InfoLen 80, characters 0–19 go
                // to BMSInfo and 20–39 to PACKInfo.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        int length = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packLength = length - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                string ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += ch;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packLength)
                                {
                                    string ch2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += ch2;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is updated only when the count goes past 20. If it is 20 or
                        // fewer, the previous PACKInfo value stays, and only BMSInfo changes.
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // History records arrive one per reply. An empty payload, a null payload or any
                // decode exception sets IsReadBoardRecords to false, and this is how reading ends.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Record layout: six time bytes; a cell count N and N 16-bit voltages;
                            // a temperature count M and M 16-bit temperatures; current, total
                            // voltage, remaining capacity and full capacity; six status bytes; one
                            // 16-bit pair; and a 16-bit self-consumption value.
                            byte[] data = _rpack.Bytes;
                            SinglePackData record = new SinglePackData();
                            record.PackNo = 1;
                            int offset = 0;
                            string time = string.Empty;
                            // The year byte is added to 2000, and the other time parts are written
                            // without zero padding. The bytes 24, 3, 5, 14, 7, 9 give "2024-3-5
                            // 14:7:9".
                            time += data[offset++] + 2000;
                            time += "-";
                            time = time + data[offset++] + "-";
                            time = time + data[offset++] + " ";
                            time = time + data[offset++] + ":";
                            time = time + data[offset++] + ":";
                            time += data[offset++];
                            record.DataTime = time;
                            // Index is the 1-based position the record will have, counted from
                            // BoardData before the record is appended on the UI thread.
                            record.Index = Enumerable.Count(BmsInstance.BoardData) + 1;
                            int cellCount = data[offset++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                // Each value is read big-endian. C# evaluates operands from left
                                // to right, so the high byte is always read before the low byte.
                                // The bytes 0x0C 0xE4 give 3300.
                                record.SingleBMSVoltages.Add((double)(ushort)((data[offset++] << 8) + data[offset++]));
                            }
                            int temperatureCount = data[offset++];
                            for (int i = 0; i < temperatureCount; i++)
                            {
                                // Temperatures use the same offset as the live view: the bytes
                                // 0x0B 0xA4 give 2980, and (2980 - 2730) / 10 = 25.0.
                                double temperature = ((data[offset++] << 8) + data[offset++] - 2730.0) / 10.0;
                                record.Temperatures.Add(temperature);
                            }
                            // The short cast makes the current signed before it is divided by 100.
                            // The bytes 0xFF 0x38 give 65336, which becomes -200 and then -2.0.
                            record.Current = (short)((data[offset++] << 8) + data[offset++]) / 100.0;
                            record.TotalVoltage = (ushort)((data[offset++] << 8) + data[offset++]) / 1000.0;
                            // Both capacities are multiplied by 10. SOC is computed as remaining /
                            // full * 100, rounded to a whole number and clamped to 0–100, so 5000
                            // / 10000 gives 50.
                            record.RemainingCapacity = (ushort)((data[offset++] << 8) + data[offset++]) * 10;
                            record.FullCapacity = (ushort)((data[offset++] << 8) + data[offset++]) * 10;
                            // With a full capacity of 0, the double division gives +Infinity when
                            // some capacity remains, which the clamp turns into 100. With 0
                            // remaining as well, it gives NaN, which passes both checks unchanged.
                            double soc = Math.Round((double)record.RemainingCapacity / (double)record.FullCapacity * 100.0, 0);
                            if (soc > 100.0)
                            {
                                soc = 100.0;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0.0;
                            }
                            record.SOC = soc;
                            byte protect1 = data[offset++];
                            byte protect2 = data[offset++];
                            byte fault = data[offset++];
                            byte alarm1 = data[offset++];
                            byte alarm2 = data[offset++];
                            byte instruction = data[offset++];
                            // Max and Min on an empty voltage list throw
                            // InvalidOperationException. A record with zero cells therefore lands
                            // in the catch block and ends the record reading.
                            record.SingleMaxVoltage = Enumerable.Max((IEnumerable<double>)record.SingleBMSVoltages);
                            record.SingleMinVoltage = Enumerable.Min((IEnumerable<double>)record.SingleBMSVoltages);
                            record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
                            record.ErrMsg = GetFaultStr(fault, 0);
                            // History records carry no third protection byte, so null is passed
                            // for that argument. The fault text uses only one byte, with 0 as the
                            // second.
                            record.ProtectMsg = GetProtectStr(protect1, protect2, instruction, null);
                            record.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            Common.GlobalMaster.ByteArray2Int(new byte[2] { data[offset++], data[offset++] });
                            // The self-consumption value is read from the two bytes after the pair
                            // consumed on the line above and scaled by 0.1, so a raw 25 becomes
                            // 2.5. It is kept as a string in StrFlag1, which FillSaveRecordData
                            // writes as the last column.
                            double selfConsumption = (double)Common.GlobalMaster.ByteArray2Int(new byte[2] { data[offset++], data[offset++] }) * 0.1;
                            record.StrFlag1 = selfConsumption.ToString();
                            // While isGenedSaveRecordsCloumn is false, this record's cell and
                            // temperature counts are sent with the GenBoardColumn token. Any
                            // listener for that token can then build matching columns for the
                            // record grid.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is changed only on the UI thread. After the add, the
                            // ScrollLast1 message is sent, once the new record is in the
                            // collection.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                BmsInstance.BoardData.Add(record);
                                Messenger.Default.Send(new object(), "ScrollLast1");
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
                // The clock reply pads every part except the year to two digits. The bytes 24, 3,
                // 5, 14, 7, 9 give "2024-03-05 14:07:09", unlike the unpadded history timestamps.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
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
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Parameter transfer replies come in pairs: one command byte acknowledges a write,
                // and the next one carries read data. The "(n/15)" labels are fixed per command,
                // and their order is not the command order. For example, 0xD6 is step 3 and 0xD4
                // is step 4.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // A nonzero status clears ShowExecuting and shows the error flag for about
                        // two seconds. The progress label below is still updated either way.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Read layout: an enable byte, then big-endian warning, protection and recovery
                // values each divided by 1000 and formatted with three decimals, then a delay byte
                // multiplied by 100. The bytes 0x0D 0x48 give 3400 and "3.400", and a delay of 20
                // gives "2000".
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        // The payload is decoded even when the status was nonzero. The form
                        // therefore receives whatever values the reply carries.
                        BmsInstance.FormCfg1[0].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
                        byte delay = data[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100L).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Same layout as 0xD1, written to FormCfg1 slot 1 and reported as step 2.
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
                        byte delay = data[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100L).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Same layout as 0xD1, written to FormCfg1 slot 2. The progress label is step 4,
                // while 0xD7 for slot 3 is step 3.
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
                        byte delay = data[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100L).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Same layout as 0xD1, written to FormCfg1 slot 3 and reported as step 3.
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warning / 1000.0, 3).ToString("F3"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protect / 1000.0, 3).ToString("F3"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recovery / 1000.0, 3).ToString("F3"));
                        byte delay = data[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100L).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // The values go into BmsCfgs slot 0 as raw integers without scaling. Only the
                // trailing delay byte is multiplied by 100, so a delay of 5 gives 500.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[offset++] != 0;
                        int value = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                        int value2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
                        byte delay = data[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[offset++] != 0;
                        // The values are read as signed 16-bit numbers and stored as absolute
                        // values. The bytes 0xFF 0x9C give -100, which is stored as 100.
                        short value = (short)((data[offset++] << 8) + data[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                        short value2 = (short)((data[offset++] << 8) + data[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value2));
                        byte delay = data[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Acknowledgement of step 9; it updates only the status, the error pulse and the
                // progress label.
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Temperature parameter read. An enable byte is followed by two blocks of three
                // 16-bit values, and each value is shown as raw / 10 rounded to two decimals minus
                // 273. The raw value 2981 becomes "25.10", the same result as the (raw - 2730) *
                // 0.1 rule used for live readings.
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
                        // The second block goes to FormCfg2 slot 2 and takes its enable flag from
                        // slot 0, because the reply carries only one enable byte for both blocks.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        int warning2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)warning2 / 10.0, 2) - 273.0).ToString("F2"));
                        int protect2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)protect2 / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)recovery2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Same two-block temperature layout as 0xDD. The first block goes to FormCfg2 slot
                // 1, and the second to slot 3, which shares slot 1's enable flag.
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        int warning2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)warning2 / 10.0, 2) - 273.0).ToString("F2"));
                        int protect2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)protect2 / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)recovery2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Two more BmsCfgs slot 2 entries. The value is taken as the absolute value of a
                // signed 16-bit number, and the delay byte is multiplied by 25 rather than 100, so
                // a delay of 8 gives 200.
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        short value = (short)((data[offset++] << 8) + data[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                        byte delay = data[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Reads a single byte, multiplies it by 25 and stores it as the last BmsCfgs slot
                // 2 entry. A byte of 4 gives 100.
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        byte delay = data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Two 16-bit values for BmsCfgs slot 3. The first is divided by 1000 as a double,
                // so 3450 becomes 3.45. The second is stored unscaled.
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        int voltage = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)voltage / 1000.0);
                        int value = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Same layout as 0xA0 but fills entries 0 and 1 of BmsCfgs slot 3 and reports step
                // 12.
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        int voltage = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)voltage / 1000.0);
                        int value = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Fills BmsCfgs slot 1: a 16-bit value divided by 1000, a raw 16-bit value and a
                // single raw byte, in that order.
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        int voltage = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)voltage / 1000.0);
                        int value = (data[offset++] << 8) + data[offset++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                        byte value2 = data[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value2);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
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
                // Same temperature layout as one block of 0xDD, with a single block for FormCfg2
                // slot 4.
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. ShowExecuting is cleared at once rather than only
                // on error, and the progress label is emptied to mark the end of the sequence.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read reply. ShowExecuting is cleared before parsing, so the error pulse
                // does not need to clear it again.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        // The first temperature block fills FormCfg2 slot 6 and the second fills
                        // slot 5, which copies slot 6's enable flag. This is the reverse of the
                        // slot order used by 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].IsEnable = data[offset++] != 0;
                        int warning = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)warning / 10.0, 2) - 273.0).ToString("F2"));
                        int protect = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)protect / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)recovery / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        int warning2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)warning2 / 10.0, 2) - 273.0).ToString("F2"));
                        int protect2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)protect2 / 10.0, 2) - 273.0).ToString("F2"));
                        int recovery2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)recovery2 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                // Three big-endian 16-bit values, each multiplied by 10, go into SystemCfgs slot
                // 5; the bytes 0x01 0xF4 give 500 and then 5000. Here SetValue is assigned as a
                // property rather than called as a method.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        int value = (data[offset++] << 8) + data[offset++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                        int value2 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                        int value3 = (data[offset++] << 8) + data[offset++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One unscaled 16-bit value goes into SystemCfgs slot 3, followed by the success
                // pulse.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        int value = (data[offset++] << 8) + data[offset++];
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A payload of exactly three bytes sets the CAN protocol, the RS485 protocol and
                // the mode in that order. Any other length sets all three to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[offset++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[offset++];
                            BmsInstance.ProtocolSetting.Mode = data[offset++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Layout: a CAN count, that many serial bytes, an RS485 count, then that many
                // serial bytes. The bytes 2, 5, 7, 1, 3 add CAN serials 5 and 7 and RS485 serial
                // 3. The lists are appended to and are not cleared here.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        byte canCount = data[offset++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[offset++]));
                        }
                        byte rs485Count = data[offset++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[offset++]));
                        }
                    }
                    break;
                // Fills in protocol names for serials already listed by a 0x60 reply. PACKCOMMAND
                // gives the request context: byte 0 selects the text encoding, byte 1 the list,
                // and byte 2 the expected count.
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            Common.GlobalMaster.RestoreStatus();
                            byte[] data = _rpack.Bytes;
                            int offset = 0;
                            byte count = data[offset++];
                            bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                            // If the count byte differs from the count in the request, the whole
                            // packet is ignored and no names change.
                            if (count == _rpack.PACKCOMMAND[2])
                            {
                                // A value of 1 in PACKCOMMAND byte 1 selects the RS485 list, and
                                // any other value selects the CAN list.
                                ObservableCollection<ProtocolItem> protocolList = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < count; i++)
                                {
                                    byte protocolNumber = data[offset++];
                                    string name = "";
                                    if (isAscii)
                                    {
                                        // Each entry is a serial byte followed by a NUL-terminated
                                        // name. The bytes 5, 'A', 'B', 0, 7, 'C', 0 name serial 5
                                        // "AB" and serial 7 "C".
                                        while (offset < data.Length)
                                        {
                                            string ch = Encoding.ASCII.GetString(data, offset++, 1);
                                            if (ch == "\0")
                                            {
                                                break;
                                            }
                                            name += ch;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> list = new List<byte>();
                                        while (offset < data.Length)
                                        {
                                            byte item = data[offset++];
                                            if (item == 0)
                                            {
                                                break;
                                            }
                                            list.Add(item);
                                        }
                                        // If the hex text of the name bytes starts with "E",
                                        // meaning the first byte is in the range 0xE0–0xEF, the
                                        // name is decoded as UTF-8. Otherwise it is decoded as
                                        // GB2312. An empty name gives an empty hex string and so
                                        // takes the GB2312 path, which yields an empty name.
                                        if (BitConverter.ToString(list.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            name = Encoding.UTF8.GetString(list.ToArray());
                                        }
                                        else
                                        {
                                            name = Encoding.GetEncoding("GB2312").GetString(list.ToArray());
                                        }
                                    }
                                    // Names are matched by serial number, and serials with no
                                    // entry in the chosen list are skipped.
                                    ProtocolItem protocolItem = protocolList.FirstOrDefault((ProtocolItem n) => n.ProtocolSerial == protocolNumber);
                                    if (protocolItem != null)
                                    {
                                        protocolItem.ProtocolName = name;
                                    }
                                }
                            }
                        }
                        break;
                    }
                // Two serial bytes are turned into positions in the CAN and RS485 lists. A serial
                // that is not found leaves that setting unchanged. The mode is set to -2 on both
                // paths, and a payload of any other length sets both protocols to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int offset = 0;
                        if (data.Length == 2)
                        {
                            byte canSerial = data[offset++];
                            for (int i = 0; i < Enumerable.Count(BmsInstance.CANProtocolList); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485Serial = data[offset++];
                            for (int i = 0; i < Enumerable.Count(BmsInstance.RS485ProtocolList); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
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
                // The 0x64, 0x66, 0x67 and 0x80 branches reset the selected pack's communication
                // counter in TaskManager and set Analysed. They do not call RestoreStatus.
                case 0x64:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    // The counter index comes from SerialConnectViewModel.SelectPack, not from
                    // BmsInstance.SelectPack.
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    // A nonzero status shows the error pulse and skips the payload entirely.
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] networkReply = _rpack.Bytes;
                    int networkOffset = 0;
                    // A first byte of 1 means the reply carries data. After it come a state byte,
                    // a six-byte MAC, two length-prefixed strings, a single number byte, and two
                    // more length-prefixed strings.
                    if (networkReply[networkOffset++] == 1)
                    {
                        byte state = networkReply[networkOffset++];
                        // The state byte picks a localized label for values 0–4. Any other value
                        // shows the literal text "Unknown".
                        switch (state)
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
                        // The six MAC bytes are shown as hex without separators. The bytes A1 B2
                        // C3 D4 E5 F6 become "A1B2C3D4E5F6".
                        byte[] mac = new byte[6];
                        Array.Copy(_rpack.Bytes, networkOffset, mac, 0, 6);
                        string setStrValue = BitConverter.ToString(mac).Replace("-", "");
                        BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = setStrValue;
                        networkOffset += 6;
                        // Each length byte gives how many of the following bytes to decode as
                        // ASCII, and the offset moves past them. A length of 0 gives an empty
                        // string.
                        byte firstLength = networkReply[networkOffset++];
                        string firstText = Encoding.ASCII.GetString(_rpack.Bytes, networkOffset, firstLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firstText;
                        networkOffset += firstLength;
                        byte secondLength = networkReply[networkOffset++];
                        string secondText = Encoding.ASCII.GetString(_rpack.Bytes, networkOffset, secondLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = secondText;
                        networkOffset += secondLength;
                        // This number byte has no length prefix and is shown as its decimal value.
                        byte numberValue = networkReply[networkOffset++];
                        BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = numberValue.ToString();
                        byte thirdLength = networkReply[networkOffset++];
                        string thirdText = Encoding.ASCII.GetString(_rpack.Bytes, networkOffset, thirdLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = thirdText;
                        networkOffset += thirdLength;
                        byte fourthLength = networkReply[networkOffset++];
                        string fourthText = Encoding.ASCII.GetString(_rpack.Bytes, networkOffset, fourthLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = fourthText;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else if (networkReply[0] == 0)
                    {
                        // A first byte of 0 shows the unsupported flag for about two seconds. Any
                        // value other than 0 or 1 shows the error flag instead.
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowUnSup = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowUnSup = false;
                        });
                    }
                    else
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                // A first byte of 1 is followed by a length byte and that many ASCII bytes for the
                // name shown in SystemCfgs slot 9. The values 0 and other bytes are handled as in
                // 0x64.
                case 0x66:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] nameReply = _rpack.Bytes;
                    int nameOffset = 0;
                    if (nameReply[nameOffset++] == 1)
                    {
                        byte nameLength = nameReply[nameOffset++];
                        string deviceName = Encoding.ASCII.GetString(_rpack.Bytes, nameOffset, nameLength).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = deviceName;
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else if (nameReply[0] == 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowUnSup = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowUnSup = false;
                        });
                    }
                    else
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                case 0x67:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] signalReply = _rpack.Bytes;
                    // Byte 5 is the result code, where 0 means success and 1 unsupported. Bytes 3
                    // and 4 form a big-endian number that chooses how the rest of the reply is
                    // read.
                    if (signalReply[5] == 0)
                    {
                        switch ((signalReply[3] << 8) + signalReply[4])
                        {
                            case 3843:
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                break;
                            // A nonzero byte 8 is shown as "<n> dbm*(-1)" in SystemCfgs slot 10,
                            // so 65 gives "65 dbm*(-1)". A zero byte 8 shows an error text made
                            // from two resource strings and triggers the error pulse.
                            case 3844:
                                if (signalReply[8] > 0)
                                {
                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = signalReply[8] + " dbm*(-1)";
                                    Task.Factory.StartNew(delegate
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                    Task.Factory.StartNew(delegate
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                                break;
                            // Same handling as the previous case but writes to SystemCfgs slot 11,
                            // with a different resource key in the error text.
                            case 3845:
                                if (signalReply[8] > 0)
                                {
                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = signalReply[8] + " dbm*(-1)";
                                    Task.Factory.StartNew(delegate
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                    Task.Factory.StartNew(delegate
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                                break;
                            // Any other value in bytes 3 and 4 counts as an error, even though the
                            // result code reported success.
                            default:
                                Task.Factory.StartNew(delegate
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                        }
                    }
                    else if (signalReply[5] == 1)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowUnSup = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowUnSup = false;
                        });
                    }
                    else
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;
                case 0x80:
                    if (_rpack.Bytes == null)
                    {
                        break;
                    }
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    if (_rpack.num != 0)
                    {
                        Task.Factory.StartNew(delegate
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                        break;
                    }
                    byte[] mcuReply = _rpack.Bytes;
                    int mcuOffset = 0;
                    // A nonzero byte 0 gives the "internal" label, and a nonzero byte 1 gives the
                    // "abnormal" label. Bytes 2 and 3 form a big-endian operating time shown as a
                    // plain number, so 0x01 0x2C gives "300".
                    BmsInstance.MCUFreqClockType = ((mcuReply[mcuOffset++] != 0) ? ResourceManager.Current.GetStringResourceByKey("internal") : ResourceManager.Current.GetStringResourceByKey("external"));
                    BmsInstance.AbnormalStatusOfMCU = ((mcuReply[mcuOffset++] != 0) ? ResourceManager.Current.GetStringResourceByKey("abnormal") : ResourceManager.Current.GetStringResourceByKey("normal"));
                    int operatingTime = (mcuReply[mcuOffset++] << 8) + mcuReply[mcuOffset++];
                    BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0xF1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // The three totals are decoded only when the status is zero. Two four-byte
                        // values are scaled by 0.001 and one two-byte value by 0.1. The result
                        // window is shown in both cases, with the status deciding success or
                        // failure.
                        if (_rpack.num == 0)
                        {
                            byte[] data = _rpack.Bytes;
                            int offset = 0;
                            Common.GlobalMaster.GetSystemConfig("TotalInfoMO_TotalCHGElectronic").SetValue = (double)Common.GlobalMaster.ByteArray2Double(new byte[4] { data[offset++], data[offset++], data[offset++], data[offset++] }) * 0.001;
                            Common.GlobalMaster.GetSystemConfig("TotalInfoMO_TotalDSGElectronic").SetValue = (double)Common.GlobalMaster.ByteArray2Double(new byte[4] { data[offset++], data[offset++], data[offset++], data[offset++] }) * 0.001;
                            Common.GlobalMaster.GetSystemConfig("TotalInfoSelfConsumption").SetValue = (double)Common.GlobalMaster.ByteArray2Int(new byte[2] { data[offset++], data[offset++] }) * 0.1;
                        }
                        Common.GlobalMaster.MessageWindowInfo(_rpack.num == 0, null, Panuon.UI.Silver.MessageBoxIcon.None);
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // The check runs only on a zero status with more than 25 bytes whose first
                        // byte matches. In every other case nothing is shown.
                        if (_rpack.num == 0)
                        {
                            byte[] data = _rpack.Bytes;
                            if (data.Length > 25 && data[0] == 229)
                            {
                                byte[] expected = new byte[25] {
                                229, 164, 141, 228, 189, 141, 229, 175, 132, 229,
                                173, 152, 229, 153, 168, 231, 154, 132, 229, 128,
                                188, 230, 152, 175, 58
                            };
                                // Only the first 25 bytes are compared with the expected sequence.
                                // A match pulses success, and any difference pulses the error
                                // flag.
                                if (Enumerable.SequenceEqual(Enumerable.Take(data, 25), expected))
                                {
                                    Task.Factory.StartNew(delegate
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(delegate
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
                // Any command byte without its own case is handled as a plain acknowledgement: a
                // nonzero status pulses the error flag for about two seconds, and zero pulses
                // success for about one second.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            Common.GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            Common.GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(delegate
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

        /// <summary>
        /// The base header groups come first, in this order: left columns, one column per cell,
        /// then one per temperature. A single StrFlag1 column is added last, with its header text
        /// built from the listed resource-key parts.
        /// </summary>
        public override ObservableCollection<HeaderBindingInfo> SelectSaveRecordTitle()
        {
            ObservableCollection<HeaderBindingInfo> result = new ObservableCollection<HeaderBindingInfo>
            {
                new HeaderBindingInfo("StrFlag1", new string[6] { "SelfConsumption", "(", "％", "/", "Moon", ")" }, true)
            };
            ObservableCollection<HeaderBindingInfo> value = result;
            // The order of these Concat calls must match the writes in FillSaveRecordData.
            // Otherwise each value would land under the wrong header.
            return new ObservableCollection<HeaderBindingInfo>(HeaderLeftData().Concat(HeaderSingleBatterData()).Concat(HeaderTemperatureData())
                .Concat(value));
        }

        /// <summary>
        /// The index is passed by ref, so each helper writes its own columns and moves the index
        /// past them for the next helper.
        /// </summary>
        public override void FillSaveRecordData(DataRow dr, ref int index, SinglePackData pack)
        {
            DataTableLeftData(dr, ref index, pack);
            DataTableSingleBatterData(dr, ref index, pack);
            DataTableTemperatureData(dr, ref index, pack);
            // StrFlag1 holds the self-consumption text set when a 0xA1 record was decoded, and it
            // fills the column added last by SelectSaveRecordTitle.
            dr[index++] = pack.StrFlag1;
        }
    }
}
