/*
 * Turns each serial reply from the battery management board into updates on the shared BmsInstance
 * model, choosing a branch in AnalyseData by the reply's command byte. Most branches call
 * GlobalMaster.RestoreStatus, then read _rpack.Bytes as big-endian 16-bit fields and single bytes,
 * scale them, and store them in monitoring data, parameter tables or system configuration entries.
 * Collections bound to the UI are rebuilt through DispatcherHelper, while short background tasks
 * raise ShowSuccess, ShowErr or ShowUnSup for one or two seconds. Parameter read and write replies
 * also set ReadStatu to a step out of 15, and SkipLengthPrefixedField checks variable-length
 * layouts before they are parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Interface;
using LorlaTec.Service;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.ViewModel.Monitoring;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232协议通讯协议类
    /// </summary>
	public partial class TALREBEX_232_PND_V14 : RS232Protocal
    {
        /// <summary>
        /// Runs the base initialisation first and then turns on the static-balance indicator, so
        /// ShowStaticBalance is true when this method returns whatever the base call set.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowStaticBalance = true;
        }

        /// <summary>
        /// 绑定数据解析方法
        /// </summary>
        /// <param name="_rpack">接收报文格式数据实例化</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The reply's command byte picks the branch. Each branch reads _rpack.Bytes from
            // offset 0 and writes its results onto the shared BmsInstance.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // Reply to command 0x63. A status num of 9 takes the warning-notice path and
                // returns. Any other num counts as success and raises ShowSuccess for one second.
                case 99://0x63
                    if (_rpack.num == 9)//设备忙
                    {
                        // RestoreStatus runs on this early-return path as well as on the normal
                        // path below, and the return skips the success flash.
                        GlobalMaster.RestoreStatus();
                        // The notice is posted through DispatcherHelper so it runs on the UI
                        // thread, whichever thread delivered the reply. Its texts come from
                        // resource keys.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // The flag pulse runs on a pool task so that Thread.Sleep doesn't block the
                    // reply handler. ShowSuccess stays true for about 1000 ms and is then reset.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // A payload of at least 20 bytes is decoded whole as ASCII into OldProtocol, with
                // every NUL and space removed. A shorter or null payload leaves OldProtocol and
                // the status untouched.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string protocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = protocol;
                    }
                    break;
                // Pack-count reply. The first payload byte goes to InitPACKS, and the TaskManager
                // counters for the pack selected in SerialConnectViewModel are cleared. An empty
                // or null payload changes nothing.
                case 0x90:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // communication and TimeOutTimes are indexed by
                        // SerialConnectViewModel.SelectPack as it stands, not minus one as
                        // MonitoringData is below. Both are reset to zero, and Analysed is set to
                        // true for TaskManager.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;

                // Analog data reply. It is decoded through PACKAnalog into packs[0], checked for
                // plausibility, then copied into the MonitoringData entry of the selected pack.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog receives the payload, the reply address and InfoLen. Only
                        // packs[0] is used here.
                        var analogView = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analogView != null && analogView.packs[0] != null)
                        {
                            double sumVoltage = 0;

                            // CurrentAdr is updated before the voltage check, so it changes even
                            // when the frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Cell values are summed in their raw units, and the sum is compared
                            // with PackAllVoltage before any scaling is applied.
                            foreach (var cellVoltage in analogView.packs[0].SingleBatteryVoltages)
                            {
                                sumVoltage += cellVoltage;
                            }
                            // A frame is dropped when the cell sum falls outside 80% to 120% of
                            // the reported pack voltage. With PackAllVoltage 52000 the sum must
                            // lie between 41600 and 62400. A sum of 40000 is logged when logging
                            // is on, counted in errIndex, and leaves every monitoring value
                            // unchanged.
                            if (sumVoltage < analogView.packs[0].PackAllVoltage * 0.8 || sumVoltage > analogView.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames for TaskManager. The return
                                // also skips the RestoreStatus call at the end of this branch.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // SelectPack is one-based here, so pack 1 maps to MonitoringData[0].
                            // The raw total voltage is divided by 1000, so 52000 becomes 52.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogView.packs[0].PackAllVoltage / 1000.0;
                            // Current is divided by 100, so a raw -1520 becomes -15.2. Its sign
                            // later drives NomalChargeCurrent and NomalDisChargeCurrent in the
                            // 0x44 branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogView.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogView.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogView.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogView.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogView.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogView.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same /1000 and /100
                            // scaling as the pack values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogView.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogView.packs[0].IndependentCurrent / 100.0;
                            // The aggregate capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analogView.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analogView.packs[0].AllRemainingCapacity;

                            // The cell list and cell statistics are touched only when the frame
                            // reports at least one cell. With zero cells, the old list and the old
                            // max and min values remain.
                            if (analogView.packs[0].BatteryNum > 0)
                            {

                                // The rebuild of SingleBatteries is queued to the UI thread. The
                                // lambda reads analogView when it runs, so the rebuild may finish
                                // after the statistics lines below have already executed.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's Alarm and IsBalanced
                                    // are saved first. The new entries then keep the last values
                                    // from the 0x44 reply instead of starting blank.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        List<AlarmEnum> array = new List<AlarmEnum>();
                                        ObservableCollection<bool> array1 = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            array.Add(item.Alarm);
                                            array1.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogView.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused by index only when the old
                                            // list held at least BatteryNum entries. If the cell
                                            // count grew, for example from 16 to 20, every new
                                            // entry starts with the default alarm and false
                                            // balance instead.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogView.packs[0].SingleBatteryVoltages[i], analogView.packs[0].BatteryNum <= array.Count ? array[i] : default, analogView.packs[0].BatteryNum <= array1.Count ? array1[i] : default, false));
                                        }
                                    }
                                    else
                                    {
                                        // This is the first frame for this pack, so entries are
                                        // built from voltages alone, with the constructor's own
                                        // defaults for alarm and balance.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogView.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogView.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // The statistics are computed on the calling thread from the raw
                                // voltage array, not from the rebuilt list, and they stay in raw
                                // units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogView.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogView.packs[0].SingleBatteryVoltages.Min();
                                // Positions are one-based, and Array.IndexOf finds the first
                                // match. With voltages {3300, 3350, 3350} the max index is 2, not
                                // 3.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogView.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogView.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // This is the spread between the extremes in raw units, so {3300,
                                // 3350} gives 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // The temperature list is rebuilt in the same way, and its count
                            // includes two extra slots at the end.
                            if (analogView.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {

                                        ObservableCollection<AlarmEnum> array = new ObservableCollection<AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            array.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // Of TemperatureNum entries, all but the last two are
                                        // numbered probes. The second-to-last gets the MOS header
                                        // and the last gets the environment header. With
                                        // TemperatureNum 6 this gives four numbered probes, then
                                        // MOS, then environment. With TemperatureNum 1 only the
                                        // environment entry is added, because index 0 equals
                                        // TemperatureNum - 1.
                                        for (int i = 0; i < analogView.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogView.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings are offset by 2730 and scaled by 0.1,
                                                // then rounded to one decimal, so (2980 - 2730) *
                                                // 0.1 gives 25.0. The previous alarm is kept when
                                                // that index existed before.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                     Math.Round((analogView.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                     i < array.Count() ? array[i] : default));
                                            }
                                            else if (i == analogView.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                         Math.Round((analogView.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                         i < array.Count() ? array[i] : default));
                                            }
                                            else if (i == analogView.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                         Math.Round((analogView.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                         i < array.Count() ? array[i] : default));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a previous list, temperatures are created with
                                        // the constructor's default alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogView.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogView.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                      Math.Round((analogView.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogView.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                         Math.Round((analogView.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogView.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                         Math.Round((analogView.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData points at the updated entry only after every
                            // field above is set, though the UI-thread list rebuilds may still be
                            // pending.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is called only for an accepted frame. Rejected frames
                            // either return early or reach the else branch without it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // When packs[0] is null, the frame is logged if SysConfig.Log is on
                            // and counted in errIndex. No monitoring value changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;

                // Alarm and status reply: per-cell and per-probe alarms, balance flags, and
                // protection, instruction and control bits. Any exception while decoding or
                // applying is logged and counted in errIndex, like a malformed frame.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // PACKAlarms gets the same arguments as PACKAnalog, and a null
                            // packs[0] is handled as a parse failure.
                            var alarmsView = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarmsView == null || alarmsView.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                            // VAlarm takes the whole-pack voltage alarm value unchanged.
                            BmsInstance.VAlarm = alarmsView.packs[0].PACKAllVoltage;
                            // BalancedStatus2Array turns the two equalisation status bytes into
                            // the per-cell array, which is indexed below with the same index as
                            // the cell alarms.
                            var array = BalancedStatus2Array(new byte[] { alarmsView.packs[0].EqualisationStates1, alarmsView.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balance flags are applied only when the cell
                            // list built by the 0x42 reply has exactly as many entries as this
                            // reply's alarm array. On a mismatch, or before any 0x42 reply, they
                            // are skipped rather than partly applied.
                            if (alarmsView.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmsView.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarmsView.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmsView.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = array[i];
                                }
                            }

                            // Probe alarms follow the same rule. The count must equal the
                            // Temperatures list built from the 0x42 reply, which includes the MOS
                            // and environment entries.
                            if (alarmsView.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmsView.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarmsView.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmsView.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Single-bit flags are tested with masks. Bit 7 of ProtectStates2 sets
                            // FullyCharge, bits 0 and 1 of ProtectStates3 set BTStatus and
                            // WIFIStatus, and bit 7 of ProtectStates3 drives UpdateStaticBalance.
                            BmsInstance.PackStates.FullyCharge = (alarmsView.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (alarmsView.packs[0].ProtectStates3 & 0b00000001) == 0b00000001;
                            BmsInstance.PackStates.WIFIStatus = (alarmsView.packs[0].ProtectStates3 & 0b00000010) == 0b00000010;
                            // InstructionsStates bits: bit 1 charge MOS, bit 2 discharge MOS, bit
                            // 7 Heater, bit 5 ACin, bit 0 Limit. Some flags go through Update
                            // methods while others are assigned directly.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarmsView.packs[0].InstructionsStates & 0b00000010) == 0b00000010);
                            BmsInstance.PackStates.UpdateStaticBalance((alarmsView.packs[0].ProtectStates3 & 0x80) == 0x80);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarmsView.packs[0].InstructionsStates & 0b00000100) == 0b00000100);
                            BmsInstance.PackStates.Heater = (alarmsView.packs[0].InstructionsStates & 0x80) == 0x80;
                            BmsInstance.PackStates.ACin = (alarmsView.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarmsView.packs[0].InstructionsStates & 0x01) == 0x01;
                            // Bit 6 of ControlStates drives the system-lock enable.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarmsView.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge current flags come from the sign of
                            // SelectCurrent stored by the last 0x42 reply, not from this payload.
                            // A current of exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // For LED alarm and limit, a set bit means disabled. ControlStates
                            // 0x20 set gives UpdateLEDAlarmEnable(false), and 0x10 set gives
                            // UpdateLimitEnable(false). Bit 0, for the beep, is not inverted.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarmsView.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarmsView.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmsView.packs[0].ControlStates & 0x01) == 0x01);
                            // Text summaries are stored per pack at SelectPack - 1 and then copied
                            // to the Current* properties. Faults use both error bytes. Protection
                            // uses the two protect bytes, the instruction byte and ProtectStates3.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmsView.packs[0].ErrStates, alarmsView.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmsView.packs[0].ProtectStates1, alarmsView.packs[0].ProtectStates2, alarmsView.packs[0].InstructionsStates, alarmsView.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmsView.packs[0].AlarmStates1, alarmsView.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            if (DefaultStatus)//默认时开启“掉电后系统锁定” 开启
                            {
                                // Only the first applied 0x44 reply while DefaultStatus is set
                                // writes configuration 0x99_0809. Its BValue is true when
                                // ControlStates bit 3 (0x08) is clear. DefaultStatus is then
                                // cleared, so later replies leave that setting alone.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmsView.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only after a fully applied reply; neither failure
                            // path calls it.
                            GlobalMaster.RestoreStatus();
                            return;

                        }
                        catch (Exception e)
                        {
                            // Any exception from the block above lands here, for example from
                            // indexing MonitoringData with an out-of-range SelectPack. The
                            // exception text is logged only when SysConfig.Log is set.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            break;
                        }
                    }
                    break;

                // Software version. At most the first 20 payload bytes are decoded as ASCII with
                // NULs and spaces removed, and an empty payload gives an empty string.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;

                // The payload ends with a 10-byte hardware version, and everything before it is
                // the software version. A 30-byte payload yields 20 bytes of software text and 10
                // of hardware text.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A payload shorter than 10 bytes makes len negative and is ignored after
                        // RestoreStatus. Exactly 10 bytes gives an empty software version.
                        int len = _rpack.Bytes.Length - 10;
                        if (len < 0)
                        {
                            break;
                        }
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = version;

                        string hardwareversion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareversion;

                    }
                    break;

                // Board and pack info. The first 20 characters become BMSInfo and any remainder
                // becomes PACKInfo, both with NULs and spaces stripped.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen, capped at the payload length.
                        // InfoLen 80 with a 40-byte payload gives size 40: 20 characters of
                        // BMSInfo and 20 of PACKInfo. InfoLen 30 gives size 15, so only 15
                        // characters reach BMSInfo.
                        int size = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        bool have = false;
                        int len = size - 20;
                        string strValue = string.Empty;
                        string strValues = string.Empty;
                        for (int i = 0; i < size; i++)
                        {
                            // Each character is taken with Substring from an ASCII decode of the
                            // whole payload. One byte maps to one character, so i indexes bytes
                            // directly.
                            if (i <= 19)
                            {
                                string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strValue += str;
                            }
                            else
                            {
                                // have becomes true once any byte past the first 20 is within
                                // size. Without it, PACKInfo keeps its previous value.
                                have = true;
                                if (i - 20 < len)
                                {
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strValues += str;
                                }
                            }
                        }
                        strValue = strValue.Replace("\0", "").Replace(" ", "");
                        if (have)
                        {
                            strValues = strValues.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strValues;
                        }
                        // BMSInfo is always replaced, even by an empty string when size is 0.
                        BmsInstance.BMSInfo = strValue;
                    }
                    break;

                // Stored history record. Each reply is parsed into one SinglePackData and appended
                // to BoardData. An empty or null payload, or any parse exception, sets
                // IsReadBoardRecords to false.
                case 0xA1:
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
                            // The layout is read in this order: six time bytes, a cell count with
                            // two bytes per cell, a probe count with two bytes per probe, then
                            // current, total voltage, remaining and full capacity at two bytes
                            // each, then protect1, protect2, fault, alarm1, alarm2 and an optional
                            // instruction byte. A payload that ends early throws
                            // IndexOutOfRangeException, which the catch handles.
                            byte[] temporary = _rpack.Bytes;
                            SinglePackData singlePackData = new SinglePackData();
                            // PackNo is fixed at 1 for every record.
                            singlePackData.PackNo = 1;
                            int index = 0;
                            string strValue = string.Empty;


                            // The time string is built from year (byte + 2000), month, day, hour,
                            // minute and second with no zero padding. A minute byte of 7 therefore
                            // appears as 7, unlike the D2 format in the 0xB1 branch.
                            strValue += (temporary[index++] + 2000).ToString();
                            strValue += "-";
                            strValue += temporary[index++].ToString();
                            strValue += "-";
                            strValue += temporary[index++].ToString();
                            strValue += " ";
                            strValue += temporary[index++].ToString();
                            strValue += ":";
                            strValue += temporary[index++].ToString();
                            strValue += ":";
                            strValue += temporary[index++].ToString();
                            singlePackData.DataTime = strValue;

                            // Index is one more than the number of records already in BoardData at
                            // parse time.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;

                            // Cell voltages are big-endian 16-bit values stored unscaled. A count
                            // of 0 leaves the list empty.
                            int cellNumber = temporary[index++];
                            for (int i = 0; i < cellNumber; i++)
                            {
                                // The left operand of | is evaluated first, so the first byte read
                                // is the high byte: 0x0C, 0xE4 gives 3300.
                                singlePackData.SingleBMSVoltages.Add((temporary[index++] << 8 | temporary[index++]));
                            }
                            int tempetureNumber = temporary[index++];
                            for (int i = 0; i < tempetureNumber; i++)
                            {
                                // Probe readings are offset by 2730 and divided by 10, so 2980
                                // gives 25.0.
                                var temperatures = ((temporary[index++] << 8 | temporary[index++]) - 2730) / 10.0;
                                singlePackData.Temperatures.Add(temperatures);
                            }

                            // Current is the only signed field here. 0xFF, 0x38 casts to -200 and
                            // becomes -2.0 after dividing by 100.
                            singlePackData.Current = (Int16)(temporary[index++] << 8 | temporary[index++]) / 100.0;
                            // Total voltage is divided by 1000, so 52000 becomes 52.0.
                            singlePackData.TotalVoltage = (temporary[index++] << 8 | temporary[index++]) / 1000.0;
                            // Capacities are multiplied by 10, so a raw 1000 becomes 10000.0.
                            singlePackData.RemainingCapacity = (temporary[index++] << 8 | temporary[index++]) * 10.0;
                            singlePackData.FullCapacity = (temporary[index++] << 8 | temporary[index++]) * 10.0;
                            // SOC is recomputed from the capacities and rounded to a whole
                            // percent, so 7500 of 10000 gives 75. A zero full capacity gives
                            // positive infinity, which is clamped to 100 below. If remaining is
                            // also zero the result is NaN, which passes both clamps unchanged.
                            var remainingCapacity = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100, 0);
                            // The clamp keeps SOC at or below 100 when remaining exceeds full
                            // capacity, so 12000 of 10000 gives 120, cut to 100.
                            if (remainingCapacity > 100)
                            {
                                remainingCapacity = 100;
                            }
                            if (remainingCapacity < 0)
                            {
                                remainingCapacity = 0;
                            }
                            singlePackData.SOC = remainingCapacity;

                            // Five status bytes always follow the capacities. There is only one
                            // fault byte here, so GetFaultStr gets 0 as its second byte.
                            byte protectState1 = temporary[index++];
                            byte protectState2 = temporary[index++];
                            byte faultState = temporary[index++];
                            byte alarmState1 = temporary[index++];
                            byte alarmState2 = temporary[index++];
                            // The instruction byte is optional. It is read only when at least one
                            // byte remains; otherwise 0 is used.
                            byte instructionState = 0;
                            if (temporary.Count() >= index + 1)
                            {
                                instructionState = temporary[index++];
                            }
                            // Max and Min throw InvalidOperationException on a record with zero
                            // cells. The catch then sets IsReadBoardRecords to false, and the
                            // record is dropped.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            singlePackData.ErrMsg = GetFaultStr(faultState, 0);
                            // GetProtectStr receives null for the fourth byte, the position the
                            // 0x44 branch fills with ProtectStates3.
                            singlePackData.ProtectMsg = GetProtectStr(protectState1, protectState2, instructionState, null);
                            singlePackData.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);

                            // While isGenedSaveRecordsCloumn is false, a GenBoardColumn message
                            // with this record's cell and probe counts is sent. This branch never
                            // sets the flag itself, so the message repeats for each record until
                            // it changes.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is changed on the UI thread, and ScrollLast1 is sent right
                            // after the add inside the same callback.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(singlePackData);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception drops the partial record, so nothing is appended.
                            BmsInstance.IsReadBoardRecords = false;
                        }


                    }
                    else
                    {
                        // A null payload also sets IsReadBoardRecords to false.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                // The first payload byte becomes SystemCfgs[12].Configs[0].SetValue, and the
                // success flag pulses. An empty payload changes nothing after RestoreStatus.
                case 0x92:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 1)
                        {
                            break;
                        }
                        byte bProtect = temporary[index++];
                        BmsInstance.SystemCfgs[12].Configs[0].SetValue = bProtect;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Same layout as 0x92, stored in Configs[1] of SystemCfgs[12].
                case 0x94:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 1)
                        {
                            break;
                        }
                        byte uBatProtectRecover = temporary[index++];
                        BmsInstance.SystemCfgs[12].Configs[1].SetValue = uBatProtectRecover;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Device clock. Six bytes give the year offset by 2000, then month, day, hour,
                // minute and second, each padded to two digits with D2, so a minute byte of 7
                // shows as 07.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var timeBytes = _rpack.Bytes;
                        // Fewer than six bytes leaves BMSTime unchanged, and no success flag is
                        // shown.
                        if (timeBytes.Length < 6)
                        {
                            break;
                        }
                        string time = string.Empty;
                        time += (timeBytes[0] + 2000).ToString();
                        time += "-";
                        time += timeBytes[1].ToString("D2");
                        time += "-";
                        time += timeBytes[2].ToString("D2");
                        time += " ";
                        time += timeBytes[3].ToString("D2");
                        time += ":";
                        time += timeBytes[4].ToString("D2");
                        time += ":";
                        time += timeBytes[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // Parameter transfer replies come in pairs. This and the other write
                // acknowledgements only report progress in ReadStatu, while the matching read
                // replies also parse values. A nonzero num clears ShowExecuting and shows ShowErr
                // for two seconds, but ReadStatu still advances.
                case 0xD0:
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
                        // Step 1 of 15, write direction.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Reads step 1 into FormCfg1[0]: an enable byte, three big-endian thresholds in
                // thousandths and one delay byte. A nonzero num still shows the error, but parsing
                // continues when the payload is long enough.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        // Needs 8 bytes: 1 enable byte, 3 × 2 threshold bytes and 1 delay byte. A
                        // shorter payload leaves FormCfg1[0] as it was.
                        if (temporary.Length < 8)
                        {
                            break;
                        }
                        // Any nonzero byte enables the item.
                        BmsInstance.FormCfg1[0].IsEnable = temporary[index++] != 0;

                        // Thresholds are divided by 1000 and formatted with three decimals, so
                        // 0x0E, 0x74 = 3700 gives "3.700".
                        ushort uCellProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(uCellProtect / 1000.0, 3).ToString("F3"));

                        ushort uCellProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(uCellProtectRecover / 1000.0, 3).ToString("F3"));

                        ushort uCellProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(uCellProtectRecoverNew / 1000.0, 3).ToString("F3"));


                        // The delay byte is multiplied by 100 and passed as an integer string, so
                        // 30 gives "3000".
                        byte uCellProtectDelay = temporary[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((uCellProtectDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2 of 15.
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
                // Step 2 read, with the same 8-byte layout and scaling as 0xD1, stored in
                // FormCfg1[1].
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 8)
                        {
                            break;
                        }
                        BmsInstance.FormCfg1[1].IsEnable = temporary[index++] != 0;

                        ushort VolOverChargeProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(VolOverChargeProtect / 1000.0, 3).ToString("F3"));

                        ushort VolOverChargeRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(VolOverChargeRecover / 1000.0, 3).ToString("F3"));

                        ushort VolOverChargeRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(VolOverChargeRecoverNew / 1000.0, 3).ToString("F3"));


                        byte VolOverChargeDelay = temporary[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((VolOverChargeDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement labelled step 4 of 15, though it follows 0xD2 in code
                // order. ReadStatu shows the step numbers, not the order of the cases.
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
                // Step 4 read into FormCfg1[2], with the same layout and scaling as 0xD1.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 8)
                        {
                            break;
                        }
                        BmsInstance.FormCfg1[2].IsEnable = temporary[index++] != 0;

                        ushort VolChargeProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(VolChargeProtect / 1000.0, 3).ToString("F3"));

                        ushort VolChargeRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(VolChargeRecover / 1000.0, 3).ToString("F3"));

                        ushort VolChargeRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(VolChargeRecoverNew / 1000.0, 3).ToString("F3"));

                        byte VolChargeDelay = temporary[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((VolChargeDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 3 of 15.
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
                // Step 3 read into FormCfg1[3], with the same layout and scaling as 0xD1.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 8)
                        {
                            break;
                        }
                        BmsInstance.FormCfg1[3].IsEnable = temporary[index++] != 0;

                        ushort uCellProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(uCellProtect / 1000.0, 3).ToString("F3"));

                        ushort uCellProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(uCellProtectRecover / 1000.0, 3).ToString("F3"));

                        ushort uCellProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(uCellProtectRecoverNew / 1000.0, 3).ToString("F3"));

                        byte uCellProtectDelay = temporary[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((uCellProtectDelay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5 of 15.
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
                // Step 5 read into BmsCfgs[0]: an enable byte, two unscaled 16-bit values and a
                // delay byte, so 6 bytes are required.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 6)
                        {
                            break;
                        }
                        BmsInstance.BmsCfgs[0].IsEnable = temporary[index++] != 0;

                        // Unlike the FormCfg1 entries, these values are passed to SetValue as raw
                        // numbers, neither divided nor formatted.
                        ushort uBMSProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(uBMSProtect);

                        ushort uBMSProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(uBMSProtectRecover);

                        byte uBMSProtectDelay = temporary[index++];
                        // The delay byte is multiplied by 100 as an int, so 20 gives 2000.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(uBMSProtectDelay * 100);
                    }
                    break;
                // Write acknowledgement for step 6 of 15.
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
                // Step 6 read into Configs 0 to 2 of BmsCfgs[2]. Configs 3 to 5 of the same group
                // come from the 0xE3 and 0xE5 replies.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 6)
                        {
                            break;
                        }
                        BmsInstance.BmsCfgs[2].IsEnable = temporary[index++] != 0;

                        // These two values are signed 16-bit and stored as absolute values. 0xFF,
                        // 0xEC is -20 and is stored as 20, so the sign is dropped.
                        short BalAvgTempHigh = (short)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(BalAvgTempHigh));

                        short BalAvgTempLow = (short)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(BalAvgTempLow));

                        byte uBMSProtectDelay = temporary[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(uBMSProtectDelay * 100);
                    }
                    break;

                // Write acknowledgement for step 9 of 15.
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
                // Step 9 read. Its 13 bytes fill two temperature items, FormCfg2[0] and
                // FormCfg2[2], which share the single enable byte.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        // 13 bytes: one enable byte and six big-endian 16-bit temperatures.
                        if (temporary.Length < 13)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[0].IsEnable = temporary[index++] != 0;

                        ushort DisChgTempProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        // Temperature thresholds are divided by 10, rounded to two decimals, and
                        // then 273 is subtracted, with two decimals shown. So 3230 gives 323.0 -
                        // 273 = "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(DisChgTempProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort DisChgTempProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(DisChgTempProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort DisChgTempProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(DisChgTempProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own and copies the flag of
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        ushort TempCellProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(TempCellProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort TempCellProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(TempCellProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort TmpCellProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(TmpCellProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // Write acknowledgement for step 10 of 15.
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
                // Step 10 read, with the same 13-byte layout and temperature conversion as 0xDD,
                // into FormCfg2[1] and FormCfg2[3].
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 13)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[1].IsEnable = temporary[index++] != 0;

                        ushort ChgTempProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(ChgTempProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort ChgTempProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(ChgTempProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort ChgTempProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(ChgTempProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[3] shares the enable flag of FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        ushort TempCellProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(TempCellProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort TempCellProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(TempCellProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort TempCellProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(TempCellProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7 of 15.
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
                // Step 7 read: a signed 16-bit value stored as its absolute value in
                // BmsCfgs[2].Configs[3], and a delay byte in Configs[4]. 3 bytes are required.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 3)
                        {
                            break;
                        }
                        short BalTempDiff = (short)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(BalTempDiff));

                        byte uBMSProtectDelay = temporary[index++];
                        // This delay is scaled by 25, not 100, so 4 gives 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(uBMSProtectDelay * 25);
                    }
                    break;
                // Write acknowledgement for step 11 of 15.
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
                // Step 11 read: a single byte times 25 into BmsCfgs[2].Configs[5], so 8 gives 200.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 1)
                        {
                            break;
                        }
                        byte uBMSProtectDelay = temporary[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(uBMSProtectDelay * 25);
                    }
                    break;
                // Write acknowledgement for step 13 of 15.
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
                // Step 13 read into Configs 2 and 3 of BmsCfgs[3]: a value in thousandths and an
                // unscaled 16-bit delay. 4 bytes are required.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 4)
                        {
                            break;
                        }
                        // Divided by 1000 as a double, so 0x13, 0x88 = 5000 gives 5.0.
                        ushort ChargeCurrentProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(ChargeCurrentProtect / 1000.0);

                        ushort ChargeCurrentProtectDelay = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        // This 16-bit delay is stored raw, unlike the single-byte delays scaled by
                        // 100 or 25.
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(ChargeCurrentProtectDelay);
                    }
                    break;
                // Write acknowledgement for step 12 of 15.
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
                // Step 12 read, with the same two-field layout as 0xA0, into Configs 0 and 1 of
                // BmsCfgs[3].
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 4)
                        {
                            break;
                        }
                        ushort OverChgCurrentProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(OverChgCurrentProtect / 1000.0);

                        ushort OverChgCurrentProtectDelay = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(OverChgCurrentProtectDelay);
                    }
                    break;
                // Write acknowledgement for step 8 of 15.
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
                // Step 8 read into BmsCfgs[1]: a value in thousandths, a raw 16-bit delay and one
                // raw byte. 5 bytes are required.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 5)
                        {
                            break;
                        }
                        ushort DisChargeCurrentProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(DisChargeCurrentProtect / 1000.0);

                        ushort DisChargeCurrentProtectDelay = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(DisChargeCurrentProtectDelay);

                        // The third field is one byte passed to SetValue unchanged.
                        byte EnvStateJudgeEnable = temporary[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(EnvStateJudgeEnable);

                    }
                    break;
                // Write acknowledgement for step 14 of 15.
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
                // Step 14 read: 7 bytes, one enable byte and three temperature thresholds into
                // FormCfg2[4], converted as in 0xDD.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        if (temporary.Length < 7)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[4].IsEnable = temporary[index++] != 0;

                        ushort EnvTempProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(EnvTempProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort EnvTempProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(EnvTempProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort EnvTempProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(EnvTempProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. ShowExecuting is cleared at once whatever the
                // outcome, and ReadStatu is emptied rather than showing a step 15.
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
                // Final read. ShowExecuting and ReadStatu are cleared before parsing, then 13
                // bytes fill FormCfg2[6] and FormCfg2[5] with the 0xDD conversion.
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
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;

                        // 13 bytes: one enable byte and six big-endian 16-bit temperatures.
                        if (temporary.Length < 13)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[6].IsEnable = temporary[index++] != 0;

                        ushort DisCHARTempProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(DisCHARTempProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort DisCHARTempProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(DisCHARTempProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort DisCHARTempProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(DisCHARTempProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[5] copies the enable flag of FormCfg2[6]; here index 6 is
                        // filled before index 5.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        ushort ChgTempProtect = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(ChgTempProtect / 10.0, 2) - 273).ToString("F2"));

                        ushort ChgTempProtectRecover = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ChgTempProtectRecover / 10.0, 2) - 273).ToString("F2"));

                        ushort ChgTempProtectRecoverNew = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(ChgTempProtectRecoverNew / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Three big-endian values, each multiplied by 10, go into Configs 0 to 2 of
                // SystemCfgs[5], so a raw 12 becomes 120. 6 bytes are needed.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 6)
                        {
                            break;
                        }
                        ushort batchVol = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = batchVol * 10;

                        ushort readFreq = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = readFreq * 10;

                        ushort teleRuleNum = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = teleRuleNum * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One raw 16-bit value goes into SystemCfgs[3].Configs[0]. 2 bytes are needed.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 2)
                        {
                            break;
                        }
                        ushort tither = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tither;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Current protocol selection. Exactly 3 bytes give the CAN protocol, RS485
                // protocol and mode as ints. Any other length sets all three to -1.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = (int)temporary[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = (int)temporary[index++];
                            BmsInstance.ProtocolSetting.Mode = (int)temporary[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol lists: a count byte and that many CAN protocol serials, then optionally
                // a count byte and the RS485 serials. Items are appended to the existing lists,
                // which this branch never clears.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 1)
                        {
                            break;
                        }
                        var number = temporary[index++];
                        BmsInstance.CANProtocolNumber = number;
                        // The loops also stop at the payload end, so a count larger than the bytes
                        // present adds only what is there, while CANProtocolNumber keeps the
                        // declared count.
                        for (int i = 0; i < number && index < temporary.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(temporary[index++]));
                        }
                        // If no byte is left after the CAN list, the RS485 part is absent, and its
                        // list and number stay unchanged.
                        if (index >= temporary.Length)
                        {
                            break;
                        }
                        var number1 = temporary[index++];
                        BmsInstance.RS485ProtocolNumber = number1;
                        for (int i = 0; i < number1 && index < temporary.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(temporary[index++]));
                        }
                    }
                    break;
                // Protocol names. The count in the first byte must equal PACKCOMMAND[2] from the
                // request, or the whole reply is ignored. Each entry is a serial byte followed by
                // a NUL-terminated name.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 1)
                        {
                            break;
                        }
                        byte item = temporary[index++];
                        // PACKCOMMAND[0] == 0 selects byte-by-byte ASCII names. Any other value
                        // takes the UTF-8 or GB2312 path.
                        bool isEnglish = _rpack.PACKCOMMAND[0] == 0;
                        if (item == _rpack.PACKCOMMAND[2])
                        {
                            // PACKCOMMAND[1] == 1 targets the RS485 list. Anything else targets
                            // the CAN list filled by 0x60.
                            var list = (_rpack.PACKCOMMAND[1] == 1 ?
                                BmsInstance.RS485ProtocolList :
                                BmsInstance.CANProtocolList);

                            for (int i = 0; i < item && index < temporary.Length; i++)
                            {
                                byte number = temporary[index++];
                                string proctocolName = "";
                                if (isEnglish)
                                {
                                    // Reads up to the NUL or the payload end. The NUL is consumed,
                                    // so index then points at the next serial byte.
                                    while (index < temporary.Length)
                                    {
                                        var str = Encoding.ASCII.GetString(temporary, index++, 1); //得到name的值
                                        if (str == "\0")
                                        {
                                            break;
                                        }
                                        proctocolName += str;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (index < temporary.Length)
                                    {
                                        var str = temporary[index++]; //得到name的值
                                        if (str == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(str);
                                    }
                                    // The encoding choice looks only at the name's first hex
                                    // digit. A first byte from 0xE0 to 0xEF gives a string
                                    // starting with "E" and is decoded as UTF-8; any other first
                                    // byte is decoded as GB2312. An empty name gives an empty hex
                                    // string and uses GB2312.
                                    var str1 = BitConverter.ToString(bytes.ToArray()).Replace("-", "");
                                    if (str1.StartsWith("E"))
                                    {
                                        proctocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        proctocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }

                                // Names attach to existing items by ProtocolSerial. A serial not
                                // in the list is read past and dropped.
                                var protocol = list.FirstOrDefault(n => n.ProtocolSerial == number);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = proctocolName;
                                }
                            }
                        }
                    }
                    break;
                // Protocol change confirmation. Exactly 2 bytes give the CAN and RS485 serials,
                // which are translated into positions in the lists filled by 0x60. Mode is set to
                // -2 in both branches.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length == 2)
                        {
                            var canprotocol = temporary[index++];
                            // The selection stores the list position, not the serial, so if serial
                            // 7 sits at position 2, CanProtocol becomes 2. A serial that isn't
                            // found leaves the previous CanProtocol in place.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == (int)canprotocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var unmodprotocol = temporary[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == (int)unmodprotocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // With the wrong length, both selections become -1, while Mode stays
                            // -2 rather than the -1 used by 0xEB.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The TaskManager counters are reset as in 0x90 before anything else, so
                        // they are reset even for an error reply.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A nonzero num shows ShowErr for two seconds and stops without reading
                        // the payload.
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
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        // The first payload byte is a result code. 0x01 continues to parsing and
                        // 0x00 shows ShowUnSup. Anything else shows ShowErr, including an empty
                        // payload, which maps to 0xFF.
                        var confretVal = temporary.Length > 0 ? temporary[index++] : (byte)0xFF;
                        // Validation walks the layout on a separate cursor before any value is
                        // stored. One result byte, one status byte and six raw bytes bring it to
                        // 8; after that come two length-prefixed strings, one plain byte, and two
                        // more length-prefixed strings.
                        int fieldEnd = index + 7;
                        // fieldEnd++ < Length checks that the single plain byte exists and then
                        // steps past it. For a 17-byte payload with length bytes 2 at offset 8, 1
                        // at 11, 0 at 14 and 1 at 15, the cursor ends at 17, equal to the length,
                        // so parsing proceeds. Dropping the last byte makes the final skip fail.
                        if (confretVal == 0x01
                            && SkipLengthPrefixedField(temporary, ref fieldEnd)
                            && SkipLengthPrefixedField(temporary, ref fieldEnd)
                            && fieldEnd++ < temporary.Length
                            && SkipLengthPrefixedField(temporary, ref fieldEnd)
                            && SkipLengthPrefixedField(temporary, ref fieldEnd))
                        {
                            // Parsing restarts from index 1 with the real cursor. The checks above
                            // keep each read and each GetString range inside the payload.
                            var deviceStatus = temporary[index++];
                            switch (deviceStatus)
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
                                // Status codes above 4 show the literal text Unknown rather than a
                                // resource string.
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            // Six bytes are shown as twelve uppercase hex digits with no
                            // separators.
                            byte[] bytes = new byte[6];
                            Array.Copy(_rpack.Bytes, index, bytes, 0, 6);
                            string result = BitConverter.ToString(bytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = result;
                            index += 6;
                            var length = temporary[index++];
                            // Length-prefixed ASCII fields have NULs removed and are trimmed. The
                            // last field instead has every space removed.
                            var strValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = strValue;
                            index += length;

                            var length1 = temporary[index++];
                            var strValue1 = (Encoding.ASCII.GetString(_rpack.Bytes, index, length1) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = strValue1;
                            index += length1;
                            // This byte is shown as its decimal value rather than used as a
                            // length. It matches the plain byte skipped during validation.
                            var length2 = temporary[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = length2.ToString();
                            var length3 = temporary[index++];
                            var strValue2 = (Encoding.ASCII.GetString(_rpack.Bytes, index, length3) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = strValue2;
                            index += length3;
                            var length4 = temporary[index++];
                            var strValue3 = (Encoding.ASCII.GetString(_rpack.Bytes, index, length4) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = strValue3;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            break;
                        }
                        else if (confretVal == 0x00)
                        {
                            // Result code 0x00 shows ShowUnSup for two seconds.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            break;
                        }
                        // Any other result code, or a layout that failed validation, shows
                        // ShowErr.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;

                // Single-field reply. The result byte is followed by one length-prefixed ASCII
                // string, stored in SystemCfgs[9].Configs[0] with NULs and spaces removed.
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
                            break;
                        }
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        var confretVal = temporary.Length > 0 ? temporary[index++] : (byte)0xFF;
                        // Validation starts right after the result byte, so {01, 03, 'a', 'b',
                        // 'c'} passes, while {01, 05, 'a'} fails and shows ShowErr.
                        int fieldEnd = index;
                        if (confretVal == 0x01 && SkipLengthPrefixedField(temporary, ref fieldEnd))
                        {
                            var length = temporary[index++];
                            var strValue = (Encoding.ASCII.GetString(_rpack.Bytes, index, length) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = strValue;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            break;
                        }
                        else if (confretVal == 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            break;
                        }
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;

                // Signal query reply. Byte 5 is the result, bytes 3 and 4 form a big-endian
                // subcommand, and byte 8 is the value. The success path needs more than 8 bytes.
                case 0x67:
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
                            break;
                        }
                        var temporary = _rpack.Bytes;
                        if (temporary.Length > 8 && temporary[5] == 0x00)
                        {
                            // 0x0F04 updates SystemCfgs[10] and 0x0F05 updates SystemCfgs[11]. Any
                            // other subcommand shows ShowErr.
                            switch (temporary[3] << 8 | temporary[4])
                            {
                                case 0x0F04:
                                    if (temporary[8] > 0)
                                    {
                                        // A positive byte is shown with the suffix dbm*(-1), so 65
                                        // gives "65 dbm*(-1)".
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = temporary[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    }
                                    // A zero value writes the BlueToothName resource plus HasErr
                                    // as the display text and shows ShowErr.
                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                                case 0x0F05:
                                    if (temporary[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = temporary[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    }
                                    // A zero value for 0x0F05 uses the SSID resource plus HasErr.
                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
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
                            // The inner breaks only leave the subcommand switch; this break leaves
                            // the 0x67 case.
                            break;
                        }
                        // Result byte 0x01 means unsupported. It needs only 6 bytes, so short
                        // unsupported replies are still recognised. Every other outcome shows
                        // ShowErr.
                        if (temporary.Length > 5 && temporary[5] == 0x01)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                            break;
                        }
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowErr = true;
                            Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;
                        });
                    }
                    break;

                // MCU diagnostics: a clock type byte (0 external, otherwise internal), a status
                // byte (0 normal, otherwise abnormal) and a 16-bit operating time. 4 bytes are
                // required.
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
                            break;
                        }
                        var temporary = _rpack.Bytes;
                        int index = 0;
                        if (temporary.Length < 4)
                        {
                            break;
                        }
                        BmsInstance.MCUFreqClockType = (temporary[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal"));
                        BmsInstance.AbnormalStatusOfMCU = (temporary[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal"));
                        // The time is shown as a plain decimal string with no unit, so 0x01, 0x2C
                        // gives "300".
                        ushort time = (ushort)(temporary[index++] << 8 | temporary[index++]);
                        BmsInstance.InternalMCUOperatingTime = time.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Only a reply with num 0 and more than 25 bytes starting with 0xE5 is judged.
                // Other replies show nothing beyond RestoreStatus.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] resultBuf = _rpack.Bytes;
                            if (resultBuf.Length > 25 && resultBuf[0] == 0xE5)
                            {
                                // Fixed reference sequence for the comparison below; it is used
                                // only as a byte pattern.
                                byte[] hex = new byte[]
                                {
                            0xE5,0xA4,0x8D,0xE4,0xBD,0x8D,0xE5,0xAF,0x84,0xE5,0xAD,0x98,0xE5,
                            0x99,0xA8,0xE7,0x9A,0x84,0xE5,0x80,0xBC,0xE6,0x98,0xAF,0x3A
                                };
                                // Only the first 25 bytes are compared, and anything after them is
                                // ignored. A match shows ShowSuccess for one second.
                                if (resultBuf.Take(25).SequenceEqual(hex))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                }
                                // A reply starting with 0xE5 that doesn't match the sequence shows
                                // ShowErr for two seconds.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                        }
                    }
                    break;

                // Any other command is treated as a plain acknowledgement. num 0 shows ShowSuccess
                // for one second and nonzero shows ShowErr for two. A null payload shows neither
                // and skips RestoreStatus.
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
        /// 跳过一个以长度字节开头的字段，剩余数据不足时返回false
        /// </summary>
        private static bool SkipLengthPrefixedField(byte[] data, ref int index)
        {
            // index must point at the length byte, and that many bytes must follow it. With a data
            // length of 10 and index 3, a length byte of 4 passes because 4 ≤ 10 - 3 - 1 = 6, and
            // index moves to 8; a length of 7 fails. On failure index is left unchanged. A zero
            // length just skips the length byte.
            if (index < 0 || index >= data.Length || data[index] > data.Length - index - 1)
            {
                return false;
            }
            index += data[index] + 1;
            return true;
        }
    }
}
