/*
 * Decodes one response frame from the battery management unit and pushes its contents into the
 * shared BmsInstance state that the monitoring and settings views read. AnalyseData switches on
 * the command byte and checks that a payload is present. It then reads fields at fixed or
 * length-prefixed offsets, scales them, and writes them either to per-pack arrays indexed by
 * BmsInstance.SelectPack - 1 or to config rows. Most accepted replies call
 * GlobalMaster.RestoreStatus, and feedback is given by background tasks that raise ShowSuccess,
 * ShowErr or ShowUnSup for one or two seconds. The 0x42 analog reply builds the cell and
 * temperature lists on the UI thread, while the 0x44 alarm reply only annotates those lists when
 * their lengths match, so 0x42 must be processed first. Parameter reads and writes report progress
 * through a numbered ReadStatu string.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac.Core;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using log4net.Util;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;

#endregion

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT048_ARS_UART_HS001_V10 : RS232Protocal
        {
            /// <summary>
            /// Handles one reply that arrives already split into cmd, adr, num, InfoLen and Bytes.
            /// Cases read _rpack.Bytes directly, with no length checks beyond those written in each
            /// case, so a payload shorter than a case expects raises IndexOutOfRangeException or
            /// ArgumentOutOfRangeException. Only the 0x44 and 0xa1 cases catch exceptions;
            /// elsewhere the exception leaves this method. A null Bytes makes most cases do nothing
            /// at all, not even RestoreStatus.
            /// </summary>
            public override void AnalyseData(RecivePack _rpack)
            {
                // The cases fall into groups: status replies (0x63 and default), identity strings
                // (0x00, 0xc1, 0xc2, 0xc6), live data (0x42, 0x44, 0x90), stored records and time
                // (0xa1, 0xb1), and the numbered parameter read and write sequence built from the
                // 0xd0 to 0xe7 commands that appear here plus 0xa0, 0xa8, 0xae, 0xaf, 0xb5 and
                // 0xb6. The remaining groups are system settings (0xa6, 0xed), protocol selection
                // (0x60 to 0x62, 0xeb) and extended queries (0x64, 0x66, 0x67, 0x80, 0xFF). Any
                // cmd not listed is handled as a plain acknowledgement by default.
                switch (_rpack.cmd)
                {
                    // 读取成功响应命令
                    case 0x63:
                        // Here num is compared as a status rather than used as a count: the value
                        // 9 is shown as a fault notice and any other value as success.
                        // RestoreStatus runs in both branches before the feedback is shown.
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice.Show creates a UI element, so it is marshalled to the
                            // dispatcher. CheckBeginInvokeOnUI runs the action at once when
                            // already on the UI thread and otherwise queues it without waiting, so
                            // this method can return before the notice appears.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                    ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3,
                                    MessageBoxIcon.Error);
                            });

                            break;
                        }

                        GlobalMaster.RestoreStatus();
                        // The success flag is raised and dropped on a thread-pool task, so the
                        // one-second sleep does not block the thread that is decoding replies. The
                        // same pattern, with two seconds for ShowErr and ShowUnSup, recurs through
                        // this method.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                        break;
                    // 主机信息
                    case 0x00:
                        // Host information needs a payload of at least 20 bytes; shorter or
                        // missing payloads are ignored without calling RestoreStatus. The whole
                        // payload is decoded as ASCII, not just its first 20 bytes.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Removing NULs and spaces strips padding but also joins words: a
                            // payload reading "AB 12" followed by zero bytes is stored as "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)
                                .Replace("\0", "").Replace(" ", "");
                        }

                        break;
                    //检查分机数量
                    case 0x90:
                        // The first payload byte is handed to InitPACKS, so the payload must hold
                        // at least one byte. RestoreStatus is called only after InitPACKS returns.
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }

                        break;
                    case 0x42:
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog does the field layout work from the payload, the
                            // responding address and InfoLen; this case only checks that it
                            // produced a first pack entry. A null packs[0] sends control to the
                            // failure branch at the end of this case.
                            var analogPack = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // Only packs[0] is read; nothing beyond the first entry contributes to
                            // the monitoring data here.
                            if (analogPack != null && analogPack.packs[0] != null)
                            {
                                double packVoltage = 0;

                                // CurrentAdr records which unit answered. The values below are
                                // written to the slot of the pack chosen by SelectPack, not to a
                                // slot derived from adr.
                                BmsInstance.CurrentAdr = _rpack.adr;

                                foreach (var voltage in analogPack.packs[0].SingleBatteryVoltages)
                                {
                                    packVoltage += voltage;
                                }

                                // SelectPack is 1-based, and every write in this case goes to
                                // MonitoringData[SelectPack - 1]. The total voltage arrives in
                                // thousandths, so a raw 52340 is stored as 52.34.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                    analogPack.packs[0].PackAllVoltage / 1000d;
                                // Current arrives in hundredths. A negative raw value stays
                                // negative, so -1250 gives -12.5. The 0x44 case later reads the
                                // sign of SelectCurrent to set the charging and discharging flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                    analogPack.packs[0].PackCurrent / 100d;
                                // SOH, SOC and Cycles are copied without scaling, unlike the
                                // voltage and current above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                                    analogPack.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                                    analogPack.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                                    analogPack.packs[0].Cycles;

                                // Capacities are copied as PACKAnalog provides them. The 0xa1
                                // record branch, by contrast, multiplies its raw capacities by 10.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                    analogPack.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                    analogPack.packs[0].PackFullyCapacity;
                                //独立主机
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                    analogPack.packs[0].IndependentVoltage / 1000d;
                                // The independent readings use the same scales as the pack totals:
                                // voltage is divided by 1000 and current by 100.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                    analogPack.packs[0].IndependentCurrent / 100d;

                                // The all-pack capacity totals are copied unscaled, like the
                                // per-pack capacities above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity =
                                    analogPack.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity =
                                    analogPack.packs[0].AllRemainingCapacity;
                                // When the unit reports no cells, the cell list and the max and
                                // min statistics keep their previous values.
                                if (analogPack.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is rebuilt through the dispatcher on the UI
                                    // thread. BmsInstance.SelectPack is read when the delegate
                                    // runs, not when it is queued. The delegate captures
                                    // analogPack, so the decoded values stay available after this
                                    // method returns.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // A non-empty list means an earlier 0x44 reply may have
                                        // attached alarm and balancing flags to the cells. Those
                                        // flags are copied out before the list is cleared, so a
                                        // fresh voltage reading does not reset them to Normal
                                        // before the next 0x44 reply arrives.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Count > 0)
                                        {
                                            // Alarms and IsBalanced are snapshots in list order,
                                            // so position i holds the state of cell number i + 1.
                                            var Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            var IsBalanced = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                         .SingleBatteries)
                                            {
                                                Alarms.Add(item.Alarm);
                                                IsBalanced.Add(item.IsBalanced);
                                            }

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                .SingleBatteries.Clear();
                                            // Saved flags are reused only when the new cell count
                                            // does not exceed the old one. With 16 saved cells and
                                            // 16 new ones, each cell keeps its alarm. With 15
                                            // saved and 16 new, every cell starts as Normal and
                                            // not balanced, because the whole-count test fails.
                                            for (var i = 0; i < analogPack.packs[0].BatteryNum; i++)
                                            {
                                                // Cell numbers are 1-based for display, while i
                                                // indexes SingleBatteryVoltages from 0; that array
                                                // must hold at least BatteryNum entries.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                    .SingleBatteries.Add(new SingleBatteryVoltage(i + 1,
                                                        analogPack.packs[0].SingleBatteryVoltages[i],
                                                        analogPack.packs[0].BatteryNum <= Alarms.Count
                                                            ? Alarms[i]
                                                            : PACKData.AlarmEnum.Normal,
                                                        analogPack.packs[0].BatteryNum <= IsBalanced.Count
                                                            ? IsBalanced[i]
                                                            : false, false));
                                            }

                                            // The return ends the delegate, so the first-fill path
                                            // below runs only when the list started empty.
                                            return;
                                        }

                                        // First fill: there are no earlier flags, so the short
                                        // constructor is used and each cell takes the alarm and
                                        // balance defaults that SingleBatteryVoltage gives.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Clear();
                                        for (var i = 0; i < analogPack.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(new SingleBatteryVoltage(i + 1,
                                                    analogPack.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }));
                                    // These statistics are computed straight away on the receiving
                                    // thread, not inside the UI delegate, over the whole
                                    // SingleBatteryVoltages array. For voltages {3301, 3312, 3298,
                                    // 3312} the maximum is 3312 and the minimum is 3298; no unit
                                    // conversion is applied here.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MaxSingleBatteryVoltage =
                                        analogPack.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MinSingleBatteryVoltage =
                                        analogPack.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so ties go to the
                                    // lowest cell. With {3301, 3312, 3298, 3312} the maximum is
                                    // found at index 1, and MaxSingleIndex becomes 2, the 1-based
                                    // cell number.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                        Array.IndexOf(analogPack.packs[0].SingleBatteryVoltages, BmsInstance
                                            .MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    // The same lookup is used for the minimum: 3298 sits at index
                                    // 2, so MinSingleIndex is 3.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                        Array.IndexOf(analogPack.packs[0].SingleBatteryVoltages, BmsInstance
                                            .MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // The spread is taken from the two stored properties, so in
                                    // the example above VoltageDifference is 3312 - 3298 = 14.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MaxSingleBatteryVoltage -
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MinSingleBatteryVoltage;
                                }

                                // Temperature entries follow the same rebuild-on-UI-thread pattern
                                // as the cells, including the late read of SelectPack. When no
                                // sensors are reported, the list is left as it was.
                                if (analogPack.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // As with the cells, a non-empty list may carry alarms
                                        // from a 0x44 reply, which are saved here and reapplied
                                        // below.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                            .Count > 0)
                                        {
                                            // Unlike the cell branch, alarms are reused per index
                                            // whenever i < Alarms.Count. With 5 saved entries and
                                            // 6 sensors, the first five keep their alarms and the
                                            // sixth is Normal.
                                            var Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                         .Temperatures)
                                            {
                                                Alarms.Add(item.Alarm);
                                            }

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                .Clear();
                                            for (var i = 0; i < analogPack.packs[0].TemperatureNum; i++)
                                            {
                                                // Labels depend on position. The last sensor gets
                                                // ENVTemperatureHeader, the one before it
                                                // MOSTemperatureHeader, and all earlier ones the
                                                // numbered TemperatureHeader label. With
                                                // TemperatureNum 6, indices 0 to 3 are numbered 1 to
                                                // 4, index 4 is MOS and index 5 is ENV. With
                                                // TemperatureNum 1, the only sensor falls through to
                                                // ENV, because TemperatureNum - 2 is -1.
                                                if (i < analogPack.packs[0].TemperatureNum - 2)
                                                {
                                                    // Raw temperatures are tenths with an offset of
                                                    // 2730. A raw 2981 gives (2981 - 2730) * 0.1 = 25.1
                                                    // after rounding to one decimal.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                        .Add(new TemperatureInfo(
                                                            $"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}",
                                                            Math.Round((analogPack.packs[0].Temperatures[i] - 2730) *
                                                                       0.1, 1),
                                                            i < Alarms.Count()
                                                                ? Alarms[i]
                                                                : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == analogPack.packs[0].TemperatureNum - 2)
                                                {
                                                    // Index TemperatureNum - 2 takes the
                                                    // MOSTemperatureHeader label with no number
                                                    // appended.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                        .Add(new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                            Math.Round((analogPack.packs[0].Temperatures[i] - 2730) *
                                                                       0.1, 1),
                                                            i < Alarms.Count()
                                                                ? Alarms[i]
                                                                : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == analogPack.packs[0].TemperatureNum - 1)
                                                {
                                                    // Index TemperatureNum - 1 takes
                                                    // ENVTemperatureHeader. Together with the branch
                                                    // above, any count of two or more yields exactly two
                                                    // named entries at the end of the list.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                        .Add(new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "ENVTemperatureHeader"),
                                                            Math.Round((analogPack.packs[0].Temperatures[i] - 2730) *
                                                                       0.1, 1),
                                                            i < Alarms.Count()
                                                                ? Alarms[i]
                                                                : PACKData.AlarmEnum.Normal));
                                                }
                                            }

                                            // The return skips the first-fill path, mirroring the
                                            // cell delegate.
                                            return;
                                        }

                                        // First fill for temperatures uses the same labels and
                                        // conversion but passes no alarm argument, so
                                        // TemperatureInfo supplies its own default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                            .Clear();
                                        for (var i = 0; i < analogPack.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogPack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        $"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}",
                                                        Math.Round(
                                                            (analogPack.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogPack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round(
                                                            (analogPack.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            }
                                            else if (i == analogPack.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round(
                                                            (analogPack.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            }
                                        }
                                    }));
                                }

                                // CurrentMonitoringData is pointed at the selected slot
                                // immediately, while the cell and temperature list rebuilds may
                                // still be waiting in the dispatcher queue.
                                BmsInstance.CurrentMonitoringData =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // RestoreStatus is reached only when PACKAnalog yielded a first
                                // pack; the failure branch below does not call it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // In the failure path, the log entry is written only when
                                // SysConfig.Log is enabled. errIndex on the TaskManager is
                                // incremented either way, so error counting does not depend on
                                // logging.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                        break;
                    case 0x44:
                        if (_rpack.Bytes != null)
                        {
                            // The whole alarm decode sits inside try, so a malformed payload or an
                            // index outside MonitoringData ends in the catch below instead of
                            // leaving AnalyseData.
                            try
                            {
                                // PACKAlarms splits the payload into alarm and status fields per
                                // pack; only packs[0] is used, as in the 0x42 case.
                                var alarmPack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarmPack == null || alarmPack.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }

                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // This break, inside the try, leaves the switch directly, so
                                    // neither RestoreStatus nor any state update runs for a
                                    // rejected frame.
                                    break;
                                }

                                // VAlarm takes the PACKAllVoltage field of the alarm pack as it
                                // is.
                                BmsInstance.VAlarm = alarmPack.packs[0].PACKAllVoltage;

                                // The two equalisation bytes are turned into one boolean per cell
                                // by BalancedStatus2Array. The loop below indexes the result by
                                // cell position, so it must hold at least as many entries as
                                // SingleBatteryAlarms.
                                var isBalanceds =
                                    BalancedStatus2Array(new byte[]
                                    {
                                        alarmPack.packs[0].EqualisationStates1,
                                        alarmPack.packs[0].EqualisationStates2
                                    });
                                // Per-cell alarms are applied only when the cell list already has
                                // exactly as many entries as the alarm array. That list is built
                                // by the 0x42 case, so an alarm reply that arrives before its
                                // rebuild has run, or with a different cell count, leaves the
                                // cells untouched and raises no error.
                                if (alarmPack.packs[0].SingleBatteryAlarms != null && BmsInstance
                                        .MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==
                                    alarmPack.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int pags = 0;
                                         pags < alarmPack.packs[0].SingleBatteryAlarms.Length;
                                         pags++)
                                    {
                                        // Items are updated in place, so the collection itself is
                                        // not changed from this thread. The next 0x42 rebuild
                                        // copies these flags forward.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[pags]
                                            .Alarm = alarmPack.packs[0].SingleBatteryAlarms[pags];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[pags]
                                            .IsBalanced = isBalanceds[pags];
                                    }
                                }

                                // Temperature alarms follow the same exact-length rule against the
                                // Temperatures list built by 0x42.
                                if (alarmPack.packs[0].TemperatureAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
                                    alarmPack.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int pags = 0;
                                         pags < alarmPack.packs[0].TemperatureAlarms.Length;
                                         pags++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[pags]
                                            .Alarm = alarmPack.packs[0].TemperatureAlarms[pags];
                                    }
                                }

                                // *******主机完整充电
                                BmsInstance.PackStates.FullyCharge =
                                    (alarmPack.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // *******蓝牙状态
                                BmsInstance.PackStates.BTStatus =
                                    (alarmPack.packs[0].ProtectStates3 & 0x01) == 0x01;
                                // *******WIFI状态
                                BmsInstance.PackStates.WIFIStatus =
                                    (alarmPack.packs[0].ProtectStates3 & 0x02) == 0x02;

                                // *******充电MOS状态
                                BmsInstance.PackStates.UpdateChargeMOSState(
                                    (alarmPack.packs[0].InstructionsStates & 0x02) == 0x02);
                                // *******放电MOS状态
                                BmsInstance.PackStates.UpdateDisChargeMOSState(
                                    (alarmPack.packs[0].InstructionsStates & 0x04) == 0x04);
                                // *******加热
                                BmsInstance.PackStates.UpdateHeaterEnable(
                                    (alarmPack.packs[0].InstructionsStates & 0x80) == 0x80);
                                // *******交流输入
                                BmsInstance.PackStates.ACin =
                                    (alarmPack.packs[0].InstructionsStates & 0x20) == 0x20;
                                // *******限流
                                BmsInstance.PackStates.Limit =
                                    (alarmPack.packs[0].InstructionsStates & 0x01) == 0x01;

                                // *******系统锁机
                                BmsInstance.PackStates.UpdateSystemLockEnable(
                                    (alarmPack.packs[0].ControlStates & 0x40) == 0x40);
                                // *******充电中
                                BmsInstance.PackStates.NomalChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                // *******放电中
                                BmsInstance.PackStates.NomalDisChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // *******指示灯告警
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(
                                    !((alarmPack.packs[0].ControlStates & 0x20) == 0x20));
                                // *******限流
                                BmsInstance.PackStates.UpdateLimitEnable(
                                    !((alarmPack.packs[0].ControlStates & 0x10) == 0x10));
                                // *******蜂鸣器
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(
                                    (alarmPack.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are kept per pack at
                                // SelectPack - 1. Here GetFaultStr gets both error bytes; the 0xa1
                                // record branch calls it with one byte and calls GetProtectStr
                                // with three.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(
                                    alarmPack.packs[0].ErrStates, alarmPack.packs[0].ErrStates2);
                                // The protection text is built from three protect bytes plus
                                // InstructionsStates, which also drives several of the PackStates
                                // flags set above.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
                                    alarmPack.packs[0].ProtectStates1,
                                    alarmPack.packs[0].ProtectStates2, alarmPack.packs[0].InstructionsStates,
                                    alarmPack.packs[0].ProtectStates3);
                                // The warning text comes from the two alarm-state bytes.
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(
                                    alarmPack.packs[0].AlarmStates1, alarmPack.packs[0].AlarmStates2);

                                // The Current* properties are copied from the per-pack entries
                                // just filled, so after this reply they match the slot at
                                // SelectPack - 1.
                                BmsInstance.CurrentMalfunctionState =
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState =
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState =
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                //首次进入
                                if (DefaultStatus)
                                {
                                    //获取寻址状态
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                        !((alarmPack.packs[0].ControlStates & 0x08) == 0x08);
                                    // DefaultStatus limits this to the first successful alarm
                                    // reply. The system config keyed "0x99_0809" gets true when
                                    // bit 0x08 of ControlStates is clear and false when it is set.
                                    // Later replies leave whatever value it then holds.
                                    DefaultStatus = false;
                                }
                                
                                // RestoreStatus comes last, after every field has been applied; an
                                // exception anywhere above skips it.
                                GlobalMaster.RestoreStatus();
                            }
                            catch (Exception ex)
                            {
                                // The exception text is appended to the log message only when
                                // logging is enabled. errIndex is incremented regardless, as in
                                // the 0x42 failure path.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                        break;

                    // 签名
                    case 0xc1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The signature is read from the first 20 payload bytes as ASCII, so
                            // the payload must hold at least 20 bytes or GetString throws; bytes
                            // after the first 20 are ignored. NULs and spaces are stripped before
                            // the text is stored as SoftWareVersion.
                            var pack_id = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "")
                                .Replace(" ", "");
                            BmsInstance.SoftWareVersion = pack_id;
                        }

                        break;
                    // PACK软件版本,硬件版本
                    case 0xc6:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. A 30-byte payload gives pelen 20, with
                            // bytes 0 to 19 for software and 20 to 29 for hardware. A payload
                            // shorter than 10 bytes makes pelen negative, and GetString throws.
                            var pelen = _rpack.Bytes.Length - 10;
                            var softversion = Encoding.ASCII.GetString(_rpack.Bytes, 0, pelen).Replace("\0", "")
                                .Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = softversion;
                            var hardwareversion = Encoding.ASCII.GetString(_rpack.Bytes, pelen, 10).Replace("\0", "")
                                .Replace(" ", "");
                            BmsInstance.HardwareVersion = hardwareversion;
                        }

                        break;
                    // BMS厂商、类型,PackInfo
                    case 0xc2:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // bmslength is half of InfoLen and bounds how many payload characters
                            // are read. The first 20 characters form the BMS information and the
                            // rest the pack information. With InfoLen 80, bmslength is 40:
                            // characters 0 to 19 go to bmsinfoStr and 20 to 39 to batinfoStr.
                            var bmslength = _rpack.InfoLen / 2;
                            var info1 = new byte[20];
                            var isbatinfo = false;
                            // batteryinfoidx counts the characters after the first 20, so the
                            // pack-info range ends at bmslength.
                            var batteryinfoidx = bmslength - 20;
                            var batteryinfo = new byte[Math.Max(batteryinfoidx, 0)];
                            var bmsinfoStr = string.Empty;
                            var batinfoStr = string.Empty;
                            for (int i = 0; i < bmslength; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each step decodes the whole payload as ASCII and takes
                                    // character i, so Bytes must hold at least bmslength bytes or
                                    // Substring throws.
                                    var tempstr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsinfoStr += tempstr;
                                }
                                else
                                {
                                    isbatinfo = true;
                                    if ((i - 20) < batteryinfoidx)
                                    {
                                        var tempstr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        batinfoStr += tempstr;
                                    }
                                }
                            }

                            bmsinfoStr = bmsinfoStr.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is updated only when bmslength exceeds 20. A reply with 20
                            // or fewer characters leaves the previous PACKInfo in place, while
                            // BMSInfo is replaced on every reply.
                            if (isbatinfo)
                            {
                                batinfoStr = batinfoStr.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo =
                                    batinfoStr;
                            }

                            BmsInstance.BMSInfo = bmsinfoStr;
                        }

                        break;
                    //电池板记录
                    case 0xa1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload clears IsReadBoardRecords, which ends record
                            // reading. The null-payload else branch and the catch below clear it
                            // as well.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }

                            // A record is parsed in sequence through idx. A payload shorter than
                            // the layout expects throws IndexOutOfRangeException, and the catch
                            // turns that into the same stop as an empty payload, discarding the
                            // partial record.
                            try
                            {
                                var recordBinData = _rpack.Bytes;
                                var record = new SinglePackData();
                                // Every record is filed under pack 1, whatever address answered.
                                record.PackNo = 1;
                                var idx = 0;
                                var datetime = string.Empty;
                                // The first six bytes are the year offset from 2000, then month,
                                // day, hour, minute and second. They are appended as plain numbers
                                // without zero padding, so a month byte of 3 appears as "-3-". The
                                // 0xb1 time reply, by contrast, pads each field to two digits.
                                datetime += recordBinData[idx++] + 2000;
                                datetime += "-";
                                datetime += recordBinData[idx++].ToString();
                                datetime += "-";
                                datetime += recordBinData[idx++].ToString();
                                datetime += " ";
                                datetime += recordBinData[idx++].ToString();
                                datetime += ":";
                                datetime += recordBinData[idx++].ToString();
                                datetime += ":";
                                datetime += recordBinData[idx++].ToString();
                                record.DataTime = datetime;

                                // Index is the 1-based position the record will take, counted from
                                // BoardData before the add queued below has run.
                                record.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte is followed by two bytes per cell, high byte first.
                                // The pair 0x0C, 0xE4 gives (12 << 8) + 228 = 3300, which is
                                // stored unscaled.
                                var singleBMSNumber = recordBinData[idx++];
                                for (var j = 0; j < singleBMSNumber; j++)
                                {
                                    record.SingleBMSVoltages.Add(((recordBinData[idx++] << 8) +
                                                                  recordBinData[idx++]));
                                }

                                // Temperatures use the same count-then-pairs layout and convert as
                                // (raw - 2730) / 10. The pair 0x0B, 0xA5 is 2981 and becomes 25.1.
                                var TemperatureNumber = recordBinData[idx++];
                                for (var j = 0; j < TemperatureNumber; j++)
                                {
                                    var cacata = (((recordBinData[idx++] << 8) + recordBinData[idx++]) - 2730) /
                                                  10.0;
                                    record.Temperatures.Add(cacata);
                                }

                                // Casting to short makes the current signed before scaling. The
                                // pair 0xFB, 0x1E is 64286 unsigned and -1250 as a short, which
                                // gives -12.5 after division by 100.
                                record.Current = (short)((recordBinData[idx++] << 8) + recordBinData[idx++]) / 100.0;

                                // Total voltage is unsigned thousandths, so 0xCC, 0x74 (52340)
                                // becomes 52.34.
                                record.TotalVoltage =
                                    ((recordBinData[idx++] << 8) + recordBinData[idx++]) / 1000.0;
                                // Remaining and full capacity are stored as ten times their raw
                                // 16-bit values, so a raw 1000 becomes 10000.
                                record.RemainingCapacity = ((recordBinData[idx++] << 8) + recordBinData[idx++]) * 10;

                                record.FullCapacity = ((recordBinData[idx++] << 8) + recordBinData[idx++]) * 10;
                                // SOC is the remaining-to-full ratio times 100, rounded to a whole
                                // number and then clamped into the range 0 to 100 by the two
                                // checks below.
                                var currentValue = Math.Round(record.RemainingCapacity / record.FullCapacity * 100, 0);
                                if (currentValue > 100)
                                {
                                    currentValue = 100;
                                }

                                if (currentValue < 0)
                                {
                                    currentValue = 0;
                                }

                                record.SOC = currentValue;
                                // Five status bytes follow in a fixed order. They are passed by
                                // position to GetFaultStr, GetProtectStr and GetAlarmStr below.
                                var adr = recordBinData[idx++];
                                var arg = recordBinData[idx++];
                                var bms = recordBinData[idx++];
                                var can = recordBinData[idx++];
                                var chk = recordBinData[idx++];
                                byte cmd = 0;
                                // The sixth status byte is optional. It is read only when the
                                // record holds one more byte; otherwise cmd stays 0 for
                                // GetProtectStr.
                                if (recordBinData.Count() >= idx + 1)
                                {
                                    cmd = recordBinData[idx++];
                                }

                                // Max and Min need at least one cell. A record with a cell count
                                // of zero throws here and ends in the catch, which stops record
                                // reading.
                                record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                                record.SingleMinVoltage = record.SingleBMSVoltages.Min();

                                // The spread is in the same raw units as the cell voltages above.
                                record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;

                                record.ErrMsg = GetFaultStr(bms);
                                record.ProtectMsg = GetProtectStr(adr, arg, cmd);
                                record.WarnningMsg = GetAlarmStr(can, chk);

                                // The column-layout message carries this record's cell and
                                // temperature counts. It is sent while isGenedSaveRecordsCloumn is
                                // false, and this branch does not change that flag.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(
                                        new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()),
                                        "GenBoardColumn");
                                }

                                // The record is added on the UI thread, and the ScrollLast1
                                // message is sent after the add inside the same delegate.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(record);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                }));
                            }
                            catch (Exception ex)
                            {
                                // Any parse failure stops record reading rather than skipping one
                                // record; the exception itself is not logged.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also ends record reading, but unlike an empty one it
                            // skips RestoreStatus.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        break;
                    //时间响应
                    case 0xb1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var hex = _rpack.Bytes;
                            var bmstime = string.Empty;
                            // The time reply packs the year offset from 2000, month, day, hour,
                            // minute and second into the first six bytes, so the payload needs at
                            // least six. Fields after the year are padded with D2, so a minute
                            // byte of 7 prints as "07".
                            bmstime += hex[0] + 2000;
                            bmstime += "-";
                            bmstime += hex[1].ToString("D2");
                            bmstime += "-";
                            bmstime += hex[2].ToString("D2");
                            bmstime += " ";
                            bmstime += hex[3].ToString("D2");
                            bmstime += ":";
                            bmstime += hex[4].ToString("D2");
                            bmstime += ":";
                            bmstime += hex[5].ToString("D2");
                            BmsInstance.BMSTime = bmstime;
                            // Every parsed time reply is followed by a one-second success pulse.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    //写入成功  读取成功

                    //参数配置第一组
                    case 0xd0:
                        // The settings sequence works in pairs: a write acknowledgement only
                        // updates the progress text, while the matching read reply also decodes
                        // values. Step numbers do not follow command order. For example, 0xd4
                        // reports step 4 while 0xd6 reports step 3, and 0xa8 and 0xa0 share step
                        // 13.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero num marks the write as rejected: ShowExecuting is cleared
                            // and ShowErr pulses for two seconds. The progress text below is still
                            // updated, so a rejected step does not halt the sequence in this
                            // method.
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

                            // ReadStatu shows the localised Writing text with the step count, here
                            // step 1 of 15.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                        }

                        break;
                    case 0xd1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // For reads, a non-zero num also pulses the error, but decoding of the
                            // payload below still runs.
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

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                            // This reply is 8 bytes long: an enable byte, three big-endian 16-bit
                            // thresholds and one delay byte. The same layout is used by 0xd3, 0xd5
                            // and 0xd7 for FormCfg1 entries 1, 2 and 3.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            // Any non-zero enable byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = bti[len++] != 0;
                            // Thresholds are thousandths, rendered with three decimals. The pair
                            // 0x0E, 0x74 is 3700 and is passed as "3.700".
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[0]
                                .SetWarnningValue(Math.Round(SCL / 1000.0, 3).ToString("F3"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[0]
                                .SetProtectValue(Math.Round(SPV / 1000.0, 3).ToString("F3"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[0]
                                .SetProtectionRecoveryValue(Math.Round(SRV / 1000.0, 3).ToString("F3"));
                            // The delay byte is scaled by 100 and passed as text, so a byte of 10
                            // becomes "1000".
                            var PD = bti[len++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((PD * 100).ToString());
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 2; its read counterpart 0xd3 fills FormCfg1[1].
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                            // Step 2 decodes into FormCfg1[1] using the 0xd1 layout.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.FormCfg1[1].IsEnable = bti[len++] != 0;
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[1]
                                .SetWarnningValue(Math.Round(SCL / 1000.0, 3).ToString("F3"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[1]
                                .SetProtectValue(Math.Round(SPV / 1000.0, 3).ToString("F3"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[1]
                                .SetProtectionRecoveryValue(Math.Round(SRV / 1000.0, 3).ToString("F3"));
                            var PD = bti[len++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((PD * 100).ToString());
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 4; its read counterpart is 0xd5.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                            // Step 4 decodes into FormCfg1[2] using the 0xd1 layout.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.FormCfg1[2].IsEnable = bti[len++] != 0;
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[2]
                                .SetWarnningValue(Math.Round(SCL / 1000.0, 3).ToString("F3"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[2]
                                .SetProtectValue(Math.Round(SPV / 1000.0, 3).ToString("F3"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[2]
                                .SetProtectionRecoveryValue(Math.Round(SRV / 1000.0, 3).ToString("F3"));
                            var PD = bti[len++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((PD * 100).ToString());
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 3, although its command comes after the step 4
                            // command; the read counterpart is 0xd7.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                            // Step 3 decodes into FormCfg1[3] using the 0xd1 layout.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.FormCfg1[3].IsEnable = bti[len++] != 0;
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[3]
                                .SetWarnningValue(Math.Round(SCL / 1000.0, 3).ToString("F3"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[3]
                                .SetProtectValue(Math.Round(SPV / 1000.0, 3).ToString("F3"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg1[3]
                                .SetProtectionRecoveryValue(Math.Round(SRV / 1000.0, 3).ToString("F3"));
                            var PD = bti[len++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((PD * 100).ToString());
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 5; its read counterpart 0xd9 fills BmsCfgs[0].
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                            // Step 5 fills BmsCfgs[0] with an enable byte, two raw 16-bit values
                            // for Configs 0 and 1, and a byte times 100 for Configs 2. The bytes
                            // 0x01, 0x00, 0x3C, 0x00, 0x1E, 0x05 give enabled, 60, 30 and 500.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = bti[len++] != 0;
                            var BT = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(BT);
                            var CT = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(CT);
                            var CDT = bti[len++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(CDT * 100);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 6; its read counterpart 0xdb fills BmsCfgs[2].
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                            // Step 6 fills BmsCfgs[2]. Its two 16-bit values are read as signed
                            // and stored as magnitudes, so 0xFF, 0x38 (-200) is stored as 200.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = bti[len++] != 0;
                            // Math.Abs on a short rejects only -32768, so the raw pair 0x80, 0x00
                            // makes it throw OverflowException.
                            var BDC = (short)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(BDC));
                            var BRC = (short)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(BRC));
                            var BDI = bti[len++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(BDI * 100);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 9; its read counterpart 0xdd fills FormCfg2
                            // entries 0 and 2.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                            // Step 9 carries two threshold triples that share one enable byte, so
                            // the payload holds 13 bytes. The first triple goes to FormCfg2[0] and
                            // the second to FormCfg2[2].
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.FormCfg2[0].IsEnable = bti[len++] != 0;
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            // Thresholds here are tenths, offset by 273 after rounding. A raw 2981
                            // gives 298.1 - 273 = 25.10, formatted with two decimals.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(SCL / 10.0, 2) - 273).ToString("F2"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(SPV / 10.0, 2) - 273).ToString("F2"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[0]
                                .SetProtectionRecoveryValue((Math.Round(SRV / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own and copies the state just
                            // read for FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var SCLC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[2]
                                .SetWarnningValue((Math.Round(SCLC / 10.0, 2) - 273).ToString("F2"));
                            var SPVC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(SPVC / 10.0, 2) - 273).ToString("F2"));
                            var SRVC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[2]
                                .SetProtectionRecoveryValue((Math.Round(SRVC / 10.0, 2) - 273).ToString("F2"));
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 10; its read counterpart 0xdf fills FormCfg2
                            // entries 1 and 3.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                            // Step 10 uses the same 13-byte layout as 0xdd, filling FormCfg2[1]
                            // and then FormCfg2[3] with the shared enable state.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.FormCfg2[1].IsEnable = bti[len++] != 0;
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(SCL / 10.0, 2) - 273).ToString("F2"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(SPV / 10.0, 2) - 273).ToString("F2"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[1]
                                .SetProtectionRecoveryValue((Math.Round(SRV / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var SCLC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[3]
                                .SetWarnningValue((Math.Round(SCLC / 10.0, 2) - 273).ToString("F2"));
                            var SPVC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(SPVC / 10.0, 2) - 273).ToString("F2"));
                            var SRVC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[3]
                                .SetProtectionRecoveryValue((Math.Round(SRVC / 10.0, 2) - 273).ToString("F2"));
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 7; its read counterpart 0xe3 fills entries in
                            // both BmsCfgs[2] and BmsCfgs[0].
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                            // Step 7 has no enable byte. It holds a signed pair for
                            // BmsCfgs[2].Configs[3] and a byte times 25 for Configs[4], then the
                            // same pair-and-byte shape for BmsCfgs[0].Configs[3] and [4]. A byte
                            // of 4 becomes 100.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var BDCC = (short)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(BDCC));
                            var BDCD = bti[len++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(BDCD * 25);
                            var CDC = (short)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(CDC));
                            var CDD = bti[len++];
                            BmsInstance.BmsCfgs[0].Configs[4].SetValue(CDD * 25);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 11; its read counterpart is 0xe5.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                            var bti = _rpack.Bytes;
                            var len = 0;
                            // Step 11 reads a single byte without advancing len and stores it
                            // times 25 in BmsCfgs[2].Configs[5], so a byte of 8 becomes 200.
                            var BCT = bti[len];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(BCT * 25);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 13; its read counterpart is 0xa0, not 0xa9.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                            // Step 13 fills Configs 2 and 3 of BmsCfgs[3]. The first is a 16-bit
                            // value divided by 1000 as a double, so 3000 becomes 3.0; the second
                            // is a raw 16-bit value.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var down = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue((down / 1000.0));
                            var time = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(time);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 12; its read counterpart is 0xb6.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                            // Step 12 uses the 0xa0 layout but fills Configs 0 and 1 of
                            // BmsCfgs[3].
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var down = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((down / 1000.0));
                            var time = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(time);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 8; its read counterpart 0xaf fills BmsCfgs[1].
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                            // Step 8 fills BmsCfgs[1] from five bytes: a 16-bit value scaled by
                            // 1/1000, a raw 16-bit duration and a raw recovery byte.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var down = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue((down / 1000.0));
                            var duration = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(duration);
                            var recovery = bti[len++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(recovery);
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            // This is write step 14; its read counterpart is 0xe1.
                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                        }

                        break;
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu =
                                $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                            // Step 14 decodes one block of 7 bytes, an enable byte plus three
                            // thresholds, into FormCfg2[4], using the temperature scaling of 0xdd.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            BmsInstance.FormCfg2[4].IsEnable = bti[len++] != 0;
                            var MCTW = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(MCTW / 10.0, 2) - 273).ToString("F2"));
                            var MCTP = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(MCTP / 10.0, 2) - 273).ToString("F2"));
                            var MCTPR = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[4]
                                .SetProtectionRecoveryValue((Math.Round(MCTPR / 10.0, 2) - 273).ToString("F2"));
                        }

                        break;
                    case 0xe6:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The final write acknowledgement clears ShowExecuting at once, even
                            // on success, and empties ReadStatu, which ends the progress display.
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
                    case 0xe7:
                        if (_rpack.Bytes != null)
                        {
                            // The final read also clears ShowExecuting and empties ReadStatu
                            // before it decodes anything.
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

                            var bti = _rpack.Bytes;
                            var len = 0;
                            // The order here is the reverse of 0xdd: the first triple fills
                            // FormCfg2[6] and the second fills FormCfg2[5].
                            BmsInstance.FormCfg2[6].IsEnable = bti[len++] != 0;
                            var SCL = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(SCL / 10.0, 2) - 273).ToString("F2"));
                            var SPV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(SPV / 10.0, 2) - 273).ToString("F2"));
                            var SRV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[6]
                                .SetProtectionRecoveryValue((Math.Round(SRV / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[5] copies the enable state of FormCfg2[6], because the
                            // block has only one enable byte.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var SCLC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[5]
                                .SetWarnningValue((Math.Round(SCLC / 10.0, 2) - 273).ToString("F2"));
                            var SPVC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(SPVC / 10.0, 2) - 273).ToString("F2"));
                            var SRVC = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.FormCfg2[5]
                                .SetProtectionRecoveryValue((Math.Round(SRVC / 10.0, 2) - 273).ToString("F2"));
                        }

                        break;
                    //参数配置第三组
                    case 0xa6:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Three 16-bit values are each stored times ten, so 0x01, 0x2C (300)
                            // becomes 3000. SetValue is assigned as a property here rather than
                            // called, and no num check is made before the success pulse.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var RCA = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = RCA * 10;
                            var RUV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = RUV * 10;
                            var BUV = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = BUV * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    case 0xed:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // One raw 16-bit value goes to SystemCfgs[3].Configs[0]; any payload
                            // bytes after the first two are ignored.
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var RCT = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = RCT;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    case 0xeb:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bti = _rpack.Bytes;
                            var len = 0;
                            // A three-byte reply is read as CAN protocol, RS485 protocol and mode,
                            // in that order. Any other length sets all three to -1, while the 0x62
                            // case sets Mode to -2.
                            if (bti.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = bti[len++];
                                BmsInstance.ProtocolSetting.RS485Protocol = bti[len++];
                                BmsInstance.ProtocolSetting.Mode = bti[len++];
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
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bti = _rpack.Bytes;
                            var len = 0;
                            // The layout is a CAN count followed by that many protocol serial
                            // bytes, then an RS485 count followed by its serials. The bytes 02,
                            // 01, 05, 01, 03 add serials 1 and 5 to CANProtocolList and 3 to
                            // RS485ProtocolList. Both lists are appended to; this case does not
                            // clear them first.
                            var canNum = bti[len++];
                            BmsInstance.CANProtocolNumber = canNum;
                            for (var i = 0; i < canNum; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(bti[len++]));
                            }

                            var rs485 = bti[len++];
                            BmsInstance.RS485ProtocolNumber = rs485;
                            for (var i = 0; i < rs485; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bti[len++]));
                            }
                        }

                        break;
                    case 0x61:
                        if (_rpack.Bytes != null)

                        {
                            GlobalMaster.RestoreStatus();
                            var bti = _rpack.Bytes;
                            var len = 0;
                            var upperComputer = string.Empty;

                            // PACKCOMMAND[0] of 0 selects ASCII decoding. PACKCOMMAND[1] of 1
                            // selects the RS485 list, and any other value the CAN list.
                            // PACKCOMMAND[2] must equal the count byte, or the whole reply is
                            // ignored.
                            var num = bti[len++];
                            var isEnglish = _rpack.PACKCOMMAND[0] == 0;
                            if (num == _rpack.PACKCOMMAND[2])
                            {
                                var list = _rpack.PACKCOMMAND[1] == 1
                                    ? BmsInstance.RS485ProtocolList
                                    : BmsInstance.CANProtocolList;
                                for (var i = 0; i < num; i++)
                                {
                                    // Each entry is a serial byte followed by a NUL-terminated
                                    // name. The inner loops stop at the NUL or at the end of the
                                    // payload, which leaves len on the next entry. The bytes 02,
                                    // 01, 'A', 'B', 00, 03, 'C', 00 name serial 1 "AB" and serial
                                    // 3 "C".
                                    var protocolNumber = bti[len++];
                                    var upperComputerChar =
                                        "";
                                    if (isEnglish)
                                    {
                                        while (len < bti.Length)
                                        {
                                            var character = Encoding.ASCII.GetString(bti, len++, 1);
                                            if (character == "\0")
                                            {
                                                break;
                                            }

                                            upperComputerChar += character;
                                        }
                                    }
                                    else
                                    {
                                        var bytelist = new List<byte>();
                                        while (len < bti.Length)
                                        {
                                            var character = bti[len++];
                                            if (character == 0)
                                            {
                                                break;
                                            }

                                            bytelist.Add(character);
                                        }

                                        // For non-ASCII names, the first hex digit of the first
                                        // byte selects the decoder. Bytes 0xE0 to 0xEF, which
                                        // begin three-byte UTF-8 sequences, choose UTF-8, and
                                        // anything else chooses GB2312. An empty name gives an
                                        // empty hex string and decodes to an empty string.
                                        if (BitConverter.ToString(bytelist.ToArray()).Replace("-", "")
                                            .StartsWith("E"))
                                        {
                                            upperComputerChar =
                                                Encoding.UTF8.GetString(bytelist.ToArray());
                                        }
                                        else
                                        {
                                            upperComputerChar =
                                                Encoding
                                                    .GetEncoding("GB2312").GetString(bytelist
                                                        .ToArray());
                                        }
                                    }

                                    // Names are attached only to items already in the list with a
                                    // matching ProtocolSerial, so the 0x60 reply must have filled
                                    // the list first; serials with no match are dropped.
                                    var protocolItem = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (protocolItem != null)
                                    {
                                        protocolItem.ProtocolName = upperComputerChar;
                                    }
                                }
                            }
                        }

                        break;
                    case 0x62:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bti = _rpack.Bytes;
                            var len = 0;
                            // A two-byte reply holds the active CAN and RS485 serials, which are
                            // converted to positions in their lists. With CANProtocolList serials
                            // [1, 5], a byte of 5 sets CanProtocol to 1. A serial that is not
                            // found leaves that setting unchanged.
                            if (bti.Length == 2)
                            {
                                var canProtocol = bti[len++];
                                for (var i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }

                                var rs485Protocol = bti[len++];
                                for (var i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }

                                // Mode is set to -2 in both branches of this case, whether or not
                                // the reply had two bytes.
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
                    //查询版本信息
                    case 0x64:
                        if (_rpack.Bytes != null)
                        {
                            // These extended queries do not call RestoreStatus. Instead, they
                            // reset the communication counter for the pack selected in
                            // SerialConnectViewModel and set Analysed on the TaskManager. Both
                            // happen before num is checked, so they also happen when num is
                            // non-zero.
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                            var bti = _rpack.Bytes;
                            var len = 0;
                            // The first byte is the result: 1 means data follows. Otherwise, a
                            // result of 0 means the command is not supported, and anything
                            // else is an error.
                            if (bti[len++] == 1)
                            {
                                // The status byte at index 1 picks a localised label. Values above
                                // 4 show the fixed text Unknown, which is not localised.
                                var validStatus = bti[len++];
                                switch (validStatus)
                                {
                                    //离线
                                    case 0x00:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;
                                    //配网中
                                    case 0x01:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                        break;
                                    //连接中
                                    case 0x02:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;
                                    //在线
                                    case 0x03:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Online");
                                        break;
                                    //未绑定
                                    case 0x04:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            "Unknown";
                                        break;
                                }

                                //BMS蓝牙MAC地址
                                var dataBytesHeadNum = new byte[6];
                                // The six bytes starting at index 2 are shown as 12 upper-case hex
                                // digits, with the dashes of BitConverter.ToString removed.
                                // Array.Copy does not move len, hence the explicit advance by 6.
                                Array.Copy(_rpack.Bytes, len, dataBytesHeadNum, 0, 6);
                                string lastStr =
                                    BitConverter.ToString(dataBytesHeadNum).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue =
                                    lastStr;
                                len += 6;

                                //DeviceKey
                                var deviceKeyLen = bti[len++];
                                // This is a length-prefixed field: a length byte, then that many
                                // ASCII bytes, with NULs and spaces removed. A length byte of 3
                                // consumes four bytes in total, moving len from 8 to 12.
                                var deviceKeyResult = Encoding.ASCII.GetString(_rpack.Bytes, len, deviceKeyLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue =
                                    deviceKeyResult;
                                len += deviceKeyLen;

                                //DeviceSecret
                                var deviceSecretLen = bti[len++];
                                // The next field has the same length-prefixed shape and is stored
                                // in Configs[3].
                                var deviceSecretResult = Encoding.ASCII.GetString(_rpack.Bytes, len, deviceSecretLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue =
                                    deviceSecretResult;
                                len += deviceSecretLen;

                                //TLVersion
                                var tlVersion = bti[len++];
                                // This is a single byte shown as its decimal value, so 0x0A
                                // displays as "10".
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue =
                                    tlVersion.ToString();

                                //CTLVersion
                                var ctlVersionLen = bti[len++];
                                // The last two fields repeat the length-prefixed shape. len is not
                                // advanced after the final one, because nothing is read after it.
                                var ctlVersionResult = Encoding.ASCII.GetString(_rpack.Bytes, len, ctlVersionLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue =
                                    ctlVersionResult;
                                len += ctlVersionLen;

                                //SWVersion
                                var swVersionLen = bti[len++];
                                var swVersionResult = Encoding.ASCII.GetString(_rpack.Bytes, len, swVersionLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue =
                                    swVersionResult;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                break;
                            }

                            // This tests the result byte again.
                            if (bti[0] == 0)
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
                    //查询OTA升级信息
                    case 0x66:
                        if (_rpack.Bytes != null)

                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                            var bti = _rpack.Bytes;
                            var len = 0;
                            // A result byte of 1 is followed by a length byte and that many ASCII
                            // bytes, which are stored in SystemCfgs[9].Configs[0].
                            if (bti[len++] == 1)
                            {
                                var byteArrayLen = bti[len++];
                                var byteArrayResult = Encoding.ASCII.GetString(_rpack.Bytes, len, byteArrayLen)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue =
                                    byteArrayResult;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                                break;
                            }


                            // As in 0x64, a result of 0 shows the unsupported pulse, and any value
                            // other than 0 or 1 shows the error pulse.
                            if (bti[0] == 0)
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
                    //查询背光参数
                    case 0x67:
                        if (_rpack.Bytes != null)

                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                            var bti = _rpack.Bytes;

                            // This reply is read at fixed offsets rather than through a running
                            // len. bti[5] is the result: 0 for success and 1 for unsupported, the
                            // reverse of the 0x64 and 0x66 convention, where 1 means data follows.
                            // The payload must reach index 5, and index 8 for the signal queries.
                            if (bti[5] == 0)
                            {
                                // Bytes 3 and 4 form a big-endian parameter code, so 0x0F, 0x04
                                // gives 0x0f04.
                                switch ((bti[3] << 8) + bti[4])
                                {
                                    //设置背光数据
                                    case 0x0f03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    //查询蓝牙信号
                                    case 0x0f04:
                                        // A positive signal byte is displayed with the suffix
                                        // "dbm*(-1)", so 65 shows as "65 dbm*(-1)". A byte of 0
                                        // shows the localised BlueToothName text followed by
                                        // HasErr and pulses an error.
                                        if (bti[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
                                                bti[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
                                                $"{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;
                                    //查询WIFI信号
                                    case 0x0f05:
                                        // The same rule applies to the 0x0f05 query, which writes
                                        // to SystemCfgs[11] and uses the SSID label on failure.
                                        if (bti[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
                                                bti[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
                                                $"{ResourceManager.Current.GetStringResourceByKey("SSID")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;
                                    //未知参数
                                    default:
                                        // Any other parameter code is treated as an error, even
                                        // though the result byte reported success.
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }

                                // This break leaves the outer case; the inner breaks only ended
                                // the parameter switch.
                                break;
                            }

                            // Result values other than 0 and 1 fall through to the error pulse
                            // below.
                            if (bti[5] == 1)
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
                    //查询MCU工作状态
                    case 0x80:
                        if (_rpack.Bytes != null)

                        {
                            BootStrapper.Resolve<TaskManager>()
                                .communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                            // This reply is four bytes: clock type (0 external, otherwise
                            // internal), status (0 normal, otherwise abnormal), and a big-endian
                            // 16-bit time shown as a decimal string, so 0x01, 0x2C shows "300".
                            var bti = _rpack.Bytes;
                            var len = 0;
                            //工作时钟类型
                            BmsInstance.MCUFreqClockType = bti[len++] == 0
                                ? ResourceManager.Current.GetStringResourceByKey("external")
                                : ResourceManager.Current.GetStringResourceByKey("internal");
                            //MCU工作状态异常信息
                            BmsInstance.AbnormalStatusOfMCU = bti[len++] == 0
                                ? ResourceManager.Current.GetStringResourceByKey("normal")
                                : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            //MCU时间值
                            var mcuTime = (ushort)((bti[len++] << 8) + bti[len++]);
                            BmsInstance.InternalMCUOperatingTime = mcuTime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    //响应OTA开始指令
                    case 0xFF:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only a num of 0 is examined. Any other num, a payload of 25 bytes or
                            // fewer, or a first byte other than 0xE5 produces no feedback beyond
                            // RestoreStatus.
                            if (_rpack.num == 0)
                            {
                                var cd = _rpack.Bytes;
                                if (cd.Length > 25 && cd[0] == 0xe5)
                                {
                                    // The first 25 bytes are compared with a fixed byte sequence:
                                    // an exact match pulses success, and anything else pulses
                                    // error. The first-byte check above sends most mismatches away
                                    // before this comparison.
                                    if (new byte[]
                                        {
                                            0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF,
                                            0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7,
                                            0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                        }.SequenceEqual(cd.Take(25)))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    }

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
                    //默认应答
                    default:
                        if (_rpack.Bytes != null)
                        {
                            // Unlisted commands are treated as plain acknowledgements. A num of 0
                            // pulses success and any other num pulses error, with RestoreStatus in
                            // both paths. A null payload gives no feedback and no RestoreStatus.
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

                            GlobalMaster.RestoreStatus();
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
