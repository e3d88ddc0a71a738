/*
 * Turns reply frames from a battery management unit on a serial link into the shared BmsInstance
 * state read by the monitoring and settings views. AnalyseData switches on the command code; most
 * branches zero the selected pack's TaskManager.communication and TimeOutTimes entries and set
 * Analysed, while frames rejected as malformed bump TaskManager.errIndex instead. Frames 0x42 and
 * 0x44 fill MonitoringData at BmsInstance.SelectPack - 1, rebuilding the cell and temperature
 * lists on the UI thread, and 0x44 only applies per-cell alarms once 0x42 has built lists of
 * matching length. Settings replies advance an "n/15" ReadStatu text and parse big-endian fields
 * into FormCfg1, FormCfg2, BmsCfgs and SystemCfgs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_PND_V10 : LorlaTec.Abstract.RS232Protocal
    {
        /// <summary>
        /// Prepares monitoring state for this protocol: the base setup runs first, then the static
        /// balance indicator is switched on so the status panel shows it for this device family.
        /// </summary>
        public override void InitMonitoringData()
        {
            // The base call must come first; it builds the monitoring state whose PackStates is
            // touched on the next line, so swapping the order would set the flag on state that the
            // base may replace or reset.
            base.InitMonitoringData();
            // Turned on here because frame 0x44 reports static balancing through bit 0x40 of
            // ControlStates, which only has a visible place to land once this flag is set.
            BmsInstance.PackStates.ShowStaticBalance = true;
        }

        /// <summary>
        /// Entry point for one decoded reply frame: cmd picks the branch, Bytes holds the payload,
        /// num carries the reply's status value (nonzero is handled as failure in the settings
        /// branches), adr is the responding address and InfoLen the declared info length. A null
        /// Bytes makes almost every branch do nothing; branch 0xA1 instead stops record reading.
        /// Nothing is returned, so all results are side effects on BmsInstance, TaskManager and the
        /// UI flags.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Cases are grouped by role: 0x00, 0x90, 0xC1 and 0xC2 identify the device, 0x42 and
            // 0x44 are live monitoring, 0xA1 and 0xB1 are records and clock, and the 0xD0 to 0xE7
            // range plus 0xA0, 0xA8, 0xAE, 0xAF, 0xB5 and 0xB6 form a fifteen-step settings
            // read/write sequence.
            switch (_rpack.cmd)
            {
                case 0x00:
                    // Needs at least 20 payload bytes; shorter or null payloads are ignored
                    // without touching the timeout counters.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Decodes the entire payload, not just the first 20 bytes, and removes NUL
                        // padding and every space, including spaces inside the text.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first payload byte is read and handed to InitPACKS, so the
                            // payload must hold at least one byte.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // These three statements recur in most branches: they zero the
                            // selected pack's communication and timeout counters and set Analysed.
                            // They index by SerialConnectViewModel.SelectPack as is, whereas
                            // MonitoringData is indexed by BmsInstance.SelectPack - 1; keep the
                            // two conventions distinct when editing either.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                case 0x42:  //模拟量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when the first PACKCOMMAND byte is
                            // 0xFF; adr and InfoLen are passed through so PACKAnalog can split the
                            // payload into its packs array.
                            PACKAnalog analogs = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);

                            // Only the first decoded pack is used, and its values land in the slot
                            // of the pack currently selected in BmsInstance, not in a slot derived
                            // from adr.
                            int packindex = 0;

                            // Guards against a decode that produced no packs or a null first
                            // entry; that path logs and counts an error in the else branch below
                            // instead of touching MonitoringData.
                            if (analogs != null && analogs.packs != null && analogs.packs.Length > packindex && analogs.packs[packindex] != null)
                            {
                                // Set before the voltage plausibility check, so a frame rejected
                                // below still updates CurrentAdr.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                //模拟数据检查数据准确性，避免存在大头寸
                                double volt = 0;
                                // Sums the raw cell voltages in the same units as PackAllVoltage
                                // so the two can be compared directly.
                                foreach (double item in analogs.packs[packindex].SingleBatteryVoltages)
                                {
                                    volt += item;
                                }

                                // Accepts the frame only if the cell sum lies within 80% to 120%
                                // of the reported pack voltage. Example: PackAllVoltage 53000
                                // allows sums from 42400 to 63600; sixteen cells of 3300 sum to
                                // 52800 and pass, while a sum of 40000 fails.
                                if (volt < analogs.packs[packindex].PackAllVoltage * 0.8 || volt > analogs.packs[packindex].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");

                                    // A rejected frame counts toward errIndex and is dropped
                                    // whole: no field of MonitoringData changes.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    // This break leaves the switch, so the timeout counters and
                                    // Analysed at the end of this case stay untouched for a
                                    // rejected frame.
                                    break;
                                }

                                // Raw pack voltage is divided by 1000 and current by 100, so 52800
                                // becomes 52.8 and a current of -1250 becomes -12.5; a negative
                                // current later reads as discharging in frame 0x44.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogs.packs[packindex].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogs.packs[packindex].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogs.packs[packindex].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogs.packs[packindex].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogs.packs[packindex].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogs.packs[packindex].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogs.packs[packindex].PackFullyCapacity;

                                // With zero cells reported, the cell list, extremes and voltage
                                // difference keep their previous values.
                                if (analogs.packs[packindex].BatteryNum > 0)
                                {
                                    // Rebuilds the observable cell list on the UI thread, possibly
                                    // after this method returns; BmsInstance.SelectPack is read
                                    // when the lambda runs, so a pack switch before then redirects
                                    // the rebuild to the newly selected slot.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // When cells already exist, their alarm and balance flags
                                        // are saved first, because Clear discards them and frame
                                        // 0x44 only resends them later.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> AlarmStatus = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> IsBalanced = new ObservableCollection<bool>();
                                            foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                AlarmStatus.Add(item.Alarm);
                                                IsBalanced.Add(item.IsBalanced);
                                            }

                                            // Clearing then re-adding keeps the same collection
                                            // instance, so bindings to SingleBatteries stay
                                            // attached.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analogs.packs[packindex].BatteryNum; i++)
                                            {
                                                // Saved flags are reapplied by position only when
                                                // the new cell count does not exceed the old one.
                                                // Example: 16 old and 16 new cells keep each alarm
                                                // and balance flag; 15 old and 16 new cells all
                                                // restart with alarm 0 and balance false, since
                                                // position 15 has no saved entry. The trailing false
                                                // is passed on each cell.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(analogs.packs[0].BatteryNum <= AlarmStatus.Count ? AlarmStatus[i] : 0), analogs.packs[0].BatteryNum <= IsBalanced.Count ? IsBalanced[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill, when the list is empty: cells are
                                            // created from the voltages alone, numbered from 1,
                                            // with the constructor's default alarm and balance
                                            // state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analogs.packs[packindex].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[packindex].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    }));

                                    // Extremes are computed here on the calling thread from the
                                    // raw array, so they can be set before the UI-thread list
                                    // rebuild above has run.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogs.packs[packindex].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogs.packs[packindex].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first matching cell, so ties go to
                                    // the lowest position, and + 1 makes the index 1-based.
                                    // Example: {3310, 3342, 3342, 3298} gives max 3342 at cell 2,
                                    // min 3298 at cell 4 and a difference of 44.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogs.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogs.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // With zero sensors reported, the temperature list keeps its
                                // previous contents.
                                if (analogs.packs[packindex].TemperatureNum > 0)
                                {
                                    // Same UI-thread rebuild pattern as the cell list; the saved
                                    // alarm state is reapplied per position whenever that position
                                    // existed before, so unlike the cell list a growing sensor
                                    // count keeps earlier alarms.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> AlarmStatus = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                AlarmStatus.Add(item.Alarm);
                                            }

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two sensors are always labelled as MOS and
                                            // environment; all before them are numbered from 1.
                                            // Example with TemperatureNum 6: positions 0 to 3
                                            // become TemperatureHeader1 to TemperatureHeader4,
                                            // position 4 is MOS and position 5 is environment.
                                            // With TemperatureNum 1 only the environment entry is
                                            // produced.
                                            for (int i = 0; i < analogs.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < analogs.packs[packindex].TemperatureNum - 2)
                                                {
                                                    // Raw readings are offset by 2730 and scaled by 0.1,
                                                    // then rounded to one decimal: 2981 gives 25.1 and
                                                    // 2700 gives -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < AlarmStatus.Count() ? AlarmStatus[i] : 0)));
                                                }
                                                else if (i == analogs.packs[packindex].TemperatureNum - 2)
                                                {
                                                    // Uses the same conversion as the numbered sensors;
                                                    // only the label key differs.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < AlarmStatus.Count() ? AlarmStatus[i] : 0)));
                                                }
                                                else if (i == analogs.packs[packindex].TemperatureNum - 1)
                                                {
                                                    // Last position; together with the branch above,
                                                    // this means a device reporting fewer sensors shifts
                                                    // which physical sensor gets the MOS and environment
                                                    // labels.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)(i < AlarmStatus.Count() ? AlarmStatus[i] : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill when no temperatures exist yet; entries
                                            // use the constructor's default alarm state until a
                                            // 0x44 frame supplies alarms for a list of matching
                                            // length.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analogs.packs[packindex].TemperatureNum; i++)
                                            {
                                                if (i < analogs.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analogs.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analogs.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    }));
                                }

                                // Published after the scalar fields are set; the UI-thread list
                                // rebuilds queued above may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                // Counters are reset only on the accepted path; rejected 0x42
                                // frames leave them running.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // Reached when PACKAnalog produced no usable first pack; the frame
                                // is logged when logging is on and counted as an error.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");

                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                    }
                    break;
                case 0x44:  //PACK状态及告警信息
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The false flag differs from the 0x42 call, where the flag follows
                            // the first PACKCOMMAND byte; adr and InfoLen are passed through for
                            // splitting into packs. Any exception during decoding or applying,
                            // including an index past the end of packs or of the balance array, is
                            // caught below, logged and counted.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);

                            int packindex = 0;

                            // Only the first pack is checked for null, and as in 0x42 its data
                            // goes to the selected pack's slot.
                            if (alarm != null && alarm.packs[packindex] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;

                                // The two equalisation bytes are packed together so
                                // BalancedStatus2Array can turn them into one flag per cell.
                                byte[] eqStatus = new byte[] { alarm.packs[packindex].EqualisationStates1, alarm.packs[packindex].EqualisationStates2 };

                                BmsInstance.VAlarm = alarm.packs[packindex].PACKAllVoltage;
                                // The resulting array is indexed in step with SingleBatteryAlarms
                                // below, so it needs at least as many entries as there are cells.
                                bool[] isBalanced = BalancedStatus2Array(eqStatus);

                                // Per-cell alarms apply only when the cell list built by 0x42 has
                                // exactly as many entries as the alarm array; before the first
                                // 0x42 frame, or after a cell count change, alarms are skipped for
                                // this frame.
                                if (alarm.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[packindex].SingleBatteryAlarms.Length)
                                    for (int i = 0; i < alarm.packs[packindex].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[packindex].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanced[i];
                                    }

                                // Same length rule for temperatures: alarms map to the entries
                                // 0x42 built, in order, so the last two alarms belong to the MOS
                                // and environment entries.
                                if (alarm.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[packindex].TemperatureAlarms.Length)
                                    for (int i = 0; i < alarm.packs[packindex].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[packindex].TemperatureAlarms[i];
                                    }

                                // Bit 0x80 of the second protect byte alone sets the fully charged
                                // indicator.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[packindex].ProtectStates2 & 0x80) == 0x80;

                                // InstructionsStates bits: 0x01 limit, 0x02 charge MOS, 0x04
                                // discharge MOS, 0x20 AC input, 0x80 heater. Example: 0x06 shows
                                // both MOS on, heater off, no AC input and no limit.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[packindex].InstructionsStates & 0x80) == 0x80);
                                // ACin and Limit are plain assignments, while the MOS and heater
                                // states go through Update methods on PackStates.
                                BmsInstance.PackStates.ACin = (alarm.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[packindex].InstructionsStates & 0x01) == 0x01;

                                // ControlStates bit 0x40 drives the static balance indicator that
                                // InitMonitoringData enabled for display.
                                BmsInstance.PackStates.UpdateStaticBalance((alarm.packs[packindex].ControlStates & 0x40) == 0x40);
                                // Charge and discharge indicators come from the sign of the
                                // current stored by the last 0x42 frame, not from this frame; a
                                // current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // Bits 0x20 and 0x10 are inverted: a set bit means the feature is
                                // disabled. Bit 0x01 is direct for the beep alarm. Example:
                                // ControlStates 0x30 disables LED alarm and limit and leaves beep
                                // off.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[packindex].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[packindex].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[packindex].ControlStates & 0x01) == 0x01);


                                //Fault
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[packindex].ErrStates);

                                //Protect
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[packindex].ProtectStates1, alarm.packs[packindex].ProtectStates2, alarm.packs[packindex].InstructionsStates);

                                //Warning
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[packindex].AlarmStates1, alarm.packs[packindex].AlarmStates2);

                                // The per-pack strings built above are mirrored into the Current
                                // fields the views show, so the order matters: per-pack first,
                                // then current.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // One-shot: only the first successful 0x44 frame while
                                // DefaultStatus is true copies ControlStates bit 0x08, inverted,
                                // into the system config entry "0x99_0809"; later frames leave it
                                // alone until DefaultStatus is set true again.
                                if (DefaultStatus)
                                {
                                    // Reads packs[0] directly rather than through packindex; both
                                    // are the first pack.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus runs only on the success path; this branch never
                                // touches the TaskManager counters.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when the first pack is null; logged when logging is on
                                // and counted toward errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception text is appended to the log entry so decode failures
                            // can be traced.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:  //软件版本
                    if (_rpack.Bytes != null)
                    {
                        //成功
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Reads exactly the first 20 bytes, so the payload must hold at least 20;
                        // NUL padding and all spaces are stripped before storing.
                        string _info = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = _info;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                case 0xC2:  //总信息
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        //成功
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // Takes InfoLen / 2 characters from the payload: positions 0 to 19 form
                        // the BMS info and any beyond form the pack info. Example: InfoLen 80
                        // gives 40 characters, split 20 and 20; InfoLen 40 gives 20, so PACKInfo
                        // keeps its previous value.
                        int cols = _rpack.InfoLen / 2;
                        byte[] packcodes = new byte[20];
                        bool pkcd = false;
                        int tepsLen = cols - 20;
                        byte[] vaults = new byte[Math.Max(tepsLen, 0)];

                        String bmsinfo = "";
                        String packinfo = "";

                        // Each iteration decodes the whole payload again and takes a single
                        // character, so the payload must be at least cols characters long or
                        // Substring throws.
                        for (int i = 0; i < cols; i++)
                        {
                            if (i <= 19)
                            {
                                var code = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsinfo += code;
                            }
                            else
                            {
                                pkcd = true;
                                // Since i is below cols, i - 20 is always below tepsLen here, so
                                // every character past position 19 goes to packinfo.
                                if (i - 20 < tepsLen)
                                {
                                    var code = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packinfo += code;
                                }
                            }
                        }

                        // Padding and all spaces, including inner ones, are removed from both
                        // strings before they are stored.
                        bmsinfo = bmsinfo.Replace("\0", "").Replace(" ", "");
                        // pkcd turns true only when cols exceeds 20, which keeps an earlier
                        // PACKInfo value when the device sends BMS info alone.
                        if (pkcd)
                        {
                            packinfo = packinfo.Replace("\0", "").Replace(" ", "");

                            BmsInstance.PACKInfo = packinfo;
                        }

                        BmsInstance.BMSInfo = bmsinfo;
                    }
                    break;
                case 0xA1:  //历史记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // An empty payload ends the record download; the counters above were
                        // already reset, so the empty frame still counts as a valid reply.
                        if (_rpack.Bytes.Length == 0)
                        {
                            //处理结束
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                // Record layout, big-endian: six time bytes, a cell count and that
                                // many two-byte voltages, a sensor count and that many two-byte
                                // temperatures, current, total voltage, remaining and full
                                // capacity (two bytes each), five status bytes, then an optional
                                // instruction byte. Example: 16 cells and 4 sensors need 61 bytes,
                                // or 62 with the instruction byte.
                                byte[] data = _rpack.Bytes;
                                SinglePackData singlePackData = new SinglePackData();
                                singlePackData.PackNo = 1;
                                int dataIndex = 0;
                                string dataTime = "";
                                // The year byte is offset by 2000 and the other fields are written
                                // without zero padding, unlike the clock reply in 0xB1.
                                dataTime += ((data[dataIndex++]) + 2000);
                                dataTime += "-" + data[dataIndex++];
                                dataTime += "-" + data[dataIndex++];
                                dataTime += " " + data[dataIndex++];
                                dataTime += ":" + data[dataIndex++];
                                dataTime += ":" + data[dataIndex++];
                                singlePackData.DataTime = dataTime;
                                //记录编号
                                singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                                //端电压数据个数
                                int vCount = data[dataIndex++];
                                // Each voltage is two bytes, high byte first, so vCount cells
                                // consume 2 * vCount bytes.
                                for (int i = 0; i < vCount; i++)
                                {
                                    singlePackData.SingleBMSVoltages.Add((ushort)((data[dataIndex++] << 8) + data[dataIndex++]));
                                }
                                //温度传感器数据个数
                                int tempCount = data[dataIndex++];
                                for (int i = 0; i < tempCount; i++)
                                {
                                    // Same offset as the live view: subtract 2730, then divide by
                                    // 10, so 2981 gives 25.1.
                                    double _temp = ((ushort)((data[dataIndex++] << 8) + data[dataIndex++]) - 2730) / 10.0;
                                    singlePackData.Temperatures.Add(_temp);
                                }

                                // The cast to short makes the current signed: bytes 0xFF 0x38 give
                                // -200, stored as -2.0; total voltage is divided by 1000.
                                singlePackData.Current = ((short)((data[dataIndex++] << 8) + data[dataIndex++])) / 100.0;
                                singlePackData.TotalVoltage = ((ushort)((data[dataIndex++] << 8) + data[dataIndex++])) / 1000.0;

                                // Both capacities are scaled by 10 before storing.
                                singlePackData.RemainingCapacity = ((ushort)((data[dataIndex++] << 8) + data[dataIndex++])) * 10;
                                singlePackData.FullCapacity = ((ushort)((data[dataIndex++] << 8) + data[dataIndex++])) * 10;

                                // SOC is the remaining to full ratio as a percentage rounded to a
                                // whole number, then clamped into 0 to 100, so a computed 103 is
                                // stored as 100.
                                double soc = Math.Round((singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0), 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                singlePackData.SOC = soc;

                                // The status bytes are read in fixed order and only feed the text
                                // conversions below; their values are not stored on the record.
                                byte protectStates1 = data[dataIndex++];
                                byte protectStates2 = data[dataIndex++];
                                byte errStates = data[dataIndex++];
                                byte alarmStates1 = data[dataIndex++];
                                byte alarmStates2 = data[dataIndex++];
                                byte instructionsStates = 0;
                                // Reads the instruction byte only if at least one byte remains;
                                // older or shorter records fall back to 0, which GetProtectStr
                                // then receives.
                                if (data.Count() >= dataIndex + 1)
                                {
                                    instructionsStates = data[dataIndex++];
                                }

                                // Extremes and difference are derived from the decoded voltages
                                // rather than read from the frame.
                                singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                                singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                                singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                                //故障状态
                                singlePackData.ErrMsg = GetFaultStr(errStates);
                                //保护状态
                                singlePackData.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
                                //告警状态
                                singlePackData.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

                                // While the column flag is false, a message carries the cell and
                                // sensor counts of this record so the records grid can build
                                // matching columns.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // Adding on the UI thread keeps the bound BoardData collection on
                                // its owner thread; the scroll message is sent after the add
                                // within the same queued action.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(singlePackData);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                }));
                            }
                            catch (Exception)
                            {
                                // Any decoding exception, such as a payload shorter than the
                                // layout requires, ends the record download instead of skipping
                                // one record.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading; return and break have the same
                        // effect here.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1:  //校时
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        byte[] tmd = _rpack.Bytes;

                        string btime = "";
                        // Fields are padded to two digits with D2, so 5 becomes "05"; the year
                        // byte is offset by 2000. At least six payload bytes are required.
                        btime += ((tmd[0]) + 2000);
                        btime += "-" + (tmd[1]).ToString("D2");
                        btime += "-" + (tmd[2]).ToString("D2");
                        btime += " " + (tmd[3]).ToString("D2");
                        btime += ":" + (tmd[4]).ToString("D2");
                        btime += ":" + (tmd[5]).ToString("D2");
                        BmsInstance.BMSTime = btime;
                        // The success flag is raised for about one second on a thread-pool task so
                        // the receiving thread is not blocked by the sleep.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // A nonzero num is handled as a failed step: the executing indicator is
                        // cleared and the error flag shows for about two seconds; the progress
                        // text is still advanced below.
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
                        // Write acknowledgements report steps in this order: D0, D2, D6, D4, D8,
                        // DA, E2, AE, DC, DE, E4, B5, A8, E0 as 1 to 14, and E6 clears the text.
                        // So D6 is step 3 and D4 step 4, not code order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:  //电池总体产品-保护阈值设置（电池1）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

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
                        // Read replies mirror the write steps: D1, D3, D7, D5, D9, DB, E3, AF, DD,
                        // DF, E5, B6, A0, E1 as 1 to 14, with E7 ending the sequence. Parsing
                        // below runs even when num is nonzero.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        // Layout of 8 bytes: enable flag, three two-byte thresholds for warning,
                        // protection and recovery, then a one-byte delay. The same layout fills
                        // FormCfg1[1], [2] and [3] from 0xD3, 0xD5 and 0xD7.
                        var values = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort warnningValue = (ushort)((values[index++] << 8) + values[index++]);
                        // Thresholds are divided by 1000 and formatted with three decimals: bytes
                        // 0x0E 0x74 give 3700, shown as "3.700".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)warnningValue / 1000, 3).ToString("F3"));
                        ushort protectValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)protectValue / 1000, 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000, 3).ToString("F3"));
                        byte delayValue = values[index++];
                        // The delay byte is multiplied by 100, so 30 is shown as "3000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delayValue * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // Write acknowledgement for step 2; nothing is parsed, only the error
                        // flash and progress text change.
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
                case 0xD3:  //电池总体产品-保护阈值设置（电池2）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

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

                        var values = _rpack.Bytes;
                        int index = 0;
                        // Same layout and scaling as 0xD1, stored in the second FormCfg1 entry.
                        BmsInstance.FormCfg1[1].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort warnningValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)warnningValue / 1000, 3).ToString("F3"));
                        ushort protectValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)protectValue / 1000, 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000, 3).ToString("F3"));
                        byte delayValue = values[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delayValue * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // Write acknowledgement for step 4 of the sequence, even though its code
                        // sits between the step 2 and step 3 codes.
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
                    break;
                case 0xD5:  //电池总体产品-保护阈值设置（电池3）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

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

                        var values = _rpack.Bytes;
                        int index = 0;
                        // Same layout and scaling as 0xD1, stored in the third FormCfg1 entry;
                        // this reply is step 4.
                        BmsInstance.FormCfg1[2].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort warnningValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)warnningValue / 1000, 3).ToString("F3"));
                        ushort protectValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)protectValue / 1000, 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000, 3).ToString("F3"));
                        byte delayValue = values[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delayValue * 100).ToString());
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 3.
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
                case 0xD7:  //电池总体产品-保护阈值设置（电池4）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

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

                        var values = _rpack.Bytes;
                        int index = 0;
                        // Same layout and scaling as 0xD1, stored in the fourth FormCfg1 entry;
                        // this reply is step 3.
                        BmsInstance.FormCfg1[3].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort warnningValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)warnningValue / 1000, 3).ToString("F3"));
                        ushort protectValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)protectValue / 1000, 3).ToString("F3"));
                        ushort recoveryValue = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)recoveryValue / 1000, 3).ToString("F3"));
                        byte delayValue = values[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delayValue * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 5.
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
                case 0xD9:  //配置指令允许
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 6 bytes: enable flag, two two-byte values passed to SetValue
                        // without scaling, then one byte multiplied by 100.
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort chargeMaxVoltage = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(chargeMaxVoltage);
                        ushort disChargeMaxVoltage = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(disChargeMaxVoltage);
                        byte balanceValue = values[index++];
                        // Example: a byte of 5 is stored as 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(balanceValue * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 6.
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
                case 0xDB:  //参数配置2（预充、充电、放电限制）
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 6 bytes into the third BmsCfgs entry: enable flag, two signed
                        // two-byte currents, then a one-byte delay multiplied by 100.
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = values[index++] == 0x00 ? false : true;
                        // The value is read as signed and stored as its absolute value: bytes 0xFF
                        // 0x38 give -200, stored as 200.
                        short ltChargeCurrentPrepare = (short)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(ltChargeCurrentPrepare));
                        short rtChargeCurrent = (short)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(rtChargeCurrent));
                        byte RelayDelay = values[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(RelayDelay * 100);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 9.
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
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 13 bytes: one enable flag, then six two-byte temperatures; the
                        // first three fill FormCfg2[0] and the next three fill FormCfg2[2].
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort chargeWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        // Temperatures are divided by 10, rounded to two decimals, then offset by
                        // 273 and shown with two decimals: 3180 gives "45.00" and 2530 gives
                        // "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)chargeWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)chargeProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)chargeRecoveryTemp / 10, 2) - 273).ToString("F2"));
                        // The second threshold group has no enable byte of its own and copies the
                        // first group's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort chargeHightWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)chargeHightWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeHightProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)chargeHightProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeHightRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)chargeHightRecoveryTemp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 10.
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
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Same 13-byte layout and scaling as 0xDD, filling FormCfg2[1] and
                        // FormCfg2[3].
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort dischargeWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)dischargeWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort dischargeProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)dischargeProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort dischargeRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)dischargeRecoveryTemp / 10, 2) - 273).ToString("F2"));
                        // The second group again shares the enable flag of the first.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort dischargeHightWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)dischargeHightWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort dischargeHightProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)dischargeHightProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort dischargeHightRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)dischargeHightRecoveryTemp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 7.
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
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 3 bytes with no enable flag: a signed two-byte current stored
                        // as its absolute value, then a one-byte count multiplied by 25.
                        var values = _rpack.Bytes;
                        int index = 0;
                        short ltChargeCurrent = (short)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ltChargeCurrent));
                        byte ltValidCnt = values[index++];
                        // Example: a count byte of 8 is stored as 200.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(ltValidCnt * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 11.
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
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // One byte, multiplied by 25 and stored in the sixth config of the third
                        // BmsCfgs entry; for example 4 is stored as 100.
                        var values = _rpack.Bytes;
                        int index = 0;
                        byte limitValue = values[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(limitValue * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 13.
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
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 4 bytes: a two-byte voltage divided by 1000 as a double, then
                        // a two-byte value stored unscaled; they fill the third and fourth configs
                        // of the fourth BmsCfgs entry.
                        var values = _rpack.Bytes;
                        int index = 0;
                        ushort sampleVoltage = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)sampleVoltage / 1000);
                        ushort sampleTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sampleTemp);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 12.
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
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Same 4-byte layout as 0xA0, but filling the first two configs of the
                        // fourth BmsCfgs entry; this reply is step 12.
                        var values = _rpack.Bytes;
                        int index = 0;
                        ushort sampleVoltage = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)sampleVoltage / 1000);
                        ushort sampleTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(sampleTemp);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 8.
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
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 5 bytes into the second BmsCfgs entry: a voltage divided by
                        // 1000, an unscaled two-byte value, then one byte stored unscaled.
                        var values = _rpack.Bytes;
                        int index = 0;
                        ushort sampleVoltage = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)sampleVoltage / 1000);
                        ushort sampleTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(sampleTemp);
                        byte RelayDiagram = values[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(RelayDiagram);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgement for step 14, the last numbered write step.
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
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Layout of 7 bytes: enable flag and three temperatures with the same
                        // divide-by-10 and minus-273 conversion as 0xDD, filling FormCfg2[4].
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort ltChargeWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)ltChargeWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort ltChargeProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)ltChargeProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort ltChargeRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)ltChargeRecoveryTemp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Final write acknowledgement: unlike the numbered steps, the executing
                        // indicator is cleared whatever num is, since the sequence ends here.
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
                        // An empty progress text marks the sequence as finished.
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Final read reply; as with 0xE6 the executing indicator is cleared
                        // unconditionally and the progress text emptied.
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

                        // Same 13-byte layout and conversion as 0xDD, but the first group fills
                        // FormCfg2[6] and the second FormCfg2[5], the reverse of the index order
                        // used there.
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = values[index++] == 0x00 ? false : true;
                        ushort chargeTempWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)chargeTempWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeTempProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)chargeTempProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeTempRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)chargeTempRecoveryTemp / 10, 2) - 273).ToString("F2"));
                        // FormCfg2[5] takes the enable flag of FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort chargeHightTempWarnningTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)chargeHightTempWarnningTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeHightTempProtectTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)chargeHightTempProtectTemp / 10, 2) - 273).ToString("F2"));
                        ushort chargeHightTempRecoveryTemp = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)chargeHightTempRecoveryTemp / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Three two-byte values, each multiplied by 10 and assigned to the
                        // SetValue property of the sixth SystemCfgs entry's configs; num is not
                        // checked and a success flash always follows.
                        var values = _rpack.Bytes;
                        int index = 0;
                        ushort changeDiagram = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = changeDiagram * 10;
                        ushort dischargeDiagram = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = dischargeDiagram * 10;
                        ushort singleTempDiff = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = singleTempDiff * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x92:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // A single byte stored unscaled into the first config of the ninth
                        // SystemCfgs entry, followed by a success flash.
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = values[index];
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x94:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Same single-byte handling as 0x92, stored in the second config of that
                        // entry.
                        var values = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = values[index];
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // One two-byte value stored unscaled in the fourth SystemCfgs entry, then
                        // a success flash.
                        var values = _rpack.Bytes;
                        int index = 0;
                        ushort ctlInterval = (ushort)((values[index++] << 8) + values[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = ctlInterval;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var values = _rpack.Bytes;
                        int index = 0;

                        // Only an exact three-byte payload is decoded as CAN protocol code, RS485
                        // protocol code and mode; any other length sets all three settings to -1.
                        if (values.Length == 3)
                        {
                            byte canProtocol = values[index++];
                            byte rs485Protocol = values[index++];
                            BmsInstance.ProtocolSetting.Mode = values[index++];
                            // Converts the received code to its position in CANProtocolCodes; if
                            // no entry matches, CanProtocol keeps its previous value, and if
                            // several match, the last one wins.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canProtocol)
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                            }
                            // Same lookup for RS485ProtocolCodes, with the same rules for no match
                            // and duplicate codes.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485Protocol)
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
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
                    {
                        if (_rpack.Bytes != null)
                        {
                            // RestoreStatus runs for every non-null payload, while the feedback
                            // flash below only appears when num is zero; the TaskManager counters
                            // are not reset in this branch.
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                var bytes = _rpack.Bytes;
                                // Requires more than 25 bytes with 0xE5 first; payloads failing
                                // this test produce no success or error flash.
                                if (bytes.Length > 25 && bytes[0] == 0xE5)
                                {
                                    byte[] _rbytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // Compares the first 25 bytes with the fixed sequence: a match
                                    // shows success for about one second, anything else shows the
                                    // error flag for about two seconds.
                                    if (bytes.Take(25).SequenceEqual(_rbytes))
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
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // For any other command a nonzero num restores status and flashes an error
                        // without resetting the TaskManager counters.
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
                            // With num zero, the reply counts as answered and a one-second success
                            // flash is shown.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
