/*
 * Decodes replies from a battery-management device and copies their values into the shared
 * BmsInstance model and the TaskManager polling counters. AnalyseData switches on the reply's
 * command byte: live-data replies (0x42, 0x44) refresh the selected pack's monitoring entry and
 * status flags, and board-record replies (0xa1) append history rows. Numbered write and read
 * acknowledgements advance a "(n/15)" progress string and fill configuration forms from big-endian
 * fields. Most branches clear the selected pack's communication and timeout counters and set
 * Analysed, so the poller sees a fresh answer. Collection edits go through the UI dispatcher,
 * while success, error and unsupported flags are raised briefly on pool threads.
 */
using Panuon.UI.Silver;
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
    public partial class TALREBEX_232_BP_V25 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The collection from the base class is built first and handed whole to WithB35Pages,
            // and whatever that helper returns is what the caller receives.
            return WithB35Pages(base.GenSystemSettingPack());
        }


        /// <summary>
        /// 数据解析实现接口
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // This one counter serves the loops of several branches, including loops that run
            // later inside lambdas queued to the UI thread.
            int i;
            // The command byte alone picks the branch. Codes with no case fall to default, which
            // reads a non-zero num as failure and anything else as a generic success.
            byte Cmd = _rpack.cmd;

            // In the numbered write and read acknowledgements below, a non-zero _rpack.num starts
            // the error-flag pulse. The progress text still advances, and read payloads are still
            // decoded.
            switch (Cmd)
            {
                // Takes RestoreStatus in both outcomes. A num of 9 produces an error notice, and
                // every other num produces the one-second success pulse. The TaskManager counters
                // are not touched here.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // CheckBeginInvokeOnUI runs the lambda at once when already on the
                            // dispatcher thread and otherwise posts it, so the notice is created
                            // on the UI thread whichever thread delivered the reply.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                            });
                            // This break leaves the whole switch, so the success pulse below never
                            // runs after the error notice.
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        // The pulse holds ShowSuccess true for one second on a pool thread, so the
                        // caller is not blocked. If two pulses overlap, the first one to finish
                        // sets the flag back to false while the second is still sleeping.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }
                // Payloads shorter than 20 bytes are ignored entirely, including the RestoreStatus
                // call. Longer ones are read as ASCII over their full length, not just the first
                // 20 bytes.
                case 0x00:
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Removing NULs and spaces turns a padded field such as "V25" followed
                            // by zero bytes and blanks into the bare "V25".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", ""); ;
                        }
                        break;
                    }
                case 0x90:
                    {
                        // A null or empty payload skips initialisation and also leaves the
                        // counters untouched, so the poller keeps counting this exchange as
                        // unanswered.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length != 0)
                        {
                            // Only the first payload byte is used, and it is passed to InitPACKS.
                            // Any further bytes are ignored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The TaskManager arrays are indexed by the view model's SelectPack as
                            // is, while the monitoring arrays further down use
                            // BmsInstance.SelectPack minus one.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        break;
                    }
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The analog parser receives the raw payload, the reply address and
                            // InfoLen. Only its first pack entry is read from here on.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // The sum of the individual cell readings is checked against the
                                // pack total in the same raw units, before any scaling.
                                double temp = 0;
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var vol in analog.packs[0].SingleBatteryVoltages)
                                {
                                    temp += vol;
                                }

                                // Frames whose cell sum strays more than 20 % from the reported
                                // total are discarded. For a total of 53000 the accepted window is
                                // 42400 to 63600, so 16 cells of 3300 (sum 52800) pass. The
                                // counters are not reset, so the exchange still counts toward a
                                // timeout.
                                if (temp < analog.packs[0].PackAllVoltage * 0.8 || temp > analog.packs[0].PackAllVoltage * 1.2)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }

                                    // errIndex counts rejected frames. It is raised here and in
                                    // the other rejection paths of 0x42 and 0x44.
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    break;
                                }
                                // Voltages arrive in thousandths and currents in hundredths: a raw
                                // total of 53000 is stored as 53.0, and a raw current of -1250 as
                                // -12.5. The sign of the current is kept, and 0x44 later reads it
                                // to set the charge and discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycles and the capacity fields are stored unscaled,
                                // exactly as the parser produced them.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // The independent readings use the same scaling as the pack
                                // readings: thousandths for voltage and hundredths for current.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                                //解析单体
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // Only the cell list is rebuilt on the UI thread. The scalar
                                    // properties above and the min/max values below are set on the
                                    // calling thread, so the list may refresh after them.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Alarm and balance flags come from 0x44 replies, not from
                                        // this frame. They are copied out by position before the
                                        // list is cleared, so a rebuild does not wipe them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balances = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(item.Alarm);
                                                balances.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // The loop runs BatteryNum times and reads one voltage
                                            // per iteration, so it depends on
                                            // SingleBatteryVoltages holding at least BatteryNum
                                            // entries.
                                            for (i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                // Old flags carry over only when the previous list
                                                // held at least BatteryNum cells. With 16 old cells
                                                // and 16 new ones each cell keeps its alarm and
                                                // balance flag. With 15 old and 16 new, every cell
                                                // starts at alarm 0 and not balanced.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analog.packs[0].BatteryNum <= balances.Count ? balances[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // This path runs on the first frame, or after the list
                                            // was emptied, so no alarm or balance state exists yet
                                            // and the constructor without flags is used.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });

                                    //单体最高，最低，最高序号，最低序号，压差值
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    // The extremes are taken from the raw cell array, not from the
                                    // rebuilt list, so they do not wait for the queued UI work.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so with ties the
                                    // lowest cell wins. For cells {3300, 3310, 3310} the maximum
                                    // 3310 gets index 1 and the +1 reports cell 2.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The difference stays in raw cell units: 3310 minus 3300
                                    // gives 10.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                
                                //解析温度
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    // The temperature list is rebuilt on the UI thread. The last
                                    // two probes get their own labels and all earlier probes are
                                    // numbered.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Per-probe alarms come from 0x44 replies. They are saved
                                        // by position before clearing, and an alarm is reused
                                        // whenever its index still exists, even when the probe
                                        // count has changed.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0) 
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                // With TemperatureNum 6, indices 0 to 3 become
                                                // TemperatureHeader plus 1 to 4, index 4 the MOS
                                                // entry and index 5 the environment entry. With only
                                                // 2 probes there are no numbered entries.
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Readings are offset by 2730 and scaled by 0.1,
                                                    // then rounded to one decimal: a raw 2980 is shown
                                                    // as 25.0, and a raw 2730 as 0.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This is the first-build path. Labels and conversion
                                            // are the same as above, but no alarm is passed, so
                                            // every probe starts with the constructor's default.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                
                                // This is assigned only after all scalar fields of the entry are
                                // written, and it happens whether or not the cell and temperature
                                // blocks ran.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                                // Counters are cleared only on this accepted path. Both rejection
                                // paths leave them as they were.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // This path is reached when the payload was present but the parser
                                // produced no first pack. That frame is logged and counted like a
                                // bad total.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                        }
                        break;
                    }
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Everything that can fail is in the try block, so a short or
                                // malformed payload is logged and counted instead of escaping
                                // AnalyseData.
                                PACKAlarms Alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (Alarms != null && Alarms.packs[0] != null)
                                {
                                    // The pack-voltage alarm state is stored at the BmsInstance
                                    // level, not per pack.
                                    BmsInstance.VAlarm = Alarms.packs[0].PACKAllVoltage;

                                    //解析单体/温度/mos/均衡状态
                                    bool[] _balanced = BalancedStatus2Array(new byte[] { Alarms.packs[0].EqualisationStates1, Alarms.packs[0].EqualisationStates2 });
                                    // Cell alarms are applied only when their count equals the
                                    // cell list built by an earlier 0x42 reply. Before that list
                                    // exists, or while its count differs, the cell alarm and
                                    // balance updates are skipped.
                                    if (Alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == Alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        // The balance flag for cell i is read from the array
                                        // decoded from the two equalisation state bytes. The loop
                                        // relies on that array being at least as long as the alarm
                                        // array.
                                        for (i = 0; i < Alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = Alarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = _balanced[i];
                                        }
                                    }

                                    // Temperature alarms follow the same rule: they are written
                                    // only when the count matches the probe list built from 0x42.
                                    if (Alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == Alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (i = 0; i < Alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = Alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    // Single bits of the state bytes drive the pack flags. Bit
                                    // 0x80 of ProtectStates2 is FullyCharge. In
                                    // InstructionsStates, 0x02 and 0x04 set the charge and
                                    // discharge MOS states, 0x80 the heater, 0x20 ACin and 0x01
                                    // Limit. Bit 0x40 of ErrStates2 sets the system lock.
                                    BmsInstance.PackStates.FullyCharge = (Alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.UpdateChargeMOSState((Alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((Alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((Alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (Alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (Alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    BmsInstance.PackStates.UpdateSystemLockEnable((Alarms.packs[0].ErrStates2 & 0x40) == 0x40);

                                    // These two flags come from the current stored by the latest
                                    // 0x42 reply, not from this frame. A current of exactly 0
                                    // leaves both false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    // The LED-alarm and limit bits of ControlStates are inverted,
                                    // so a set bit means disabled. The beep bit 0x01 is read
                                    // directly.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((Alarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((Alarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((Alarms.packs[0].ControlStates & 0x01) == 0x01);

                                    // The per-pack text arrays are filled first and then mirrored
                                    // into the Current* properties, so the displayed state always
                                    // matches the selected pack's slot.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(Alarms.packs[0].ErrStates, Alarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(Alarms.packs[0].ProtectStates1, Alarms.packs[0].ProtectStates2, Alarms.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(Alarms.packs[0].AlarmStates1, Alarms.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // This one-shot copy runs only while DefaultStatus is set: the
                                    // inverted bit 0x08 of ControlStates seeds setting 0x99_0809,
                                    // and clearing the flag leaves that setting alone on later
                                    // replies.
                                    if (this.DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = (Alarms.packs[0].ControlStates & 0x08) != 0x08;
                                        this.DefaultStatus = false;
                                    }
                                    // RestoreStatus runs only when the frame was accepted. The
                                    // rejection and exception paths skip it.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }

                                    // This break leaves the switch from inside the try block, so
                                    // the final break after the catch is not reached.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Because the exception text is appended, the log shows where
                                // parsing failed. errIndex rises exactly as it does for a null
                                // first pack.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;

                            }
                        }
                        break;
                    }
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The counters are cleared before decoding. If the payload holds fewer
                            // than 20 bytes, GetString throws, and the exchange still counts as
                            // answered.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // Exactly the first 20 bytes form the version text. NULs and spaces
                            // are removed and any further bytes are ignored.
                            string strVer = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");

                            BmsInstance.SoftWareVersion = strVer;
                        }
                        break;
                    }
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. A 30-byte payload splits into 20 and 10.
                            // The payload needs at least 10 bytes, because a negative length makes
                            // GetString throw.
                            int len = _rpack.Bytes.Length - 10;
                            string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = str;
                            str = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = str;
                        }
                        break;
                    }
                case 0xc2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // The loop takes half of InfoLen as the character count. The first 20
                            // characters belong to the board string and the rest to the pack
                            // string: InfoLen 80 gives 40 characters, split 20 and 20.
                            int recordlen = _rpack.InfoLen / 2;
                            byte[] boardInfo = new byte[20];
                            // flag becomes true only when the record runs past 20 characters. With
                            // InfoLen 40 or less, PACKInfo keeps its old value and only BMSInfo is
                            // updated.
                            bool flag = false;
                            int packrecordlen = recordlen - 20;
                            // Math.Max keeps the length at zero or more when the record is 20
                            // characters or shorter.
                            byte[] packInfo = new byte[Math.Max(packrecordlen, 0)];
                            string strboard = string.Empty;
                            string strpack = string.Empty;
                            for (i = 0; i < recordlen; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole payload is decoded on every iteration and one
                                    // character is cut out at position i, so Bytes must hold at
                                    // least recordlen characters or Substring throws.
                                    string byte1 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strboard += byte1;
                                }
                                else
                                {
                                    flag = true;
                                    if (i - 20 < packrecordlen)
                                    {
                                        string byte2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        strpack += byte2;
                                    }
                                }
                            }

                            // Padding NULs and spaces are removed only after the loop, so a
                            // character's position during the 20-character split counts the
                            // padding too.
                            strboard = strboard.Replace("\0", "").Replace(" ", "");
                            if (flag)
                            {
                                strpack = strpack.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = strpack;
                            }
                            BmsInstance.BMSInfo = strboard;
                        }
                        break;
                    }
                case 0xa1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // An empty payload marks the end of the stored records and stops
                            // reading. A null payload does the same in the else branch further
                            // down.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }

                            try
                            {
                                byte[] _recvArray = _rpack.Bytes;

                                // Every row gets pack number 1. Its Index is one more than the
                                // number of rows already in BoardData, so rows are numbered in
                                // arrival order.
                                SinglePackData data = new SinglePackData();
                                data.PackNo = 1;

                                int index = 0;
                                string hex = string.Empty;
                                // The first six bytes are year (offset by 2000), month, day, hour,
                                // minute and second. They are not zero-padded, so a minute byte of
                                // 7 appears as "7", not the "07" that 0xb1 produces.
                                hex += (_recvArray[index++] + 2000);
                                hex += "-";
                                hex += (_recvArray[index++]);
                                hex += "-";
                                hex += (_recvArray[index++]);
                                hex += " ";
                                hex += (_recvArray[index++]);
                                hex += ":";
                                hex += (_recvArray[index++]);
                                hex += ":";
                                hex += (_recvArray[index++]);
                                data.DataTime = hex;
                                data.Index = BmsInstance.BoardData.Count() + 1;

                                // A count byte comes first, then two bytes per cell.
                                int ncell = _recvArray[index++];

                                for (i = 0; i < ncell; i++)
                                {
                                    // C# evaluates operands left to right, so the first index++
                                    // reads the high byte: 0x0C then 0xE4 gives 3300. Cell values
                                    // are stored raw, without scaling.
                                    double dvalue = ((_recvArray[index++] << 8) + _recvArray[index++]);
                                    data.SingleBMSVoltages.Add(dvalue);
                                }

                                // The probe count byte follows directly after the last cell value.
                                int ntemp = _recvArray[index++];

                                for (i = 0; i < ntemp; i++)
                                {
                                    double dvalue = ((_recvArray[index++] << 8) + _recvArray[index++]);
                                    // Probe values use the same 2730 offset and tenth scale as
                                    // 0x42, but without rounding: a raw 2985 gives 25.5.
                                    dvalue = (dvalue - 2730) / 10;
                                    data.Temperatures.Add(dvalue);
                                }

                                // Only the current is cast to short, which makes it signed: bytes
                                // 0xFF and 0x38 give -200, stored as -2.0. Voltage and the
                                // capacities stay unsigned.
                                double temp = (short)((_recvArray[index++] << 8) + _recvArray[index++]);
                                temp = temp / 100.0;
                                data.Current = temp;
                                // The total voltage is in thousandths: a raw 53000 is stored as
                                // 53.0.
                                temp = ((_recvArray[index++] << 8) + _recvArray[index++]);
                                temp /= 1000.0;
                                data.TotalVoltage = temp;
                                temp = ((_recvArray[index++] << 8) + _recvArray[index++]);
                                // Both capacities are multiplied by 10: a raw 500 becomes 5000.
                                temp *= 10;
                                data.RemainingCapacity = temp;
                                temp = ((_recvArray[index++] << 8) + _recvArray[index++]);
                                temp *= 10;
                                data.FullCapacity = temp;

                                // SOC is the remaining capacity as a percentage of the full
                                // capacity, rounded to a whole number and clamped to 0 to 100:
                                // 5000 of 10000 gives 50. A full capacity of 0 gives infinity
                                // (clamped to 100), or NaN when remaining is also 0. NaN fails
                                // both tests and is stored as is.
                                double st = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                                if (st > 100)
                                {
                                    st = 100;
                                }
                                if (st < 0)
                                {
                                    st = 0;
                                }
                                data.SOC = st;


                                // Five status bytes follow the capacities and a sixth is optional.
                                // They are passed to the fault, protection and alarm text builders
                                // in the groupings below, not used as an address or checksum here.
                                byte adr = _recvArray[index++];
                                byte and1 = _recvArray[index++];
                                byte bms = _recvArray[index++];
                                byte can = _recvArray[index++];
                                byte chk = _recvArray[index++];
                                byte cmd = 0;
                                // The last byte is read only when at least one byte remains.
                                // Otherwise it counts as 0 for the protection text.
                                if (_recvArray.Count() >= (index + 1))
                                {
                                    cmd = _recvArray[index++];
                                }

                                // Max and Min throw when the cell count byte is 0. The catch below
                                // then stops record reading rather than adding a row without
                                // cells.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                // The fault text gets only one status byte, and 0 fills its second
                                // slot.
                                data.ErrMsg = GetFaultStr(bms, 0);
                                data.ProtectMsg = GetProtectStr(adr, and1, cmd);

                                data.WarnningMsg = GetAlarmStr(can, chk);

                                // The column-layout message carries the cell and probe counts of
                                // this record. It is sent only while the columns have not been
                                // generated.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }

                                // The row is added and the view scrolled on the UI thread, so the
                                // added row is visible as soon as it arrives.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload ends reading just like an empty one, but without the
                            // counter resets the empty case gets.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        break;
                    }
                case 0xb1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // Six bytes in the same order as the record timestamp: year offset by
                            // 2000, then month, day, hour, minute, second.
                            byte[] time = _rpack.Bytes;
                            string hex = string.Empty;
                            hex += (time[0] + 2000);

                            hex += "-";
                            // D2 pads to two digits, so a month byte of 5 appears as "05". This
                            // differs from the unpadded timestamps of the 0xa1 records.
                            hex += (time[1].ToString("D2"));

                            hex += "-";
                            hex += (time[2].ToString("D2"));

                            hex += " ";
                            hex += (time[3].ToString("D2"));

                            hex += ":";
                            hex += (time[4].ToString("D2"));

                            hex += ":";
                            hex += (time[5].ToString("D2"));

                            BmsInstance.BMSTime = hex;

                            // A successful read of the clock raises the same one-second success
                            // pulse as a completed write.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xd0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // A non-zero num turns off the executing indicator and shows the error
                            // for two seconds. The progress string below still advances.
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
                            // Write acknowledgements count the steps of a write sequence and the
                            // matching reads count the same steps. The order is d0, d2, d6, d4,
                            // d8, da, E2, AE, dc, de, e4, B5, A8, E0 for steps 1 to 14, and E6 or
                            // E7 closes the sequence.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                        }
                        break;
                    }
                case 0xd1:
                    {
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
                            // This is the read half of step 1. The decode below runs even when num
                            // flagged an error.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // Layout: an enable byte, three big-endian 16-bit values in
                            // thousandths and a delay byte, 8 bytes in all. A value of 0x0E74
                            // (3700) becomes "3.700", and a delay byte of 20 becomes "2000".
                            BmsInstance.FormCfg1[0].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(hw / 1000.0, 3)).ToString("F3"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            // The protect value uses the same scaling and F3 formatting as the
                            // warning value.
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(hy / 1000.0, 3)).ToString("F3"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(hkkk / 1000.0, 3)).ToString("F3"));
                            byte hkkj = array[index++];
                            // The delay byte is multiplied by 100 and passed on as a string: 15
                            // becomes "1500".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((hkkj * 100).ToString()); ;
                        }
                        break;
                    }
                case 0xd2:
                    {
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
                            // This acknowledgement only moves the progress to step 2. No form
                            // values are touched.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                        }
                        break;
                    }
                case 0xd3:
                    {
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
                            // Step 2 of the read sequence fills the second form entry with the
                            // same 8-byte layout as step 1.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // The enable state is any non-zero first byte.
                            BmsInstance.FormCfg1[1].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(hw / 1000.0, 3)).ToString("F3"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(hy / 1000.0, 3)).ToString("F3"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(hkkk / 1000.0, 3)).ToString("F3"));
                            byte hkkj = array[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((hkkj * 100).ToString()); ;
                        }
                        break;
                    }
                case 0xd4:
                    {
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
                            // This code acknowledges step 4, although it comes between d2 (step 2)
                            // and d6 (step 3) in the code.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                        }
                        break;
                    }
                case 0xd5:
                    {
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
                            // This reply reports step 4 but fills FormCfg1[2]. The step numbers
                            // follow the sequence order, not the form index.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // The layout is the same as in the other FormCfg1 reads: enable, three
                            // thousandth values and a delay byte times 100.
                            BmsInstance.FormCfg1[2].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(hw / 1000.0, 3)).ToString("F3"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(hy / 1000.0, 3)).ToString("F3"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(hkkk / 1000.0, 3)).ToString("F3"));
                            byte hkkj = array[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((hkkj * 100).ToString()); ;
                        }
                        break;
                    }
                case 0xd6:
                    {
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
                            // Write step 3, the counterpart of the 0xd7 read below.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                        }
                        break;
                    }
                case 0xd7:
                    {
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
                            // This is read step 3, and it fills FormCfg1[3].
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // The layout is the same as the other FormCfg1 reads. The delay byte
                            // goes to the form as a string after multiplying by 100.
                            BmsInstance.FormCfg1[3].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(hw / 1000.0, 3)).ToString("F3"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(hy / 1000.0, 3)).ToString("F3"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(hkkk / 1000.0, 3)).ToString("F3"));
                            byte hkkj = array[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((hkkj * 100).ToString()); ;
                        }
                        break;
                    }
                case 0xd8:
                    {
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
                            // Write step 5, answered on the read side by 0xd9.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                        }
                        break;
                    }
                case 0xd9:
                    {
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
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // Layout: an enable byte, two unsigned big-endian 16-bit values passed
                            // on without scaling, and a delay byte times 100. Bytes 0x01F4 give
                            // 500, and a delay byte of 3 gives 300.
                            BmsInstance.BmsCfgs[0].IsEnable = array[index++] != 0;
                            UInt16 chargeCurrent = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(chargeCurrent);
                            UInt16 dischargeCurrent = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(dischargeCurrent);
                            byte shortCircuitDelay = array[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(shortCircuitDelay * 100);
                        }
                        break;
                    }
                case 0xda:
                    {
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
                            // Write step 6, paired with the 0xdb read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                        }
                        break;
                    }
                case 0xdb:
                    {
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
                            // Read step 6 fills BmsCfgs[2]. Index 1 of BmsCfgs is filled by 0xAF
                            // and index 3 by 0xA0 and 0xB6.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            BmsInstance.BmsCfgs[2].IsEnable = array[index++] != 0;
                            // Unlike 0xd9, these fields are treated as signed and their absolute
                            // value is stored. Bytes 0xFF and 0x9C give -100, which is stored as
                            // 100.
                            Int16 chargeCurrent = (Int16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(chargeCurrent));
                            Int16 dischargeCurrent = (Int16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dischargeCurrent));
                            byte shortCircuitDelay = array[index++];
                            // The delay byte is multiplied by 100, the same as in 0xd9.
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(shortCircuitDelay * 100);
                        }
                        break;
                    }
                case 0xdc:
                    {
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
                            // Write step 9, paired with the 0xdd read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                        }
                        break;
                    }
                case 0xdd:
                    {
                        {
                            // The extra braces change nothing: the break inside them still leaves
                            // the switch.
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
                                // Read step 9 fills two FormCfg2 entries from one payload.
                                BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                                byte[] array = _rpack.Bytes;
                                int index = 0;

                                // The 13-byte payload holds one enable byte and then two groups of
                                // three big-endian 16-bit values. Each value is divided by 10,
                                // rounded and offset by 273: 3231 becomes 323.1 minus 273, shown
                                // as "50.10".
                                BmsInstance.FormCfg2[0].IsEnable = array[index++] != 0;
                                UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                                BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(hw / 10.0, 2) - 273).ToString("F2"));
                                UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                                BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(hy / 10.0, 2) - 273).ToString("F2"));
                                UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                                BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(hkkk / 10.0, 2) - 273).ToString("F2"));

                                // The payload has a single enable byte, so FormCfg2[2] copies the
                                // enable state just decoded for FormCfg2[0].
                                BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                                // The second group of three values uses the same divide-by-ten and
                                // 273 offset and goes to FormCfg2[2].
                                UInt16 dhw = (UInt16)((array[index++] << 8) + array[index++]);
                                BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dhw / 10.0, 2) - 273).ToString("F2"));
                                UInt16 dhy = (UInt16)((array[index++] << 8) + array[index++]);
                                BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dhy / 10.0, 2) - 273).ToString("F2"));
                                UInt16 dhkkk = (UInt16)((array[index++] << 8) + array[index++]);
                                BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dhkkk / 10.0, 2) - 273).ToString("F2"));
                            }
                            break;
                        }
                    }
                case 0xde:
                    {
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
                            // Write step 10, paired with the 0xdf read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                        }
                        break;
                    }
                case 0xdf:
                    {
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
                            // Read step 10 pairs FormCfg2[1] with FormCfg2[3], with the same
                            // 13-byte layout as 0xdd.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            BmsInstance.FormCfg2[1].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(hw / 10.0, 2) - 273).ToString("F2"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(hy / 10.0, 2) - 273).ToString("F2"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(hkkk / 10.0, 2) - 273).ToString("F2"));

                            // FormCfg2[3] shares the single enable byte, exactly as FormCfg2[2]
                            // shares it with [0] in 0xdd.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            // The second group converts the same way: a raw 2531 becomes 253.1
                            // minus 273, shown as "-19.90".
                            UInt16 dhw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dhw / 10.0, 2) - 273).ToString("F2"));
                            UInt16 dhy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dhy / 10.0, 2) - 273).ToString("F2"));
                            UInt16 dhkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dhkkk / 10.0, 2) - 273).ToString("F2"));

                        }
                        break;
                    }
                case 0xE2:
                    {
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
                            // Write step 7, paired with the 0xE3 read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                        }
                        break;
                    }
                case 0xE3:
                    {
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
                            // Read step 7 adds two more entries to BmsCfgs[2], which 0xdb filled
                            // earlier.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // This payload has no enable byte. A signed 16-bit value comes first
                            // and its absolute value is stored, then one byte.
                            Int16 chargeCurrent = (Int16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(chargeCurrent));
                            byte autoRecoveryTime = array[index++];
                            // The time byte is multiplied by 25: 4 becomes 100 and 255 becomes
                            // 6375.
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(autoRecoveryTime * 25);
                        }
                        break;
                    }
                case 0xe4:
                    {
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
                            // Write step 11, paired with the 0xe5 read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                        }
                        break;
                    }
                case 0xe5:
                    {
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
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // The payload holds a single byte, which is multiplied by 25 like the
                            // recovery time in 0xE3. Any further bytes are ignored.
                            byte autoRecoveryTime = array[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(autoRecoveryTime * 25);
                        }
                        break;
                    }
                case 0xA8:
                    {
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
                            // Write step 13, paired with the 0xA0 read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                        }
                        break;
                    }
                case 0xA0:
                    {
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
                            // Read step 13 fills entries 2 and 3 of BmsCfgs[3]. Entries 0 and 1
                            // come from the 0xB6 read of step 12.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;
                            // The first value is in thousandths and is passed as a double: 3450
                            // becomes 3.45. The second value is passed on unscaled.
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue((hw / 1000.0));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(hy);
                        }
                        break;
                    }
                case 0xB5:
                    {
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
                            // Write step 12, paired with the 0xB6 read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                        }
                        break;
                    }
                case 0xB6:
                    {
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
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;
                            // The layout matches 0xA0, but the values go to entries 0 and 1: the
                            // first divided by 1000, the second raw.
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((hw / 1000.0));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(hy);
                        }
                        break;
                    }
                case 0xAE:
                    {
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
                            // Write step 8, paired with the 0xAF read.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                        }
                        break;
                    }
                case 0xAF:
                    {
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
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;
                            // BmsCfgs[1] gets a thousandths value, a raw 16-bit value and a raw
                            // byte, 5 bytes in all. The third field is not scaled, unlike the
                            // delay bytes of 0xd9 and 0xdb.
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue((hw / 1000.0));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(hy);
                            byte hyj = array[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(hyj);
                        }
                        break;
                    }
                case 0xE0:
                    {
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
                            // Write step 14. The following 0xE6 acknowledgement closes the write
                            // sequence.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                        }
                        break;
                    }
                case 0xE1:
                    {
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
                            // Read step 14 fills the single FormCfg2[4] entry from a 7-byte
                            // payload.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // One enable byte and three temperature-style values, each divided by
                            // 10 and offset by 273, as in 0xdd.
                            BmsInstance.FormCfg2[4].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(hw / 10.0, 2) - 273).ToString("F2"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(hy / 10.0, 2) - 273).ToString("F2"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(hkkk / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // This is the last write acknowledgement. The executing indicator is
                            // cleared at once, not only on error, and the progress text is
                            // emptied.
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
                            // An empty ReadStatu marks the write sequence as finished.
                            BmsInstance.ReadStatu = string.Empty;
                        }
                        break;
                    }
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // This is the last read reply. The executing indicator is cleared
                            // before the decode, and the error pulse here does not touch it again.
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
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // FormCfg2[6] gets the enable byte and the first three values. The
                            // second group then goes to FormCfg2[5], in falling index order unlike
                            // 0xdd and 0xdf.
                            BmsInstance.FormCfg2[6].IsEnable = array[index++] != 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(hw / 10.0, 2) - 273).ToString("F2"));
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(hy / 10.0, 2) - 273).ToString("F2"));
                            UInt16 hkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(hkkk / 10.0, 2) - 273).ToString("F2"));

                            // FormCfg2[5] shares the single enable byte of FormCfg2[6].
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            UInt16 dhw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(dhw / 10.0, 2) - 273).ToString("F2"));
                            UInt16 dhy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(dhy / 10.0, 2) - 273).ToString("F2"));
                            UInt16 dhkkk = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(dhkkk / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // Three big-endian 16-bit values, each multiplied by 10, go to the
                            // first three entries of SystemCfgs[5]: 500 becomes 5000. This branch
                            // does not check num, so the success pulse runs for every payload.
                            byte[] array = _rpack.Bytes;
                            int index = 0;
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = hw * 10;
                            UInt16 hy = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = hy * 10;
                            UInt16 hyj = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = hyj * 10;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            byte[] array = _rpack.Bytes;
                            int index = 0;
                            // A single 16-bit value is stored in SystemCfgs[3] without scaling.
                            // Any further bytes are ignored.
                            UInt16 hw = (UInt16)((array[index++] << 8) + array[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = hw;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xeb:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // Exactly three bytes set the CAN protocol, the RS485 protocol and the
                            // mode directly. Any other length sets all three to -1 instead.
                            if (array.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = array[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = array[index++];
                                BmsInstance.ProtocolSetting.Mode = array[index++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // The layout is a count byte followed by that many serial bytes, first
                            // for CAN and then for RS485. The bytes [2, 5, 7, 1, 3] give CAN
                            // serials 5 and 7 and RS485 serial 3.
                            var CANNum = array[index++];
                            BmsInstance.CANProtocolNumber = CANNum;
                            for (int j = 0; j < CANNum; j++)
                            {
                                // The items are appended to whatever the lists already hold,
                                // because this branch does not clear them. Their names are filled
                                // later by 0x61.
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(array[index++]));
                            }

                            var RS485Num = array[index++];
                            BmsInstance.RS485ProtocolNumber = RS485Num;
                            for (int j = 0; j < RS485Num; j++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(array[index++]));
                            }
                        }
                        break;
                    }
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // This branch calls RestoreStatus but leaves the TaskManager counters
                            // alone, unlike its 0x60 and 0x62 neighbours.
                            GlobalMaster.RestoreStatus();
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            string des = string.Empty;

                            // The first byte is the number of names in the reply. It must equal
                            // byte 2 of PACKCOMMAND, or the whole reply is dropped.
                            var serial = bytes[index++];

                            // When byte 0 of PACKCOMMAND is 0, each name is read one byte at a
                            // time as ASCII. Any other value collects the raw bytes and picks a
                            // decoder below.
                            bool useGBK = _rpack.PACKCOMMAND[0] == 0;

                            if (serial != _rpack.PACKCOMMAND[2])
                            {
                                // return leaves AnalyseData at once. Since nothing follows the
                                // switch, the effect is the same as break.
                                return;
                            }

                            ObservableCollection<ProtocolItem> list;

                            // Byte 1 of PACKCOMMAND chooses the target list: 1 means the RS485
                            // list, and any other value the CAN list.
                            if (_rpack.PACKCOMMAND[1] == 1)
                            {
                                list = BmsInstance.RS485ProtocolList;
                            }
                            else
                            {
                                list = BmsInstance.CANProtocolList;
                            }

                            for (int j = 0; j < serial; j++)
                            {
                                // Each entry is a serial byte followed by a zero-terminated name.
                                // The name can also end when the payload ends, without a
                                // terminator.
                                byte protocolNumber = bytes[index++];

                                string name = "";
                                if (useGBK)
                                {
                                    // A NUL ends the name and is consumed, so the next entry
                                    // starts right after it.
                                    while (index < bytes.Length)
                                    {
                                        string x = System.Text.Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (x == "\0")
                                        {
                                            break;
                                        }
                                        name += x;
                                    }
                                }
                                else
                                {
                                    List<byte> tempbytes = new List<byte>();

                                    while (index < bytes.Length)
                                    {
                                        byte x = bytes[index++];
                                        if (x == 0)
                                        {
                                            break;
                                        }
                                        tempbytes.Add(x);
                                    }
                                    // BitConverter.ToString gives text such as "E4-B8-AD", so this
                                    // test is true when the first name byte lies between 0xE0 and
                                    // 0xEF. Those names are decoded as UTF-8 and all others as
                                    // GB2312. An empty name falls to GB2312 and decodes to "".
                                    if (BitConverter.ToString(tempbytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        //UTF8
                                        name = System.Text.Encoding.UTF8.GetString(tempbytes.ToArray());
                                    }
                                    else
                                    {
                                        name = System.Text.Encoding.GetEncoding("GB2312").GetString(tempbytes.ToArray());
                                    }
                                }

                                // The name is applied to the first item with a matching serial. A
                                // serial that 0x60 has not listed is ignored.
                                var info = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (info != null)
                                {
                                    info.ProtocolName = name;
                                }
                            }
                        }
                        break;
                    }
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] array = _rpack.Bytes;
                            int index = 0;

                            // A two-byte payload holds the selected CAN serial and RS485 serial.
                            // Each is turned into the position of the matching item in its list,
                            // so with CAN serials [5, 7] a byte of 7 gives CanProtocol 1.
                            if (array.Length == 2)
                            {
                                var canSerial = array[index++];
                                // If no item matches, CanProtocol keeps its earlier value. The
                                // same holds for the RS485 search below.
                                for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)
                                {
                                    if (BmsInstance.CANProtocolList[j].ProtocolSerial == canSerial)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = j;
                                        break;
                                    }
                                }

                                var rs232Serial = array[index++];
                                for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                                {
                                    if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == rs232Serial)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = j;
                                        break;
                                    }
                                }

                                // Both paths set Mode to -2, while 0xeb uses -1 for an unusable
                                // reply. This marks where the setting came from.
                                BmsInstance.ProtocolSetting.Mode = -2;

                            }
                            else
                            {
                                // A payload of any other length sets both protocol selections to
                                // -1.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                        break;
                    }
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Only communication and Analysed are reset here. TimeOutTimes keeps
                            // its value, unlike most other branches.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;

                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });

                                // On a non-zero num only the error pulse runs, and the payload is
                                // not inspected.
                                break;
                            }

                            byte[] array = _rpack.Bytes;
                            int index = 0;
                            // A first byte of 1 means a read reply that carries data. Any other
                            // value means a status reply, in which the same byte tells unsupported (0)
                            // from an error.
                            var read = array[index++];
                            // The device state, a MAC, three length-prefixed strings with an RSSI
                            // byte between them, and a software version fill the entries of
                            // SystemCfgs[8] in order.
                            if (read == 0x01)
                            {
                                var workingMode = array[index++];
                                // States 0 to 4 map to localised resource strings. Any other value
                                // shows the literal "Unknown", which is not localised.
                                switch (workingMode)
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

                                byte[] mac = new byte[6];
                                // Six bytes are copied from the current position and shown as
                                // twelve uppercase hex digits without separators. index then moves
                                // past them.
                                Array.Copy(_rpack.Bytes, index, mac, 0, 6);
                                string macAddress = BitConverter.ToString(mac).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                                index += 6;

                                // Each string has a one-byte length prefix. NULs are removed and
                                // the text trimmed, and index moves by the declared length whether
                                // or not padding was removed.
                                byte deviceNameLength = array[index++];
                                string deviceName = Encoding.ASCII.GetString(_rpack.Bytes, index, (int)deviceNameLength).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = deviceName;
                                index += deviceNameLength;

                                byte SSIDLength = array[index++];
                                string SSID = Encoding.ASCII.GetString(_rpack.Bytes, index, (int)SSIDLength).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = SSID;
                                index += SSIDLength;

                                // The RSSI byte is shown with a minus sign and "dbm": 60 appears
                                // as "-60dbm". A raw 0 appears as "-0dbm".
                                byte RSSI = array[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = $"-{RSSI}dbm";

                                byte ProtocolVersionLength = array[index++];
                                string ProtocolVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, (int)ProtocolVersionLength).Replace("\0", "").Trim();
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ProtocolVersion;
                                index += ProtocolVersionLength;

                                byte SoftwareVersionLength = array[index++];
                                // The software version is the last field. Its spaces are removed
                                // everywhere, not just trimmed as in the fields above.
                                string SoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, (int)SoftwareVersionLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = SoftwareVersion;

                                // The success pulse follows only a fully decoded read reply. A
                                // payload shorter than its own length prefixes throws before
                                // reaching it.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // array[0] is the same byte already read as the read marker: 0
                                // shows the unsupported notice for two seconds, and any value
                                // other than 0 or 1 shows the error pulse.
                                var supported = array[0];
                                if (supported == 0x00)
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
                    }
                case 0xff:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            // Only a zero num is examined. A non-zero num, or a payload of 25
                            // bytes or fewer, or one whose first byte is not 0xE5, shows no
                            // success or error indication at all.
                            if (_rpack.num == 0)
                            {
                                var read = _rpack.Bytes;
                                if (read.Length > 25 && read[0] == 0xE5)
                                {
                                    byte[] converted = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    // The first 25 payload bytes must equal this fixed sequence
                                    // byte for byte. A match shows the success pulse and any
                                    // difference shows the error pulse.
                                    if (read.Take(25).SequenceEqual(converted))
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
                    }
                default:
                    {
                        // Unknown codes with a null payload are ignored completely, with no
                        // status, counters or pulses.
                        if (_rpack.Bytes != null)
                        {
                            // For an unrecognised command a non-zero num means failure:
                            // RestoreStatus runs and the error shows, but the counters are not
                            // reset.
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                break;
                            }
                            // A zero num counts as an answered exchange and a generic success,
                            // whatever the payload holds.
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
                        break;
                    }
            }
        }

    }
}
