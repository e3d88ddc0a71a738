/*
 * Decodes each reply frame from a battery management unit on the serial link and writes the
 * decoded values into the shared BmsInstance view state. AnalyseData switches on the frame's
 * command byte. Live readings and alarm bits update the per-address MonitoringData entry and the
 * pack status flags. Parameter replies fill the FormCfg, BmsCfgs and SystemCfgs tables, and text
 * replies fill version, info and protocol fields. Most branches first call
 * GlobalMaster.RestoreStatus, while a few reset the TaskManager's per-pack counters instead.
 * Results reach the user through ShowSuccess, ShowErr and ShowUnSup flags that a pool task raises
 * and clears after one or two seconds.
 */
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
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
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_RC_V11 : RS232Protocal
    {
        /// <summary>
        /// Runs once per received frame. Everything it reads comes from _rpack (cmd, num, adr,
        /// InfoLen, Bytes, PACKCOMMAND), the shared BmsInstance and services resolved from
        /// BootStrapper. Nearly every case first tests Bytes for null and does nothing when it is
        /// null, so a frame without a payload leaves all state untouched. Most parameter cases
        /// index Bytes at fixed offsets without checking its length. Only the 0x44 and 0xA1 cases
        /// catch exceptions locally, so a short payload in any other case throws out of this method
        /// to the caller.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            // Command values are single bytes. Parameter steps use neighbouring pairs: the even or
            // lower member reports with the Writing label and the other with the Reading label for
            // the same step. For example, 0xD0 and 0xD1 form step 1, and 0xDC and 0xDD form step
            // 9.
            switch (cmd)
            {
                //设置状态
                case 0x63:
                    // Here num carries the reply status. 0x09 is the only value treated as
                    // failure; every other value, zero included, takes the success path below.
                    if (_rpack.num == 0x09)
                    {
                        // Both branches call RestoreStatus before giving any feedback, so it runs
                        // whatever the outcome.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show works on UI elements, so it is marshalled through
                        // DispatcherHelper. It runs inline when the caller is already on the UI
                        // thread and is queued to the dispatcher otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle","Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    // The success flag is raised, held for one second by Thread.Sleep on a pool
                    // thread, then cleared. The same pattern appears throughout the method, with
                    // two seconds for ShowErr and ShowUnSup. Each use occupies a pool thread for
                    // the whole sleep.
                    Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                    break;
                //获取BMS型号
                case 0x00:
                    // Replies shorter than 20 bytes are ignored completely, and RestoreStatus is
                    // not called for them.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and every space is
                        // removed, not only trailing padding. A name with inner spaces is
                        // therefore compacted: "AB 12" followed by two NULs becomes "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                //获取包地址
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used, and it is passed to InitPACKS. An
                        // empty payload makes the index access throw here before any counters are
                        // reset.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Instead of calling RestoreStatus, this case reports progress to
                        // TaskManager. It zeroes the communication counter for the pack currently
                        // selected in SerialConnectViewModel, sets Analysed, and zeroes that
                        // pack's timeout count. SelectPack is read separately for each store.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                //42模拟数据
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload for address adr using InfoLen, and only
                        // packs[0] is consumed below. When packs[0] is null, the else branch logs
                        // the failure and counts it in errIndex.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null)
                        {
                            if (analog.packs[0] != null)
                            {
                                // Running sum of raw cell voltages, in the same unit as
                                // PackAllVoltage. It serves as a plausibility check on the whole
                                // frame before anything is stored.
                                double voltitems = 0;//校验总电压

                                // CurrentAdr is updated before the plausibility check, so it
                                // changes even when the frame is then rejected.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                {
                                    voltitems += item;
                                }
                                // The frame is accepted only when the cell sum lies between 80%
                                // and 120% of the reported pack voltage. For example,
                                // PackAllVoltage 52000 gives bounds 41600 and 62400. Cells summing
                                // to 51980 pass. A sum of 40000 is logged and counted in errIndex,
                                // and no monitoring field below is touched.
                                if (voltitems < analog.packs[0].PackAllVoltage * 0.8 || voltitems > analog.packs[0].PackAllVoltage * 1.20)
                                {
                                    // The log line is written only when SysConfig.Log is true. The
                                    // errIndex counter is incremented regardless.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                }
                                else
                                {
                                    // MonitoringData is indexed by Adr minus one, so Adr is
                                    // one-based, and every field below goes into that same entry.
                                    // Voltages are divided by 1000 and currents by 100. A raw pack
                                    // voltage of 52000 shows as 52.0, and a raw current of -1500
                                    // as -15.0, where the sign carries the direction.
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                    // SOH, SOC, cycles and every capacity field are copied as
                                    // delivered, with no scaling.
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectSOH = analog.packs[0].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectSOC = analog.packs[0].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].Cycles = analog.packs[0].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                                    // The cell list and the max/min statistics are refreshed only
                                    // when the frame reports at least one cell. With BatteryNum
                                    // zero, the previous cells and statistics stay as they were.
                                    if (analog.packs[0].BatteryNum > 0)
                                    {
                                        // SingleBatteries is an ObservableCollection, so clearing
                                        // and refilling it is done through the dispatcher. The
                                        // max/min statistics after this block are computed at once
                                        // on the calling thread from the raw array and do not wait
                                        // for the queued rebuild.
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // When cells already exist, their Alarm and IsBalanced
                                            // values are saved by position before the clear. Flags
                                            // last set by a 0x44 frame therefore survive a voltage
                                            // refresh.
                                            if (BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> als = new ObservableCollection<PACKData.AlarmEnum>();
                                                ObservableCollection<bool> isBalanceds = new ObservableCollection<bool>();
                                                foreach (var singles in BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries)
                                                {
                                                    als.Add(singles.Alarm);
                                                    isBalanceds.Add(singles.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Clear();
                                                // New cells are numbered from 1 and take the saved
                                                // flags at the same position. Positions beyond the
                                                // old list get alarm 0 and not balanced. For
                                                // example, an old list of 8 and a new BatteryNum of
                                                // 10 gives cells 9 and 10 default flags. A shorter
                                                // new list simply drops the extra saved flags.
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                        i + 1, analog.packs[0].SingleBatteryVoltages[i], i < als.Count ? als[i] : 0, i < isBalanceds.Count ? isBalanceds[i] : false, false));
                                                }
                                            }
                                            else
                                            {
                                                // First fill: cells are created from number and
                                                // voltage only, so their alarm and balance flags
                                                // take the constructor's defaults.
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }
                                        });
                                        // Max and Min run over the whole SingleBatteryVoltages
                                        // array, not only its first BatteryNum entries. The
                                        // results stay in raw units, unlike the divided pack
                                        // voltage above.
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                        // Array.IndexOf returns the first match, so on ties the
                                        // lowest-numbered cell is reported, and adding 1 makes the
                                        // index one-based. For example, voltages 3300, 3310, 3290
                                        // and 3310 give max 3310 at cell 2, min 3290 at cell 3,
                                        // and a difference of 20.
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleBatteryVoltage) + 1;
                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.Adr - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.Adr - 1].MinSingleBatteryVoltage;
                                    }

                                    // Temperatures are rebuilt in the same way as cells: through
                                    // the dispatcher, and only when TemperatureNum is positive.
                                    if (analog.packs[0].TemperatureNum > 0)
                                    {
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // Previous Alarm values are saved by position so that
                                            // alarms written by a 0x44 frame survive the refresh.
                                            if (BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> als = new ObservableCollection<PACKData.AlarmEnum>();
                                                foreach (var singles in BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures)
                                                {
                                                    als.Add(singles.Alarm);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                {
                                                    // Labels depend on the position counted from the
                                                    // end. The last entry is labelled ENV, the one
                                                    // before it MOS, and all earlier entries
                                                    // TemperatureHeader plus a number from 1. With
                                                    // TemperatureNum 6, indices 0 to 3 become header 1
                                                    // to header 4, index 4 MOS and index 5 ENV. With
                                                    // TemperatureNum 1, the single reading is labelled
                                                    // ENV.
                                                    if (i < analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        // The value is (raw - 2730) * 0.1, rounded to one
                                                        // decimal. A raw 2980 shows as 25.0 and a raw 2630
                                                        // as -10.0.
                                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < als.Count() ? als[i] : 0));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < als.Count() ? als[i] : 0));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < als.Count() ? als[i] : 0));
                                                    }



                                                }
                                            }
                                            else
                                            {
                                                // The first fill uses the same labels and the same
                                                // conversion, but the entries get no saved alarms.
                                                BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Clear();
                                                for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                                {
                                                    if (i < analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 2)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }
                                                    else if (i == analog.packs[0].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                    }



                                                }
                                            }
                                        });

                                    }
                                    // CurrentMonitoringData is pointed at the updated entry after
                                    // the scalar fields are set. The queued collection rebuilds
                                    // may still be pending on the dispatcher at this point.
                                    BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.Adr - 1];

                                    // RestoreStatus is reached only on the accepted path. Rejected
                                    // or unparsed 0x42 frames never call it.
                                    GlobalMaster.RestoreStatus();
                                }

                            }
                            else
                            {
                                // Reached when PACKAnalog yields no first pack. The frame is
                                // discarded and counted in errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }

                    }
                    break;

                //44告警量
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // All of the 0x44 decoding sits in a try block. Any parse or index
                            // failure is logged (when SysConfig.Log is on) and counted in errIndex
                            // instead of leaving the method.
                            PACKAlarms analog2 = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // The break inside the try leaves the switch, so RestoreStatus is
                            // skipped when no pack was decoded.
                            if (analog2 == null || analog2.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // VAlarm takes the pack voltage alarm as delivered, with no
                            // conversion.
                            BmsInstance.VAlarm = analog2.packs[0].PACKAllVoltage;
                            // The two balance-state bytes are expanded by BalancedStatus2Array
                            // into one boolean per cell, indexed in the same way as
                            // SingleBatteries.
                            bool[] isballanceds = BalancedStatus2Array(new byte[] { analog2.packs[0].EqualisationStates1, analog2.packs[0].EqualisationStates2 });
                            // Alarms and balance flags are written only when the alarm count
                            // equals the size of the cell list built by the latest accepted 0x42
                            // frame. Before that list exists, or after the cell count changes,
                            // this block is skipped and the old flags stay.
                            if (analog2.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries.Count == analog2.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < analog2.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries[i].Alarm = analog2.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].SingleBatteries[i].IsBalanced = isballanceds[i];
                                }
                            }

                            // Temperature alarms follow the same count-match rule against the
                            // temperature list built by 0x42.
                            if (analog2.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures.Count == analog2.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < analog2.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.Adr - 1].Temperatures[i].Alarm = analog2.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Each pack state is a single bit test on a status byte. For example,
                            // ProtectStates3 = 0x03 sets both BTStatus and WIFIStatus, and
                            // ProtectStates2 = 0x80 sets FullyCharge.
                            BmsInstance.PackStates.FullyCharge = ((analog2.packs[0].ProtectStates2 & 0x80) == 0x80);//充满状态
                            BmsInstance.PackStates.BTStatus = ((analog2.packs[0].ProtectStates3 & 1) == 1);
                            BmsInstance.PackStates.WIFIStatus = ((analog2.packs[0].ProtectStates3 & 2) == 2);
                            // InstructionsStates bits map as follows: 0x02 charge MOS, 0x04
                            // discharge MOS, 0x80 heater, 0x20 ACin and 0x01 Limit. For example,
                            // 0x26 turns on charge MOS, discharge MOS and ACin and clears the
                            // rest.
                            BmsInstance.PackStates.UpdateChargeMOSState((analog2.packs[0].InstructionsStates & 0x02) == 0x02);//充电MOS管状态
                            BmsInstance.PackStates.UpdateDisChargeMOSState((analog2.packs[0].InstructionsStates & 0x04) == 0x04);//放电MOS管状态
                            BmsInstance.PackStates.UpdateHeaterEnable((analog2.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (analog2.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (analog2.packs[0].InstructionsStates & 0x01) == 0x01;
                            // ControlStates bits 0x40 and 0x01 map directly, but 0x20 and 0x10 are
                            // inverted: a set bit disables the LED alarm or the limit.
                            // ControlStates 0x30 therefore reports both as disabled.
                            BmsInstance.PackStates.UpdateSystemLockEnable((analog2.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge current flags come from the sign of
                            // SelectCurrent stored by the last accepted 0x42 frame, not from this
                            // frame. A zero current clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.Adr - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((analog2.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((analog2.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((analog2.packs[0].ControlStates & 0x01) == 0x01);
                            // Fault, protection and warning text are built by GetFaultStr,
                            // GetProtectStr and GetAlarmStr and stored per address. They are then
                            // copied to the Current* properties for the active address.
                            BmsInstance.MalfunctionState[BmsInstance.Adr - 1] = GetFaultStr(analog2.packs[0].ErrStates, analog2.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.Adr - 1] = GetProtectStr(analog2.packs[0].ProtectStates1, analog2.packs[0].ProtectStates2, analog2.packs[0].InstructionsStates,
                                analog2.packs[0].ProtectStates3, analog2.packs[0].ActiveEqualisationStates1, analog2.packs[0].ActiveEqualisationStates2);
                            BmsInstance.WarnningState[BmsInstance.Adr - 1] = GetAlarmStr(analog2.packs[0].AlarmStates1, analog2.packs[0].AlarmStates2, analog2.packs[0].ActiveEqualisationStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.Adr - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.Adr - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.Adr - 1];
                            // DefaultStatus gates a one-time copy. The first 0x44 frame processed
                            // while it is true writes the inverted 0x08 bit of ControlStates into
                            // the system config "0x99_0809" and clears the gate. Later frames
                            // leave that config alone until something sets DefaultStatus again.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((analog2.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }


                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                //0xC1获取软件版本
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded, whatever the payload length,
                        // with NULs and spaces removed. A payload shorter than 20 bytes makes
                        // GetString throw.
                        string sw2 = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sw2;
                    }
                    break;
                //0xC6获取PACE软件版本
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware string and everything before them
                        // the software string. For example, a 30-byte payload gives len 20: bytes
                        // 0 to 19 become PACESoftWareVersion and bytes 20 to 29 HardwareVersion. A
                        // payload under 10 bytes gives a negative len and GetString throws.
                        int len = _rpack.Bytes.Length - 10;
                        var swversion = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = swversion;

                        // The hardware text is cleaned the same way, with every NUL and space
                        // removed.
                        var swversion2 = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = swversion2;

                    }
                    break;
                //获取BMS与PACK信息
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // len2 is half of InfoLen and is the number of characters taken from the
                        // payload. The first 20 characters become BMSInfo and the rest PACKInfo.
                        int len2 = (int)_rpack.InfoLen / 2;
                        bool flag = false;
                        int packlen = len2 - 20;
                        string bsstr = string.Empty;
                        string pstr = string.Empty;
                        // Each pass decodes the whole payload again and takes the single character
                        // at position i. The decoded text must therefore hold at least len2
                        // characters, or Substring throws.
                        for (int i = 0; i < (len2); i++)
                        {
                            if (i <= 19)
                            {
                                string sv = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bsstr = bsstr + sv;
                            }
                            else
                            {
                                flag = true;
                                if (i - 20 < packlen)
                                {
                                    string v = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pstr = pstr + v;
                                }

                            }
                        }
                        bsstr = bsstr.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when more than 20 characters were read;
                        // otherwise the previous value stays. BMSInfo is set on every reply.
                        if (flag)
                        {
                            pstr = pstr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pstr;
                        }
                        BmsInstance.BMSInfo = bsstr;
                    }
                    break;
                //0xA1
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of stored board records.
                        // IsReadBoardRecords is cleared and no row is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] datas = _rpack.Bytes;
                            // Each 0xA1 frame is one stored record. It is parsed strictly in order
                            // with index advancing, so the offsets of later fields depend on the
                            // two count bytes. PackNo is fixed at 1.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;
                            string timeStr = string.Empty;
                            // The first six bytes are the year offset from 2000, then month, day,
                            // hour, minute and second. They are concatenated without zero padding,
                            // so a month byte of 3 prints as "3", unlike the padded format used
                            // for 0xB1.
                            timeStr += datas[index++] + 2000;
                            timeStr += "-";
                            timeStr += datas[index++];
                            timeStr += "-";
                            timeStr += datas[index++];
                            timeStr += " ";
                            timeStr += datas[index++];
                            timeStr += ":";
                            timeStr += datas[index++];
                            timeStr += ":";
                            timeStr += datas[index++];
                            data.DataTime = timeStr;

                            // Index is a running row number, one more than the number of rows
                            // already in BoardData when the frame is parsed.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            // A count byte precedes the cell voltages, each two bytes big-endian.
                            // For example, bytes 0x0C 0xE4 give 3300, stored unscaled.
                            int len1 = datas[index++];
                            for (int i = 0; i < len1; i++)
                            {
                                //串数据
                                double val = (ushort)((datas[index++] << 8) + datas[index++]);
                                data.SingleBMSVoltages.Add(val);
                            }

                            // A second count byte precedes the temperatures. Each is converted
                            // with the same 2730 offset as the live view and divided by 10, so a
                            // raw 2980 gives 25.0.
                            int len2 = datas[index++];
                            for (int i = 0; i < len2; i++)
                            {
                                //温度
                                double temp = ((ushort)((datas[index++] << 8) + datas[index++]) - 2730) / 10.0;

                                data.Temperatures.Add(temp);
                            }
                            // Current is signed: the cast to short turns bytes 0xFF 0x38 into
                            // -200, which is stored as -2.0.
                            short currval = (short)((datas[index++] << 8) + datas[index++]);
                            data.Current = currval / 100.0;

                            // Total voltage is unsigned and divided by 1000, so bytes 0xCB 0x20
                            // (52000) give 52.0.
                            ushort alltvoltage = (ushort)((datas[index++] << 8) + datas[index++]);
                            data.TotalVoltage = alltvoltage / 1000.0;

                            //剩余容量
                            ushort remaincapacity = (ushort)((datas[index++] << 8) + datas[index++]);
                            // Both capacities are multiplied by 10. A raw remaining 500 and full
                            // 1000 become 5000 and 10000.
                            data.RemainingCapacity = remaincapacity * 10;

                            //满充容量
                            ushort fullcapacity = (ushort)((datas[index++] << 8) + datas[index++]);
                            data.FullCapacity = fullcapacity * 10;

                            // SOC is remaining over full as a whole-number percentage, clamped to
                            // 0..100. With 5000 and 10000 it is 50. If FullCapacity is 0 and
                            // remaining is positive, the quotient is infinity and clamps to 100.
                            // If both are 0 it is NaN, which neither comparison catches.
                            double sox = Math.Round((double)data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (sox > 100)
                            {
                                sox = 100;
                            }
                            if (sox < 0)
                            {
                                sox = 0;
                            }
                            data.SOC = sox;

                            // Five status bytes follow in fixed order. A sixth byte, instruction,
                            // is optional and stays 0 when the payload ends after the five.
                            byte alarm1 = (byte)datas[index++];
                            byte proStatus1 = (byte)datas[index++];
                            byte bmsStatus = (byte)datas[index++];
                            byte aratflag = (byte)datas[index++];
                            byte sumCheck = (byte)datas[index++];
                            byte instruction = 0;
                            // The test datas.Count() >= index + 1 means at least one more byte
                            // remains after the status bytes.
                            if (datas.Count() >= index + 1)
                            {
                                instruction = (byte)datas[index++];
                            }

                            // Max and Min throw on an empty list. The catch below turns a record
                            // without cells into IsReadBoardRecords = false.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // GetFaultStr receives 0 as its second argument, and GetProtectStr and
                            // GetAlarmStr receive null for status bytes this record layout does
                            // not contain.
                            data.ErrMsg = GetFaultStr(bmsStatus, 0);
                            data.ProtectMsg = GetProtectStr(alarm1, proStatus1, instruction, null, null, null);
                            data.WarnningMsg = GetAlarmStr(aratflag, sumCheck, null);

                            // The column-generation message carries this record's cell and
                            // temperature counts. It is sent for every record until
                            // isGenedSaveRecordsCloumn becomes true, and this method never sets
                            // that flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added and the ScrollLast1 message sent through the
                            // dispatcher, so the BoardData collection only changes on the UI
                            // thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any parse failure, such as a truncated record, ends the read by
                            // clearing IsReadBoardRecords. The partly parsed row is dropped.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the record read.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #region 系统参数
                //保存1
                case 0xE8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is cleared directly here on every reply. The step cases
                        // further down clear it only inside their error task.
                        BmsInstance.ShowExecuting = false;
                        // A nonzero num flashes the error for two seconds. ReadStatu is cleared
                        // either way.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                //阈值参数
                case 0xE9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // The first four words are recovery thresholds in thousandths, written to
                        // FormCfg1 in the order 0, 2, 1, 3. A raw 3300 becomes "3.3" with default
                        // formatting. Only index 1 uses F3 and would show "3.300".
                        ushort cellOverchargeWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(cellOverchargeWarningRecovery / 1000.0, 3).ToString());

                        ushort packOverdischargeWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(packOverdischargeWarningRecovery / 1000.0, 3).ToString());

                        ushort cellOverdischargeWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(cellOverdischargeWarningRecovery / 1000.0, 3).ToString("F3"));

                        ushort packOverchargeWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(packOverchargeWarningRecovery / 1000.0, 3).ToString());

                        // Six bytes between the voltage group and the temperature group are
                        // skipped without being read.
                        index++;
                        index++;
                        index++;
                        index++;
                        index++;
                        index++;

                        //温度WARN
                        ushort chargeHighTempWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        // Temperature words are tenths with 273 subtracted: a raw 2980 gives 298 -
                        // 273 = 25, printed as "25". The targets are FormCfg2 0, 2, 1, 3, the same
                        // interleaved order as the voltage group.
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue((Math.Round(chargeHighTempWarningRecovery / 10.0, 2) - 273).ToString());

                        ushort dischargeHighTempWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue((Math.Round(dischargeHighTempWarningRecovery / 10.0, 2) - 273).ToString());

                        ushort chargeLowTempWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue((Math.Round(chargeLowTempWarningRecovery / 10.0, 2) - 273).ToString());

                        ushort dischargeLowTempWarningRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue((Math.Round(dischargeLowTempWarningRecovery / 10.0, 2) - 273).ToString());
                    }
                    break;
                case 0xC7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Acknowledgement-only cases like this one read no values. They clear
                        // ReadStatu and flash the error when num is nonzero.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                //总压PARA
                case 0xC8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // num only decides whether the error flashes. The payload below is parsed
                        // in either case.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // BmsCfgs[6] receives ten values in order: four voltages in thousandths,
                        // two signed words unscaled, and four temperatures. For example, bytes
                        // 0x0C 0xE4 give 3.3.
                        ushort W = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[0].SetValue(Math.Round(W / 1000.0, 3));

                        ushort SW = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[1].SetValue(Math.Round(SW / 1000.0, 3));

                        ushort B = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[2].SetValue(Math.Round(B / 1000.0, 3));

                        ushort SB = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[3].SetValue(Math.Round(SB / 1000.0, 3));

                        // The cast to short makes these two words signed, so bytes 0xFF 0xF6 give
                        // -10.
                        short TW = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[4].SetValue(TW);

                        short STW = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[5].SetValue(STW);

                        // Temperature words are tenths minus 273: a raw 3230 gives 323 - 273 = 50.
                        ushort T = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[6].SetValue(Math.Round(T / 10.0, 2) - 273);

                        ushort ST = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[7].SetValue(Math.Round(ST / 10.0, 2) - 273);

                        ushort TT = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[8].SetValue(Math.Round(TT / 10.0, 2) - 273);

                        ushort STT = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[6].Configs[9].SetValue(Math.Round(STT / 10.0, 2) - 273);

                    }
                    break;
                case 0xC9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                //电池信息
                case 0xCA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // The six 0xCA words go to BmsCfgs[4] unscaled, in payload order.
                        ushort W = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(W);

                        ushort SW = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(SW);

                        ushort B = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue(B);

                        ushort SB = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[4].Configs[3].SetValue(SB);

                        ushort C = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[4].Configs[4].SetValue(C);

                        ushort TC = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[4].Configs[5].SetValue(TC);
                    }
                    break;
                case 0xCB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                //温度阈值
                case 0xCC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // BmsCfgs[5] receives six temperatures with the tenths-minus-273
                        // conversion, so a raw 2530 gives -20.
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[5].Configs[0].SetValue(Math.Round(w / 10.0, 2) - 273);

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[5].Configs[1].SetValue(Math.Round(sw / 10.0, 2) - 273);

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[5].Configs[2].SetValue(Math.Round(b / 10.0, 2) - 273);

                        ushort sb = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[5].Configs[3].SetValue(Math.Round(sb / 10.0, 2) - 273);

                        ushort c = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[5].Configs[4].SetValue(Math.Round(c / 10.0, 2) - 273);

                        ushort sc = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[5].Configs[5].SetValue(Math.Round(sc / 10.0, 2) - 273);
                    }
                    break;
                //读取时间
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        string timestr = string.Empty;
                        // Six bytes give the year offset from 2000, then month, day, hour, minute
                        // and second. Each field after the year is padded to two digits, so bytes
                        // 5 and 7 print as "05" and "07".
                        timestr += data[0] + 2000;
                        timestr += "-";
                        timestr += data[1].ToString("D2");
                        timestr += "-";
                        timestr += data[2].ToString("D2");
                        timestr += " ";
                        timestr += data[3].ToString("D2");
                        timestr += ":";
                        timestr += data[4].ToString("D2");
                        timestr += ":";
                        timestr += data[5].ToString("D2");
                        BmsInstance.BMSTime = timestr;
                        // A successful time read always ends with the one-second success flash.
                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                    }
                    break;
                //保存2
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // In the step cases an error also clears ShowExecuting, inside the
                            // task and before ShowErr is raised. On success ShowExecuting is left
                            // as it was.
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        // ReadStatu shows a step counter out of 15. Acknowledgements use the
                        // Writing label and read replies the Reading label with the same step. The
                        // step numbers are fixed per case and do not follow opcode order:
                        // 0xD4/0xD5 is step 4 while 0xD6/0xD7 is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                //充放电参数
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // FormCfg1 layout: an enable byte (zero means off, anything else on), then
                        // warning, protection and recovery words in thousandths formatted F3, then
                        // a delay byte times 100. For example, a word 3650 shows as "3.650" and a
                        // delay byte 20 as "2000".
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] == 0 ? false : true;
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(sw / 1000.0, 3).ToString("F3"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(b / 1000.0, 3).ToString("F3"));

                        byte sb = data[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((sb * 100).ToString());
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                //低压PARA
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Same layout as 0xD1, written to FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] == 0 ? false : true;
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(sw / 1000.0, 3).ToString("F3"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(b / 1000.0, 3).ToString("F3"));

                        byte sb = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((sb * 100).ToString());
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                //高压PARA
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Same layout, written to FormCfg1[2]. One extra word in thousandths
                        // follows and goes to BmsCfgs[6].Configs[10].
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] == 0 ? false : true;
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(sw / 1000.0, 3).ToString("F3"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(b / 1000.0, 3).ToString("F3"));

                        byte sb = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((sb * 100).ToString());

                        // This extra word comes after the delay byte, so the payload must hold at
                        // least 10 bytes.
                        ushort c = (ushort)((data[index++] << 8) + data[index++]);

                        BmsInstance.BmsCfgs[6].Configs[10].SetValue(Math.Round(c / 1000.0, 3));
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                //过压PARA
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Same layout, written to FormCfg1[3]. Its extra word goes to
                        // BmsCfgs[6].Configs[11].
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] == 0 ? false : true;
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(w / 1000.0, 3).ToString("F3"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(sw / 1000.0, 3).ToString("F3"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(b / 1000.0, 3).ToString("F3"));

                        byte sb = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((sb * 100).ToString());

                        ushort c = (ushort)((data[index++] << 8) + data[index++]);

                        BmsInstance.BmsCfgs[6].Configs[11].SetValue(Math.Round(c / 1000.0, 3));
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                //充电
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // BmsCfgs[0] layout: an enable byte, two unscaled words, and a byte times
                        // 100.
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] == 0 ? false : true;
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(w);

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(sw);

                        byte b = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(b * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                //放电
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] == 0 ? false : true;
                        // These words are signed and stored as absolute values, so 0xFF 0x38
                        // (-200) and 0x00 0xC8 (200) both store 200.
                        short w = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(w));

                        short sw = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(sw));

                        byte b = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(b * 100);
                    }
                    break;
                //均衡开始电压
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                //均衡开始条件
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        //均衡开启总开关
                        BmsInstance.FormCfg2[0].IsEnable = data[index++] == 0 ? false : true;
                        // FormCfg2[0] takes the enable byte and the next three temperature words.
                        // With F2 formatting, a raw 3180 shows as "45.00".
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(w / 10.0, 2) - 273).ToString("F2"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(sw / 10.0, 2) - 273).ToString("F2"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(b / 10.0, 2) - 273).ToString("F2"));

                        //阈值温度使能 2
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        // FormCfg2[2] reuses the enable value of FormCfg2[0] and takes the next
                        // three words. There is no separate enable byte for it in the payload.
                        ushort sw2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(sw2 / 10.0, 2) - 273).ToString("F2"));

                        ushort sb = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(sb / 10.0, 2) - 273).ToString("F2"));

                        ushort sc = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(sc / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                //允许均衡温度
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                //允许均衡温度阈值
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        //均衡开启总开关
                        BmsInstance.FormCfg2[1].IsEnable = data[index++] == 0 ? false : true;
                        // Same pattern as 0xDD, with FormCfg2[1] and FormCfg2[3] sharing one
                        // enable byte.
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(w / 10.0, 2) - 273).ToString("F2"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(sw / 10.0, 2) - 273).ToString("F2"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(b / 10.0, 2) - 273).ToString("F2"));

                        //阈值温度使能 2
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort sw2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(sw2 / 10.0, 2) - 273).ToString("F2"));

                        ushort sb = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(sb / 10.0, 2) - 273).ToString("F2"));

                        ushort sc = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(sc / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                //高环境温度设置
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                //回差电流设置
                case 0xe3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // BmsCfgs[2].Configs[3] gets the absolute value of a signed word.
                        // Configs[4] gets a byte times 25, so byte 8 gives 200.
                        short sw = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(sw));
                        byte b = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(b * 25);
                    }
                    break;
                //均衡持续时间
                case 0xe4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                //均衡持续时间
                case 0xe5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // Only one byte is read, and index is not advanced. Configs[5] gets it
                        // times 25.
                        byte b = data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(b * 25);
                    }
                    break;
                //加热启动温度
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        //加热启动温度
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        // BmsCfgs[3].Configs[2] stores the first word divided by 1000 without
                        // rounding, and Configs[3] stores the second word unscaled. The 0xB6 case
                        // fills Configs[0] and Configs[1] in the same way.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(w / 1000.0);

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sw);

                    }
                    break;
                //加热启动恢复温度
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        //加热启动温度
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        // Same conversion as 0xA0, but for Configs[0] and Configs[1].
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(w / 1000.0);

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(sw);

                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        //允许充电温度阈值
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        // BmsCfgs[1] layout: a word in thousandths, an unscaled word, then a raw
                        // byte stored as is.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(w / 1000.0);

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(sw);

                        //允许充电开关
                        byte b = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(b);
                    }
                    break;
                //高压口过压阈值
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // Only FormCfg2[4] is written here: the enable byte and three temperature
                        // words with F2 formatting.
                        BmsInstance.FormCfg2[4].IsEnable = data[index++] == 0 ? false : true;
                        ushort w = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(w / 10.0, 2) - 273).ToString("F2"));

                        ushort sw = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(sw / 10.0, 2) - 273).ToString("F2"));

                        ushort b = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(b / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                //MOS温度设置
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowExecuting = false; BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // FormCfg2[6] takes the enable byte and the first three words. This is the
                        // only place in this case that sets ShowErr without clearing
                        // ShowExecuting.
                        BmsInstance.FormCfg2[6].IsEnable = data[index++] == 0 ? false : true;
                        ushort envHighTempWarning = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(envHighTempWarning / 10.0, 2) - 273).ToString("F2"));

                        ushort envHighTempProtection = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(envHighTempProtection / 10.0, 2) - 273).ToString("F2"));

                        ushort envHighTempProtectionRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(envHighTempProtectionRecovery / 10.0, 2) - 273).ToString("F2"));

                        //ENV
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        // FormCfg2[5] shares the enable value of FormCfg2[6] and takes the next
                        // three words, so the second group follows the first with no enable byte
                        // of its own.
                        ushort envLowTempWarning = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(envLowTempWarning / 10.0, 2) - 273).ToString("F2"));

                        ushort envLowTempProtection = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(envLowTempProtection / 10.0, 2) - 273).ToString("F2"));

                        ushort envLowTempProtectionRecovery = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(envLowTempProtectionRecovery / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                #endregion
                //系统参数设置参数
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // Three words are multiplied by 10 into SystemCfgs[5], so a raw 10 gives
                        // 100. These are assignments to a SetValue property, unlike the SetValue
                        // method calls used for BmsCfgs.
                        ushort setAH = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = setAH * 10;

                        ushort fullAH = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullAH * 10;

                        ushort remainAH = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = remainAH * 10;


                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });

                    }
                    break;
                //读出累计容量
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        //累计容量
                        ushort rAH = (ushort)((data[index++] << 8) + data[index++]);
                        // The single word is stored unscaled and followed by the success flash.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = rAH;

                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                    }
                    break;
                //是否存在can通讯和485
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are required: CAN protocol, RS485 protocol and mode.
                        // Any other length sets all three to -1.
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
                            BmsInstance.ProtocolSetting.Mode = data[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                //0x60获取协议
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Layout: a CAN count and that many serial bytes, then an RS485 count and
                        // its serials. For example, 02 01 03 01 05 gives CAN serials 1 and 3 and
                        // RS485 serial 5. Items are appended to the existing lists, which are not
                        // cleared here.
                        byte canpromunber = data[index++];
                        BmsInstance.CANProtocolNumber = canpromunber;
                        for (int i = 0; i < canpromunber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[index++]));
                        }

                        byte rs485promunber = data[index++];
                        BmsInstance.RS485ProtocolNumber = rs485promunber;
                        for (int i = 0; i < rs485promunber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                    }
                    break;
                //0x61获取协议名称
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        var datas = _rpack.Bytes;
                        int index = 0;
                        // The first byte is the number of name entries in this frame.
                        var protocolCount = datas[index++];

                        // PACKCOMMAND steers the decoding. Element 0 picks the text mode, with 0
                        // meaning plain ASCII. Element 1 picks the list, 1 for RS485 and anything
                        // else CAN. Element 2 must equal the count byte, or the whole frame is
                        // ignored.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        if (protocolCount == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < (protocolCount); i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The loop stops at the NUL or at the end of the payload.
                                var protocolSerial = datas[index++];
                                string protocolName = "";
                                if (isAscii)
                                {
                                    while (index < datas.Length)
                                    {
                                        string c = Encoding.ASCII.GetString(datas, index++, 1);
                                        if (c == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolName += c;
                                        }
                                    }
                                }
                                else
                                {
                                    List<byte> buffer = new List<byte>();
                                    while (index < datas.Length)
                                    {
                                        byte nameByte = datas[index++];

                                        if (nameByte == (byte)'\0')
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            buffer.Add(nameByte);
                                        }
                                    }
                                    // Non-ASCII names are decoded as UTF-8 when the hex form of
                                    // their bytes starts with E, that is when the first byte is
                                    // 0xE0 to 0xEF. Otherwise they are decoded as GB2312. For
                                    // example, a first byte 0xE5 selects UTF-8 and 0xB0 selects
                                    // GB2312. An empty name gives an empty string.
                                    if (BitConverter.ToString(buffer.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(buffer.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(buffer.ToArray());
                                    }
                                }

                                // Names are matched to list entries by serial. A name whose serial
                                // has no entry is dropped.
                                var setName = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolSerial);
                                if (setName != null)
                                {
                                    setName.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                //获取当前协议
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datas = _rpack.Bytes;
                        int index = 0;
                        // Two bytes give the current CAN serial and RS485 serial. Each is
                        // converted to its position in the list built by 0x60. If a serial is not
                        // found, that property keeps its previous value. Mode is set to -2 on both
                        // branches.
                        if (datas.Length == 2)
                        {
                            byte canpromunber = datas[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canpromunber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            byte rs485promunber = datas[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485promunber)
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
                //读取GPRS基本参数
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x90, this case resets the selected pack's communication counter
                        // and sets Analysed instead of calling RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            int index = 0;

                            // A first byte of 1 means the data follows: a status byte, six ID
                            // bytes, then length-prefixed ASCII fields.
                            if (data[index++] == 1)
                            {
                                byte status = data[index++];
                                // Status values 0 to 4 map to resource strings. Any other value
                                // shows the literal text "Unknown".
                                switch (status)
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
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                byte[] imei = new byte[6];
                                // The six bytes are shown as twelve uppercase hex digits, so 01 23
                                // 45 67 89 AB becomes "0123456789AB".
                                Array.Copy((Array)(_rpack.Bytes), index, imei, 0, 6);
                                string imeis = BitConverter.ToString(imei).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = imeis;
                                index += 6;
                                //GPRS签到步骤
                                byte len1 = data[index++];
                                // Each text field is a length byte followed by that many ASCII
                                // bytes, cleaned of NULs and spaces. index then moves past the
                                // field. For example, length 3 with "A B" stores "AB".
                                var gprs1 = Encoding.ASCII.GetString(_rpack.Bytes, index, len1).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = gprs1;
                                index += len1;
                                //GPRS数据传输步骤
                                byte len2 = data[index++];
                                var gprs2 = Encoding.ASCII.GetString(_rpack.Bytes, index, len2).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = gprs2;
                                index += len2;
                                //格式
                                byte type = data[index++];
                                // The format byte is stored as its decimal text, so 2 shows as
                                // "2".
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = type.ToString();
                                //通讯协议名称
                                byte len3 = data[index++];
                                var gprs3 = Encoding.ASCII.GetString(_rpack.Bytes, index, len3).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = gprs3;
                                index += len3;
                                //通讯协议说明
                                byte len4 = data[index++];
                                var gprs4 = Encoding.ASCII.GetString(_rpack.Bytes, index, len4).Replace("\0", "").Replace(" ", "");
                                // The last field is read without moving index, because nothing
                                // follows it.
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = gprs4;
                                //GPRS成功返回信息
                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                            }
                            else
                            {
                                // When the first byte isn't 1, the same byte separates the two
                                // failures. A 0 shows the unsupported notice and anything else the
                                // error notice.
                                if (data[0] == 0)
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowUnSup = true; Thread.Sleep(2000); BmsInstance.ShowUnSup = false; });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                }
                            }
                        }
                    }
                    break;
                //读取GPRS APN设置
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        // Same counter reset as 0x64.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            int index = 0;

                            // A first byte of 1 means a length byte and ASCII SSID follow, with
                            // NULs and spaces removed. Otherwise the same byte separates
                            // unsupported (0) from error.
                            if (data[index++] == 1)
                            {
                                byte ssidLen = data[index++];
                                var ssid = Encoding.ASCII.GetString(_rpack.Bytes, index, ssidLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ssid;

                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                            }
                            else
                            {
                                if (data[0] == 0)
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowUnSup = true; Thread.Sleep(2000); BmsInstance.ShowUnSup = false; });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                }
                            }
                        }
                    }
                    break;
                //读WIFIbluetooth
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        // Same counter reset. The payload is then read only at fixed offsets.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            // Byte 5 is the result code (0 success, 1 unsupported, anything else
                            // error). Bytes 3 and 4 form the sub-command, and byte 8 holds the
                            // signal reading.
                            byte[] data = _rpack.Bytes;
                            //WIFI 状态
                            if (data[5] == 0)
                            {
                                // The two bytes combine big-endian, so 0x0F and 0x04 give 0x0F04,
                                // the Bluetooth check. Any sub-command not listed below shows the
                                // error.
                                switch ((data[3] << 8) + data[4])
                                {
                                    //开启标志
                                    case 0x0F03:
                                        Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                        break;
                                    //检查蓝牙状态
                                    case 0x0F04:
                                        if (data[8] > 0)
                                        {
                                            // A positive byte is shown as its decimal value with
                                            // the suffix " dbm*(-1)", so 65 shows "65 dbm*(-1)".
                                            // Zero shows the error text and the error flash.
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                        }
                                        break;
                                    case 0x0F05:
                                        //检查WIFI状态
                                        if (data[8] > 0)
                                        {
                                            // Same rule for the WIFI entry in SystemCfgs[11].
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                        }
                                        break;
                                    default:
                                        Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                        break;
                                }
                            }
                            else if (data[5] == 1)
                            {
                                Task.Factory.StartNew(() => { BmsInstance.ShowUnSup = true; Thread.Sleep(2000); BmsInstance.ShowUnSup = false; });
                            }
                            else
                            {
                                Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                            }

                        }

                    }
                    break;
                //MOS均衡参数
                case 0x69:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        // BmsCfgs[7] Configs 0 to 7 are filled in order: three signed words, a
                        // byte times 100, three more signed words, and a final byte times 100.
                        // Rounding to two decimals leaves the whole numbers unchanged. A raw byte
                        // 5 gives 500.
                        short w = (short)((data[index++] << 8) + data[index++]);

                        BmsInstance.BmsCfgs[7].Configs[0].SetValue(Math.Round((double)w, 2));

                        short sw = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[7].Configs[1].SetValue(Math.Round((double)sw, 2));

                        short b = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[7].Configs[2].SetValue(Math.Round((double)b, 2));

                        short sb = (short)((data[index++]));
                        BmsInstance.BmsCfgs[7].Configs[3].SetValue(Math.Round(sb * 100.0, 2));

                        short c = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[7].Configs[4].SetValue(Math.Round((double)c, 2));

                        short sc = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[7].Configs[5].SetValue(Math.Round((double)sc, 2));

                        short d = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[7].Configs[6].SetValue(Math.Round((double)d, 2));

                        short sd = (short)((data[index++]));

                        BmsInstance.BmsCfgs[7].Configs[7].SetValue(Math.Round(sd * 100.0, 2));
                    }
                    break;
                //DSG均衡参数
                case 0x6b:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        short w = (short)((data[index++] << 8) + data[index++]);

                        // 0x6b uses the same layout as 0x69, written to BmsCfgs[8].
                        BmsInstance.BmsCfgs[8].Configs[0].SetValue(Math.Round((double)w, 2));

                        short sw = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[8].Configs[1].SetValue(Math.Round((double)sw, 2));

                        short b = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[8].Configs[2].SetValue(Math.Round((double)b, 2));

                        short sb = (short)((data[index++]));
                        BmsInstance.BmsCfgs[8].Configs[3].SetValue(Math.Round(sb * 100.0, 2));

                        short c = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[8].Configs[4].SetValue(Math.Round((double)c, 2));

                        short sc = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[8].Configs[5].SetValue(Math.Round((double)sc, 2));

                        short d = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[8].Configs[6].SetValue(Math.Round((double)d, 2));

                        short sd = (short)((data[index++]));

                        BmsInstance.BmsCfgs[8].Configs[7].SetValue(Math.Round(sd * 100.0, 2));
                    }
                    break;
                //STB均衡参数
                case 0x6d:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        //解析数据
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        short w = (short)((data[index++] << 8) + data[index++]);

                        // 0x6d uses the same layout, written to BmsCfgs[9].
                        BmsInstance.BmsCfgs[9].Configs[0].SetValue(Math.Round((double)w, 2));

                        short sw = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[9].Configs[1].SetValue(Math.Round((double)sw, 2));

                        short b = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[9].Configs[2].SetValue(Math.Round((double)b, 2));

                        short sb = (short)((data[index++]));
                        BmsInstance.BmsCfgs[9].Configs[3].SetValue(Math.Round(sb * 100.0, 2));

                        short c = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[9].Configs[4].SetValue(Math.Round((double)c, 2));

                        short sc = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[9].Configs[5].SetValue(Math.Round((double)sc, 2));

                        short d = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[9].Configs[6].SetValue(Math.Round((double)d, 2));

                        short sd = (short)((data[index++]));

                        BmsInstance.BmsCfgs[9].Configs[7].SetValue(Math.Round(sd * 100.0, 2));
                    }
                    break;
                //0x80读取
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        // Same counter reset as 0x64.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            byte[] data = _rpack.Bytes;
                            // Byte 0 chooses the external or internal text, and byte 1 the normal
                            // or abnormal text, with 0 picking the first of each pair. Bytes 2 and
                            // 3 form a big-endian word shown as a decimal string, so 0x01 0x2C
                            // gives "300".
                            int index = 0;
                            //时钟源
                            BmsInstance.MCUFreqClockType = data[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            //状态字解析
                            BmsInstance.AbnormalStatusOfMCU = data[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            //单片机内部运行时间
                            ushort time = (ushort)((data[index++] << 8) + data[index++]);
                            BmsInstance.InternalMCUOperatingTime = time.ToString();

                            //成功返回信息
                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });


                        }

                    }
                    break;
                //解锁禁用使能回复
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            //解析数据
                            byte[] data = _rpack.Bytes;
                            // The payload is checked only when num is 0, it has more than 25
                            // bytes, and it starts with 0xE5. The first 25 bytes are then compared
                            // with a fixed table: an exact match shows success and anything else
                            // the error. All other payloads produce no feedback beyond
                            // RestoreStatus.
                            if (data.Length > 25 && data[0] == 0xE5)
                            {
                                byte[] send = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (data.Take(25).SequenceEqual(send))
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                }
                            }
                        }

                    }
                    break;
                default:
                    // Commands without their own case still call RestoreStatus and flash success
                    // when num is 0, or the error otherwise. Null payloads are ignored.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                        }
                    }
                    break;
            }
        }

    }
}
