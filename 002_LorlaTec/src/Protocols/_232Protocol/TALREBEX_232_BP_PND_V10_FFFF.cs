/*
 * Decodes replies from a battery management board received over a serial link and pushes the
 * values into the shared BmsInstance state that the monitoring and settings views read.
 * AnalyseData is the single entry point. It switches on the reply's command byte and, in most
 * cases, calls GlobalMaster.RestoreStatus, reads big-endian fields from _rpack.Bytes, and writes
 * scaled values into pack monitoring data, parameter forms or protocol settings. Live readings
 * work as a pair: 0x42 rebuilds the cell and temperature lists, and 0x44 then fills their alarm
 * and balance flags, but only when the list lengths match. Parameter replies report progress
 * through ReadStatu as numbered steps "(n/15)". Success and error are shown as short flag pulses
 * run on background tasks.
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
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_PND_V10_FFFF : RS232Protocal
    {
        /// <summary>
        /// Runs the base setup first, then turns on ShowStaticBalance. This makes the static
        /// balance indicator visible for this protocol; the 0x44 handler fills that indicator from
        /// bit 0x40 of ControlStates.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowStaticBalance = true;
        }

        /// <summary>
        /// Routes one received reply by its command byte. Nearly every case reads the payload only
        /// after checking that Bytes is not null; 0x63 does not read Bytes at all. Only the 0x42
        /// failure paths return early. Every other case leaves through break. Commands with no case
        /// of their own fall to default, which treats num as a status code: 0 pulses success and
        /// any other value pulses error.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Acknowledgement handling: a num of 9 is reported as a failure through an
                // on-screen notice, and any other num counts as success and pulses ShowSuccess.
                // RestoreStatus runs in both branches.
                case 0x63:
                    if (_rpack.num == 9)//失败
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show touches UI elements, so it is marshalled through
                        // CheckBeginInvokeOnUI. The helper runs the action at once when already on
                        // the UI thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success pulse sets ShowSuccess, sleeps one second on a thread-pool
                        // thread and clears it. The serial receive path that called AnalyseData is
                        // not blocked while the indicator is shown.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Accepts only payloads of at least 20 bytes. It decodes the whole payload as
                // ASCII and strips NUL and space characters, so "AB 12" followed by two NULs
                // becomes "AB12". Shorter payloads are ignored silently, and RestoreStatus is not
                // called for them.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? string.Empty).Replace("\0", string.Empty).Replace(" ", string.Empty);
                    }
                    break;
                // Passes the first payload byte to InitPACKS and then resets the TaskManager
                // bookkeeping for the pack chosen in the serial connection view. This case does
                // not call RestoreStatus.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // The communication counter and the timeout counter are both indexed by
                        // SerialConnectViewModel.SelectPack. The rest of this method indexes by
                        // BmsInstance.SelectPack, which is a different source. Setting Analysed
                        // marks that this reply was processed.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    //packs
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the analog payload. Its second argument is true when
                        // PACKCOMMAND[0] is 0xFF. Only pack index 0 of the result is used below.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        int packindex = 0;
                        // The parse must yield a non-null first pack. If it does not, the else
                        // branch at the end logs the reply, counts it in errIndex and returns.
                        if (analog != null && analog.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            #region 总电压检查
                            // Sums the cell voltages so the sum can be checked against the
                            // reported pack total before any value is published.
                            double tVoltage = 0;
                            foreach (var item in analog.packs[packindex].SingleBatteryVoltages)
                            {
                                tVoltage += item;
                            }
                            // The cell sum must lie within 80% to 120% of PackAllVoltage. Example:
                            // with a pack total of 52000, the limits are 41600 and 62400. A cell
                            // sum of 41000 is below 41600, so the frame is dropped.
                            if (tVoltage < analog.packs[packindex].PackAllVoltage * 0.8 || tVoltage > analog.packs[packindex].PackAllVoltage * 1.2)//丢弃
                            {
                                // Logging happens only when the system configuration enables it.
                                // errIndex counts dropped frames. The return skips RestoreStatus
                                // and leaves every monitoring value from the previous frame
                                // untouched.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            #endregion
                            // SelectPack is 1-based, so pack 1 uses slot 0. The total voltage is
                            // divided by 1000, so 53200 becomes 53.2. The current is divided by
                            // 100 and keeps its sign, so -1250 becomes -12.5. That sign later
                            // decides the charge and discharge flags in 0x44. SOH, SOC, cycle
                            // count and capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;

                            // The cell list and its max/min statistics are rebuilt only when the
                            // frame reports at least one cell. With BatteryNum 0 the previous
                            // values stay as they were.
                            if (analog.packs[packindex].BatteryNum > 0)
                            {
                                // The cell collection is changed on the UI thread, so this lambda
                                // may run after AnalyseData has returned. The max/min lines below
                                // run at once on the receiving thread and do not wait for it.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's Alarm and IsBalanced
                                    // are saved, the list is cleared and rebuilt. The saved flags
                                    // are copied back by index only when the new cell count is not
                                    // larger than the old one. Example: 16 old and 16 new cells
                                    // keep their flags, while 15 old and 16 new cells all restart
                                    // with alarm 0 and not balanced.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var balances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1 (i + 1). Voltages come
                                            // from SingleBatteryVoltages in wire order, so cell 1
                                            // is array element 0.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0), analog.packs[0].BatteryNum <= balances.Count ? balances[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min scan the whole SingleBatteryVoltages array, not just
                                // the first BatteryNum entries. IndexOf returns the first match,
                                // so when two cells tie the lower cell number is reported.
                                // Example: [3301, 3320, 3298] gives max 3320 at cell 2, min 3298
                                // at cell 3 and a difference of 22.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Builds the temperature list when at least one probe is reported. The
                            // last two channels are labelled with the MOS and ENV headers, and all
                            // earlier channels get the numbered TemperatureHeader label.
                            if (analog.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, alarms are carried over per index
                                    // whenever i is less than the old count. When the list grows,
                                    // the first entries keep their alarms and only the new ones
                                    // start at 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                        {
                                            // Example with TemperatureNum 6: indices 0 to 3 become
                                            // header 1 to 4, index 4 gets the MOS header and index
                                            // 5 the ENV header. Each raw value is converted as
                                            // (raw - 2730) * 0.1, rounded to one decimal, so 2980
                                            // becomes 25.0 and 2680 becomes -5.0.
                                            if (i < analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                // Second-to-last channel. The same conversion
                                                // applies; only the label differs.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == analog.packs[packindex].TemperatureNum - 1)
                                            {
                                                // Last channel. With TemperatureNum 1 this branch is
                                                // the only one taken, and the single probe gets the
                                                // ENV label. With TemperatureNum 2, index 0 is MOS
                                                // and index 1 is ENV.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill no alarms are known, so entries use
                                        // the constructor without an alarm argument and keep the
                                        // same labelling rules.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((analog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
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
                                });
                            }
                        }
                        else
                        {
                            // Reached when PACKAnalog produced no first pack. The reply is logged
                            // if enabled and counted in errIndex, and the return skips both the
                            // CurrentMonitoringData update and RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                        // Publishes the selected pack's data object as the current one. It is the
                        // same object the queued UI lambdas fill, so their later list updates
                        // still show through it. RestoreStatus is reached only after a successful
                        // parse.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Status reply that carries per-cell and per-probe alarms, balance bits, MOS and
                // control bits, and the protection, fault and warning bytes. It relies on a 0x42
                // reply having built cell and temperature lists of matching length.
                case 0x44:
                    //packAlarm
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Unlike 0x42, the second argument is always false here. Any exception
                            // in parsing or in the updates below is caught by the handler at the
                            // end of this case.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            // When no first pack was parsed, the reply is logged and counted. The
                            // break leaves the switch, which ends the method without
                            // RestoreStatus.
                            if (alarms == null || alarms.packs[packindex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            BmsInstance.CurrentAdr = _rpack.adr;
                            // VAlarm takes the pack total-voltage alarm value from the parsed
                            // status.
                            BmsInstance.VAlarm = alarms.packs[packindex].PACKAllVoltage;

                            // The two equalisation bytes are expanded into one bool per cell,
                            // indexed in the same order as SingleBatteries.
                            var balances = BalancedStatus2Array(new byte[] { alarms.packs[packindex].EqualisationStates1, alarms.packs[packindex].EqualisationStates2 });

                            // Alarms and balance flags are written into the existing items in
                            // place, and only when the counts match exactly. On a mismatch, for
                            // example 16 cells listed but 15 alarms received, the flags are left
                            // as they were. The 0x42 refresh then carries these values over when
                            // it rebuilds the list.
                            if (alarms.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[packindex].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                }
                            }
                            // Temperature alarms follow the same rule: the list length must match
                            // exactly, otherwise nothing is written.
                            if (alarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[packindex].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[packindex].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[packindex].TemperatureAlarms[i];
                                }
                            }

                            // Bit 0x80 of ProtectStates2 marks the pack as fully charged.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;

                            // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS, 0x80
                            // heater, 0x20 ACin and 0x01 Limit. Each flag is true when its bit is
                            // set.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[packindex].InstructionsStates & 0x80) == 0x80);

                            BmsInstance.PackStates.ACin = (alarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[packindex].InstructionsStates & 0x01) == 0x01;

                            // ControlStates bits: 0x40 static balance and 0x01 beep are
                            // active-high, while 0x20 LED alarm and 0x10 limit count as enabled
                            // when the bit is clear. Example: 0x41 gives static balance on, LED
                            // alarm enabled, limit enabled and beep enabled.
                            BmsInstance.PackStates.StaticBalance = (alarms.packs[packindex].ControlStates & 0x40) == 0x40;
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42 reply. A current of exactly 0 sets both to
                            // false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[packindex].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[packindex].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packindex].ControlStates & 0x01) == 0x01);

                            // The texts are stored per pack (slot SelectPack - 1) and then
                            // mirrored to the Current properties the view binds to. The argument
                            // order here (protect1, protect2, instructions) matches the one used
                            // for board records in 0xA1.
                            BmsInstance.MalfunctionState[(BmsInstance.SelectPack - 1)] = GetFaultStr(alarms.packs[packindex].ErrStates);
                            BmsInstance.ProtectionState[(BmsInstance.SelectPack - 1)] = GetProtectStr(alarms.packs[packindex].ProtectStates1, alarms.packs[packindex].ProtectStates2, alarms.packs[packindex].InstructionsStates);
                            BmsInstance.WarnningState[(BmsInstance.SelectPack - 1)] = GetAlarmStr(alarms.packs[packindex].AlarmStates1, alarms.packs[packindex].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[(BmsInstance.SelectPack - 1)];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[(BmsInstance.SelectPack - 1)];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[(BmsInstance.SelectPack - 1)];

                            // One-shot seeding: the first successful 0x44 after DefaultStatus is
                            // set copies the inverted bit 0x08 of ControlStates into system config
                            // "0x99_0809". The flag is then cleared, so later replies leave that
                            // setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Any failure while parsing or applying the reply, such as a short
                            // payload, is logged if enabled and counted in errIndex. RestoreStatus
                            // is skipped in this path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Reads the software version from the first 20 payload bytes as ASCII, strips NUL
                // and space characters, and records the replying address.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? string.Empty).Replace("\0", string.Empty).Replace(" ", string.Empty);
                        BmsInstance.SoftWareVersion = softwareVersion;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        // The byte count is half of InfoLen. The first 20 bytes form the BMS text
                        // and the rest form the pack text. Example: InfoLen 80 gives 40 bytes, so
                        // bytes 0 to 19 go to bmsInfo and bytes 20 to 39 go to packInfo.
                        int payloadLength = _rpack.InfoLen / 2;
                        byte[] bmsInfoBytes = new byte[20];
                        bool hasPackInfo = false;
                        int packInfoLength = payloadLength - 20;
                        byte[] packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < payloadLength; i++)
                        {
                            // Indices 0 to 19 are appended one character at a time to the BMS
                            // text.
                            if (i <= 19)
                            {
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += character;
                            }
                            else
                            {
                                // hasPackInfo becomes true only when the payload is longer than 20
                                // bytes. Otherwise PACKInfo keeps its previous value, while
                                // BMSInfo is always overwritten.
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += character;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", string.Empty).Replace(" ", string.Empty);
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", string.Empty).Replace(" ", string.Empty);
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                // Handles one stored history record per reply. An empty payload marks the end of
                // the stored records, and any parse failure also ends the read.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords, which ends the record read.
                        // RestoreStatus has already run at this point.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            SinglePackData record = new SinglePackData();
                            // PackNo is always 1. Index is the next row number, taken from the
                            // BoardData count before the queued UI add runs.
                            record.PackNo = 1;
                            int offset = 0;
                            string dataTime = string.Empty;
                            // Timestamp layout is six bytes: year offset from 2000, month, day,
                            // hour, minute and second. Fields are not zero-padded, so a month byte
                            // of 3 shows as "3", unlike 0xB1, which pads it to "03".
                            var year = _rpack.Bytes[offset++] + 2000;
                            dataTime += year.ToString();
                            dataTime += "-";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += "-";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += " ";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += ":";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            dataTime += ":";
                            dataTime += _rpack.Bytes[offset++].ToString();
                            record.DataTime = dataTime;
                            record.Index = BmsInstance.BoardData.Count() + 1;
                            // A cell-count byte is followed by that many two-byte cell voltages.
                            int cellCount = _rpack.Bytes[offset++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                // Multi-byte fields are big-endian with the high byte first, so
                                // 0x0C 0xE4 gives 3300. The two reads happen left to right, so
                                // offset advances correctly.
                                record.SingleBMSVoltages.Add((UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                            }
                            // A probe-count byte is followed by two-byte readings, each converted
                            // as (raw - 2730) / 10. Example: 0x0B 0xA4 is 2980, which becomes
                            // 25.0.
                            int temperatureCount = _rpack.Bytes[offset++];
                            for (int i = 0; i < temperatureCount; i++)
                            {
                                double temperature = (Convert.ToUInt16(((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) - 2730) / 10.0;
                                record.Temperatures.Add(temperature);
                            }
                            // The current is signed through the Int16 cast and divided by 100, so
                            // 0xFB 0x50 is -1200 and becomes -12.0. The total voltage is divided
                            // by 1000, and both capacity fields are multiplied by 10.
                            record.Current = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
                            record.TotalVoltage = Convert.ToUInt16(((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) / 1000.0;
                            record.RemainingCapacity = Convert.ToUInt16(((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) * 10;
                            record.FullCapacity = Convert.ToUInt16(((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) * 10;
                            // SOC is derived from remaining over full capacity as a percentage and
                            // clamped to the range 0 to 100.
                            double soc = Math.Round((record.RemainingCapacity / record.FullCapacity) * 100, 0);
                            if (soc > 100) { soc = 100; }
                            if (soc < 0) { soc = 0; }
                            record.SOC = soc;
                            // The status bytes feed the protection, fault and warning text below,
                            // mirroring the argument order used for 0x44.
                            byte protectState1 = _rpack.Bytes[offset++];
                            byte protectState2 = _rpack.Bytes[offset++];
                            byte faultState = _rpack.Bytes[offset++];
                            byte alarmState1 = _rpack.Bytes[offset++];
                            byte alarmState2 = _rpack.Bytes[offset++];
                            byte instructionState = 0;//添加其他参数
                            // The instruction byte is read only if at least one byte remains after
                            // the five status bytes. Otherwise 0 is passed to GetProtectStr.
                            if (_rpack.Bytes.Count() >= offset + 1)
                            {
                                instructionState = _rpack.Bytes[offset++];
                            }
                            // Max and Min need at least one cell. A record with a cell count of 0
                            // throws here, and the catch below ends the read.
                            record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                            record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                            record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
                            record.ErrMsg = GetFaultStr(faultState);
                            record.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState);
                            record.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

                            // The column-generation message is sent with this record's cell and
                            // probe counts while isGenedSaveRecordsCloumn is false. That flag is
                            // not changed in this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread because BoardData is a bound
                            // collection. The "ScrollLast1" message follows, so the view can move
                            // to the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(record);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // A parse error, such as a payload shorter than its declared cell or
                            // probe counts, drops the record and stops the read.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A reply with no payload also stops the record read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:
                    //读取保护板时间
                    if (_rpack.Bytes != null)
                    {
                        // Builds the board clock as year (byte + 2000) followed by month, day,
                        // hour, minute and second. Each field after the year is padded to two
                        // digits with "D2", so a byte of 7 becomes "07".
                        GlobalMaster.RestoreStatus();
                        string bmsTime = string.Empty;
                        var year = _rpack.Bytes[0] + 2000;
                        bmsTime += year.ToString();
                        bmsTime += "-";
                        bmsTime += _rpack.Bytes[1].ToString("D2");
                        bmsTime += "-";
                        bmsTime += _rpack.Bytes[2].ToString("D2");
                        bmsTime += " ";
                        bmsTime += _rpack.Bytes[3].ToString("D2");
                        bmsTime += ":";
                        bmsTime += _rpack.Bytes[4].ToString("D2");
                        bmsTime += ":";
                        bmsTime += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = bmsTime;
                        // Reading the clock successfully pulses ShowSuccess for one second.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    // Write acknowledgement for parameter step 1. A non-zero num pulses the error
                    // flag, but the progress text still moves on.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // The error pulse stops the executing indicator first, then shows
                            // ShowErr for two seconds before clearing it.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;
                case 0xD1:
                    // Read reply for step 1. The parse below runs even when num reported an error.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        int offset = 0;
                        // Layout: an enable byte, then warning, protect and recovery as big-endian
                        // 16-bit values, then a delay byte. Each 16-bit value is divided by 1000
                        // and formatted to three decimals, so 0x0E 0x10 (3600) becomes "3.600".
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        // The delay byte is multiplied by 100 before display, so a byte of 20 is
                        // shown as "2000".
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2:
                    // Write acknowledgement for step 2 of the parameter sequence.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;
                case 0xD3:
                    // Read reply for step 2. It has the same layout and scaling as 0xD1 but
                    // targets FormCfg1[1].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4:
                    // Write acknowledgement for step 4. The command codes do not follow step
                    // order: 0xD4/0xD5 is step 4, while 0xD6/0xD7 is step 3.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;
                case 0xD5:
                    // Read reply for step 4. Same layout as 0xD1, into FormCfg1[2]. The warning
                    // and protect reads share one line, but the offset still advances in the same
                    // order.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3")); UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6:
                    // Write acknowledgement for step 3.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;
                case 0xD7:
                    // Read reply for step 3. Same layout as 0xD1, into FormCfg1[3].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        int offset = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8:
                    // Write acknowledgement for step 5.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;
                case 0xD9:
                    // Read reply for step 5: enable byte, warning and protect as raw 16-bit values
                    // with no scaling, then the delay byte multiplied by 100, all into BmsCfgs[0].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        int offset = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDA:
                    // Write acknowledgement for step 6.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;
                case 0xDB:
                    // Read reply for step 6: enable byte, then warning and protect read as signed
                    // 16-bit values and stored as magnitudes. Example: 0xFF 0x38 is -200, which is
                    // stored as 200. The delay byte is multiplied by 100. All values go into
                    // BmsCfgs[2].Configs[0..2].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        int offset = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        Int16 warning = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        Int16 protect = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDC:
                    // Write acknowledgement for step 9.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;
                case 0xDD:
                    // Read reply for step 9. One enable byte is followed by a charge triple and
                    // then a discharge triple (warning, protect, recovery). Each value is divided
                    // by 10, rounded, has 273 subtracted and is shown to two decimals, so 3231
                    // becomes "50.10".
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 chargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own in this reply; it copies the
                        // enable of FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 dischargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    // Write acknowledgement for step 10.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;
                case 0xDF:
                    // Read reply for step 10. Same layout and conversion as 0xDD, into
                    // FormCfg2[1], with FormCfg2[3] sharing its enable.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 chargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 dischargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    // Write acknowledgement for step 7.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;
                case 0xE3:
                    // Read reply for step 7. There is no enable byte: a signed 16-bit protect
                    // value is stored as its magnitude, then a delay byte is multiplied by 25, so
                    // 8 becomes 200. Both go into BmsCfgs[2].Configs[3] and [4].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        int offset = 0;
                        Int16 protect = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((delay * 25));
                    }
                    break;
                case 0xE4:
                    // Write acknowledgement for step 11.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;
                case 0xE5:
                    // Read reply for step 11. It carries a single delay byte, multiplied by 25,
                    // into BmsCfgs[2].Configs[5]. The offset is not advanced because nothing
                    // follows.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        int offset = 0;
                        byte delay = _rpack.Bytes[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((delay * 25));
                    }
                    break;
                case 0xA8:
                    // Write acknowledgement for step 13. Its matching read is 0xA0.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;
                case 0xA0:
                    // Read reply for step 13: a voltage divided by 1000 (3450 becomes 3.45) and a
                    // raw 16-bit delay, into BmsCfgs[3].Configs[2] and [3].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        int offset = 0;
                        UInt16 voltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(voltage / 1000.0);
                        UInt16 delay = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(delay);
                    }
                    break;
                case 0xB5:
                    // Write acknowledgement for step 12. Its matching read is 0xB6.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;
                case 0xB6:
                    // Read reply for step 12: a voltage divided by 1000 and a raw voltage
                    // difference, into BmsCfgs[3].Configs[0] and [1].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        int offset = 0;
                        UInt16 voltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((voltage / 1000.0));
                        UInt16 voltageDifference = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(voltageDifference);
                    }
                    break;
                case 0xAE:
                    // Write acknowledgement for step 8. Its matching read is 0xAF.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;
                case 0xAF:
                    // Read reply for step 8: a cut-off voltage divided by 1000, a raw cut-off
                    // current and a single low-warning byte, into BmsCfgs[1].Configs[0..2].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        int offset = 0;
                        UInt16 cutOffVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((cutOffVoltage / 1000.0));
                        UInt16 cutOffCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                    }
                    break;
                case 0xE0:
                    // Write acknowledgement for step 14.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";

                    }
                    break;
                case 0xE1:
                    // Read reply for step 14. One enable byte and one temperature triple, using
                    // the same divide-by-10-minus-273 conversion, go into FormCfg2[4].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        int offset = 0;
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    // Final write acknowledgement. It clears ShowExecuting whatever num says and
                    // empties the progress text, which ends the write sequence.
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

                    }
                    break;
                case 0xE7:
                    // Final read reply. It ends the read sequence the same way, then parses one
                    // enable byte followed by a high triple into FormCfg2[6] and a low triple into
                    // FormCfg2[5], which shares that enable.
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
                        int offset = 0;
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 highWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 highProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 highRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 lowWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 lowProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 lowRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    // Capacity reply with no num check. Three 16-bit values are each multiplied by
                    // 10, so 0x00 0x64 (100) becomes 1000. They are stored through a SetValue
                    // property rather than the SetValue method used for BmsCfgs.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        UInt16 remainingCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (remainingCapacity * 10);
                        UInt16 fullCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (fullCapacity * 10);
                        UInt16 designCapacity = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (designCapacity * 10);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x92:
                    // A single byte is stored into SystemCfgs[8].Configs[0], followed by a
                    // one-second success pulse.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = _rpack.Bytes[offset];
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x94:
                    // Same as 0x92, but the byte goes into SystemCfgs[8].Configs[1].
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = _rpack.Bytes[offset];
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    // A start-up current is stored as a raw 16-bit value with no scaling.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        UInt16 startUpCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xeb:
                    // Protocol setting reply. Exactly three bytes are accepted: CAN code, RS485
                    // code and mode. Any other length marks all three settings as -1.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;
                        if (_rpack.Bytes.Length == 3)
                        {
                            var canCode = _rpack.Bytes[offset++];
                            var rs485Code = _rpack.Bytes[offset++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                            // Codes are mapped to list positions by scanning every entry without
                            // breaking, so the last match wins. A code with no match leaves the
                            // previous selection unchanged.
                            for (int j = 0; j < CANProtocolCodes.Count(); j++)
                            {
                                if (CANProtocolCodes[j].Code == canCode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                }
                            }
                            for (int j = 0; j < RS485ProtocolCodes.Count(); j++)
                            {
                                if (RS485ProtocolCodes[j].Code == rs485Code)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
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
                case 0x60:
                    // Count-prefixed lists of protocol serials. Example: bytes [2, 1, 3, 1, 5]
                    // give CAN serials 1 and 3 and RS485 serial 5. New items are appended to the
                    // existing lists, and the Number properties take the counts from this reply.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();


                        int offset = 0;
                        var canCount = _rpack.Bytes[offset++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int s = 0; s < canCount; s++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }
                        var rs485Count = _rpack.Bytes[offset++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int s = 0; s < rs485Count; s++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[offset++]));
                        }

                    }
                    break;
                case 0x61:
                    // Protocol name reply. Each entry is a serial byte followed by a
                    // NUL-terminated name. Example: [2, 5, 'A', 'B', 0, 7, 'C', 0] names serial 5
                    // "AB" and serial 7 "C".
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int offset = 0;


                        var nameCount = _rpack.Bytes[offset++];
                        // PACKCOMMAND[0] equal to 0 selects plain ASCII names. PACKCOMMAND[1]
                        // equal to 1 targets the RS485 list; any other value targets the CAN list.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0x00;

                        // The name count in the payload must equal PACKCOMMAND[2], otherwise the
                        // whole reply is ignored.
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int s = 0; s < nameCount; s++)
                            {
                                byte protocolNumber = _rpack.Bytes[offset++];
                                string protocolName = "";
                                if (isAscii)
                                {
                                    // Reads one character at a time until a NUL or the end of the
                                    // payload. The NUL is consumed, so the next entry's serial
                                    // byte is read correctly.
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        string character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (offset < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[offset++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }
                                    // A hex string starting with "E" means the first byte is 0xE0
                                    // to 0xEF, a UTF-8 lead byte for a three-byte character, so
                                    // the bytes are decoded as UTF-8. Any other first byte is
                                    // decoded as GB2312. An empty name takes the GB2312 path and
                                    // gives an empty string.
                                    var _hex = BitConverter.ToString(nameBytes.ToArray()).Replace("-", "");
                                    if (_hex.StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }

                                }

                                // Names are matched to items created by 0x60 using ProtocolSerial.
                                // An unknown serial is skipped, but its bytes have already been
                                // consumed, so later entries stay aligned.
                                var protocolItem = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                        }

                    }
                    break;
                case 0x62:
                    // Current-protocol reply by serial. Exactly two bytes (CAN serial, then RS485
                    // serial) are mapped to list positions, stopping at the first match. Mode is
                    // always set to -2 here, unlike 0xeb.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();


                        int offset = 0;
                        if (_rpack.Bytes.Length == 2)
                        {
                            var canSerial = _rpack.Bytes[offset++];
                            for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)
                            {
                                if (BmsInstance.CANProtocolList[j].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                    break;
                                }
                            }

                            var rs485Serial = _rpack.Bytes[offset++];
                            for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                            {
                                if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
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
                case 0xff:
                    // A success pulse requires num 0 and a payload longer than 25 bytes whose
                    // first 25 bytes equal the fixed header sequence.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            // The cheap first-byte test against the header's first byte runs
                            // before the 25-byte sequence comparison. Replies with num not 0, or
                            // that fail either length check, show no indicator.
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                            {
                                byte[] header = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                byte[] firstTwentyFiveBytes = _rpack.Bytes.Take(25).ToArray();
                                if (firstTwentyFiveBytes.SequenceEqual(header))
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
                    // Unknown commands with a payload report status only: num 0 gives a one-second
                    // success pulse and any other value a two-second error pulse. Replies without
                    // a payload are ignored and RestoreStatus is not called.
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
