/*
 * Decodes reply packets from a battery management unit received over a serial link and writes the
 * decoded values into the shared BmsInstance state. AnalyseData switches on the reply's command
 * byte. Live analog (0x42) and alarm (0x44) replies refresh the selected pack's MonitoringData
 * entry, history replies append rows to BoardData, and paired parameter replies either advance a
 * write step or parse read-back values into configuration objects. Cell, temperature and history
 * collections are changed through DispatcherHelper on the UI thread, while scalar properties are
 * set on the calling thread. Several handlers rely on earlier replies: 0x44 applies alarms only
 * when the lists built by 0x42 match in length, and 0x61 and 0x62 look up protocol entries
 * appended by 0x60.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_PND_V11 : RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply. _rpack.cmd selects the handler, _rpack.Bytes carries the
        /// payload, and _rpack.num is a result code that most handlers treat as success when 0 and
        /// failure otherwise. Each case returns without action on a null payload. The fixed-offset
        /// reads expect the payload to be at least as long as the layout that case walks; only the
        /// 0x44 and 0xa1 handlers catch exceptions, so elsewhere a short payload throws out of this
        /// method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Reply to the fan toggle; a result code of 9 is handled as failure, and every
                // other code as success.
                case 0x63:
                    #region switch fan
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus is called on both outcomes before anything is shown. On
                        // failure a localized error notice is raised on the UI thread, and the
                        // method returns rather than breaking, so no success flash follows.
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // The background task raises ShowSuccess, sleeps one second off the caller's
                    // thread, then lowers it, giving a one-second flash. The same pattern, with
                    // ShowErr and two seconds, is used by most other handlers.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    #endregion
                    break;
                // Protocol identifier reply. Only a payload of exactly 20 bytes is accepted; any
                // other length leaves OldProtocol and the status untouched.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20) //主机协议号
                    {
                        GlobalMaster.RestoreStatus();
                        // All 20 bytes are read as ASCII, and every NUL and space is removed,
                        // including ones inside the text, so "AB 12\0\0" becomes "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Pack count reply: the first payload byte is handed to InitPACKS, so an empty
                // payload throws here.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication and TimeOutTimes entries for the pack index selected
                        // in SerialConnectViewModel are both reset to 0, and Analysed is set to
                        // true.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Analog reply for the selected pack. PACKAnalog decodes the payload, and its
                // second argument is true when the first PACKCOMMAND byte is 0xff. Only the first
                // decoded pack, index 0, is used.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        int packindex = 0;
                        // A decode that produced no first pack falls to the else branch, which
                        // logs when logging is enabled and increments errIndex without touching
                        // MonitoringData.
                        if (packAnalog != null && packAnalog.packs != null && packAnalog.packs.Length > packindex && packAnalog.packs[packindex] != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Plausibility check: the sum of the cell voltages must lie between
                            // 80% and 120% of the reported pack voltage. For example, a
                            // PackAllVoltage of 52000 accepts sums from 41600 to 62400, so 16
                            // cells at 3300 each (sum 52800) pass.
                            double d = 0;
                            foreach (var item in packAnalog.packs[packindex].SingleBatteryVoltages)
                            {
                                d += item;
                            }

                            if (d < packAnalog.packs[packindex].PackAllVoltage * 0.8 || d > packAnalog.packs[packindex].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // This break leaves the switch, so a rejected frame writes nothing
                                // below and RestoreStatus is not called for it.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // SelectPack is 1-based, hence the -1 on every MonitoringData index.
                            // Pack voltage is divided by 1000 and current by 100: 52000 becomes
                            // 52.0, and -1250 becomes -12.5. SOH, SOC, cycles and both capacities
                            // are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                packAnalog.packs[packindex].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[packindex].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[packindex].PackFullyCapacity;
                            //单体电压
                            if (packAnalog.packs[packindex].BatteryNum > 0)
                            {
                                // The cell list is rebuilt on the UI thread. The lambda captures
                                // the local packAnalog, which is not reused afterwards, so it
                                // still holds this frame's values when the queued work runs.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags come only from 0x44 replies, so they
                                    // are saved before Clear. Without saving, every cell would
                                    // show Normal and not balanced until the next 0x44 arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var lastAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        var balanceState = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            lastAlarm.Add(item.Alarm);
                                            balanceState.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[packindex].BatteryNum; i++)
                                        {
                                            // Saved flags are reused by position only when the new
                                            // cell count does not exceed the saved count. With 16
                                            // saved and 16 new, all flags are kept; with 15 saved
                                            // and 16 new, every cell restarts as Normal and not
                                            // balanced. Cell numbers start at 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i],
                                                packAnalog.packs[0].BatteryNum <= lastAlarm.Count ? lastAlarm[i] : PACKData.AlarmEnum.Normal, packAnalog.packs[0].BatteryNum <= balanceState.Count ? balanceState[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill after an empty list: cells are created from
                                        // number and voltage alone.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // The extremes are computed from the decoded array on the calling
                                // thread, not from the UI list, so they are already current before
                                // the queued rebuild runs.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    packAnalog.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    packAnalog.packs[packindex].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first cell holding the extreme value,
                                // and +1 makes it 1-based. With voltages {3301, 3310, 3310},
                                // MaxSingleIndex is 2 and MinSingleIndex is 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(
                                        packAnalog.packs[packindex].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(
                                        packAnalog.packs[packindex].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the raw cell units: 3310 - 3301 gives 9.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #region temp
                            //温度
                            if (packAnalog.packs[packindex].TemperatureNum > 0)
                            {
                                // The temperature list is rebuilt on the UI thread with the same
                                // save-then-restore of earlier alarm flags.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Only alarm flags are saved for sensors. Unlike the cell
                                        // branch, each entry is checked on its own with i <
                                        // lastAlarm.Count, so a longer new list keeps the flags of
                                        // the sensors that existed before.
                                        var lastAlarm =
                                            new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            lastAlarm.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The last two readings get the MOS and ENV headers, and
                                        // all earlier ones are numbered from 1. With
                                        // TemperatureNum 6, entries 0 to 3 become header 1 to 4,
                                        // entry 4 is MOS and entry 5 is ENV. Each value is (raw -
                                        // 2730) * 0.1 rounded to one decimal, so 2980 gives 25.0.
                                        for (int i = 0; i < packAnalog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") +
                                                        (i + 1),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), 
                                                        i < lastAlarm.Count() ? lastAlarm[i] : PACKData.AlarmEnum.Normal));
                                            else if (i == packAnalog.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < lastAlarm.Count() ? lastAlarm[i] : PACKData.AlarmEnum.Normal));
                                            else if (i == packAnalog.packs[packindex].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1),
                                                        i < lastAlarm.Count() ? lastAlarm[i] : PACKData.AlarmEnum.Normal));
                                        }
                                    }
                                    else
                                    {
                                        // The first fill uses the same labels and scaling without
                                        // alarm state. With TemperatureNum 1 the single reading
                                        // gets the ENV header; with 2 they are MOS and ENV.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") +
                                                        (i + 1),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == packAnalog.packs[packindex].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == packAnalog.packs[packindex].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            #endregion
                            // The selected pack's entry becomes the current one here. The queued
                            // UI rebuilds of its lists may complete after this assignment.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();

                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and status reply for the selected pack. All of it runs inside a try, so
                // any decode or index failure is logged when logging is on, counted in errIndex,
                // and otherwise ignored.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            //数据
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            // A decode without a first pack is rejected the same way; the break
                            // leaves the switch from inside the try.
                            if (packAlarms == null || packAlarms.packs[packindex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // After the address and VAlarm are recorded, the two equalisation
                            // words are merged by BalancedStatus2Array into one array indexed by
                            // cell position, which the loop below reads.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            BmsInstance.VAlarm = packAlarms.packs[packindex].PACKAllVoltage;
                            //均衡状态解析
                            var balanceStates =
                                BalancedStatus2Array(new[]
                                    {packAlarms.packs[packindex].EqualisationStates1, packAlarms.packs[packindex].EqualisationStates2});

                            //单体工作状态
                            if (packAlarms.packs[packindex].SingleBatteryAlarms != null &&
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[packindex].SingleBatteryAlarms.Length)
                            {
                                // Cell alarms and balance flags are applied only when the cell
                                // list built by the last 0x42 reply has exactly as many entries as
                                // this reply has alarms. Before any 0x42, or after the cell count
                                // changes, they are skipped.
                                for (int i = 0;
                                    i < packAlarms.packs[packindex].SingleBatteryAlarms.Length;
                                    i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[packindex].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceStates[i];
                                }
                            }
                            //温度状态

                            if (packAlarms.packs[packindex].TemperatureAlarms != null &&
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[packindex].TemperatureAlarms.Length)
                            {
                                // The same length rule holds for sensors. The MOS and ENV entries
                                // count toward Temperatures.Count, so the alarm array must cover
                                // them too.
                                for (int i = 0;
                                    i < packAlarms.packs[packindex].TemperatureAlarms.Length;
                                    i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[packindex].TemperatureAlarms[i];
                                }
                            }
                            GlobalMaster.RestoreStatus();
                            //充放电状态
                            BmsInstance.PackStates.FullyCharge =
                                (packAlarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;       //满充状态
                            // Each flag below is true only when its bit is set: InstructionsStates
                            // 0x02 is charge MOS, 0x04 discharge MOS, 0x80 heater, 0x20 ACin and
                            // 0x01 Limit. For example, 0x86 sets charge, discharge and heater and
                            // clears ACin and Limit. FullyCharge above is bit 0x80 of
                            // ProtectStates2.
                            BmsInstance.PackStates.UpdateChargeMOSState(
                                (packAlarms.packs[packindex].InstructionsStates & 2) == 2);
                            BmsInstance.PackStates.UpdateDisChargeMOSState(
                                (packAlarms.packs[packindex].InstructionsStates & 4) == 4);
                            BmsInstance.PackStates.UpdateHeaterEnable(
                                        (packAlarms.packs[packindex].InstructionsStates & 0x80) ==
                                        0x80);
                            BmsInstance.PackStates.ACin = (packAlarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[packindex].InstructionsStates & 0x1) == 0x1;

                            // Charge and discharge follow the sign of SelectCurrent, which the
                            // last 0x42 reply set, not this one. A current of exactly 0 clears
                            // both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // ControlStates uses mixed polarity: the LED alarm and limit are
                            // enabled when bits 0x20 and 0x10 are clear, while the beeper is
                            // enabled when bit 0x01 is set. With ControlStates 0x21 the LED alarm
                            // is off, limit is on and the beeper is on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarms.packs[packindex].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((packAlarms.packs[packindex].ControlStates & 0x10) != 0x10);

                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[packindex].ControlStates & 0x1) == 0x1);
                            //告警保护信息 故障 告警 保护解析
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                   GetFaultStr(packAlarms.packs[packindex].ErrStates);
                            // The fault, protection and warning texts are stored per pack at index
                            // SelectPack - 1 and then copied to the three Current properties. The
                            // protection text also takes InstructionsStates as a third input.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                GetProtectStr(packAlarms.packs[packindex].ProtectStates1, packAlarms.packs[packindex].ProtectStates2, packAlarms.packs[packindex].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                GetAlarmStr(packAlarms.packs[packindex].AlarmStates1, packAlarms.packs[packindex].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // A one-time step: while DefaultStatus is set, the next successful
                            // 0x44 writes the "0x99_0809" system config (true when ControlStates
                            // bit 0x08 is clear) and then lowers the flag, so later 0x44 replies
                            // leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarms.packs[0].ControlStates & 0x08) != 0x08;
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Software version: the first 20 payload bytes are read as ASCII with NULs and
                // spaces stripped. GetString throws if the payload holds fewer than 20 bytes.
                case 0xc1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                // Device info reply. plen is InfoLen / 2 characters, so InfoLen 80 gives 40. The
                // first 20 characters form BMSInfo, and the remaining plen - 20 form PACKInfo.
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        GlobalMaster.RestoreStatus();
                        int plen = _rpack.InfoLen / 2;
                        bool flag = false;
                        int pl = plen - 20;
                        var packDeviceinfo = new byte[Math.Max(pl, 0)];
                        string devinfo = string.Empty;
                        string pdevinfo = string.Empty;
                        // Each character is taken by decoding the whole payload as ASCII and
                        // picking position i. The payload must therefore hold at least plen bytes,
                        // or Substring throws.
                        for (int i = 0; i < plen; i++)
                        {
                            if (i <= 19)
                            {
                                string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                devinfo += str;
                            }
                            else
                            {
                                // flag is raised only when plen exceeds 20. Shorter replies leave
                                // PACKInfo unchanged, while BMSInfo is always overwritten.
                                flag = true;
                                if (i - 20 < pl)
                                {
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pdevinfo += str;
                                }
                            }
                        }
                        devinfo = devinfo.Replace("\0", "").Replace(" ", "");
                        if (flag)
                        {
                            pdevinfo = pdevinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pdevinfo;
                        }
                        BmsInstance.BMSInfo = devinfo;
                    }
                    break;
                // History record reply. A null or empty payload clears IsReadBoardRecords, and so
                // does any exception during parsing, which ends the read.
                case 0xa1://历史记录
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
                            var hex = _rpack.Bytes;
                            {
                                // Fields are read at a running index, so every later offset
                                // depends on the cell and sensor counts. The layout is: six time
                                // bytes, cell count N, N words, sensor count T, T words, four
                                // words (current, voltage, remaining, full), five status bytes,
                                // and an optional sixth. With 16 cells and 4 sensors that is 61
                                // bytes, or 62 with the optional byte.
                                SinglePackData data = new SinglePackData();
                                data.PackNo = 1;
                                int index = 0;
                                //1-7 时间 年 月 日 时 分 秒 
                                string time = string.Empty;
                                // The year byte is added to 2000, and no field is zero-padded
                                // here, so a month byte of 5 gives "5" rather than the "05" the
                                // 0xb1 handler produces.
                                time += (hex[index++] + 2000);
                                time += "-";
                                time += (hex[index++]);
                                time += "-";
                                time += (hex[index++]);
                                time += " ";
                                time += (hex[index++]);
                                time += ":";
                                time += (hex[index++]);
                                time += ":";
                                time += (hex[index++]);
                                data.DataTime = time;
                                // The record's index is one more than the BoardData count at parse
                                // time.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                //单体电压
                                var cells = hex[index++];
                                for (int k = 0; k < cells; k++)
                                {
                                    // Words are big-endian, high byte first, because C# evaluates
                                    // the operands left to right: bytes 0x0C and 0xE4 give 3300.
                                    data.SingleBMSVoltages.Add((UInt16)((hex[index++] << 8) + hex[index++]));
                                }
                                var tems = hex[index++];
                                //温度
                                for (int k = 0; k < tems; k++)
                                {
                                    // Temperatures use the same offset as the live data, divided
                                    // by 10: raw 2980 gives 25.0.
                                    var temp =
                                        ((UInt16)((hex[index++] << 8) + hex[index++]) - 2730) / 10d;
                                    data.Temperatures.Add(temp);
                                }
                                //电流
                                data.Current =
                                    (Int16)((hex[index++] << 8) + hex[index++]) / 100d;
                                //数据（PACK总电压：电流个字节*1mV）
                                data.TotalVoltage = ((UInt16)((hex[index++] << 8) + hex[index++])) / 1000d;
                                //剩余容量
                                data.RemainingCapacity = ((UInt16)((hex[index++] << 8) + hex[index++])) * 10;
                                //满充容量
                                data.FullCapacity = ((UInt16)((hex[index++] << 8) + hex[index++])) * 10;
                                //SOC
                                var curSOC = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);

                                // Current is read as signed, so 0xFB, 0x50 gives -1200 and then
                                // -12.0. Total voltage is divided by 1000, and both capacities are
                                // the raw word times 10. SOC is remaining over full times 100,
                                // rounded and clamped to 0..100.
                                if (curSOC > 100)
                                {
                                    curSOC = 100;
                                }

                                if (curSOC < 0)
                                {
                                    curSOC = 0;
                                }

                                data.SOC = curSOC;
                                //fault
                                var protect1 = hex[index++];
                                var protect2 = hex[index++];
                                //pack addr
                                var packaddr = hex[index++];
                                //warnningstates
                                var warningState = hex[index++];
                                //BMS STATE
                                var bmsstate = hex[index++];
                                // The sixth status byte is optional. It is read only when the
                                // payload extends past the current index; otherwise bmsCell stays
                                // 0 and is passed to GetProtectStr as 0.
                                byte bmsCell = 0;
                                //485==0x00  CAN==0x01
                                if (hex.Count() >= (index + 1))
                                {
                                    bmsCell = hex[index++];
                                }
                                // Max and Min throw on an empty list, so a record whose cell count
                                // is 0 lands in the catch and ends the read.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                // The status bytes feed the text builders in this order: the third
                                // byte goes to GetFaultStr, the first, second and optional sixth
                                // go to GetProtectStr, and the fourth and fifth go to GetAlarmStr.
                                data.ErrMsg = GetFaultStr(packaddr);
                                data.ProtectMsg = GetProtectStr(protect1, protect2, bmsCell);
                                data.WarnningMsg = GetAlarmStr(warningState, bmsstate);
                                // The column-generation message carries this record's cell and
                                // sensor counts. It is sent only while isGenedSaveRecordsCloumn is
                                // false, and that flag is not changed here.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is appended on the UI thread, followed by a
                                // "ScrollLast1" message.
                                DispatcherHelper.CheckBeginInvokeOnUI(
                                    () =>
                                    {
                                        BmsInstance.BoardData.Add(data);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    });
                            }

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
                // Device clock reply: six bytes, with the year added to 2000 and the other fields
                // padded to two digits by "D2", so a minute byte of 5 gives "05". No result code
                // is checked before the success flash.
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        var t = string.Empty;
                        t += (hex[0] + 2000);
                        t += "-";
                        t += (hex[1].ToString("D2"));
                        t += "-";
                        t += (hex[2].ToString("D2"));
                        t += " ";
                        t += (hex[3].ToString("D2"));
                        t += ":";
                        t += (hex[4].ToString("D2"));
                        t += ":";
                        t += (hex[5].ToString("D2"));
                        BmsInstance.BMSTime = t;
                        Task.Factory.StartNew(() =>
                       {
                           BmsInstance.ShowSuccess = true;
                           System.Threading.Thread.Sleep(1000);
                           BmsInstance.ShowSuccess = false;
                       });
                    }
                    break;
                #region set params
                // Most parameter steps come as a write acknowledgement and a matching read reply,
                // shown in ReadStatu as "(n/15)". In every step, a non-zero num hides the
                // executing indicator and flashes ShowErr for two seconds, yet the status text
                // still advances and read replies are still parsed.
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        break;
                    }
                    break;
                // Step 1 read into FormCfg1[0] uses 8 bytes: an enable byte (any non-zero value
                // enables), three big-endian words divided by 1000 and shown with three decimals,
                // and a delay byte times 100. For example, 0x0D, 0x48 gives 3400 and "3.400", and
                // a delay byte of 5 gives "500".
                case 0xd1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg1[0].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3"));
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }
                    break;
                case 0xd2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        break;
                    }
                    break;
                // Step 2 read: the same 8-byte layout and scaling, into FormCfg1[1].
                case 0xd3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3"));
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }
                    break;
                // The write acknowledgement for FormCfg1[2] is shown as step 4, and FormCfg1[3]
                // (0xd6/0xd7) as step 3.
                case 0xd4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        break;
                    }
                    break;
                // The same 8-byte layout, into FormCfg1[2], shown as step 4 of 15.
                case 0xd5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg1[2].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3"));
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }
                    break;
                case 0xd6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        break;
                    }
                    break;
                // The same 8-byte layout, into FormCfg1[3], shown as step 3 of 15.
                case 0xd7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg1[3].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(protectionRecoveryValue / 1000.0, 3).ToString("F3"));
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }
                    break;
                case 0xd8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        break;
                    }
                    break;
                // Step 5 read into BmsCfgs[0] uses 7 bytes: an enable byte, two words passed
                // unscaled to SetValue, and a delay byte times 100.
                case 0xd9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnValue);
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protectValue);
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(protectionDelayValue * 100);
                        break;
                    }
                    break;
                case 0xda:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        break;
                    }
                    break;
                // Step 6 read into BmsCfgs[2]. The two words are read as signed 16-bit values and
                // stored as their absolute value, so 0xFF, 0x38 (-200) becomes 200. The delay byte
                // is multiplied by 100.
                case 0xdb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (Int16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnValue));
                        var protectValue = (Int16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protectValue));
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(protectionDelayValue * 100);
                        break;
                    }
                    break;
                case 0xdc:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        break;
                    }
                    break;
                // Step 9 read uses 13 bytes: one enable byte, then three words for FormCfg2[0] and
                // three for FormCfg2[2]. Each word becomes raw / 10, rounded to two decimals,
                // minus 273, and is shown with two decimals: 3230 gives "50.00" and 2630 gives
                // "-10.00".
                case 0xdd:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg2[0].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        // The second group has no enable byte of its own and copies the first
                        // group's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var warnValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                    break;
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        break;
                    }
                    break;
                // A single byte goes into SystemCfgs[8].Configs[0], assigned to a SetValue
                // property rather than called. A success flash follows without any num check.
                case 0x92:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var value = (byte)hex[hexindex++];
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The same as 0x92, into SystemCfgs[8].Configs[1].
                case 0x94:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var value = (byte)hex[hexindex++];
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Step 10 read: the same 13-byte temperature layout, into FormCfg2[1] and
                // FormCfg2[3], with the latter copying the enable flag.
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg2[1].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var warnValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                    break;
                case 0xe2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        break;
                    }
                    break;
                // Step 7 read into entries 3 and 4 of BmsCfgs[2]. It has no enable byte: a signed
                // word is stored as its absolute value, and the delay byte is multiplied by 25, so
                // 4 becomes 100.
                case 0xe3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var warnValue = (Int16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(warnValue));
                        var protectionDelayValue = hex[hexindex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(protectionDelayValue * 25);
                        break;
                    }
                    break;
                case 0xe4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        break;
                    }
                    break;
                // Step 11 read is a single byte times 25 into BmsCfgs[2].Configs[5]. hexindex is
                // not advanced because nothing follows it.
                case 0xe5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var protectionDelayValue = hex[hexindex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(protectionDelayValue * 25);
                        break;
                    }
                    break;
                case 0xa8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowExecuting = false;
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        break;
                    }
                    break;
                // Step 13 read: the first word is divided by 1000 into BmsCfgs[3].Configs[2], so
                // 48000 becomes 48.0, and the second word goes in raw to Configs[3].
                case 0xa0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(warnValue / 1000.0);
                        var warnCurentValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(warnCurentValue);
                        break;
                    }
                    break;
                case 0xb5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        break;
                    }
                    break;
                // Step 12 read fills entries 0 and 1 of BmsCfgs[3] in the same way as step 13.
                case 0xb6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(warnValue / 1000.0);
                        var warnCurentValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(warnCurentValue);
                        break;
                    }
                    break;
                case 0xae:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        break;
                    }
                    break;
                // Step 8 read into BmsCfgs[1] uses 5 bytes: a word divided by 1000, a raw word,
                // and a raw threshold byte.
                case 0xaf:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(warnValue / 1000.0);
                        var warnCurentValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(warnCurentValue);
                        var threshold = (byte)(hex[hexindex++]);
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(threshold);
                        break;
                    }
                    break;
                case 0xe0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        break;
                    }
                    break;
                // Step 14 read: the 7-byte single-group temperature layout (enable plus three
                // words), into FormCfg2[4].
                case 0xe1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg2[4].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                    break;
                // The closing write reply has no step label. ShowExecuting is lowered whatever num
                // is, and ReadStatu is cleared.
                case 0xe6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                           {
                               BmsInstance.ShowErr = true;
                               System.Threading.Thread.Sleep(2000);
                               BmsInstance.ShowErr = false;
                           });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        break;
                    }
                    break;
                // The closing read reply clears the status and parses 13 bytes into FormCfg2[6],
                // then FormCfg2[5]. Here the enable flag is copied from [6] to [5], the reverse of
                // the order in 0xdd and 0xdf.
                case 0xe7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        BmsInstance.FormCfg2[6].IsEnable = hex[hexindex++] != 0x00;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var warnValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectionRecoveryValue1 = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(protectionRecoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }
                    break;
                // Three words go into SystemCfgs[5], each multiplied by 10, so 500 becomes 5000. A
                // success flash follows without any num check.
                case 0xa6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var warnValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = warnValue * 10;
                        var protectValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = protectValue * 10;
                        var protectionRecoveryValue = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = protectionRecoveryValue * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One word goes unscaled into SystemCfgs[3].Configs[0], followed by a success
                // flash.
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var value = (UInt16)((hex[hexindex++] << 8) + hex[hexindex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Protocol setting reply of exactly 3 bytes: CAN code, RS485 code, mode. Any other
                // length sets all three settings to -1. The loops have no break, so a code listed
                // twice maps to its last position, and an unknown code leaves the previous index
                // in place.
                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        if (hex.Length == 3)
                        {
                            int hexindex = 0;
                            var canProtocol = hex[hexindex++];
                            var rs485Protocol = hex[hexindex++];
                            BmsInstance.ProtocolSetting.Mode = hex[hexindex++];
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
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
                #endregion
                #region protocol setting
                // Protocol list reply: a count byte followed by that many CAN serials, then a
                // count and the RS485 serials. For example, 02 0A 0B 01 05 gives CAN serials 10
                // and 11 and RS485 serial 5. Items are appended to the existing lists, which are
                // not cleared here.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        var canProtocolCount = hex[hexindex++];
                        BmsInstance.CANProtocolNumber = canProtocolCount;
                        for (int i = 0; i < canProtocolCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(hex[hexindex++]));
                        }
                        var rs485ProtocolCount = hex[hexindex++];
                        BmsInstance.RS485ProtocolNumber = rs485ProtocolCount;
                        for (int i = 0; i < rs485ProtocolCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(hex[hexindex++]));
                        }
                    }
                    break;
                // Protocol names reply. The PACKCOMMAND bytes drive it: byte 0 chooses the text
                // form (0 means ASCII), byte 1 chooses the list (1 for RS485, anything else CAN),
                // and byte 2 is the expected count. A reply whose count byte differs is ignored.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        byte count = hex[hexindex++];
                        bool language = _rpack.PACKCOMMAND[0] == 00;
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            var protocolItems = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // Each entry is a serial byte followed by a NUL-terminated name.
                            // Reading stops at the NUL, which is consumed, or at the end of the
                            // payload.
                            for (int i = 0; i < count; i++)
                            {
                                byte protocolNumber = hex[hexindex++];
                                string info = "";
                                if (language)
                                {
                                    while (hexindex < hex.Length)
                                    {
                                        string str = Encoding.ASCII.GetString(hex, hexindex++, 1);
                                        if (str == "\0")
                                            break;
                                        else
                                            info += str;
                                    }
                                }
                                else
                                {
                                    List<byte> _sc_bytes = new List<byte>();
                                    while (hexindex < hex.Length)
                                    {
                                        byte c = hex[hexindex++];
                                        if (c == 0)
                                        {
                                            break;
                                        }
                                        _sc_bytes.Add(c);
                                    }
                                    // For non-ASCII names the first byte picks the encoding: a
                                    // byte from 0xE0 to 0xEF (hex text starting with "E") is
                                    // decoded as UTF-8, and anything else as GB2312. An empty name
                                    // decodes to an empty string.
                                    string hexString = BitConverter.ToString(_sc_bytes.ToArray()).Replace("-", "");
                                    if (hexString.StartsWith("E"))
                                    {
                                        info = Encoding.UTF8.GetString(_sc_bytes.ToArray());
                                    }
                                    else
                                    {
                                        info = Encoding.GetEncoding("GB2312").GetString(_sc_bytes.ToArray());
                                    }
                                }
                                // The name is attached to the first list item with a matching
                                // serial. Serials missing from the list, for example before any
                                // 0x60 reply, are skipped.
                                var pitem = protocolItems.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (pitem != null)
                                {
                                    pitem.ProtocolName = info;
                                }
                            }
                        }
                    }
                    break;
                // Current protocol reply of exactly 2 bytes: a CAN serial, then an RS485 serial,
                // each mapped to its first matching position in the lists filled by 0x60. Mode
                // becomes -2 whatever the length. A wrong length sets both indexes to -1, and an
                // unmatched serial leaves the old index.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        int hexindex = 0;
                        if (hex.Length == 2)
                        {
                            var canProtocol = hex[hexindex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Protocol = hex[hexindex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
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
                #endregion

                // For command 0xff, only when num is 0, the payload is longer than 25 bytes, and
                // it starts with 0xe5 are its first 25 bytes compared with the fixed sequence
                // below. A match flashes success for one second, and a mismatch flashes the error
                // for two; any other payload shows nothing.
                case byte.MaxValue:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var hex = _rpack.Bytes;
                            if (hex.Length > 25)
                            {
                                if (hex[0] == 0xe5)
                                {
                                    var arr = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    var dt = hex.Take(25);
                                    if (dt.SequenceEqual(arr))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Any other command is treated as a plain acknowledgement: num 0 flashes success,
                // and any other value flashes the error. A null payload does nothing, not even
                // RestoreStatus.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
            }
        }

    }
}
