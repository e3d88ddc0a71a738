/*
 * Decodes replies from a battery management board on a serial link, pushes their values into the
 * shared BmsInstance model, and adds two secret-key entries to the system settings page.
 * GenSystemSettingPack wires buttons that enqueue key frames through GlobalMaster. The board's
 * answers come back through AnalyseData, which branches on the command byte and reads payload
 * fields as big-endian 16-bit words with fixed scale factors. Most branches call
 * GlobalMaster.RestoreStatus first, then update model fields, collections on the UI dispatcher, or
 * short success and error flags pulsed by background tasks. Parameter reads and writes report a
 * step out of 15 through ReadStatu.
 */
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
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnitsNet;
using GalaSoft.MvvmLight.Command;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT023_BS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：密钥的挑战（SystemCfgs[8]，读发 0xF0 的 01）与响应（[9]，写发 02，复位密钥发 03），帧由 SecretKeyCommand 组。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The two key pages are appended after whatever the base class returns, so their
            // position in the list depends on how many entries the base already produced.
            var packs = base.GenSystemSettingPack();
            // The challenge page only gets a read action; it has no write or connect command of
            // its own.
            var challenge = KeyPage("KeyChallenge", true, "KeyChallenge");
            challenge.HasRead = true;
            // SecretKeyCommand runs inside the lambda, so the frame is built when the button is
            // pressed, from the BmsInstance held at that moment, not when the page is generated.
            challenge.Read = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(SecretKeyCommand(BmsInstance, 0x01)));
            var response = KeyPage("KeyResponse", true, "KeyResponse");
            // The chained assignment sets both HasWrite and HasConnect to true, which enables the
            // write button and the second (connect) button on the same page.
            response.HasWrite = response.HasConnect = true;
            response.Write = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(SecretKeyCommand(BmsInstance, 0x02)));
            // The connect button is relabelled with the reset text and sends sub-command 0x03,
            // while the plain write button sends 0x02.
            response.ConnectTitle = Text("SysConfig_Reset");
            response.Connect = new RelayCommand(() => GlobalMaster.CheckConnect2TransferEnqueue(SecretKeyCommand(BmsInstance, 0x03)));
            // Challenge is added before response, so the two pages appear in that order after the
            // base entries.
            packs.Add(challenge);
            packs.Add(response);
            return packs;
        }

        /// <summary>
        /// Routes one received packet by its command byte to a branch that decodes the payload into
        /// BmsInstance. Only one branch runs per packet, and a branch that finds a null payload
        /// does nothing. Several replies to the parameter pages share one pattern: clear the
        /// waiting status, flash an error if num is non-zero, advance the progress text, then
        /// decode fixed offsets.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // cmd is a byte, so the decimal literals used below are the same codes as hex: 99 is
            // 0x63, 210 is 0xD2, 220 is 0xDC, 160 is 0xA0, 230 is 0xE6 and 240 is 0xF0.
            byte cmd = _rpack.cmd;
            if (cmd == 99)
            {
                // num equal to 9 takes the error path; every other value, including 0, is reported
                // as success.
                if (_rpack.num == 9)
                {
                    // The waiting status is restored in both outcomes before any message appears.
                    GlobalMaster.RestoreStatus();
                    // The notice is queued onto the UI thread without blocking this handler; it
                    // shows for 3.0 seconds with an error icon and the software-setting title.
                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                    {
                        // Both resource keys are passed together to the string-array overload,
                        // which builds the notice body from them.
                        string[] keys = new string[] { "Toggle", "Fault" };
                        Notice.Show(GlobalMaster.GetStringResourceByKey(keys), LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    // The success flag is raised, held for 1000 ms on a pool thread and cleared;
                    // this handler returns at once and does not wait for the pulse.
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0)
            {
                // A reply shorter than 20 bytes, or without a payload, is ignored entirely,
                // including the status restore.
                if ((_rpack.Bytes != null) && (_rpack.Bytes.Length >= 20))
                {
                    GlobalMaster.RestoreStatus();
                    // The whole payload is decoded as ASCII and every NUL and space is removed, so
                    // padded text such as "AB 12\0\0" becomes "AB12".
                    string oldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.OldProtocol = oldProtocol;
                }
            }
            else if (cmd == 0x90)
            {
                if (_rpack.Bytes != null)
                {
                    // Only the first payload byte is passed on to set up the pack list.
                    BmsInstance.InitPACKS(_rpack.Bytes[0]);
                    // The communication counter for the pack selected on the serial page is reset
                    // to 0, and the task manager is marked as having analysed a reply.
                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>().Analysed = true;
                }
            }
            else if (cmd == 0x42)
            {
                if (_rpack.Bytes != null)
                {
                    // The analog parser reads the payload for this address and info length; only
                    // its first pack entry is used below.
                    PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                    if ((packAnalog != null) && (packAnalog.packs[0] != null))
                    {
                        // The cell voltages are summed so the frame can be checked against its own
                        // reported pack voltage before anything is shown.
                        double cellVoltageSum = 0.0;
                        // CurrentAdr is set before the plausibility check, so it changes even when
                        // the frame is then rejected.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (double voltage in packAnalog.packs[0].SingleBatteryVoltages)
                        {
                            cellVoltageSum += voltage;
                        }
                        // The frame is accepted only when the cell sum lies within 80% to 120% of
                        // PackAllVoltage. With PackAllVoltage 52000 the window is 41600 to 62400:
                        // a sum of 51980 passes, a sum of 40000 is rejected.
                        if ((cellVoltageSum < (packAnalog.packs[0].PackAllVoltage * 0.8)) || (cellVoltageSum > (packAnalog.packs[0].PackAllVoltage * 1.2)))
                        {
                            //检查 `log` 这个对象是否为真
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                // Logging happens only when the log switch in the system config is
                                // on.
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            // A rejected frame raises the error counter and skips RestoreStatus,
                            // so the waiting status stays as it was.
                            BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                        }
                        else
                        {
                            // MonitoringData is indexed with SelectPack - 1, so SelectPack is
                            // 1-based. Pack voltage is divided by 1000 and current by 100: raw
                            // 52000 gives 52.0 and raw -1500 gives -15.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, cycle count and both capacities are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack values, 1000 and 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;
                            // With zero cells reported, the existing cell list and the max, min
                            // and difference values are left untouched.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is rebuilt on the UI dispatcher and queued
                                // asynchronously, so the lambda runs later and reads packAnalog
                                // after this method may already have returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    // When a list is already shown, the alarm and balance flags
                                    // from the 0x44 reply are carried over by position so they do
                                    // not blink back to defaults on every voltage refresh.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Snapshots are taken before Clear, because Clear discards
                                        // the items holding the old flags.
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> oldAlarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldBalanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage voltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(voltage.Alarm);
                                            oldBalanced.Add(voltage.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < packAnalog.packs[0].BatteryNum; j++)
                                        {
                                            // Old flags are reused only when the new BatteryNum is
                                            // not larger than the old count. With 16 old and 16
                                            // new cells all flags are kept; with 15 old and 16 new
                                            // every cell restarts with the default alarm and false
                                            // balance. Numbering is 1-based (j + 1).
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, packAnalog.packs[0].SingleBatteryVoltages[j], (packAnalog.packs[0].BatteryNum <= oldAlarms.Count) ? oldAlarms[j] : default(LorlaTec.Interface.PACKData.AlarmEnum), (packAnalog.packs[0].BatteryNum <= oldBalanced.Count) ? oldBalanced[j] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // The first fill uses the two-argument constructor, so
                                        // alarms and balance start at their constructor defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min come from the parsed array on the calling thread,
                                // not from the rebuilt collection, so they are set before the
                                // queued UI rebuild has run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so a tie goes to the
                                // lowest cell; +1 matches the 1-based cell numbers. For voltages
                                // [3300, 3350, 3350] the max index is 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf<double>(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the raw cell-voltage units; unlike
                                // AllVoltage it is not divided by 1000.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures follow the same rebuild-on-UI-thread pattern as the
                            // cells, with zero sensors leaving the old list in place.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    // Only alarm states are carried over for temperatures; there
                                    // is no balance flag here.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> oldAlarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo info in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldAlarms.Add(info.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The last two readings are labelled MOS and environment,
                                        // and all readings before them are numbered sensors. With
                                        // TemperatureNum 6, indexes 0 to 3 become header plus 1 to
                                        // 4, index 4 is MOS and index 5 is environment.
                                        for (int j = 0; j < packAnalog.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                // Each raw value has 2730 subtracted, is multiplied
                                                // by 0.1 and rounded to one decimal: raw 2980 gives
                                                // 25.0. Unlike the cells, an old alarm is reused per
                                                // index whenever j is below the old count.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < oldAlarms.Count<LorlaTec.Interface.PACKData.AlarmEnum>()) ? oldAlarms[j] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                            }
                                            else if (j == (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                // The second-to-last reading is labelled with the
                                                // MOS header and has no number.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < oldAlarms.Count<LorlaTec.Interface.PACKData.AlarmEnum>()) ? oldAlarms[j] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                            }
                                            else if (j == (packAnalog.packs[0].TemperatureNum - 1))
                                            {
                                                // The last reading is labelled with the environment
                                                // header.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[j] - 2730) * 0.1, 1), (j < oldAlarms.Count<LorlaTec.Interface.PACKData.AlarmEnum>()) ? oldAlarms[j] : default(LorlaTec.Interface.PACKData.AlarmEnum)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The first fill creates items without an alarm argument,
                                        // so they start at the constructor default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // With TemperatureNum 1, index 0 equals TemperatureNum -
                                        // 1, so the single reading is labelled environment; with
                                        // 2, the readings are MOS then environment.
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (packAnalog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // The selected pack's entry is published as the current data only
                            // after every field above has been written.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The waiting status is restored only on an accepted frame.
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    else
                    {
                        //检查 `log` 这个对象是否为真
                        if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                        {
                            // A parse result whose first pack is null is counted as an error, the
                            // same way as a voltage mismatch.
                            LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                    }
                }
            }
            else if (cmd == 0x44)
            {
                if (_rpack.Bytes != null)
                {
                    // Parsing and every field update run inside the try, so a malformed alarm
                    // frame is logged and counted instead of escaping the handler.
                    try
                    {
                        // The alarm parser reads the payload for this address and info length;
                        // only its first pack is used.
                        PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if ((alarms != null) && (alarms.packs[0] != null))
                        {
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                            // The two equalisation bytes are expanded into one flag per cell; the
                            // position of each flag in the array is the cell position used below.
                            bool[] isBalanleStatusByBytes = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms are written only when their count equals the list
                            // built from the 0x42 reply; for example, an alarm frame arriving
                            // before any cell list exists is skipped for cells.
                            if ((alarms.packs[0].SingleBatteryAlarms != null) && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length))
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanleStatusByBytes[i];
                                }
                            }
                            // Temperature alarms need the same exact count match with the current
                            // temperature list.
                            if ((alarms.packs[0].TemperatureAlarms != null) && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length))
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // Bit 7 of ProtectStates2 marks full charge. In InstructionsStates,
                            // bit 1 is the charge switch, bit 2 discharge, bit 7 heater, bit 5 AC
                            // input and bit 0 the limit flag.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 2) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 4) == 4);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 1) == 1;
                            // Current direction comes from the last accepted 0x42 value: positive
                            // marks charging, negative discharging, and exactly zero sets neither.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0.0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0.0;
                            // LED alarm and limit use inverted bits (bit 5 and bit 4 set means
                            // disabled), while the beeper uses bit 0 directly (set means enabled).
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 1) == 1);
                            // The three state texts are stored per pack first and then copied into
                            // the Current properties, so both views show the same strings.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // The lock state reads the last element of AlarmStates; it counts as
                            // locked only when that element equals 1.
                            BmsInstance.PackStates.LockStateLock = alarms.packs[0].AlarmStates[alarms.packs[0].AlarmStates.Count() - 1] == 1;
                            // DefaultStatus acts as a one-shot: the first alarm frame after it is
                            // set copies inverted bit 3 of ControlStates into config "0x99_0809",
                            // then clears the flag so later frames leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (alarms.packs[0].ControlStates & 8) != 8;
                                DefaultStatus = false;
                            }
                            // As with 0x42, the waiting status is restored only when the frame was
                            // applied.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            //检查 `log` 这个对象是否为真
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃");
                            }
                            BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                        }
                    }
                    catch (Exception exception)
                    {
                        //检查 `log` 这个对象是否为真
                        if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog("解析44命令失败,丢弃，" + exception);
                        }
                        // An exception is counted in errIndex just like a parse that yields no
                        // pack.
                        BootStrapper.Resolve<LorlaTec.Model.TaskManager>().errIndex++;
                    }
                }
            }
            else if (cmd == 0xc1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Exactly the first 20 bytes are decoded, so this reply needs at least 20
                    // payload bytes; NULs and spaces are then stripped.
                    string softWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.SoftWareVersion = softWareVersion;
                }
            }
            else if (cmd == 0xc6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The last 10 bytes hold the hardware version and everything before them the
                    // software version: a 30-byte payload splits into bytes 0 to 19 and 20 to 29.
                    int count = _rpack.Bytes.Length - 10;
                    string paceSoftWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, count) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.PACESoftWareVersion = paceSoftWareVersion;
                    string hardwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, count, 10) ?? "").Replace("\0", "").Replace(" ", "");
                    BmsInstance.HardwareVersion = hardwareVersion;
                }
            }
            else if (cmd == 0xc2)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Half of InfoLen is the number of characters handled. For InfoLen 80 that is
                    // 40: characters 0 to 19 go to the BMS text and 20 to 39 to the pack text.
                    int infoLength = _rpack.InfoLen / 2;
                    bool hasPackInfo = false;
                    int packInfoLength = infoLength - 20;
                    byte[] destinationArray = new byte[Math.Max(packInfoLength, 0)];
                    string bmsInfo = string.Empty;
                    string packInfo = string.Empty;
                    // The first 20 characters form the BMS info. Anything beyond that, up to
                    // infoLength characters, is the pack info, which is only updated when at least one
                    // such character exists.
                    for (int k = 0; k < infoLength; k++)
                    {
                        // 0x13 is 19, so indexes 0 through 19, the first 20 characters, take this
                        // branch.
                        if (k <= 0x13)
                        {
                            string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                            bmsInfo = bmsInfo + character;
                        }
                        else
                        {
                            hasPackInfo = true;
                            if ((k - 20) < packInfoLength)
                            {
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                                packInfo = packInfo + character;
                            }
                        }
                    }
                    bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                    // When infoLength is 20 or less, PACKInfo keeps its previous value, while
                    // BMSInfo is overwritten even if it ends up empty.
                    if (hasPackInfo)
                    {
                        packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACKInfo = packInfo;
                    }
                    BmsInstance.BMSInfo = bmsInfo;
                }
            }
            else if (cmd == 0xa1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // An empty payload ends the record read; this is how the end of the stored
                    // records is signalled.
                    if (_rpack.Bytes.Length == 0)
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    else
                    {
                        // Any index past the end of a short record lands in the catch, which also
                        // stops the record read.
                        try
                        {
                            // Every record is tagged as pack 1.
                            SinglePackData item = new SinglePackData {
                                PackNo = 1
                            };
                            int offset = 0;
                            string dataTime = string.Empty;
                            // The first byte is offset by 0x7D0 (2000) to form the year. The later
                            // time fields are appended without zero padding, unlike the 0xB1
                            // reply, so a value 3 appears as "3" here and "03" there.
                            int year = _rpack.Bytes[offset++] + 0x7d0;
                            dataTime = dataTime + year.ToString();
                            dataTime = dataTime + "-";
                            dataTime = dataTime + _rpack.Bytes[offset++].ToString();
                            dataTime = dataTime + "-";
                            dataTime = dataTime + _rpack.Bytes[offset++].ToString();
                            dataTime = dataTime + " ";
                            dataTime = dataTime + _rpack.Bytes[offset++].ToString();
                            dataTime = dataTime + ":";
                            dataTime = dataTime + _rpack.Bytes[offset++].ToString();
                            dataTime = dataTime + ":";
                            dataTime = dataTime + _rpack.Bytes[offset++].ToString();
                            item.DataTime = dataTime;
                            // The index is 1-based and taken from the count before this record is
                            // added.
                            item.Index = BmsInstance.BoardData.Count<SinglePackData>() + 1;
                            // After the six time bytes, a count byte is followed by that many
                            // big-endian 16-bit cell voltages.
                            int cellCount = _rpack.Bytes[offset++];
                            for (int j = 0; j < cellCount; j++)
                            {
                                // C# evaluates the two offset++ reads left to right, so the first
                                // byte is the high byte: 0x0C, 0xE4 gives 3300.
                                item.SingleBMSVoltages.Add((ushort) ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                            }

                            int temperatureCount = _rpack.Bytes[offset++];
                            for (int j = 0; j < temperatureCount; j++)
                            {
                                // Temperatures are unsigned words offset by 2730 and divided by
                                // 10: 0x0B, 0xA4 is 2980, giving 25.0.
                                double temperature = (((ushort) ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) - 2730) / 10.0;
                                item.Temperatures.Add(temperature);
                            }

                            // Current is read as a signed 16-bit word divided by 100: 0xFF, 0x9C
                            // is -100, giving -1.0.
                            item.Current = ((double) ((short) ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]))) / 100.0;
                            // Total voltage is unsigned and divided by 1000: 0xCB, 0x20 is 52000,
                            // giving 52.0.
                            item.TotalVoltage = ((double) ((ushort) ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]))) / 1000.0;
                            // Both capacities are raw words multiplied by 10.
                            item.RemainingCapacity = ((ushort) ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) * 10;
                            item.FullCapacity = ((ushort) ((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])) * 10;
                            // SOC is rounded with banker's rounding and clamped to the range 0 to
                            // 100, so 62.5 becomes 62 and 63.5 becomes 64.
                            double soc = Math.Round((item.RemainingCapacity / item.FullCapacity) * 100.0, MidpointRounding.ToEven);
                            if (soc > 100.0)
                            {
                                soc = 100.0;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0.0;
                            }
                            item.SOC = soc;
                            // Two protection bytes, one fault byte and two alarm bytes follow the
                            // capacities in this fixed order.
                            byte protect1 = _rpack.Bytes[offset++];
                            byte protect2 = _rpack.Bytes[offset++];
                            byte fault = _rpack.Bytes[offset++];
                            byte alarm1 = _rpack.Bytes[offset++];
                            byte alarm2 = _rpack.Bytes[offset++];

                            byte instruction = 0;
                            // The instruction byte is optional: it is read only if at least one
                            // byte remains, otherwise 0 is used for the protection text.
                            if (_rpack.Bytes.Count<byte>() >= (offset + 1))
                            {
                                instruction = _rpack.Bytes[offset++];
                            }
                            // With a cell count of zero, Max throws, which lands in the catch and
                            // ends the record read.
                            item.SingleMaxVoltage = item.SingleBMSVoltages.Max();
                            item.SingleMinVoltage = item.SingleBMSVoltages.Min();
                            item.SingleVoltageDiff = item.SingleMaxVoltage - item.SingleMinVoltage;
                            // Records carry one fault byte, so the second fault input is passed as
                            // 0.
                            item.ErrMsg = GetFaultStr(fault, 0);
                            item.ProtectMsg = GetProtectStr(protect1, protect2, instruction);
                            item.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            // The column-layout message, sized from this record's cell and
                            // temperature counts, is sent only while isGenedSaveRecordsCloumn is
                            // false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(item.SingleBMSVoltages.Count(), item.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread and the grid is then asked to
                            // scroll to the last row.
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                BmsInstance.BoardData.Add(item);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                }
                else
                {
                    BootStrapper.Resolve<LorlaTec.Model.TaskManager>();
                    // A missing payload also ends the record read.
                    BmsInstance.IsReadBoardRecords = false;
                }
            }
            else if (cmd == 0xb1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    string bmsTime = string.Empty;
                    // The board time is built from six bytes: year as byte plus 0x7D0, and the
                    // other fields padded to two digits with "D2", so 7 becomes "07".
                    int year = _rpack.Bytes[0] + 0x7d0;
                    bmsTime = bmsTime + year.ToString();
                    bmsTime = bmsTime + "-";
                    bmsTime = bmsTime + _rpack.Bytes[1].ToString("D2");
                    bmsTime = bmsTime + "-";
                    bmsTime = bmsTime + _rpack.Bytes[2].ToString("D2");
                    bmsTime = bmsTime + " ";
                    bmsTime = bmsTime + _rpack.Bytes[3].ToString("D2");
                    bmsTime = bmsTime + ":";
                    bmsTime = bmsTime + _rpack.Bytes[4].ToString("D2");
                    bmsTime = bmsTime + ":";
                    bmsTime = bmsTime + _rpack.Bytes[5].ToString("D2");
                    BmsInstance.BMSTime = bmsTime;
                    // Reading the time also pulses the success flag for one second.
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xd0)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // A non-zero num marks a failed write: the executing indicator is cleared and
                    // the error flag shows for 2000 ms on a pool thread.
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
                    // The progress text advances whether or not num reported an error. Step
                    // numbers pair each write ack with a read reply: D0/D1 1, D2/D3 2, D6/D7 3,
                    // D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11,
                    // B5/B6 12, A8/A0 13, E0/E1 14, E6/E7 last.
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                }
            }
            else if (cmd == 0xd1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Read replies use the same num check as write acks, and the fields are still
                    // decoded afterwards even when num is non-zero.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                    // The payload is 8 bytes: an enable byte, then warning, protection and
                    // recovery as big-endian words, then a delay byte.
                    int index = 0;
                    BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort warning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    // The thresholds are divided by 1000 and formatted with three decimals: raw
                    // 3650 gives "3.650".
                    BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                    ushort protect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                    ushort recovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                    byte delay = _rpack.Bytes[index++];
                    // The delay byte is multiplied by 100: raw 30 gives "3000".
                    BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (cmd == 210)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, advancing the progress text to step 2.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                }
            }
            else if (cmd == 0xd3)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                    // Same 8-byte layout as the 0xD1 reply, written into the second FormCfg1
                    // entry.
                    int index = 0;
                    BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort warning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                    ushort protect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                    ushort recovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                    byte delay = _rpack.Bytes[index++];
                    BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (cmd == 0xd4)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 4.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                }
            }
            else if (cmd == 0xd5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                    // Same 8-byte layout as the 0xD1 reply, written into the third FormCfg1 entry.
                    int index = 0;
                    BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort warning = (ushort)((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                    ushort protect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                    ushort recovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                    byte delay = _rpack.Bytes[index++];
                    BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (cmd == 0xd6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 3.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                }
            }
            else if (cmd == 0xd7)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                    // Same 8-byte layout as the 0xD1 reply, written into the fourth FormCfg1
                    // entry.
                    int index = 0;
                    BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort warning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                    ushort protect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                    ushort recovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                    byte delay = _rpack.Bytes[index++];
                    BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                }
            }
            else if (cmd == 0xd8)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 5.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                }
            }
            else if (cmd == 0xd9)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                    // The payload is an enable byte, two unsigned words and a delay byte; the
                    // words are passed to SetValue unscaled and only the delay is multiplied by
                    // 100.
                    int index = 0;
                    BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort warning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                    ushort protect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                    byte delay = _rpack.Bytes[index++];
                    BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                }
            }
            else if (cmd == 0xda)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 6.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                }
            }
            else if (cmd == 0xdb)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                    // This reply fills slots 0 to 2 of the third BmsCfgs entry; slots 3 to 5 of
                    // the same entry come from the 0xE3 and 0xE5 replies.
                    int index = 0;
                    BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[index++] != 0;
                    // The words are read as signed and stored as their absolute value: 0xFF, 0x38
                    // is -200, stored as 200.
                    short warning = (short) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                    short protect = (short) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                    byte delay = _rpack.Bytes[index++];
                    BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                }
            }
            else if (cmd == 220)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 9.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                }
            }
            else if (cmd == 0xdd)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                    // The payload is an enable byte and six unsigned words: charge-high warning,
                    // protection, recovery, then the discharge-high three.
                    int index = 0;
                    BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort chargeHighWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    // Each word is divided by 10, rounded to two decimals and has 273 subtracted:
                    // raw 3230 gives 323.0 - 273 = "50.00".
                    BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort chargeHighProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort chargeHighRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    // The discharge-high entry has no enable byte of its own and copies the
                    // charge-high one.
                    BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                    ushort dischargeHighWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeHighWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort dischargeHighProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeHighProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort dischargeHighRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 0xde)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 10.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                }
            }
            else if (cmd == 0xdf)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                    // Same 13-byte layout and temperature conversion as 0xDD, for the charge-low
                    // and discharge-low entries.
                    int index = 0;
                    BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort chargeLowWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort chargeLowProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort chargeLowRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    // The discharge-low entry shares the enable flag read for charge-low.
                    BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                    ushort dischargeLowWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeLowWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort dischargeLowProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeLowProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort dischargeLowRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 0xe2)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 7.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                }
            }
            else if (cmd == 0xe3)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                    // There is no enable byte here: one signed word, stored as an absolute value,
                    // and one delay byte.
                    int index = 0;
                    short dischargeCurrentProtect2 = (short) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(dischargeCurrentProtect2));
                    byte dischargeCurrentDelay2 = _rpack.Bytes[index++];
                    // The delay byte is multiplied by 0x19 (25): raw 4 gives 100.
                    BmsInstance.BmsCfgs[2].Configs[4].SetValue(dischargeCurrentDelay2 * 0x19);
                }
            }
            else if (cmd == 0xe4)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 11.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                }
            }
            else if (cmd == 0xe5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                    // The payload is a single delay byte, multiplied by 25 into slot 5 of the
                    // third BmsCfgs entry.
                    double shortCircuitDelay = _rpack.Bytes[0];
                    BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                }
            }
            else if (cmd == 0xa8)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 13.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                }
            }
            else if (cmd == 160)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                    // Two unsigned words fill slots 2 and 3 of the fourth BmsCfgs entry: the first
                    // is divided by 1000 (3000 gives 3.0), the second is stored unscaled.
                    int index = 0;
                    ushort sleepVoltage = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                    ushort sleepDelay = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                }
            }
            else if (cmd == 0xb5)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 12.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                }
            }
            else if (cmd == 0xb6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                    // Two unsigned words fill slots 0 and 1 of the fourth BmsCfgs entry: the first
                    // divided by 1000, the second unscaled.
                    int index = 0;
                    ushort balanceVoltage = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                    ushort balanceVoltageDiff = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                }
            }
            else if (cmd == 0xae)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 8.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                }
            }
            else if (cmd == 0xaf)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                    // Two unsigned words and one byte fill the second BmsCfgs entry: the first
                    // word is divided by 1000, the second word and the byte are stored unscaled.
                    int index = 0;
                    ushort cutOffVoltage = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                    ushort cutOffCurrent = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                    byte lowWarning = _rpack.Bytes[index++];
                    BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                }
            }
            else if (cmd == 0xe0)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Same write-ack handling as 0xD0, reported as step 14.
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                }
            }
            else if (cmd == 0xe1)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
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
                    BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                    // This reply carries a single temperature block, an enable byte and three
                    // words, using the same conversion as 0xDD.
                    int index = 0;
                    BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort mosHighWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(mosHighWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort mosHighProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(mosHighProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort mosHighRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(mosHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 230)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The last write ack clears the executing indicator at once and empties the
                    // progress text, whatever num reports.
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
            }
            else if (cmd == 0xe7)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // The last read reply also clears the indicator and the progress text before
                    // decoding, so its error pulse only toggles ShowErr.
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
                    // The high-ambient block is read first and the low-ambient block second; the
                    // low entry has no enable byte and copies the high one.
                    int index = 0;
                    BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[index++] != 0;
                    ushort ambientHighWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(ambientHighWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort ambientHighProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(ambientHighProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort ambientHighRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(ambientHighRecovery / 10.0, 2) - 273.0).ToString("F2"));
                    BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                    ushort ambientLowWarning = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(ambientLowWarning / 10.0, 2) - 273.0).ToString("F2"));
                    ushort ambientLowProtect = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ambientLowProtect / 10.0, 2) - 273.0).ToString("F2"));
                    ushort ambientLowRecovery = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(ambientLowRecovery / 10.0, 2) - 273.0).ToString("F2"));
                }
            }
            else if (cmd == 0xa6)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    // Three unsigned words are each multiplied by 10 and assigned through the
                    // SetValue property of the sixth SystemCfgs entry: raw 500 gives 5000.
                    int index = 0;
                    ushort remainingCapacity = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.SystemCfgs[5].Configs[0].SetValue =remainingCapacity * 10;
                    ushort fullCapacity = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.SystemCfgs[5].Configs[1].SetValue =fullCapacity * 10;
                    ushort designCapacity = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.SystemCfgs[5].Configs[2].SetValue =designCapacity * 10;
                    // Reading the capacities pulses the success flag for one second.
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xed)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int index = 0;
                    // The start-up current word is stored unscaled in slot 0 of the fourth
                    // SystemCfgs entry, followed by a one-second success pulse.
                    ushort startUpCurrent = (ushort) ((_rpack.Bytes[index++] << 8) + _rpack.Bytes[index++]);
                    BmsInstance.SystemCfgs[3].Configs[0].SetValue =startUpCurrent;
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
            else if (cmd == 0xeb)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int index = 0;
                    // Exactly three bytes give the CAN protocol, RS485 protocol and mode; any
                    // other length sets all three to -1.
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
            }
            else if (cmd == 0x60)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int index = 0;
                    // The payload is a CAN count byte and that many protocol numbers, then an
                    // RS485 count byte and its numbers. Add appends to the existing lists without
                    // clearing them first.
                    byte canCount = _rpack.Bytes[index++];
                    BmsInstance.CANProtocolNumber = canCount;
                    for (int k = 0; k < canCount; k++)
                    {
                        BmsInstance.CANProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(_rpack.Bytes[index++]));
                    }
                    byte rs485Count = _rpack.Bytes[index++];
                    BmsInstance.RS485ProtocolNumber = rs485Count;
                    for (int k = 0; k < rs485Count; k++)
                    {
                        BmsInstance.RS485ProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(_rpack.Bytes[index++]));
                    }
                }
            }
            else if (cmd == 0x61)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int offset = 0;
                    byte nameCount = _rpack.Bytes[offset++];
                    // The request bytes choose how this reply is read: PACKCOMMAND[0] equal to 0
                    // means ASCII names, PACKCOMMAND[1] equal to 1 targets the RS485 list (any
                    // other value the CAN list), and PACKCOMMAND[2] is the expected name count.
                    bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                    // A reply whose count byte differs from the requested count is ignored.
                    if (nameCount == _rpack.PACKCOMMAND[2])
                    {
                        ObservableCollection<LorlaTec.Model.Setting.ProtocolItem> protocolList = (_rpack.PACKCOMMAND[1] == 1) ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                        for (int k = 0; k < nameCount; k++)
                        {
                            LorlaTec.Model.Setting.ProtocolItem protocol;
                            // Each entry is a protocol number byte followed by its name,
                            // terminated by a NUL byte or the end of the payload.
                            byte protocolNumber = _rpack.Bytes[offset++];
                            string name = "";
                            if (isAscii)
                            {
                                // The NUL is consumed by offset++ before the loop breaks, so the
                                // next entry starts right after it.
                                while (offset < _rpack.Bytes.Length)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                    if (character == "\0")
                                    {
                                        break;
                                    }
                                    name = name + character;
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
                                // The name bytes are joined as hex. If the first nibble is E, as
                                // for a first byte 0xE6, they are decoded as UTF-8; otherwise, as
                                // for 0xC4, as GB2312. An empty name yields an empty hex string
                                // and an empty result.
                                if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                {
                                    name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                }
                                else
                                {
                                    name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                }
                            }
                            // Names are matched to list items by ProtocolSerial; a number not
                            // already listed by the 0x60 reply is skipped.
                            protocol = protocolList.FirstOrDefault<LorlaTec.Model.Setting.ProtocolItem>(n => (n.ProtocolSerial == protocolNumber));
                            if (protocol != null)
                            {
                                protocol.ProtocolName = name;
                            }
                        }
                    }
                }
            }
            else if (cmd == 0x62)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    int index = 0;
                    // With exactly two bytes, each protocol number is turned into its position in
                    // the matching list. For CAN serials [3, 7, 9], byte 7 sets CanProtocol to 1;
                    // a number with no match leaves the previous value.
                    if (_rpack.Bytes.Length == 2)
                    {
                        byte canProtocol = _rpack.Bytes[index++];
                        for (int k = 0; k < BmsInstance.CANProtocolList.Count<LorlaTec.Model.Setting.ProtocolItem>(); k++)
                        {
                            if (BmsInstance.CANProtocolList[k].ProtocolSerial == canProtocol)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = k;
                                break;
                            }
                        }
                        byte rs485Protocol = _rpack.Bytes[index++];
                        for (int k = 0; k < BmsInstance.RS485ProtocolList.Count<LorlaTec.Model.Setting.ProtocolItem>(); k++)
                        {
                            if (BmsInstance.RS485ProtocolList[k].ProtocolSerial == rs485Protocol)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = k;
                                break;
                            }
                        }
                        // Mode is set to -2 on both the matched and the fallback path, while the
                        // protocol fallback is -1.
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                    else
                    {
                        BmsInstance.ProtocolSetting.CanProtocol = -1;
                        BmsInstance.ProtocolSetting.RS485Protocol = -1;
                        BmsInstance.ProtocolSetting.Mode = -2;
                    }
                }
            }
            else if (cmd == 0xff)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        // Only a successful reply longer than 0x19 (25) bytes whose first byte is
                        // 0xE5 is checked; any other reply just restores the status.
                        if ((_rpack.Bytes.Length > 0x19) && (_rpack.Bytes[0] == 0xe5))
                        {
                            byte[] second = new byte[] { 
                                0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 
                                0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a
                             };
                            // The first 25 bytes are compared with the fixed sequence above: a
                            // match pulses success for one second, anything else pulses the error
                            // flag for two seconds.
                            if (_rpack.Bytes.Take<byte>(0x19).SequenceEqual<byte>(second))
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
            }
            else if (cmd == 240)
            {
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        byte num103 = _rpack.Bytes[0];
                        // A multi-byte reply is the key text: the whole payload is decoded as
                        // ASCII into the first slot of the ninth SystemCfgs entry.
                        if (_rpack.Bytes.Length > 1)
                        {
                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes);
                            Task.Factory.StartNew(delegate
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (_rpack.Bytes[0] == 0)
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
            else if (_rpack.Bytes != null)
            {
                // Any other command code with a payload is treated as a plain acknowledgement:
                // non-zero num shows the error flag for 2000 ms, zero shows success for 1000 ms.
                if (_rpack.num != 0)
                {
                    GlobalMaster.RestoreStatus();
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowErr = true;
                        Thread.Sleep(2000);
                        BmsInstance.ShowErr = false;
                    });
                }
                else
                {
                    GlobalMaster.RestoreStatus();
                    Task.Factory.StartNew(delegate
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                }
            }
        }
    }
}
