/*
 * Decodes reply frames from a battery management board over a serial link and copies the values
 * into the shared BmsInstance model, the global configuration and the TaskManager counters.
 * AnalyseData switches on the frame's command byte and reads each payload by position, mostly as
 * big-endian 16-bit words. It updates the bound UI collections and notices through
 * DispatcherHelper, and signals results with short background "pulses" that raise a flag and clear
 * it later. Parameter read and write replies also advance a "(n/15)" progress text. The two
 * bounds-checked helpers at the end return 0 or an empty string instead of throwing when a payload
 * is short.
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

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one received frame. Uses _rpack.cmd to pick a branch, _rpack.Bytes as the
        /// payload, _rpack.num as a status value, and adr, InfoLen and PACKCOMMAND in a few
        /// branches. Most branches do nothing when Bytes is null. Most also call
        /// GlobalMaster.RestoreStatus, but a branch that rejects a frame usually returns before
        /// that call, so a bad frame leaves the status alone. Any command without its own case
        /// falls to the default branch and is treated as a plain acknowledgement.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Switch-setting reply. A status of exactly 9 is the only value handled as a
                // failure; every other num value, including nonzero ones, takes the success path
                // below.
                case 0x63://解析开关量设置
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates UI elements, so the call is marshalled to the
                        // dispatcher. CheckBeginInvokeOnUI runs it at once when already on the UI
                        // thread and queues it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the pulse used throughout the method. A pool task sets the flag,
                        // blocks its thread for 1000 ms, then clears it. Two pulses on the same
                        // flag inside one second share it, so the earlier task's reset also ends
                        // the later one early.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Needs at least 20 bytes. Unlike 0xC1, it decodes the whole payload rather than
                // the first 20 bytes, so longer replies keep their extra characters. A shorter
                // payload is ignored entirely, and RestoreStatus is not called for it.
                case 0x00: //获取旧保护板号
                    if(_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // NUL characters and spaces are removed after decoding, so a padded field
                        // such as "AB 12" followed by zeros becomes "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\x0000", "").Replace(" ", "");
                    }
                    break;
                // The pack count is only the first payload byte and is handed to InitPACKS; any
                // further bytes are ignored. An empty payload skips both InitPACKS and
                // RestoreStatus.
                case 0x90://解析PACK总数
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Analog reply. Totals, capacities, cell voltages and temperatures are written
                // into the MonitoringData entry chosen by BmsInstance.SelectPack, not by the
                // frame's address.
                case 0x42://解析模拟量数据
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the frame address and InfoLen. Only
                        // packs[0] is used afterwards, whatever the number of packs decoded.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // Checks that the frame is plausible before anything is stored. The
                            // sum of all cell voltages must lie between 80% and 120% of the
                            // reported pack total. For a total of 52000 the window is 41600 to
                            // 62400: a sum of 52100 passes, while 30000 is rejected.
                            double sum = 0;
                            // CurrentAdr is set before the plausibility check, so a frame that is
                            // then rejected still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages) { sum += item; }
                            if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // On rejection the method returns at once instead of breaking. No
                                // field is updated, RestoreStatus is skipped, and only
                                // TaskManager.errIndex rises.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // SelectPack is 1-based here, hence the minus one. The total is
                            // divided by 1000 and the current by 100, so raw values 52000 and
                            // -1250 become 52.0 and -12.5. A negative raw current stays negative,
                            // and 0x44 later reads its sign.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            // The cell list is rebuilt only when the frame reports at least one
                            // cell, so a frame with zero cells leaves the previous list and its
                            // extremes unchanged.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The rebuild is queued to the UI thread because the list is bound
                                // to the view. The max and min statistics below run at once on the
                                // calling thread, so they can be updated before the queued rebuild
                                // has run.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing cells have their alarm and balance flags saved
                                    // before the list is cleared. Old flags are reused by position
                                    // only when the new cell count is not larger than the old one;
                                    // otherwise every cell restarts as Normal and not balanced.
                                    // For example, 16 old and 16 new cells keep their flags, but
                                    // 17 new cells reset all of them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oBalanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oAlarms.Add(item.Alarm);
                                            oBalanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Reads SingleBatteryVoltages[k] for k below BatteryNum,
                                        // so the decoder must supply at least that many voltages.
                                        // Cells are numbered from 1.
                                        for (int k = 0; k < analog.packs[0].BatteryNum; k++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(k + 1, analog.packs[0].SingleBatteryVoltages[k],
                                                analog.packs[0].BatteryNum <= oAlarms.Count ? oAlarms[k] : PACKData.AlarmEnum.Normal,
                                                analog.packs[0].BatteryNum <= oBalanceds.Count && oBalanceds[k]));
                                        }
                                    }
                                    else
                                    {
                                        // With no earlier entries there are no flags to keep, so
                                        // cells are built from number and voltage alone.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int k = 0; k < analog.packs[0].BatteryNum; k++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(k + 1, analog.packs[0].SingleBatteryVoltages[k]));
                                        }
                                    }
                                });
                                // Max and Min look at the whole voltage array. Array.IndexOf
                                // returns the first match, so the stored index is the first cell
                                // holding the extreme, made 1-based. For voltages [3300, 3350,
                                // 3290] this gives max 3350 at cell 2, min 3290 at cell 3, and a
                                // difference of 60. The cell values are stored unscaled, unlike
                                // the pack total.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are handled like cells: they are rebuilt on the UI
                            // thread only when at least one sensor is reported, and earlier alarms
                            // are carried over.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI((() =>
                                {
                                    // Unlike the cell list, alarms are kept per index. Any new
                                    // position that had an entry before keeps its alarm, and only
                                    // the extra positions start as Normal. With 4 old sensors and
                                    // 6 new ones, the first 4 keep their alarms.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        { oAlarms.Add(item.Alarm); }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int k = 0; k < analog.packs[0].TemperatureNum; k++)
                                        {
                                            // The last two readings are labelled as the MOS sensor
                                            // and then the environment sensor, and all earlier
                                            // ones are numbered from 1. With 6 readings the labels
                                            // are sensor 1 to 4, MOS, ENV. With 2 readings only
                                            // MOS and ENV appear, and with 1 reading only ENV.
                                            if (k < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Each reading has 2730 subtracted and is scaled by
                                                // 0.1, then rounded to one decimal. A raw 2981 gives
                                                // 25.1, and a raw 2700 gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1).ToString(),
                                                    Math.Round(((analog.packs[0].Temperatures[k] - 2730) * 0.1), 1), k < oAlarms.Count() ? oAlarms[k] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (k == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[k] - 2730) * 0.1), 1), k < oAlarms.Count() ? oAlarms[k] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (k == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), 
                                                    Math.Round(((analog.packs[0].Temperatures[k] - 2730) * 0.1), 1), k < oAlarms.Count() ? oAlarms[k] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No earlier entries exist, so the same labels and
                                        // conversion are used without alarm states.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int k = 0; k < analog.packs[0].TemperatureNum; k++)
                                        {
                                            if (k < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (k + 1).ToString(),
                                                    Math.Round(((analog.packs[0].Temperatures[k] - 2730) * 0.1), 1)));
                                            }
                                            else if (k == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[k] - 2730) * 0.1), 1)));
                                            }
                                            else if (k == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round(((analog.packs[0].Temperatures[k] - 2730) * 0.1), 1)));
                                            }
                                        }
                                    }
                                }));
                            }
                            // Points CurrentMonitoringData at the selected pack's entry once the
                            // scalar fields are written. Its collections may still be waiting for
                            // the UI-thread rebuild queued above.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            // Reached when packs[0] is missing. The frame is logged if logging is
                            // on and counted in errIndex, and nothing else is touched.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // Status reply. It maps alarm arrays onto the cell and temperature entries built
                // by 0x42 and splits the status bytes into individual flags. The whole branch is
                // inside a try, so any exception while decoding or indexing is logged and counted
                // instead of being raised.
                case 0x44://解析状态量数据
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two balance bytes are expanded into a flag array by
                                // BalancedStatus2Array. It is indexed in step with the cell alarms
                                // below, so it needs at least as many entries as there are cell
                                // alarms.
                                bool[] balanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when their count equals the current
                                // number of cell entries. Until a 0x42 frame has built a matching
                                // list, these alarms and balance flags are dropped.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }
                                // Same rule for temperatures: alarms are written only when the
                                // counts match exactly.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Single bits decide these flags: bit 7 of ProtectStates2 for
                                // FullyCharge, and bits 0 and 1 of ProtectStates3 for the BT and
                                // WIFI states.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;

                                // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge MOS,
                                // 0x80 heater, 0x20 ACin and 0x01 Limit. For example, 0x26 sets
                                // charge MOS, discharge MOS and ACin, and leaves the rest false.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0X02) == 0X02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0X04) == 0X04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0X80) == 0X80);
                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0X20) == 0X20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0X01) == 0X01;

                                // ControlStates bits: 0x40 system lock and 0x01 beep are read
                                // directly. The LED alarm bit 0x20 and limit bit 0x10 are
                                // inverted, so a set bit reports the feature as disabled. A value
                                // of 0x21 therefore gives LED alarm off and beep on.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0X40) == 0X40);
                                // The charge and discharge current flags come from the sign of the
                                // current stored by the last 0x42 frame, not from this frame. A
                                // current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0X20) == 0X20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0X10) == 0X10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0X01) == 0X01);

                                // The fault, protection and warning texts are stored per pack and
                                // then copied into the Current* properties. GetProtectStr also
                                // receives InstructionsStates and ProtectStates3 besides the two
                                // protect bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // One-shot step. While DefaultStatus is set, the inverted bit 0x08
                                // of ControlStates is copied into the "0x99_0809" system config,
                                // then the flag is cleared. Later status frames leave that setting
                                // alone until something sets DefaultStatus again.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0X08) == 0X08);
                                    DefaultStatus = false;
                                }

                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // packs[0] missing: the frame is logged if logging is on and
                                // counted. RestoreStatus is not called.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true) LogHelper.WriteLog($"解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;

                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception in the branch, such as too few balance flags, ends
                            // here. The exception text is logged only when logging is enabled, and
                            // errIndex is always incremented.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) LogHelper.WriteLog($"解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Decodes exactly the first 20 bytes, ignoring anything after them, and stores the
                // trimmed text as SoftWareVersion. Payloads shorter than 20 bytes are ignored.
                case 0xC1://解析旧保护板号
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string protocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\x0000", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = protocol;
                    }
                    break;
                // The last 10 bytes are the hardware version and everything before them is the
                // software version. A 30-byte reply splits into bytes 0–19 and 20–29. A reply of
                // exactly 10 bytes gives an empty software string.
                case 0xC6: //解析软/硬件版本号
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 10)
                    {
                        GlobalMaster.RestoreStatus();
                        int subStrLen = _rpack.Bytes.Length - 10;
                        string pace = Encoding.ASCII.GetString(_rpack.Bytes, 0, subStrLen).Replace("\x0000", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = pace;
                        string hardware = Encoding.ASCII.GetString(_rpack.Bytes, subStrLen, 10).Replace("\x0000", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardware;
                    }
                    break;
                // Reads up to half of InfoLen bytes, capped at the payload length. The first 20
                // characters form the BMS text and any beyond them the pack text. With InfoLen 80
                // and 40 bytes, bytes 0–19 go to BMSInfo and 20–39 to PACKInfo.
                case 0xC2: //解析BMS软件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Math.Min keeps the loop inside the payload when InfoLen claims more data
                        // than was received.
                        int substrlen = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        bool hasPack = false;
                        // The pack part is whatever remains after 20 bytes, clamped at zero so a
                        // short reply does not produce a negative array size.
                        int packLen = Math.Max(substrlen - 20, 0);
                        byte[] packByte = new byte[packLen];
                        string bms = string.Empty;
                        string pack = string.Empty;
                        for (int i = 0; i < substrlen; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding yields one character per byte, so character i of
                                // the decoded text corresponds to byte i. The whole payload is
                                // decoded again on every iteration, and only one character is kept
                                // each time.
                                string value = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bms += value;

                            }
                            else
                            {
                                // hasPack becomes true only when the reply reaches past 20 bytes.
                                // A shorter reply updates BMSInfo but leaves the previous PACKInfo
                                // in place.
                                hasPack = true;

                                if (i - 20 < packLen)
                                {
                                    string value = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack += value;
                                }
                            }
                        }
                        bms = bms.Replace("\x0000", "").Replace(" ", "");
                        if (hasPack == true)
                        {
                            pack = pack.Replace("\x0000", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pack;
                        }
                        BmsInstance.BMSInfo = bms;
                    }
                    break;
                // Stored-record reply, one history record per frame. An empty or null payload, or
                // any exception while parsing, clears IsReadBoardRecords, which marks the end of
                // the record read.
                case 0xA1: //解析BMS记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Layout: six date-time bytes, a cell count with 16-bit cell values, a
                            // temperature count with 16-bit readings, current, total voltage,
                            // remaining and full capacity, then status bytes, some of which are
                            // optional.
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int i = 0;

                            string dt = string.Empty;
                            // The year byte is added to 2000 as an integer before string
                            // concatenation. The other fields are not zero-padded, so a month byte
                            // of 3 appears as "3", unlike the 0xB1 time.
                            dt += bytes[i++] + 2000;
                            dt += "-";
                            dt += bytes[i++].ToString();
                            dt += "-";
                            dt += bytes[i++].ToString();
                            dt += " ";
                            dt += bytes[i++].ToString();
                            dt += ":";
                            dt += bytes[i++].ToString();
                            dt += ":";
                            dt += bytes[i++].ToString();
                            data.DataTime = dt;
                            // Records are numbered from 1 using the count of BoardData at parse
                            // time. The Add happens later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            {
                                //单体电压
                                int checkNum = bytes[i++];
                                for (int j = 0; j < checkNum; j++)
                                {
                                    // C# evaluates operands left to right, so the first byte read
                                    // is the high byte. The pair 0x0C 0xE4 gives 3300. Cell values
                                    // are stored unscaled.
                                    data.SingleBMSVoltages.Add(((bytes[i++] << 8) + bytes[i++]));
                                }
                            }
                            {
                                //温感
                                int checkNum = bytes[i++];
                                for (int j = 0; j < checkNum; j++)
                                {
                                    // Same temperature conversion as the live data: (raw - 2730) /
                                    // 10. A raw 2980 gives 25.0.
                                    double tempVal = (((bytes[i++] << 8) + bytes[i++]) - 2730) / 10.0;
                                    data.Temperatures.Add(tempVal);
                                }
                            }
                            // The cast to Int16 makes current signed before the division by 100,
                            // so 0xFF38 becomes -200 and then -2.00. Total voltage is divided by
                            // 1000, and both capacities are multiplied by 10.
                            data.Current = (Int16)((bytes[i++] << 8) + bytes[i++]) / 100.0;
                            data.TotalVoltage = ((bytes[i++] << 8) + bytes[i++]) / 1000.0;
                            data.RemainingCapacity = ((bytes[i++] << 8) + bytes[i++]) * 10;
                            data.FullCapacity = ((bytes[i++] << 8) + bytes[i++]) * 10;
                            // SOC is remaining over full, times 100, rounded to a whole number and
                            // clamped to the range 0–100.
                            double percent = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                            if (percent > 100) percent = 100;
                            if (percent < 0) percent = 0;
                            data.SOC = percent;
                            // These five bytes are always present in the layout. Their local names
                            // are kept as they are, but they serve as status inputs: bms with end
                            // and fan feed the fault text, adr with andVal and cmd feed the
                            // protect text, and can with chk feed the alarm text.
                            byte adr = bytes[i++];
                            byte andVal = bytes[i++];
                            byte bms = bytes[i++];
                            byte can = bytes[i++];
                            byte chk = bytes[i++];
                            byte cmd = 0x00;
                            // From here on each byte is optional: it is read only if the payload
                            // still has one, and is 0x00 otherwise. Count() on the array gives its
                            // length.
                            if (bytes.Count() >= i + 1)
                            {
                                cmd = bytes[i++];
                            }
                            // Two bytes between cmd and end are skipped without being read,
                            // whether or not they are present.
                            i++;
                            i++;
                            byte end = 0x00;
                            if (bytes.Count() >= i + 1)
                            {
                                end = bytes[i++];
                            }
                            byte fan = 0x00;
                            if (bytes.Count() >= i + 1)
                            {
                                fan = bytes[i++];
                            }
                            byte FIR = 0x00;
                            if (bytes.Count() >= i + 1)
                            {
                                FIR = bytes[i++];
                            }
                            byte recordState = 0x00;
                            if (bytes.Count() >= i + 1)
                            {
                                recordState = bytes[i++];
                            }
                            // Max and Min throw on an empty sequence. A record that reports zero
                            // cells therefore lands in the catch below, which ends the record
                            // read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(bms, end, fan);
                            data.ProtectMsg = GetProtectStr(adr, andVal, cmd);
                            data.WarnningMsg = GetAlarmStr(can, chk);
                            data.RecordReason = GetStatusStr(FIR, recordState);
                            // Asks the view to build its record-table columns from the cell and
                            // temperature counts of this record. The flag checked here is not
                            // changed in this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added and the list scrolled on the UI thread. The
                            // "ScrollLast1" token selects which Messenger receivers react.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Board time reply. It reads six bytes directly (year offset from 2000, then
                // month, day, hour, minute, second), each zero-padded to two digits, and then
                // pulses ShowSuccess.
                case 0xB1: //解析时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        string btime = string.Empty;
                        btime += bytes[0] + 2000;
                        btime += "-";
                        btime += bytes[1].ToString("D2");
                        btime += "-";
                        btime += bytes[2].ToString("D2");
                        btime += " ";
                        btime += bytes[3].ToString("D2");
                        btime += ":";
                        btime += bytes[4].ToString("D2");
                        btime += ":";
                        btime += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = btime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement for the first step of the parameter sequence. A nonzero
                // status shows an error pulse and clears ShowExecuting. Either way, the progress
                // text advances so the sequence can continue.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Same status rule in every even-coded step below: a nonzero num raises
                        // the error, but the progress text is still set afterwards.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read reply for step 1. It holds an enable byte, then warning, protect and
                // recovery values as big-endian 16-bit words scaled by 1/1000 with three decimals,
                // then a delay byte. It needs at least 8 bytes, and the payload is parsed even
                // when num reports an error.
                case 0xD1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        // The raw word is divided by 1000 and formatted with three decimals. For
                        // example, bytes 0x0E 0x10 give 3600, shown as "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)warnningVal / 1000, 3)).ToString("F3"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)setVal / 1000, 3)).ToString("F3"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)recoverVal / 1000, 3)).ToString("F3"));
                        byte delay = data[index++];
                        // The delay byte is multiplied by 100, so 10 becomes "1000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2.
                case 0xD2:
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
                // Read reply for step 2. It has the same layout as step 1 and fills FormCfg1[1].
                case 0xD3:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)warnningVal / 1000, 3)).ToString("F3"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)setVal / 1000, 3)).ToString("F3"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)recoverVal / 1000, 3)).ToString("F3"));
                        byte delay = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 4. The step numbers follow the sequence, not
                // the order of the command codes.
                case 0xD4:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // Read reply labelled step 4. Same layout as step 1, filling FormCfg1[2].
                case 0xD5:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)warnningVal / 1000, 3)).ToString("F3"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)setVal / 1000, 3)).ToString("F3"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)recoverVal / 1000, 3)).ToString("F3"));
                        byte delay = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 3.
                case 0xD6:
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
                // Read reply labelled step 3. Same layout as step 1, filling FormCfg1[3].
                case 0xD7:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)warnningVal / 1000, 3)).ToString("F3"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)setVal / 1000, 3)).ToString("F3"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)recoverVal / 1000, 3)).ToString("F3"));
                        byte delay = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8:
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
                // Read reply for step 5 into BmsCfgs[0]. It holds an enable byte, then two 16-bit
                // values passed through unscaled, then a delay byte multiplied by 100.
                case 0xD9:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 val = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);
                        UInt16 val1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val1);
                        byte val2 = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val2 * 100);
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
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
                // Read reply for step 6 into BmsCfgs[2]. The two words are read as signed 16-bit
                // values and stored as magnitudes, so 0xFF38 becomes -200 and then 200. The delay
                // byte is multiplied by 100.
                case 0xDB:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] == 0 ? false : true;

                        Int16 val = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(val));
                        Int16 val1 = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(val1));
                        byte val2 = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val2 * 100);
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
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
                // Read reply for step 7. It has no enable byte and fills slots 3 and 4 of both
                // BmsCfgs[2] and BmsCfgs[0]. Each pair is a signed word stored as its magnitude
                // followed by a byte multiplied by 50, so 4 becomes 200.
                case 0xE3:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        Int16 val = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(val));
                        byte val1 = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val1 * 50);
                        Int16 val2 = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(val2));
                        byte val3 = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(val3 * 50);
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC:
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
                // Read reply for step 9. One enable byte is followed by two groups of warning,
                // protect and recovery words, filling FormCfg2[0] and then FormCfg2[2]. The second
                // group shares the first group's enable state, and the reply needs at least 13
                // bytes.
                case 0xDD:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        // Temperature values are divided by 10, rounded to two decimals, then have
                        // 273 subtracted and are shown with two decimals. A raw 3231 gives 323.1 -
                        // 273, shown as "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(warnningVal / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(setVal / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recoverVal / 10.0, 2) - 273)).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 warnningVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(warnningVal1 / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 setVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(setVal1 / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 recoverVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(recoverVal1 / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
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
                // Read reply for step 10. It has the same two-group layout as step 9, filling
                // FormCfg2[1] and then FormCfg2[3].
                case 0xDF:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(warnningVal / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(setVal / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recoverVal / 10.0, 2) - 273)).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 warnningVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(warnningVal1 / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 setVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(setVal1 / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 recoverVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(recoverVal1 / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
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
                // Read reply for step 11. It reads a single byte, multiplies it by 25 and stores
                // it in BmsCfgs[2].Configs[5], so 8 becomes 200. Because only one byte is read,
                // the index is not advanced.
                case 0xE5:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        byte val = data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(val * 25);
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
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
                // Read reply for step 8 into BmsCfgs[1]. The first word is divided by 1000 as a
                // double, the second is raw, and the final byte is stored raw without the
                // multiplier used in other steps.
                case 0xAF:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 val = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(val / 1000.0);
                        UInt16 val1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(val1);
                        byte val2 = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(val2);
                    }
                    break;
                // Write acknowledgement for step 13.
                case 0xA8:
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
                // Read reply for step 13. It fills slots 2 and 3 of BmsCfgs[3], while step 12
                // fills slots 0 and 1. The first word is divided by 1000 and the second is raw.
                case 0xA0:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 val = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(val / 1000.0);
                        UInt16 val1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(val1);
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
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
                // Read reply for step 12, with the same two-word layout as step 13, filling
                // BmsCfgs[3] slots 0 and 1.
                case 0xB6:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        UInt16 val = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(val / 1000.0);
                        UInt16 val1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(val1);
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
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
                // Read reply for step 14. A single enable byte and one threshold group fill
                // FormCfg2[4], using the same temperature conversion as step 9.
                case 0xE1:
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnningVal / 10.0, 2) - 273).ToString("F2"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(setVal / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recoverVal / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. It clears ShowExecuting and empties ReadStatu
                // whatever the status, which ends the progress display for the write sequence.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // Final read reply. As in 0xE6, ShowExecuting and the progress text are cleared
                // before the payload is parsed. The first group fills FormCfg2[6] and the second
                // FormCfg2[5], which takes its enable state from [6].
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[index++] == 0 ? false : true;
                        UInt16 warnningVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(warnningVal / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 setVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(setVal / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 recoverVal = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recoverVal / 10.0, 2) - 273)).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 warnningVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(warnningVal1 / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 setVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(setVal1 / 10.0, 2) - 273)).ToString("F2"));
                        UInt16 recoverVal1 = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(recoverVal1 / 10.0, 2) - 273)).ToString("F2"));
                    }
                    break;
                // System settings read. It takes three big-endian words, each multiplied by 10,
                // into SystemCfgs[5] slots 0 to 2, so a raw 50 is stored as 500. Unlike the
                // parameter steps, these values are assigned to a SetValue property rather than
                // passed to a method.
                case 0xA6: // 读取系统设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int tempIndex = 0;
                        UInt16 defaultSOC = (UInt16)((bytes[tempIndex++] << 8) + bytes[tempIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = defaultSOC * 10;
                        UInt16 chanWinReject = (UInt16)((bytes[tempIndex++] << 8) + bytes[tempIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = chanWinReject * 10;
                        UInt16 disChanWinReject = (UInt16)((bytes[tempIndex++] << 8) + bytes[tempIndex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = disChanWinReject * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Reads one unscaled big-endian word into SystemCfgs[3].Configs[0], then pulses
                // success.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int tempIndex = 0;
                        //单体均衡开启阈值
                        UInt16 singleEqual = (UInt16)((bytes[tempIndex++] << 8) + bytes[tempIndex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = singleEqual;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A valid reply is exactly three bytes: CAN protocol, RS485 protocol and mode. Any
                // other length sets all three to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int tempIndex = 0;
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[tempIndex++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[tempIndex++];
                            BmsInstance.ProtocolSetting.Mode = bytes[tempIndex++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol list. It holds a CAN count followed by that many serial bytes, then an
                // RS485 count followed by its serials. Payload [2,5,7,1,9] gives CAN serials 5 and
                // 7 and RS485 serial 9. New items are appended; the lists are not cleared first.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // ReadByteAt returns 0 past the end, so a missing count reads as zero
                        // entries instead of throwing.
                        byte can_num = ReadByteAt(bytes, index++);
                        BmsInstance.CANProtocolNumber = can_num;
                        // The loop also stops at the end of the payload, so the stored count can
                        // be higher than the number of items actually added.
                        for (int i = 0; i < can_num && index < bytes.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                        byte rs485_num = ReadByteAt(bytes, index++);
                        BmsInstance.RS485ProtocolNumber = rs485_num;
                        for (int i = 0; i < rs485_num && index < bytes.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                // Protocol names. The first payload byte must equal PACKCOMMAND[2] and is then
                // used as the entry count. PACKCOMMAND[1] equal to 1 selects the RS485 list,
                // anything else the CAN list. Each entry is a serial byte followed by a
                // NUL-terminated name.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        byte pptcType = ReadByteAt(bytes, index++);
                        // PACKCOMMAND[0] equal to 0 means the names are single-byte ASCII; any
                        // other value takes the byte-collecting path below.
                        bool isASCII = _rpack.PACKCOMMAND[0] == 0;
                        if (pptcType == _rpack.PACKCOMMAND[2])
                        {
                            var items = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < pptcType && index < bytes.Length; i++)
                            {
                                byte pptcNumber = bytes[index++];
                                string name = string.Empty;
                                if (isASCII)
                                {
                                    while (index < bytes.Length)
                                    {
                                        string v = Encoding.ASCII.GetString(bytes, index++, 1);
                                        // A NUL byte ends the name. If the payload ends first, the
                                        // name is whatever was collected up to that point.
                                        if (v == "\x0000") { break; }
                                        name += v;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        byte v = bytes[index++];
                                        if (v == 0x00) { break; }
                                        nameBytes.Add(v);
                                    }
                                    // The hex text starts with "E" only when the first name byte
                                    // is between 0xE0 and 0xEF, the lead-byte range of three-byte
                                    // UTF-8 sequences. Those names are decoded as UTF-8 and all
                                    // others as GB2312, including an empty name.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }

                                }

                                // Names are matched to existing list items by serial. A serial not
                                // loaded by 0x60 is skipped, and only the first match is renamed.
                                var item = items.FirstOrDefault(n => n.ProtocolSerial == pptcNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                // Current protocol selection. It accepts exactly two bytes, a CAN serial then an
                // RS485 serial, and turns each into its position in the lists built by 0x60. If
                // CAN serials are [5,7], a reply of 7 sets CanProtocol to 1. Mode is set to -2 on
                // both paths.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length == 2)
                        {
                            byte canprotocol = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                // If no item has the serial, the earlier CanProtocol value stays
                                // as it was; RS485 below follows the same rule.
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canprotocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485protocol = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485protocol)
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
                // Pass-through replies reset the communication counter of the pack selected in
                // SerialConnectViewModel and set Analysed. They do not call RestoreStatus. Inside,
                // payload byte 0 equal to 1 carries data, 0 means unsupported, and any other value
                // is an error.
                case 0x64: //电池组直通
                    if (_rpack.Bytes != null)
                    {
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
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            // The else-if branches read byte 0 again directly because index has
                            // already moved past it.
                            if (ReadByteAt(bytes, index++) == 1)
                            {
                                byte runstate = ReadByteAt(bytes, index++);
                                // Run states 0 to 4 map to localized texts. Any other value shows
                                // the literal "Unknown".
                                switch (runstate)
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
                                // Six bytes at a fixed position are shown as uppercase hex with
                                // the dashes removed. Bytes 01 A2 00 0F 10 FF give "01A2000F10FF".
                                // Missing bytes read as 00.
                                byte[] factoryNumByte = new byte[6];
                                for (int k = 0; k < factoryNumByte.Length; k++)
                                {
                                    factoryNumByte[k] = ReadByteAt(bytes, index + k);
                                }
                                string factoryNum = BitConverter.ToString(factoryNumByte).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = factoryNum;
                                index += 6;
                                //SN
                                byte snLength = ReadByteAt(bytes, index++);
                                string sn = ReadAsciiAt(_rpack.Bytes, index, snLength).Replace("\x0000", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = sn;
                                index += snLength;
                                // 厂家代码
                                byte factoryCodelength = ReadByteAt(bytes, index++);
                                string factoryCode = ReadAsciiAt(_rpack.Bytes, index, factoryCodelength).Replace("\x0000", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = factoryCode;
                                index += factoryCodelength;
                                byte amt = ReadByteAt(bytes, index++);
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = amt.ToString();
                                byte dateLength = ReadByteAt(bytes, index++);
                                string date = ReadAsciiAt(_rpack.Bytes, index, dateLength).Replace("\x0000", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = date;
                                index += dateLength;
                                byte timeLength = ReadByteAt(bytes, index++);
                                string times = ReadAsciiAt(_rpack.Bytes, index, timeLength).Replace("\x0000", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = times;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (ReadByteAt(bytes, 0) == 0)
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
                // Reply holding the accounting mode text. Byte 0 is the result, byte 1 is the text
                // length, and the ASCII text follows; the text is stored in
                // SystemCfgs[9].Configs[0].
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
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
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            if (ReadByteAt(bytes, index++) == 1)
                            {
                                byte accountingmode = ReadByteAt(bytes, index++);
                                string account = ReadAsciiAt(_rpack.Bytes, index, accountingmode).Replace("\x0000", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = account;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (ReadByteAt(bytes, 0) == 0)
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
                // Unlike the branches above, this one indexes the payload directly. It needs at
                // least 6 bytes, or 9 for the sub-commands that read a value. Byte 5 is the result
                // (0 ok, 1 unsupported), bytes 3 and 4 form the sub-command, and byte 8 is the
                // value.
                case 0x67: //电池组蓝牙
                    if (_rpack.Bytes != null)
                    {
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
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            if (bytes[5] == 0)
                            {
                                switch ((bytes[3] << 8) + bytes[4])
                                {
                                    // This sub-command only acknowledges, so success is shown with
                                    // nothing stored.
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // A positive byte is stored as text, so 65 becomes "65
                                        // dbm*(-1)". A value of 0 stores a localized name error
                                        // and shows the error pulse.
                                        if (bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
                                        break;
                                    case 0x0F05:
                                        // Same rule as the previous sub-command, but stored in
                                        // SystemCfgs[11] and using the SSID error text.
                                        if (bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
                                        break;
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
                            else if (bytes[5] == 1)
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
                // Pass-through of parameters read or written on another module. Bytes 2 and 3 give
                // the parameter code, byte 4 the result, and bytes 5 and 6 a big-endian data
                // length; data starts at byte 7. Every handled reply ends with a success or
                // failure notice and clears ShowExecuting.
                case 0x68: //DM参数读取设置透传
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            // Besides the counters shared with the other pass-through branches,
                            // this one marks IsPassThrough and resets the timeout count of the
                            // selected pack.
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] bytes = _rpack.Bytes;
                            byte resulte = ReadByteAt(bytes, 4);
                            string info = "";
                            var Length = ReadByteAt(bytes, 5) << 8 | ReadByteAt(bytes, 6);
                            switch (ReadByteAt(bytes, 2) << 8 | ReadByteAt(bytes, 3))
                            {
                                case 0x0500:
                                    // Status flags are read directly from bytes 7 to 18, skipping
                                    // byte 13, so this code needs at least 19 bytes. Byte 8 is
                                    // shown as a number and the other bytes as localized texts.
                                    BmsInstance.DMParameter.GpsSignal = bytes[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");//GPS信号有效性
                                    BmsInstance.DMParameter.Signal = bytes[8].ToString();//信号强度
                                    BmsInstance.DMParameter.SimCard = bytes[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");//SIM卡是否有效
                                    BmsInstance.DMParameter.NetworkReg = bytes[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");//网络注册是否完成
                                    BmsInstance.DMParameter.Tcp = bytes[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");//TCP成功与否
                                    BmsInstance.DMParameter.ServerTimeOut = bytes[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");//是否和服务器超时
                                    BmsInstance.DMParameter.NetWork = bytes[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");//网络是否连接
                                    BmsInstance.DMParameter.ModuleStatus = bytes[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = bytes[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = bytes[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = bytes[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // The address is a fixed 40-byte field followed by a 6-byte
                                    // port field. ReadAsciiAt shortens a field that runs past the
                                    // payload and returns empty if it starts beyond it; the NUL
                                    // padding is not removed here.
                                    string IPAdress = ReadAsciiAt(bytes, 7, 40) ?? "";//IP地址 
                                    string IPPort = ReadAsciiAt(bytes, 47, 6) ?? "";//IP端口
                                    BmsInstance.DMParameter.ReadIp = IPAdress + ":" + IPPort;
                                    break;
                                case 0x0503:
                                    // Two bytes combined big-endian, so 0x01 0x2C gives 300.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = bytes[7] << 8 | bytes[8];//功能板卫星颗数上传值设置
                                    break;
                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = bytes[7] << 8 | bytes[8];//读取里程
                                    break;
                                case 0x0506:
                                    // Variable-length texts use the length from bytes 5 and 6,
                                    // trimmed to the available data.
                                    BmsInstance.DMParameter.ReadICCID = ReadAsciiAt(bytes, 7, Length) ?? "";//ICCID
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = ReadAsciiAt(bytes, 7, Length) ?? "";//GPS服务
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = ReadAsciiAt(bytes, 7, Length) ?? "";//初始化配置信息
                                    break;
                                case 0x050B:
                                    BmsInstance.DMParameter.ReadLoggingTime = bytes[7];//心跳间隔上传值读取
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = ReadAsciiAt(bytes, 7, Length) ?? "";//命令数据
                                    break;
                                case 0x050F:
                                    string IPAdress2 = ReadAsciiAt(bytes, 7, 40) ?? "";//IP地址 
                                    string IPPort2 = ReadAsciiAt(bytes, 47, 6) ?? "";//IP端口
                                    BmsInstance.DMParameter.ReadOtherIp = IPAdress2 + ":" + IPPort2;
                                    break;
                                case 0x0511:
                                    // Two 32-bit big-endian values. Bytes 00 00 01 2C give 300.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (bytes[7] << 24) + (bytes[8] << 16) + (bytes[9] << 8) + bytes[10];//整体数据上传频率
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (bytes[11] << 24) + (bytes[12] << 16) + (bytes[13] << 8) + bytes[14];//单体数据上传频率
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = ReadAsciiAt(bytes, 7, Length) ?? "";//物联网卡接入点表设备
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = ReadAsciiAt(bytes, 7, Length) ?? "";//蓝牙命令数据
                                    break;
                                case 0x0581:
                                    // This code is the only one that maps the result byte to
                                    // detail text. Codes outside 0 to 5 leave the text empty, so
                                    // the failure notice then shows only the generic message.
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadAsciiAt(bytes, 7, Length) ?? "";//升级蓝牙固件
                                    {
                                        switch (resulte)
                                        {
                                            case 0:
                                                info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                                break;
                                            case 1:
                                                info = "CHKSUM ERROR";
                                                break;
                                            case 2:
                                                info = "WRITE FLASH ERROR";
                                                break;
                                            case 3:
                                                info = "FLASH ADDRESS ERROR";
                                                break;
                                            case 4:
                                                info = "UPDATA ERROR";
                                                break;
                                            case 5:
                                                info = "OTHER ERROR";
                                                break;
                                        }
                                    }
                                    break;
                                // These codes have no data to store. They fall through so only the
                                // result notice below is shown.
                                case 0x0501://LED开关
                                case 0x0504://电池簇无线模块开关
                                case 0x0508://功能板卫星颗数标志   使能 0 无效 1有效
                                case 0x050A://功能板GPS服务使能
                                case 0x050D://心跳间隔上传开关
                                case 0x050E://命令数据开关
                                case 0x0510://IP上传类型
                                case 0x0512://整体数据和单体数据的上传时间使用的频率的实体数据
                                case 0x0514://物联网卡接入点表使能开关
                                    break;
                            }
                            // The notice depends only on the result byte, whether or not the code
                            // was recognized.
                            if (resulte == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Error);
                                });
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {

                        // The exception is rethrown unchanged. In that case the notice is not
                        // shown and ShowExecuting stays set.
                        throw;
                    }

                    break;
                // MCU information. Byte 0 equal to 0 means external clock, anything else internal.
                // Byte 1 equal to 0 means normal. Bytes 2 and 3 form a big-endian word shown as a
                // decimal string.
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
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
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.MCUFreqClockType = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 time = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.InternalMCUOperatingTime = time.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Unlike the other cases, this one acts only when num is nonzero. The first byte
                // must be 0xE5. With more than 25 bytes, the first 25 are compared with the fixed
                // table below to choose success or error. A reply starting with 0xE5 but 25 bytes
                // or fewer shows nothing.
                case 0xFF: //电池簇其他选项透传
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes[index++] == 0xE5)
                        {

                            if (bytes.Length > 25)
                            {
                                // The table's first byte is also 0xE5, so the comparison includes
                                // the byte already checked above.
                                byte[] data = new byte[]{229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                if (bytes.Take(25).SequenceEqual(data))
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
                    break;

                // Any other command acts as a plain acknowledgement: a zero status pulses success
                // for one second, and a nonzero status pulses an error for two seconds. Both paths
                // call RestoreStatus.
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

        /// <summary>
        /// Returns 0 for any index outside the array, so with 3 bytes ReadByteAt at index 5 gives
        /// 0. Callers cannot tell a real zero byte from a missing one.
        /// </summary>
        private static byte ReadByteAt(byte[] bytes, int index)
        {
            return index >= 0 && index < bytes.Length ? bytes[index] : (byte)0;
        }

        /// <summary>
        /// Returns an empty string when the start is outside the array or the length is not
        /// positive, and otherwise decodes only the bytes that remain. With 10 bytes, start 7 and
        /// length 40, three bytes are decoded. Standard ASCII decoding turns bytes above 0x7F into
        /// '?'.
        /// </summary>
        private static string ReadAsciiAt(byte[] bytes, int index, int length)
        {
            if (index < 0 || index >= bytes.Length || length <= 0)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(bytes, index, Math.Min(length, bytes.Length - index));
        }

    }
}
