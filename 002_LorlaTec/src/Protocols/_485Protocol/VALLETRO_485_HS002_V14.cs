/*
 * Decodes reply frames from a battery management unit on an RS-485 link and copies the decoded
 * values into shared state that the views bind to: BmsInstance, GlobalMaster settings, and
 * TaskManager counters resolved through BootStrapper. AnalyseData switches on the reply's command
 * byte. Each branch reads big-endian fields from the payload with a moving index and scales the
 * raw integers into volts, amps, degrees or capacities. Live monitoring works in pairs: an analog
 * reply (0x42) rebuilds the cell and temperature lists for the selected pack, and an alarm reply
 * (0x44) then fills alarm and balance flags into those lists. The alarm flags are applied only
 * when the list lengths match, so the analog reply has to arrive first. Parameter read and write
 * replies step a "(n/15)" progress text, and short background tasks briefly raise ShowSuccess or
 * ShowErr. Changes to UI-bound collections are sent to the UI thread through DispatcherHelper.
 */
using Autofac;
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
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V14:RS485Protocal
    {
        /// <summary>
        /// Handles one reply already split into cmd, num, adr, InfoLen and a Bytes payload. Nothing
        /// is returned; every result is a write to shared state. Most branches need a non-null
        /// payload, but the 0x63 branch does not check it. Fixed-layout branches do not check the
        /// payload length, so a payload shorter than the layout throws IndexOutOfRangeException and
        /// the exception leaves this method. Only the 0x44 and 0xA1 branches catch it. num is read
        /// as the device's result code: zero means accepted, and non-zero makes most branches show
        /// the error indicator.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case (byte)0X63:
                    // A result code of exactly 9 takes the failure path and shows a localized
                    // error notice. Any other value, including 0, falls through to the success
                    // flash below.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the lambda at once if the caller is already on
                        // the UI thread and otherwise queues it there. The Notice popup is a UI
                        // element, so it has to be created on that thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(()=> {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"),ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    // The success flash pattern used throughout: a pool task sets ShowSuccess,
                    // sleeps one second and clears it. Sleeping on the receive thread would stall
                    // parsing of the next reply, so the sleep runs on the pool task.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case (byte)0X00://上位机版本信息
                    // Payloads shorter than 20 bytes are ignored without calling RestoreStatus.
                    // Longer ones are decoded in full, not cut to 20 bytes.
                    if (_rpack.Bytes == null || _rpack.Bytes.Length < 20)
                        break;
                    GlobalMaster.RestoreStatus();
                    // Every byte is decoded as ASCII, then NUL padding and spaces are removed. A
                    // padded field such as "V1.2 \0\0" becomes "V1.2".
                    BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ","");
                    break;
                case (byte)0X90://Initialise
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is the only value passed to InitPACKS. The rest
                        // of the payload is not read.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication entry for the pack chosen in the connection view is
                        // zeroed and Analysed is raised. TaskManager reads these to see that the
                        // outstanding request got a usable answer. The alarm branch below does the
                        // same on success.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                case (byte)0X42://Analog
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog does the byte-level decoding of the analog frame. This branch
                        // only checks its result and maps it onto the monitoring model, always
                        // using packs[0].
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null packs[0] means the frame did not decode. The else branch then
                        // logs the failure, if logging is on, and increments errIndex without
                        // touching the model.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double cellVoltageSum = 0;
                            // CurrentAdr is updated before the plausibility check, so a reply that
                            // is then discarded still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Plausibility check: the cell voltages are summed, and the frame is
                            // discarded when the sum lies outside 80% to 120% of the reported pack
                            // voltage. Example: a pack voltage of 52000 accepts cell sums from
                            // 41600 to 62400, so sixteen cells of 3250 (sum 52000) pass, while a
                            // frame with a dropped cell that sums to 39000 is rejected.
                            foreach (double voltage in analog.packs[0].SingleBatteryVoltages)
                                cellVoltageSum += voltage;

                            //判断数据合法性，单体电压之和与总电压偏差过大时丢弃
                            if(cellVoltageSum < (analog.packs[0].PackAllVoltage * (0.8)) || cellVoltageSum > (analog.packs[0].PackAllVoltage * (1.2)))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + analog.packs[0].PackAllVoltage.ToString() + "单体电压:" + cellVoltageSum.ToString() + ",丢弃");
                                // errIndex counts rejected replies. The break leaves the whole
                                // switch, so nothing below runs for this frame: no model update
                                // and no RestoreStatus.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }

                            // SelectPack is 1-based and MonitoringData is 0-based, hence the "-
                            // 1"; SelectPack must be at least 1. Raw pack voltage is in
                            // thousandths and current in hundredths. Example: 52340 gives 52.34
                            // and -1250 gives -12.5. The sign of SelectCurrent later decides the
                            // charge and discharge flags in the alarm branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                            // With zero cells reported, the cell list and the max/min statistics
                            // keep their previous values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is bound to the view, so clearing and refilling
                                // it happens on the UI thread. The statistics below are taken from
                                // the decoded array, not from this collection, so they do not wait
                                // for the rebuild.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    // When a list already exists, its per-cell Alarm and
                                    // IsBalanced values are saved before clearing. Without this,
                                    // every analog reply would blank the alarm and balance markers
                                    // until the next 0x44 reply refilled them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // The saved values are kept in position order, so entry i
                                        // belongs to cell i+1 of the previous list.
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {

                                            oldAlarms.Add(item.Alarm);
                                            oldBalanced.Add(item.IsBalanced);

                                        }
                                        // The list is always rebuilt from scratch; entries are not
                                        // updated in place.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved states are reused only when the old list had at
                                        // least as many entries as the new cell count; otherwise
                                        // every cell starts with alarm 0 and not balanced.
                                        // Example: 16 saved entries and 16 new cells reuse them
                                        // all, while 8 saved entries and 16 new cells reuse none.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                                Add(new SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, analog.packs[0].BatteryNum <= oldBalanced.Count ? oldBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill for this pack: cells are created with only
                                        // their number and voltage, so alarm and balance take the
                                        // constructor's defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                                Add(new SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i]));
                                        }

                                    }
                                });
                                // Max and Min run over the whole decoded voltage array. When
                                // BatteryNum is greater than 0 that array is not empty, so neither
                                // call throws.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                                // Array.IndexOf returns the first matching position, so ties go to
                                // the lowest-numbered cell, and +1 turns it into a 1-based cell
                                // number. Example: voltages [3300, 3350, 3350] give a maximum of
                                // 3350 at index 1, reported as cell 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // Spread between the strongest and weakest cell, in the same raw
                                // units as the cell voltages.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature sensors follow the same pattern as the cells: the list
                            // is rebuilt on the UI thread, and saved alarm states are carried over
                            // by position.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Here saved alarms are reused per index (i < oldAlarms.Count),
                                // not all-or-nothing as for the cells. Growing from 4 to 6 sensors
                                // therefore keeps alarms for the first 4 and gives 0 to the new
                                // two.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                      
                                        foreach (Model.Monitoring.TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {

                                            oldAlarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // The last two readings are treated as the MOS sensor and
                                        // the environment sensor; all earlier ones are numbered
                                        // cell probes. Example: with TemperatureNum = 6, indices 0
                                        // to 3 become header+1 to header+4, index 4 is MOS and
                                        // index 5 is ENV. With exactly 2 sensors, no numbered
                                        // probe appears.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Raw temperatures are tenths of a kelvin with a 2730
                                            // offset. Example: 2980 becomes (2980 - 2730) * 0.1 =
                                            // 25.0, rounded to one decimal. The same formula is
                                            // used in both fill paths.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: no alarm argument is passed, so each sensor
                                        // starts with the constructor's default alarm state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.
                                                    Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }


                                });


                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry, which
                            // is the object just updated. The list rebuilds queued to the UI
                            // thread may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is called here only after a frame passed validation;
                            // the discard paths above skip it.
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // Reached when PACKAnalog produced no pack: the frame is counted as an
                            // error and the model keeps its previous values.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case (byte)0X44://Alarms
                    if (_rpack.Bytes != null)
                    {

                        // The alarm frame is parsed inside try. Any exception, such as an index
                        // past the end of a list, goes to the catch below, which logs it and
                        // counts it in errIndex instead of leaving the method.
                        try
                        {
                            // PACKAlarms splits the payload into named status bytes and per-cell
                            // and per-sensor alarm arrays. As in the analog branch, only packs[0]
                            // is used.
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);


                            // A frame that did not decode is logged when logging is on, counted,
                            // and ends the switch through break. No state or success counters are
                            // touched.
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // The pack-voltage alarm value is stored directly on BmsInstance,
                            // separate from the per-pack arrays.
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                            // The two equalisation status bytes are combined into one flag array
                            // in the order state 1 then state 2. Entry i is applied to cell i
                            // below.
                            bool[] balanceFlags = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Alarms and balance flags are copied only when the cell list built by
                            // the last analog reply has exactly as many entries as the alarm
                            // array. On a mismatch, for example before any analog reply has filled
                            // the list, the per-cell values are skipped for this frame.
                            if (alarms.packs[0].SingleBatteryAlarms != null)
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];
                                    }
                                }




                            // Temperature alarms follow the same length-match rule against the
                            // sensor list, which includes the MOS and ENV entries, so the counts
                            // must agree on those two as well.
                            if (alarms.packs[0].TemperatureAlarms != null)
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }


                            // Status bits used here: ProtectStates2 0x80 for full charge.
                            // InstructionsStates 0x02 for charge MOS, 0x04 for discharge MOS, 0x80
                            // for heater, 0x20 for ACin and 0x01 for limit. Example:
                            // InstructionsStates 0x86 sets charge MOS, discharge MOS and heater,
                            // and clears ACin and limit.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0X80) == 0X80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0X02) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0X04) == 4);
                            BmsInstance.PackStates.Heater = (alarms.packs[0].InstructionsStates & 0X80) == 0X80;
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0X20) == 0X20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0X01) == 1;

                            // Bit 0x40 of the second error byte drives the system-lock state.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ErrStates2 & 0X40) == 0X40);
                            // Charge and discharge direction are not read from this frame; they
                            // come from the sign of the current stored by the last analog reply. A
                            // current of exactly 0 leaves both false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // ControlStates bits 5 and 4 are inverted: a set bit passes false, so
                            // 0x20 set means the LED alarm is reported disabled. Bit 0 is passed
                            // as is for the beep alarm. Shift binds tighter than &, so 1 << 5 is
                            // the mask 0x20.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 1 << 5) == 1 << 5));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 1 << 4) == 1 << 4));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);

                            // Fault, protection and warning texts are kept per pack, indexed by
                            // the 1-based SelectPack. The helpers receive the bytes in the order
                            // shown, and the protection text also takes InstructionsStates.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].ProtectStates3, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);


                            // The Current* properties mirror the selected pack's entries so the
                            // monitoring view shows the pack that was just read.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus makes this a one-time step: only the first alarm frame
                            // after it is set writes ControlStates bit 3, inverted, into the
                            // "0x99_0809" system setting. Later frames leave that setting alone.
                            if (DefaultStatus)
                            {

                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 1 << 3) == 1 << 3);//数据加载后设置预充false和summary同步
                                DefaultStatus = false;

                            }


                            // As in the initialise branch, the communication entry is zeroed and
                            // Analysed is raised. This happens only after every field above was
                            // applied without an exception.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // Placing this reset after all other steps means a frame that throws
                            // partway never clears the timeout count for the pack.
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;//在最后一步重置接收超时次数
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log line when logging is on.
                            // The frame counts as one error either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;

                        }

                    }
                    break;
                case (byte)0XC1://Software version
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly 20 bytes are decoded, so the payload must hold at least 20. Any
                        // bytes after them are ignored, and NULs and spaces are removed.
                        string SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ","");
                        BmsInstance.SoftWareVersion = SoftWareVersion;
                    }
                    break;
                case (byte)0XC6://hardware version  and pace
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is split from the end: the last 10 bytes are the hardware
                        // version and everything before them is the PACE version. Example: 30
                        // bytes give 20 for PACE and 10 for hardware. The payload must be at least
                        // 10 bytes long.
                        int len = _rpack.Bytes.Length - 10;
                        string PACESoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = PACESoftWareVersion;
                        string HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = HardwareVersion;
                    }
                    break;
                case (byte)0XC2://BMSInfo及PACKInfo
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // count is half of InfoLen. The first 20 characters form BMSInfo, and
                        // characters 20 to count-1 form PACKInfo. Example: InfoLen 80 gives count
                        // 40, so characters 0–19 go to BMSInfo and 20–39 to PACKInfo.
                        int count = _rpack.InfoLen / 2;
                        bool isPackInfo = false;
                        int packinfocount = count - 20;
                        var packInfo = new byte[Math.Max(packinfocount, 0)];
                        string bmsstrInfo = string.Empty;
                        string packstrinfo = string.Empty;
                        for (int i = 0; i < count; i++)
                        {
                            // Each character is taken by decoding the whole payload as ASCII and
                            // picking position i. The payload must therefore hold at least count
                            // bytes.
                            if (i <= 19)
                            {
                                var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsstrInfo = bmsstrInfo + character;

                            }
                            else
                            {
                                isPackInfo = true;
                                // packinfocount equals count - 20, so this condition holds for
                                // every i past 19. The packInfo byte array sized from it is not
                                // filled.
                                if (i - 20 < packinfocount)
                                {
                                    var character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packstrinfo = packstrinfo + character;
                                }

                            }
                        }
                        bmsstrInfo = bmsstrInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is assigned only when count exceeds 20. A shorter reply updates
                        // BMSInfo and leaves the previous PACKInfo in place.
                        if (isPackInfo)
                        {
                            packstrinfo = packstrinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packstrinfo;
                        }
                        BmsInstance.BMSInfo = bmsstrInfo;
                    }
                    break;
                case (byte)0XA1://记录读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records: reading is
                        // switched off and the method returns without reaching the break.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }


                        try
                        {
                            // Each 0xA1 reply carries one stored record and becomes one
                            // SinglePackData row for the currently selected pack.
                            var data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            var index = 0;
                            string date = string.Empty;
                            // The first byte is a year offset from 2000. Month, day, hour, minute
                            // and second are appended as plain numbers without zero padding,
                            // unlike the BMS time branch. Single-digit fields therefore stay one
                            // character long.
                            date += _rpack.Bytes[index++] + 2000;
                            date += '-';
                            date += _rpack.Bytes[index++];
                            date += '-';
                            date += _rpack.Bytes[index++];
                            date += ' ';
                            date += _rpack.Bytes[index++];
                            date += ':';
                            date += _rpack.Bytes[index++];
                            date += ':';
                            date += _rpack.Bytes[index++];
                            data.DataTime = date;
                            // The row number is one more than the rows already in BoardData when
                            // this reply is parsed. The add itself happens later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //单体电压
                            {
                                // Variable-length section: a count byte, then that many 16-bit
                                // cell voltages. The count decides how far index moves, so every
                                // later field depends on it.
                                var count = _rpack.Bytes[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    // C# evaluates operands left to right, so the first index++
                                    // reads the high byte and the second the low byte. Example:
                                    // 0x0C 0xE4 gives 12 * 256 + 228 = 3300.
                                    data.SingleBMSVoltages.Add((ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]));
                                }
                            }
                            //温度
                            {
                                var count = _rpack.Bytes[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    // Same kelvin offset as the live temperatures. Example: 0x0B
                                    // 0xA4 = 2980 gives (2980 - 2730) / 10 = 25.0 without
                                    // rounding. The current field after this is a signed 16-bit
                                    // value in hundredths, and total voltage an unsigned one in
                                    // thousandths.
                                    var temperature = (double)((ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]) - 2730) / 10;
                                    data.Temperatures.Add(temperature);
                                }
                            }
                            //电流
                            data.Current = (short)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]) / 100.0;
                            //总电压
                            data.TotalVoltage = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]) / 1000.0;
                            //容量
                            data.RemainingCapacity = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]) * 10;
                            // Both capacities are scaled by 10 from their raw 16-bit values.
                            // Example: a raw remaining capacity of 5000 becomes 50000.
                            data.FullCapacity = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]) * 10;

                            // SOC is the remaining-to-full ratio as a percentage, rounded to a
                            // whole number and clamped to 0–100. Example: 45000 of 50000 gives 90.
                            var soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100.0, 0);
                            if (soc > 100.0)
                                soc = 100.0;
                            if (soc < 0.0)
                                soc = 0.0;
                            data.SOC = soc;

                            // These five bytes are read in this order. They are then passed on as
                            // fault, protection and warning inputs below, so their position in the
                            // record matters.
                            var protectStates1 = _rpack.Bytes[index++];
                            var protectStates2 = _rpack.Bytes[index++];
                            var faultStates1 = _rpack.Bytes[index++];
                            var alarmStates1 = _rpack.Bytes[index++];
                            var alarmStates2 = _rpack.Bytes[index++];

                            // The trailing fields are optional. Each is read only if bytes remain
                            // and otherwise stays 0. Two reserved bytes are skipped between
                            // instructionStates and faultStates2.
                            var instructionStates = (byte)0;
                            // A trailing field is read only while at least one byte remains at
                            // index. Older, shorter records therefore decode with these fields
                            // left at 0.
                            if (_rpack.Bytes.Count() >= index + 1)
                                instructionStates = _rpack.Bytes[index++];

                            // The two reserved bytes are skipped even when instructionStates was
                            // missing. On a short record the following length checks then fail,
                            // and all later fields stay 0.
                            index += 2;//预留2字节

                            var faultStates2 = (byte)0;
                            if (_rpack.Bytes.Count() >= index + 1)
                                faultStates2 = _rpack.Bytes[index++];
                            var protectStates3 = (byte)0;
                            if (_rpack.Bytes.Count() >= index + 1)
                                protectStates3 = _rpack.Bytes[index++];
                            var reasonStates1 = (byte)0;
                            if (_rpack.Bytes.Count() >= index + 1)
                                reasonStates1 = _rpack.Bytes[index++];
                            var reasonStates2 = (byte)0;
                            if (_rpack.Bytes.Count() >= index + 1)
                                reasonStates2 = _rpack.Bytes[index++];

                            // With a cell count of 0, Max on the empty list throws
                            // InvalidOperationException. The catch below then turns record reading
                            // off.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            // The pairings are: faultStates1 with faultStates2 for faults;
                            // protectStates1, protectStates2, protectStates3 and instructionStates for
                            // protection; alarmStates1 with alarmStates2 for warnings; reasonStates1
                            // with reasonStates2 for the record reason.
                            data.ErrMsg = GetFaultStr(faultStates1, faultStates2);
                            data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, protectStates3, instructionStates);
                            data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                            //记录状态
                            data.RecordReason = GetStatusStr(reasonStates1, reasonStates2);


                            // Column generation is requested through the messenger with this
                            // record's cell and temperature counts whenever the flag is still
                            // false. This handler does not set the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");

                            }
                            // BoardData is bound to the records grid, so the add and the
                            // "ScrollLast1" message, which keeps the newest row in view, run on
                            // the UI thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any decoding error, such as a record shorter than its counts imply,
                            // stops the record read. The partial row is not added.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case (byte)0XB1://BMSTime
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // BMS clock reply: the year is 2000 plus the first byte, and the remaining
                        // five bytes are zero-padded to two digits, so a month of 3 shows as "03".
                        // The six bytes must all be present.
                        string date = string.Empty;
                        date += _rpack.Bytes[0] + 2000;
                        date += '-';
                        date += _rpack.Bytes[1].ToString("D2");
                        date += '-';
                        date += _rpack.Bytes[2].ToString("D2");
                        date += ' ';
                        date += _rpack.Bytes[3].ToString("D2");
                        date += ':';
                        date += _rpack.Bytes[4].ToString("D2");
                        date += ':';
                        date += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = date;

                        // The success flash confirms the time was read; nothing else here depends
                        // on it.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case (byte)0XD0://write tem and v static
                    if (_rpack.Bytes != null)
                    {
                        // Pattern for every parameter write acknowledgement (0xD0 to 0xE1 even
                        // codes, 0xA8, 0xB5, 0xAE, 0xE0): a non-zero result code clears the
                        // executing indicator and shows the error for two seconds. Either way the
                        // progress text advances. A zero result code shows no flash here.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        // The progress step numbers follow the device's sequence, not the command
                        // codes. 0xD0 is step 1, 0xD2 step 2, 0xD6 step 3, 0xD4 step 4, and so on
                        // up to 0xE0 at step 14. The final 0xE6 reply clears the text.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case (byte)0XD1://read 
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        // Layout shared by 0xD1, 0xD3, 0xD5 and 0xD7: an enable byte (any non-zero
                        // value means enabled), three 16-bit thresholds and a one-byte delay. Each
                        // goes to the matching FormCfg1 slot, 0 to 3 respectively.
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        // Voltage thresholds are thousandths, shown with three decimals. Example:
                        // 0x0A 0xF0 = 2800 becomes "2.800".
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((protect / 1000.0), 3).ToString("F3"));
                        var recovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                        // The delay byte is scaled by 100 before display. Example: 5 becomes
                        // "500".
                        var delay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());





                    }
                    break;
                case (byte)0XD2://write tem and v avg
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case (byte)0XD3://read avg
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        // Same layout as 0xD1, written into FormCfg1[1]. Even when the result code
                        // is non-zero and the error flash starts, the payload is still parsed into
                        // the form.
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((protect / 1000.0), 3).ToString("F3"));
                        var recovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                        var delay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());





                    }
                    break;
                case (byte)0XD4://write tem and v avg0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";

                    }
                    break;
                case (byte)0XD5://read avg0
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        // Same layout again for FormCfg1[2].
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));



                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((protect / 1000.0), 3).ToString("F3"));

                        var recovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                        var delay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                case (byte)0XD6://write tem and v avg1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case (byte)0XD7://read avg1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        // Same layout for FormCfg1[3]. Its progress step is 3, while the 0xD5
                        // reply above is step 4.
                        var index = 0;
                        //总欠压
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((warning / 1000.0), 3).ToString("F3"));
                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((protect / 1000.0), 3).ToString("F3"));
                        var recovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((recovery / 1000.0), 3).ToString("F3"));
                        var delay = _rpack.Bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                case (byte)0XD8://write tem and v diff
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case (byte)0XD9://read diff
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var index = 0;
                        // Fields go to BmsCfgs[0] without dividing: warning and protection as raw
                        // 16-bit numbers, and the delay byte times 100. The 1/1000 scaling used by
                        // the FormCfg1 branches is not applied here.
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);


                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);


                        var delay = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);


                    }
                    break;
                case (byte)0XDA://write discharge current
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case (byte)0XDB://read discharge current
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var index = 0;
                        // The thresholds are read as signed 16-bit values and stored as
                        // magnitudes. Example: 0xFF 0x38 = -200 is stored as 200. The delay byte
                        // is multiplied by 100.
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var warning = (short)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        var protect = (short)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        var delay = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case (byte)0XDC://write tem and ccl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case (byte)0XDD://read ccl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var index = 0;

                        //温度
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        // Temperature thresholds are tenths of a kelvin: divided by 10, rounded to
                        // two places, reduced by 273 and shown with two decimals. Example: 3180
                        // gives 318.0 - 273 = "45.00". Charge-high values go to FormCfg2[0].
                        var chargeHighWarning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeHighWarning / 10.0, 2) - 273).ToString("F2"));
                        var chargeHighProtect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeHighProtect / 10.0, 2) - 273).ToString("F2"));
                        var chargeHighRecovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeHighRecovery / 10.0, 2) - 273).ToString("F2"));

                        //充电温度与放电温度参数一致
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        // The next three values are discharge-high thresholds for FormCfg2[2].
                        // That slot has no enable byte of its own, so it takes over the charge
                        // slot's enable state.
                        var dischargeHighWarning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeHighWarning / 10.0, 2) - 273).ToString("F2"));
                        var dischargeHighProtect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeHighProtect / 10.0, 2) - 273).ToString("F2"));
                        var dischargeHighRecovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeHighRecovery / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XDE://write tem and dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case (byte)0XDF://read dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var index = 0;

                        //温度
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        // Low-temperature thresholds use the same conversion. Example: 2630 gives
                        // 263.0 - 273 = "-10.00". Charge-low goes to FormCfg2[1], and
                        // discharge-low below goes to FormCfg2[3], which shares its enable state.
                        var chargeLowWarning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeLowWarning / 10.0, 2) - 273).ToString("F2"));
                        var chargeLowProtect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeLowProtect / 10.0, 2) - 273).ToString("F2"));
                        var chargeLowRecovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeLowRecovery / 10.0, 2) - 273).ToString("F2"));

                        //充电温度与放电温度参数一致
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var dischargeLowWarning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeLowWarning / 10.0, 2) - 273).ToString("F2"));
                        var dischargeLowProtect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeLowProtect / 10.0, 2) - 273).ToString("F2"));
                        var dischargeLowRecovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeLowRecovery / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XE2://write tem and cpc
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case (byte)0XE3://read cpc
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var index = 0;
                        // A second discharge-current protection value: signed 16-bit, stored as a
                        // magnitude in BmsCfgs[2].Configs[3].
                        var dischargeCurrentProtect2 = (short)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));

                        // This delay byte is multiplied by 25, not by 100 as in the other
                        // branches. Example: 4 gives 100.
                        var dischargeCurrentDelay2 = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 25);

                    }
                    break;
                case (byte)0XE4://write dis recovery and dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case (byte)0XE5://read dis recovery and dcl
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var index = 0;
                        // Only the first byte is read, without moving index. It is multiplied by
                        // 25 like the delay above and stored in Configs[5].
                        var shortCircuitDelay = _rpack.Bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                case (byte)0XA8://write overtemperature
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case (byte)0XA0://read overtemperature
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var index = 0;
                        // Sleep voltage in thousandths goes to BmsCfgs[3].Configs[2] as volts
                        // (3000 becomes 3.0). The following 16-bit sleep delay is stored unscaled.
                        var sleepVoltage = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        var sleepDelay = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);

                    }
                    break;
                case (byte)0XB5://write over dcv
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case (byte)0XB6://read overdcv
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var index = 0;
                        // Balance start voltage in thousandths becomes volts in
                        // BmsCfgs[3].Configs[0]. The balance voltage difference that follows is
                        // stored as its raw 16-bit value.
                        var balanceVoltage = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                        var balanceVoltageDiff = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);

                    }
                    break;
                case (byte)0XAE://write Cb
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case (byte)0XAF://read Cb
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var index = 0;
                        // Cut-off voltage in thousandths becomes volts. The cut-off current is
                        // stored raw. The last two single bytes also go to BmsCfgs[1] unscaled.
                        var cutOffVoltage = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        var cutOffCurrent = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        // These two fields are one byte each, so index moves by one per field
                        // here, not two.
                        var lowWarning = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                        var overChargeDelay = _rpack.Bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[3].SetValue(overChargeDelay);

                    }
                    break;
                case (byte)0XE0://OVER TEMPERATURE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case (byte)0XE1://OVER TEMPERATURE
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var index = 0;
                        // Single-slot temperature block for FormCfg2[4]: enable byte, then
                        // warning, protection and recovery in tenths of a kelvin, with no delay
                        // field.
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        var recovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XE6://OVER TEMPERATURE         
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last write acknowledgement in the sequence: the executing indicator is
                        // cleared whatever the result code, and the progress text is emptied
                        // instead of advanced.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {

                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case (byte)0XE7://低温加热
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last read reply in the sequence: the executing indicator and the
                        // progress text are cleared before parsing. The error task therefore only
                        // needs to flash ShowErr.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                            Task.Factory.StartNew(() =>
                            {


                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        BmsInstance.ReadStatu = string.Empty;

                        var index = 0;
                        // High block first, for FormCfg2[6], with its own enable byte. The low
                        // block that follows, for FormCfg2[5], has no enable byte and copies this
                        // one.
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[index++] == 0 ? false : true;
                        var highWarning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        var highProtect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        var highRecovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));
                        // This copy has to come after FormCfg2[6].IsEnable is set, or the low
                        // block would take the previous enable state.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var lowWarning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        var lowProtect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        var lowRecovery = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case (byte)0XA6://read systemlimit
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // The three capacities are assigned to SystemCfgs[5] through the SetValue
                        // property, each raw 16-bit value times 10. Example: 10000 becomes 100000.
                        // The success flash that follows is the only acknowledgement this reply
                        // shows.
                        var remainingCapacity = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (remainingCapacity * 10);
                        var fullCapacity = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (fullCapacity * 10);
                        var designCapacity = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (designCapacity * 10);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XED://SOH
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // One unscaled 16-bit value is stored in SystemCfgs[3].Configs[0].
                        var startUpCurrent = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = (startUpCurrent);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;

                case (byte)0XF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // Layout: charge and discharge cut-off SOC as single bytes, two 16-bit
                        // cut-off voltages times 10, then an enable byte. Only the value 1
                        // enables; 0, 2 or any other value reads as disabled.
                        var chargeCutOffSoc = _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = (chargeCutOffSoc);
                        var dischargeCutOffSoc = _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = (dischargeCutOffSoc);
                        var chargeCutOffVoltage = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = (chargeCutOffVoltage * 10);
                        var dischargeCutOffVoltage = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[4].SetValue = (dischargeCutOffVoltage * 10);
                        // The enable byte is last in the payload although it drives Configs[0], so
                        // the index order must stay as written.
                        var enable = _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[0].BValue = (enable == 1);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // Four bytes form a big-endian 32-bit count. Example: 00 00 01 2C gives
                        // 300. A first byte of 0x80 or more yields a negative int, because the
                        // shift goes into the sign bit.
                        int recordCount = _rpack.Bytes[index++] << 24
                                  | _rpack.Bytes[index++] << 16
                                  | _rpack.Bytes[index++] << 8
                                  | _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[9].Configs[0].SetValue = (recordCount);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XF5://other
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // As in the 0xF2 reply, only the value 1 enables.
                        var enable = _rpack.Bytes[index++];
                        BmsInstance.SystemCfgs[10].Configs[0].BValue = (enable == 1);

                        // Two 16-bit thresholds in tenths of a kelvin are stored as numbers, not
                        // text: raw/10 rounded to two places minus 273. Example: 3230 gives 50.0.
                        var warning = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[10].Configs[1].SetValue = (Math.Round(warning / 10.0, 2) - 273);

                        var protect = (ushort)(_rpack.Bytes[index++] * 256 + _rpack.Bytes[index++]);
                        BmsInstance.SystemCfgs[10].Configs[2].SetValue = (Math.Round(protect / 10.0, 2) - 273);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // A payload of exactly three bytes gives CAN protocol, RS-485 protocol and
                        // mode in that order. Any other length sets all three to -1, which marks
                        // the setting as unread.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                case (byte)0X60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        //canCount
                        var canProtocolCount = _rpack.Bytes[index++];
                        // Layout: CAN protocol count, that many serial bytes, then the RS-485
                        // count and its serials. The CAN count decides where the RS-485 section
                        // starts.
                        BmsInstance.CANProtocolNumber = canProtocolCount;
                        // New items are appended to the existing list; it is not cleared first.
                        for (int i = 0; i < canProtocolCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                        }

                        //rs485Count
                        var rs485ProtocolCount = _rpack.Bytes[index++];
                        // Each ProtocolItem receives only its serial number here. Names arrive
                        // later in 0x61 replies and are matched by that serial.
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                        for (int i = 0; i < rs485ProtocolCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[index++]));
                        }
                    }

                    break;
                case (byte)0X61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // The first byte gives how many name entries follow. It must equal
                        // PACKCOMMAND[2] from the request; otherwise the whole reply is ignored
                        // after RestoreStatus.
                        var protoclSum = _rpack.Bytes[index++];
                        // PACKCOMMAND[0] == 0 selects byte-by-byte ASCII decoding. Any other value
                        // selects the raw-bytes path, which chooses between UTF-8 and GB2312.
                        var isutf = _rpack.PACKCOMMAND[0] == 0;
                        if (protoclSum == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] == 1 selects the RS-485 list; any other value selects
                            // the CAN list. The names then update items of that list.
                            ObservableCollection<ProtocolItem> tempProtocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < protoclSum; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The loops stop at the NUL or at the end of the payload, so a
                                // last name without a terminator is still taken.
                                var protocolNumber = _rpack.Bytes[index++];
                                string protocolName = "";

                                // In this branch each byte becomes one ASCII character, so bytes
                                // above 0x7F do not keep their meaning.
                                if (isutf)
                                {
                                    while (index < _rpack.Bytes.Length)
                                    {
                                        var character = Encoding.ASCII.GetString(_rpack.Bytes, index++, 1);
                                        if (character == "\0")
                                            break;
                                        protocolName += character;
                                    }

                                }
                                else
                                {
                                    // The name bytes are collected up to the terminator, then
                                    // decoded as a whole. If the hex form starts with "E", meaning
                                    // the first byte is 0xE0 to 0xEF, UTF-8 is used; otherwise
                                    // GB2312. An empty name decodes to an empty string.
                                    List<byte> nameBytes = new List<byte>();
                                    while (index < _rpack.Bytes.Length)
                                    {
                                        var nameByte = _rpack.Bytes[index++];
                                        if (nameByte == 0)
                                            break;
                                        nameBytes.Add(nameByte);
                                    }
                                    //E开头为UTF8
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-","").StartsWith("E"))
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    else
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());

                                }

                                // Names are matched by serial. An entry whose serial is not in the
                                // chosen list is skipped, but its bytes have already been
                                // consumed, so the following entries still line up.
                                var protocol = tempProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                    protocol.ProtocolName = protocolName;
                            }


                        }

                    }
                    break;
                case (byte)0X62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // Exactly two bytes: the active CAN serial, then the active RS-485 serial.
                        // Each is converted to its position in the matching list, not stored as a
                        // serial.
                        if (_rpack.Bytes.Length == 2)
                        {
                            var canSerial = _rpack.Bytes[index++];
                            // When a serial is not found, the previous CanProtocol value stays.
                            // Example: with list serials [3, 7, 9], serial 7 sets CanProtocol to
                            // 1.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Serial = _rpack.Bytes[index++];
                            for (int k = 0; k < BmsInstance.RS485ProtocolList.Count(); k++)
                            {
                                if (BmsInstance.RS485ProtocolList[k].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = k;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;//用来区分C2来源
                        }
                        else
                        {
                            // Any other length marks both selections -1, while Mode still gets -2,
                            // as in the valid case.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;//用来区分C2来源
                        }
                    }
                    break;
                case (byte)0X43:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var index = 0;
                        // System summary frame. The first byte is the module count, stored and
                        // compared against the current pack count.
                        var moduleNum = _rpack.Bytes[index++];

                        BmsInstance.SummaryData.ModuleNum = moduleNum;

                        // Pack views are rebuilt when no pack initialisation has happened yet or
                        // when the module count changed. Example: 4 packs known and a frame
                        // reporting 5 calls UpdatePackNum(5).
                        if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != moduleNum)
                        {
                            BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                            BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(moduleNum);

                        }

                        //系统总压
                        var sysVoltage = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        // System voltage is stored as its raw unsigned 16-bit value, with no
                        // scaling.
                        BmsInstance.SummaryData.SystemVoltage = sysVoltage;
                        //系统总流
                        var sysCurrent = (_rpack.Bytes[index++] << 24) + (_rpack.Bytes[index++] << 16) + (_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++];
                        // The current is a big-endian signed 32-bit value in hundredths. Example:
                        // FF FF FF 9C = -100 gives -1.00.
                        BmsInstance.SummaryData.SystemCurrent = sysCurrent/100.0;
                        //系统总剩余电量
                        var sysRemainCapacity = (_rpack.Bytes[index++] << 24) + (_rpack.Bytes[index++] << 16) + (_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++];
                        // The three system capacities are big-endian 32-bit values times 10.
                        // Example: 00 00 27 10 = 10000 gives 100000.
                        BmsInstance.SummaryData.SystemRemainCapacity = sysRemainCapacity*10 ;
                        var sysFullyCapacity = (_rpack.Bytes[index++] << 24) + (_rpack.Bytes[index++] << 16) + (_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++];
                        BmsInstance.SummaryData.SystemFullyCapacity = sysFullyCapacity * 10 ;
                        var sysDesignCapacity = (_rpack.Bytes[index++] << 24) + (_rpack.Bytes[index++] << 16) + (_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++];
                        BmsInstance.SummaryData.SystemDesignCapacity = sysDesignCapacity * 10;
                        //系统允许最大充电电流
                        var systemCharCurrent = (short)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        // Requested charge current is a signed 16-bit value in tenths (0x01 0xF4 =
                        // 500 gives 50.0). The requested voltage after it is multiplied by 100.
                        // The discharge pair below uses the same scales.
                        BmsInstance.SummaryData.RequestCHGCurrent = systemCharCurrent / 10.0;
                        //系统允许最大充电电压
                        var systemCharVoltage = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.RequestCHGVoltage = systemCharVoltage*100;
                        //系统允许最大放电电流
                        var systemDisCharCurrent = (short)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.RequestDSGCurrent = systemDisCharCurrent / 10.0;
                        //系统允许最大放电电压
                        var systemDisCharVoltage = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.RequestDSGVoltage = systemDisCharVoltage*100;
                        // C# evaluates arguments left to right, so the first byte read goes in as
                        // GetChargeCMDStr's first parameter.
                        BmsInstance.SummaryData.InscByte = GetChargeCMDStr(_rpack.Bytes[index++], _rpack.Bytes[index++]);
                        //系统soc最大值
                        var syszMaxSoc = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXSOC = syszMaxSoc;
                        //系统soc最大模块号
                        var sysMaxSocAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXSOCAdr = sysMaxSocAdr;
                        //系统soc最小值
                        var sysMinSoc = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINSOC = sysMinSoc;
                        //系统soc最小模块号
                        var sysMinSocAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINSOCAdr = sysMinSocAdr;
                        //系统max soh
                        var sysMaxSOH = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXSOH = sysMaxSOH;
                        //系统max soh所在模块号
                        var systemMaxSOHAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXSOHAdr = systemMaxSOHAdr;
                        //系统min SOH
                        var systemMinSOH = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINSOH = systemMinSOH;
                        //系统 min soh 所在模块号
                        var sysminSohAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINSOHAdr = sysminSohAdr;
                        //系统cycles最大值
                        var cyclesMax = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MAXCycles = cyclesMax;
                        //系统cycles最大值模块号
                        var cyclesMaxAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXCyclesAdr = cyclesMaxAdr;

                        //系统cycles最小值
                        var cyclesMin = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINCycles = cyclesMin;
                        //系统cycles最小值模块号
                        var cyclesMinAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINCyclesAdr = cyclesMinAdr;

                        var MAXMOSTemperature = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        // Summary temperatures are tenths of a kelvin rounded to one decimal minus
                        // 273. Example: 3030 gives 30.0. Each value is followed by a one-byte
                        // module address.
                        BmsInstance.SummaryData.MAXMOSTemp = (Math.Round(MAXMOSTemperature / 10.0, 1) - 273);
                        var MAXMOSTemperatureAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXMOSTempAdr = MAXMOSTemperatureAdr;

                        //系统MOS最小温度
                        var MINMOSTemperature = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINMOSTemp = (Math.Round(MINMOSTemperature / 10.0, 1) - 273);
                        var MINMOSTemperatureAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINMOSTempAdr = MINMOSTemperatureAdr;

                        //系统ENV最大温度
                        var MAXENVTemperature = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MAXENVTemp = (Math.Round(MAXENVTemperature / 10.0, 1) - 273);
                        var MAXENVTemperatureAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXENVTempAdr = MAXENVTemperatureAdr;
                        //系统ENV最小温度
                        var MINENVTemperature = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINENVTemp = (Math.Round(MINENVTemperature / 10.0, 1) - 273);
                        var MINENVTemperatureAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINENVTempAdr = MINENVTemperatureAdr;
                        //系统单体电压最大值
                        var Maxvoltages = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        // Cell voltage extremes and their addresses are 16 bits each, unlike the
                        // one-byte module addresses above. Both are stored unscaled.
                        BmsInstance.SummaryData.MAXVoltage = Maxvoltages;
                        var MaxvoltagesAdr = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MAXVoltageAdr = MaxvoltagesAdr;
                        //系统单体电压最小值
                        var Minvoltages = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINVoltage = Minvoltages;
                        var MinvoltagesAdr = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINVoltageAdr = MinvoltagesAdr;
                        //系统单体温度最大值
                        var Maxemppratures = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MAXCellTemp = (Math.Round(Maxemppratures / 10.0, 1) - 273);
                        var MaxemppraturesAdr = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MAXCellTempAdr = MaxemppraturesAdr;
                        //系统单体温度最小值
                        var Minemppratures = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINCellTemp = (Math.Round(Minemppratures / 10.0, 1) - 273);
                        var MinemppraturesAdr = (ushort)((_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.MINCellTempAdr = MinemppraturesAdr;


                        var AverageSOCs = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.AverageSOC = AverageSOCs;
                        var AverageSOHs = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.AverageSOH = AverageSOHs;


                        // Only the high byte's product is cast, which never exceeds 65280 and so
                        // fits in ushort. The sum is a plain int converted like the other
                        // temperatures.
                        var AverageCellTemps = ((ushort)(_rpack.Bytes[index++] * 256) + _rpack.Bytes[index++]);
                        BmsInstance.SummaryData.AverageCellTemp = (Math.Round(AverageCellTemps / 10.0, 1) - 273);



                        // Four status bytes in the order protection 1, protection 2, warning 1,
                        // warning 2. Each is turned into text by its own helper.
                        var protect1 = _rpack.Bytes[index++];
                        var protect2 = _rpack.Bytes[index++];
                        var warn1 = _rpack.Bytes[index++];
                        var warn2 = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.Protect1 = GetProtect1Str(protect1);
                        BmsInstance.SummaryData.Protect2 = GetProtect2Str(protect2);
                        BmsInstance.SummaryData.Warning1 = GetWarning1Str(warn1);
                        BmsInstance.SummaryData.Warning2 = GetWarning2Str(warn2);

                        //系统最大电流值
                        var MAXSystemCurrents = (_rpack.Bytes[index++] << 24) + (_rpack.Bytes[index++] << 16) + (_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++];
                        // System maximum and minimum current are big-endian 32-bit values times
                        // 10, each followed by a one-byte module address.
                        BmsInstance.SummaryData.MAXCurrent = MAXSystemCurrents* 10;
                        //系统最大电流所在模块号
                        var MAXSystemCurrentsAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MAXCurrentAdr = MAXSystemCurrentsAdr;

                        //系统最小电流值
                        var MINSystemCurrents =( (_rpack.Bytes[index++] << 24)) + (_rpack.Bytes[index++] << 16) + (_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINCurrent = MINSystemCurrents* 10;
                        //系统最小电流所在模块号
                        var MINSystemCurrentsAdr = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.MINCurrentAdr = MINSystemCurrentsAdr;

                        // Three lists follow, each a count byte and then that many module
                        // addresses: faulted modules, then the two protection lists. They must be
                        // read in this order because each count sets where the next list starts.
                        var Faults = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.FaultModuleNum = Faults;
                        var FaultModuleAdr = string.Empty;
                        for (int i = 0; i < Faults; i++)
                        {

                            // Addresses are joined with commas and no trailing comma. Example:
                            // count 3 with bytes 2, 5, 7 gives "2,5,7"; a count of 0 gives an
                            // empty string.
                            FaultModuleAdr = FaultModuleAdr + _rpack.Bytes[index++].ToString() + (i == Faults - 1 ? "" : ",");

                        }
                        BmsInstance.SummaryData.FaultModuleAdr = FaultModuleAdr;

                        var CHGPModules = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.CHGPModuleNum = CHGPModules;
                        var CHGPModuleAdr = string.Empty;
                        for (int i = 0; i < CHGPModules; i++)
                        {

                            CHGPModuleAdr = CHGPModuleAdr + _rpack.Bytes[index++].ToString() + (i == CHGPModules - 1 ? "" : ",");

                        }
                        BmsInstance.SummaryData.CHGPModuleAdr = CHGPModuleAdr;

                        var DSGPModules = _rpack.Bytes[index++];
                        BmsInstance.SummaryData.DSGPModuleNum = DSGPModules;
                        var DSGPModuleAdr = string.Empty;
                        for (int i = 0; i < DSGPModules; i++)
                        {

                            DSGPModuleAdr = DSGPModuleAdr + _rpack.Bytes[index++].ToString() + (i == DSGPModules - 1 ? "" : ",");

                        }
                        BmsInstance.SummaryData.DSGPModuleAdr = DSGPModuleAdr;



                    }
                    break;
                case (byte)0XF7:
                    if (_rpack.Bytes != null)
                    {
                        // Layout: an enable byte (only 1 enables), then two signed 16-bit
                        // temperatures, each converted as (raw - 2730) * 0.1.
                        GlobalMaster.RestoreStatus();
                        //启用 开关
                        BmsInstance.SystemCfgs[11].Configs[0].BValue = (_rpack.Bytes[0] == 1);
                        //加热温度
                        var openTemperature = (short)(_rpack.Bytes[1] << 8 | _rpack.Bytes[2]);
                        // Example: 2830 gives (2830 - 2730) * 0.1 = 10.0, and 2630 gives -10.0.
                        BmsInstance.SystemCfgs[11].Configs[1].SetValue = ((openTemperature - 2730) * 0.1);
                        //除能温度
                        var closeTemperature = (short)(_rpack.Bytes[3] << 8 | _rpack.Bytes[4]);
                        BmsInstance.SystemCfgs[11].Configs[2].SetValue = ((closeTemperature - 2730) * 0.1);


                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                case (byte)0XFF://控制软件成功码//上报成功码，上位机版本不支持
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero result code with a payload longer than 25 bytes starting
                        // with 0xE5 gives visible feedback. Every other combination just calls
                        // RestoreStatus and shows nothing.
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0XE5)
                            {
                                // The first 25 bytes are compared with a fixed byte sequence. A
                                // match flashes success for one second; any other content flashes
                                // the error for two seconds.
                                if (Enumerable.SequenceEqual(_rpack.Bytes.Take(25), new byte[] { 0XE5, 0XA4, 0X8D, 0XE4, 0XBD, 0X8D, 0XE5, 0XAF, 0X84, 0XE5, 0XAD, 0X98, 0XE5, 0X99, 0XA8, 0XE7, 0X9A, 0X84, 0XE5, 0X80, 0XBC, 0XE6, 0X98, 0XAF, 0X3A }))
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

                // Fallback for any other command code with a payload: a non-zero result code
                // flashes the error for two seconds, and zero flashes success for one second. A
                // reply with a null payload leaves all state, including RestoreStatus, untouched.
                default:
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
