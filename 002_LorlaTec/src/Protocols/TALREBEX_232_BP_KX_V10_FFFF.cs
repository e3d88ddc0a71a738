/*
 * Decodes each reply packet from a serial BMS link by its command byte and writes the results into
 * the shared BmsInstance state that the monitoring and settings views read. AnalyseData is the
 * single entry point. One switch routes each kind of reply to its own parsing block: live analog
 * data, alarm and status bits, version strings, history records, threshold configuration and
 * protocol lists. Most branches that accept a reply zero the per-pack communication and timeout
 * counters in TaskManager and set Analysed, while a rejected monitoring packet increments errIndex
 * instead. Changes to observable collections are posted to the UI thread through DispatcherHelper,
 * and short-lived success or error flags are toggled on thread-pool tasks. The alarm reply only
 * updates per-cell and per-probe alarms when the lists built by the analog reply have matching
 * lengths, so a 0x42 reply should have been handled for the pack before 0x44 can fill them in.
 */
using Aspose.Cells;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;

using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace LorlaTec.Protocols
{
    public partial class TALREBEX_232_BP_KX_V10_FFFF: RS232Protocal
    {
        /// <summary>
        /// Handles one received packet. The code reads these fields of it: cmd picks the branch,
        /// Bytes is the payload, num is tested as a status in several branches (nonzero usually
        /// leads to an error flash), adr is copied to CurrentAdr, and InfoLen and the PACKCOMMAND
        /// bytes feed the parsers. A null payload makes nearly every branch do nothing. In most
        /// accepting branches, the TaskManager bookkeeping (communication and TimeOutTimes set to
        /// zero, Analysed set to true) is what marks the request as answered.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Command bytes that have no case of their own reach the default branch. That branch
            // only reports success or failure based on num; it parses nothing.
            switch (_rpack.cmd)
            {
                // The payload is not read here; only num decides the outcome. A num of 9 shows a
                // fault notice, and any other value shows the short success flash. RestoreStatus
                // is called on both paths.
                case 0x63://功能设置
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates UI elements, so it is marshalled onto the dispatcher
                        // thread. The title and message come from string resources, and the 3 and
                        // the error icon are passed straight through to the notice.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                            ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3,
                                            MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();    
                        // ShowSuccess is raised, held for one second and lowered on a thread-pool
                        // task, so the one-second sleep never blocks the thread that is parsing
                        // packets. Views bound to ShowSuccess see it as true for about a second.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    
                    break;
                // Only payloads of at least 20 bytes are accepted. A shorter or null payload
                // leaves OldProtocol unchanged, and in that case RestoreStatus is not called
                // either.
                case 0x00://协议版本
                    if (_rpack.Bytes != null&&(_rpack.Bytes.Length>=20))
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, not just its first 20 bytes. The
                        // two Replace calls then strip NUL padding and spaces, so a field such as
                        // "AB 12" followed by NULs ends up as "AB12".
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length))??"";
                        BmsInstance.OldProtocol = (BmsInstance.OldProtocol).Replace("\0", "");
                        BmsInstance.OldProtocol = (BmsInstance.OldProtocol).Replace(" ", "");
                    }
                    break;
                // The first payload byte is passed to InitPACKS. An empty, non-null payload would
                // make the index throw, because only null is checked. After initialisation, the
                // reply is counted as answered.
                case 0x90://初始化数据
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These TaskManager arrays are indexed directly by the view model's
                        // SelectPack with no -1. The monitoring data further down is indexed by
                        // BmsInstance.SelectPack - 1 instead, so the two selections use different
                        // bases.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the raw analog payload. The second argument is true
                        // only when the first PACKCOMMAND byte is 0xFF, and the address and
                        // InfoLen are passed through unchanged.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes,_rpack.PACKCOMMAND[0]==0xFF, _rpack.adr,_rpack.InfoLen);
                        // packindex is fixed at 0, so only the first parsed pack is used. Later
                        // references to packs[0] therefore point at the same entry as
                        // packs[packindex].
                        int packindex = 0 ;
                        // This guard covers a null parser result, a null or empty packs array and
                        // a null first entry. Any of these sends the packet to the else branch,
                        // which logs it and increments errIndex.
                        if (packAnalog != null && packAnalog.packs != null&&packAnalog.packs.Length>packindex&&packAnalog.packs[packindex]!=null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;

                            // The sum of the individual cell readings is compared with the pack
                            // total reported in the same packet, to catch a corrupted or
                            // misaligned payload.
                            double singletotal = 0.0;
                            foreach(double v in packAnalog.packs[packindex].SingleBatteryVoltages)
                            {
                                singletotal+= v;
                            }

                            // The sum must lie within 80% to 120% of PackAllVoltage, with both
                            // values in raw units. For example, a total of 52000 gives a window of
                            // 41600 to 62400. Sixteen cells of 3300 sum to 52800 and pass, while a
                            // payload that lost several cell values would fall below the lower
                            // bound and be discarded.
                            if(singletotal<packAnalog.packs[packindex].PackAllVoltage*0.8 || singletotal > packAnalog.packs[packindex].PackAllVoltage*1.2)
                            {
                                // Logging happens only when the system configuration enables it.
                                // errIndex is incremented whether or not the log line is written.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                // This break leaves the switch, not a loop. Nothing in
                                // MonitoringData is touched, and the communication and timeout
                                // counters are not reset for this packet.
                                break;
                            }


                            // MonitoringData is indexed from zero while SelectPack counts from
                            // one, hence the -1. The total is divided by 1000 and the current by
                            // 100: raw 52000 becomes 52.0, and raw -1500 becomes -15.0. The sign
                            // of the current is later used by 0x44 to decide between charge and
                            // discharge.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllVoltage = packAnalog.packs[packindex].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent = packAnalog.packs[packindex].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectSOH = packAnalog.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectSOC = packAnalog.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Cycles = packAnalog.packs[packindex].Cycles;

                            // Both capacities are copied without scaling. The history record in
                            // 0xA1 multiplies its capacity fields by 10, so the two screens do not
                            // share a scale.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].RemainingCapacity = packAnalog.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].FullCapacity = packAnalog.packs[packindex].PackFullyCapacity;

                            // The cell list and the min/max statistics are refreshed only when the
                            // pack reports at least one cell. Otherwise the previous values stay
                            // on screen.
                            if (packAnalog.packs[packindex].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection bound to the view, so
                                // it is rebuilt on the UI thread. The lambda reads
                                // BmsInstance.SelectPack when it actually runs, not when it is
                                // queued.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When the list already has entries, the alarm and balance
                                    // flags set by an earlier 0x44 reply are captured first. This
                                    // way the rebuilt list keeps them between two analog
                                    // refreshes.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries
                                               .Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> singlealarm =
                                            new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> singlebalanced =
                                            new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage sb in BmsInstance.MonitoringData[BmsInstance.SelectPack-1]
                                                                                           .SingleBatteries)
                                        {
                                            singlealarm.Add(sb.Alarm);
                                            singlebalanced.Add(sb.IsBalanced);
                                        }
                                        // The list is cleared and re-added rather than updated in
                                        // place, so its length always follows BatteryNum from this
                                        // packet.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries
                                                   .Clear();
                                        for (int i = 0;
                                             i < packAnalog.packs[packindex].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the old list held
                                            // at least BatteryNum entries, which also keeps
                                            // singlealarm[i] in range. If the count grows, for
                                            // example from 15 to 16 cells, every cell starts with
                                            // alarm 0 and not balanced until the next 0x44 reply.
                                            // The final false is passed for every rebuilt cell.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                                         packAnalog.packs[0].SingleBatteryVoltages[i],
                                                                         (PACKData.AlarmEnum)(packAnalog.packs[0]
                                                                                                                 .BatteryNum <=
                                                                                              singlealarm.Count
                                                                                                  ? (int)singlealarm[i]
                                                                                                  : 0),
                                                                         packAnalog.packs[0]
                                                                                   .BatteryNum <=
                                                                         singlebalanced.Count
                                                                             ? singlebalanced[i]
                                                                             : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // This is the first fill for this pack. It uses the
                                        // two-argument constructor, so alarm and balance take that
                                        // constructor's defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries
                                                   .Clear();
                                        for (int i = 0;
                                             i < packAnalog.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                                         packAnalog.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min are computed on the calling thread, directly from
                                // the parsed array rather than from the collection. They are
                                // therefore already current while the UI rebuild is still queued.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage =
                                    packAnalog.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage =
                                    packAnalog.packs[packindex].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, and the +1
                                // makes it one-based. For cells [3300, 3310, 3290, 3310], the max
                                // is 3310 at index 2 (the first occurrence wins), the min is 3290
                                // at index 3, and the difference is 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleIndex =
                                    Array.IndexOf(packAnalog.packs[packindex].SingleBatteryVoltages,
                                                  BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage) +
                                    1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleIndex =
                                    Array.IndexOf(packAnalog.packs[packindex].SingleBatteryVoltages,
                                                  BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage) +
                                    1;
                                // The difference stays in the same raw unit as the cell readings;
                                // no scaling is applied here.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage;
                            }

                            // The temperature list follows the same pattern as the cell list: it
                            // is rebuilt on the UI thread and keeps earlier alarms when the list
                            // already had entries.
                            if (packAnalog.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Earlier temperature alarms, set by 0x44, are saved by
                                    // position before the list is cleared.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempalarm =
                                            new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo t in BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures)
                                        {
                                            tempalarm.Add(t.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Clear();
                                        // All probes except the last two are numbered with
                                        // TemperatureHeader plus a one-based index. The
                                        // second-to-last probe gets the MOS header and the last
                                        // gets the ENV header. With TemperatureNum 6 this yields
                                        // probes 1 to 4, then MOS, then ENV. With TemperatureNum
                                        // 1, only the ENV entry is produced.
                                        for (int i = 0;
                                             i < packAnalog.packs[packindex].TemperatureNum; i++)
                                        {
                                            // A raw value becomes a displayed temperature as (raw
                                            // - 2730) * 0.1, rounded to one decimal. Raw 2980
                                            // gives 25.0 and raw 2630 gives -10.0. The same
                                            // formula is used for every probe in both branches.
                                            if (i < packAnalog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") +
                                                        (i + 1),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1,
                                                                   1),
                                                        (PACKData.AlarmEnum)(i < tempalarm.Count() ? (int)tempalarm[i] : 0)));
                                            }
                                            else
                                            {
                                                // This branch produces the MOS probe, at position
                                                // TemperatureNum - 2, with its preserved alarm if
                                                // one exists.
                                                if (i == packAnalog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                            Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1,
                                                                       1),
                                                            (PACKData.AlarmEnum)(i < tempalarm.Count() ? (int)tempalarm[i] : 0)));
                                                }
                                                else
                                                {
                                                    // This branch produces the ENV probe, at position
                                                    // TemperatureNum - 1.
                                                    if (i == packAnalog.packs[packindex].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(
                                                            new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "ENVTemperatureHeader"),
                                                                Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1,
                                                                           1),
                                                                (PACKData.AlarmEnum)(i < tempalarm.Count() ? (int)tempalarm[i] : 0)));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill the alarm argument is omitted, so
                                        // every probe starts with the constructor's default alarm.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Clear();
                                        for (int i = 0;
                                             i < packAnalog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") +
                                                        (i + 1),
                                                        Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1,
                                                                   1)));
                                            }
                                            else
                                            {
                                                if (i == packAnalog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                            Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1,
                                                                       1)));
                                                }
                                                else
                                                {
                                                    if (i == packAnalog.packs[packindex].TemperatureNum - 1)
                                                    {
                                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(
                                                            new TemperatureInfo(
                                                                ResourceManager.Current.GetStringResourceByKey(
                                                                    "ENVTemperatureHeader"),
                                                                Math.Round((packAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1,
                                                                           1)));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry after
                            // its scalar fields are written. The queued UI rebuilds may still be
                            // pending at this moment.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack-1];
                            // The counters are reset and Analysed is set only on this accepted
                            // path. Rejected packets leave them as they were, so the timeout logic
                            // keeps counting.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // This branch is reached when PACKAnalog yields no usable first pack.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            break;
                        }


                    }
                    break;
                // The whole alarm block is wrapped in try. Any exception from parsing, from a null
                // packs array or from list indexing is logged (when enabled) and increments
                // errIndex, instead of escaping AnalyseData.
                case 0x44://告警
                    if (_rpack.Bytes != null)
                    {
                        
                        try
                        {
                            // The alarm parser receives false as its second argument, whereas the
                            // analog parser's flag depends on PACKCOMMAND.
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes,false, _rpack.adr,_rpack.InfoLen);
                            int packindex = 0;
                            // Only the first pack entry is checked for null here. If packs itself
                            // were null, the indexer would throw and the catch block would handle
                            // it.
                            if (packAlarms!=null && packAlarms.packs[packindex] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // VAlarm receives the pack-voltage alarm field as it was parsed,
                                // with no conversion.
                                BmsInstance.VAlarm = packAlarms.packs[packindex].PACKAllVoltage;
                                // The two equalisation bytes are turned into one boolean per cell
                                // by BalancedStatus2Array. Those booleans are written into the
                                // cell items below.
                                bool[] balanced = BalancedStatus2Array(new byte[]
                                                                           {
                                                                               packAlarms.packs[packindex]
                                                                                         .EqualisationStates1,
                                                                               packAlarms.packs[packindex]
                                                                                         .EqualisationStates2
                                                                           });
                                // Per-cell alarms are applied only when the list built by 0x42 has
                                // exactly as many entries as the alarm array, for example 16 and
                                // 16. A mismatch skips the block silently. The existing items are
                                // modified in place, not the collection, so this runs on the
                                // calling thread.
                                if (packAlarms.packs[packindex].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Count ==
                                    packAlarms.packs[packindex].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0;
                                         i < packAlarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm =
                                            packAlarms.packs[packindex].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced =
                                            balanced[i];
                                    }
                                }

                                // Temperature alarms use the same rule: they are applied only when
                                // the probe list length equals the alarm count. This includes the
                                // MOS and ENV entries at the end.
                                if (packAlarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                                                                                       .Temperatures.Count
                                    == packAlarms.packs[packindex].TemperatureAlarms.Length)
                                {
                                    for (int i = 0;
                                         i < packAlarms.packs[packindex].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
                                            packAlarms.packs[packindex].TemperatureAlarms[i];
                                    }
                                }

                                // Each status flag comes from a single bit. ProtectStates2 bit
                                // 0x80 is FullyCharge. In InstructionsStates, 0x02 is the charge
                                // MOS, 0x04 the discharge MOS, 0x80 the heater, 0x20 ACin and 0x01
                                // Limit.
                                BmsInstance.PackStates.FullyCharge =
                                    (packAlarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState(
                                    (packAlarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState(
                                    (packAlarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable(
                                    (packAlarms.packs[packindex].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[packindex].InstructionsStates & 0x01) == 0x01;
                                // System lock is bit 0x08 of ErrStates. packs[0] here is the same
                                // entry as packs[packindex].
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ErrStates & 0x08) == 0x08);
                                // The charge and discharge indicators come from the sign of the
                                // current stored by the last accepted 0x42. A current of exactly
                                // zero sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent < 0;
                                // These two ControlStates bits are inverted: bit 0x20 set means
                                // the LED alarm is disabled, and bit 0x10 set means the limit is
                                // disabled. The beep bit 0x01 is taken as it is.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[packindex].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[packindex].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[packindex].ControlStates & 0x01) == 0x01);


                                // The fault, protection and warning texts are stored per pack
                                // (SelectPack - 1). They are then mirrored into the Current*
                                // properties that the view binds to for the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack-1] = GetFaultStr(packAlarms.packs[packindex].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack-1] =
                                    GetProtectStr(packAlarms.packs[packindex].ProtectStates1,
                                                  packAlarms.packs[packindex].ProtectStates2,
                                                  packAlarms.packs[packindex].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack-1] =
                                    GetAlarmStr(packAlarms.packs[packindex].AlarmStates1,
                                                packAlarms.packs[packindex].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack-1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack-1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack-1];

                                // DefaultStatus works as a one-shot. The first successful alarm
                                // reply after it is set initialises the named system config switch
                                // from the inverted ControlStates bit 0x08, then clears the flag.
                                // Later replies leave that config value alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                        !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus is called only on success. This branch does not
                                // reset the TaskManager communication or timeout counters.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // This branch is reached when the first parsed pack entry is null.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                   LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The software version reply needs at least 20 payload bytes. Encoding.GetString
                // throws ArgumentOutOfRangeException for a shorter buffer, and nothing in this
                // branch catches it.
                case 0xC1://软件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        string software = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)??"");
                        // NUL padding and spaces are stripped, as in the protocol version reply.
                        software = software.Replace("\0","");
                        software=software.Replace(" ","");

                        BmsInstance.SoftWareVersion = software;
                        BmsInstance.CurrentAdr = _rpack.adr;
                    }
                    break;
                // The hardware reply holds two text fields. The first 20 characters are the BMS
                // information, and anything after them, up to the limit computed from InfoLen, is
                // the PACK information.
                case 0xC2://硬件版本

                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.CurrentAdr = _rpack.adr;
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Half of InfoLen is the number of payload characters considered. InfoLen
                        // 80 gives 40 characters: 20 for BMSinfo and 20 for PACKinfo. InfoLen 40
                        // gives exactly 20, so PACKinfo stays empty.
                        int infolen = _rpack.InfoLen / 2;
                        bool pack=false;
                        // packlen equals infolen - 20, so the i - 20 < packlen test holds for
                        // every index the loop reaches past 20.
                        int packlen=  infolen - 20;
                        string BMSinfo=string.Empty;
                        string PACKinfo = string.Empty;
                        for (int i=0;i<infolen;i++)
                        {
                           if(i<20)
                           {
                               // The whole buffer is decoded again on every iteration and one
                               // character is taken. Substring throws if the payload is shorter
                               // than infolen characters.
                               string character =Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                               BMSinfo += character;
                           }else{
                               pack=true;
                               if (i - 20 < packlen)
                               {
                                   string character =
                                       Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                   PACKinfo += character;
                               }
                           }
                        }

                        
                        BMSinfo = BMSinfo.Replace("\0", "");
                        BMSinfo = BMSinfo.Replace(" ", "");
                        // PACKInfo is assigned only when at least one character past the first 20
                        // was read; otherwise its previous value remains. BMSInfo is always
                        // overwritten.
                        if (pack)
                        {
                            PACKinfo = PACKinfo.Replace("\0", "");
                            PACKinfo = PACKinfo.Replace(" ", "");
                            
                            BmsInstance.PACKInfo = PACKinfo;

                        }
                        BmsInstance.BMSInfo = BMSinfo;
                    }
                    break;
                // Each history reply carries one stored record. It is appended to BoardData, and
                // an empty payload marks the end of the board-record read.
                case 0xA1://历史数据3
                    if (_rpack.Bytes != null)
                    {
                        // The counters are reset before anything is parsed, so the empty
                        // end-of-records reply also counts as an answered request.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload clears IsReadBoardRecords. This tells the reading loop
                        // elsewhere that no more records follow.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        else
                        {
                            try
                            {
                                #region

                                // Record layout: six date-time bytes, a cell count followed by
                                // that many 16-bit cells, a probe count followed by that many
                                // 16-bit temperatures, then current, total voltage, remaining and
                                // full capacity (16 bits each), five status bytes and an optional
                                // instruction byte. All 16-bit fields are big-endian.
                                byte[] bytes = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                data.PackNo = 1;
                                int j = 0;
                                string datetime = string.Empty;
                                // The year byte is offset by 2000. The other five parts are
                                // appended without zero padding, so month 3 appears as 3 here,
                                // whereas the clock reply in 0xB1 formats it as 03.
                                datetime += (bytes[j++] + 2000);
                                datetime += "-";
                                datetime += (bytes[j++]);
                                datetime += "-";
                                datetime += (bytes[j++]);
                                datetime += " ";
                                datetime += (bytes[j++]);
                                datetime += ":";
                                datetime += (bytes[j++]);
                                datetime += ":";
                                datetime += (bytes[j++]);
                                data.DataTime = datetime;
                                // The index is taken from the current BoardData count. The Add
                                // itself happens later on the UI thread.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                {
                                    // C# evaluates operands left to right, so (bytes[j++] << 8) +
                                    // bytes[j++] reads the high byte first. For example, 0x0C
                                    // followed by 0xE4 gives 3300. j moves two bytes per cell.
                                    int cellCount = bytes[j++];
                                    int i = 0;
                                    for (; i < cellCount; i++)
                                    {
                                        data.SingleBMSVoltages.Add(
                                            ((bytes[j++] << 8) + bytes[j++]));
                                    }
                                }
                                {
                                    int temperatureCount = bytes[j++];
                                    int i = 0;
                                    for (; i < temperatureCount; i++)
                                    {
                                        // Temperatures use the same offset as the live data,
                                        // divided by 10: bytes 0x0B, 0xA4 give 2980, which becomes
                                        // 25.0.
                                        double temperature = (double) ((bytes[j++] << 8) + bytes[j++] - 2730) / 10.0;
                                        data.Temperatures.Add(temperature);
                                    }
                                }
                                // The short cast makes the current signed: bytes 0xFF, 0x38 give
                                // 65336, which becomes -200 as a short and -2.00 after dividing by
                                // 100. The total voltage is cast to ushort and stays unsigned.
                                data.Current = (double) (short) ((bytes[j++] << 8) + bytes[j++]) / 100.0;
                                data.TotalVoltage = (double) (ushort) ((bytes[j++] << 8) + bytes[j++]) /
                                                    1000.0;
                                // Both capacity fields are multiplied by 10, so raw 500 is stored
                                // as 5000.
                                data.RemainingCapacity = (ushort) ((bytes[j++] << 8) + bytes[j++]) * 10;
                                data.FullCapacity = (ushort) ((bytes[j++] << 8) + bytes[j++]) * 10;
                                // SOC is the remaining-to-full ratio times 100, rounded to a whole
                                // number and then clamped to the range 0 to 100 by the two checks
                                // below.
                                double soc = Math.Round(
                                    data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }

                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                
                                data.SOC = soc;
                                // The five status bytes come in fixed order: protect 1, protect 2,
                                // error, alarm 1, alarm 2. They feed the same text helpers as the
                                // live alarm reply.
                                byte protectStates1 = (byte) bytes[j++];
                                byte protectStates2 = (byte) bytes[j++];
                                byte errStates = (byte) bytes[j++];
                                byte alarmStates1 = (byte) bytes[j++];
                                byte alarmStates2 = (byte) bytes[j++];
                                // The instruction byte is read only if at least one byte remains.
                                // Shorter records use 0, so the protection text is built without
                                // any instruction bits.
                                byte instructionsStates = 0;
                                if (bytes.Count() >= j + 1)
                                {
                                    instructionsStates = (byte) bytes[j++];
                                }

                                // Max, min and difference are taken from the parsed cell list of
                                // this record, in raw units.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage-data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(errStates);
                                data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionsStates);
                                data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

                                // While isGenedSaveRecordsCloumn is unset, each record sends the
                                // cell and probe counts so that the grid columns can be generated.
                                // This block does not set the flag itself.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(),
                                                                             data.Temperatures.Count()), "GenBoardColumn");
                                }

                                // BoardData is bound to the view, so the record is added on the UI
                                // thread, and then a message is sent to scroll to the new last
                                // row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);

                                    Messenger.Default.Send(new Object(), "ScrollLast1");
                                });
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // Any exception, for example a payload shorter than its counts
                                // require, ends the record read. The partly parsed record is
                                // dropped.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        
                    }
                    else
                    {
                        // A null payload also ends the record read.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                // The clock reply is six bytes: year offset by 2000, then month, day, hour, minute
                // and second. The last five are each padded to two digits, so a byte of 5 becomes
                // "05".
                case 0xb1://本机时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] timelist = _rpack.Bytes;
                        string datetime = string.Empty;
                        datetime += (timelist[0] + 2000);
                        datetime += "-";
                        datetime += (timelist[1].ToString("D2"));
                        datetime += "-";
                        datetime += (timelist[2].ToString("D2"));
                        datetime += " ";
                        datetime += (timelist[3].ToString("D2"));
                        datetime += ":";
                        datetime += (timelist[4].ToString("D2"));
                        datetime += ":";
                        datetime += (timelist[5].ToString("D2"));

                        BmsInstance.BMSTime = datetime;

                        // Receiving the clock shows the one-second success flash, whatever num is.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                #region Configs

                #region 电芯告警

                // The configuration replies come in pairs. One command of each pair acknowledges a
                // write and only updates the progress text "(n/15)" with the Writing label. The
                // partner command carries the stored values and uses the Reading label. The step
                // numbers do not follow command order: 0xD4/0xD5 are step 4 and 0xD6/0xD7 are step
                // 3.
                case 0xD0://电池告警阈值1
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A nonzero num means the device rejected the request. A background task
                        // clears ShowExecuting and shows ShowErr for two seconds, but the progress
                        // text below is still updated.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(1/15)";
                    }
                    break;
                // This reply fills the first FormCfg1 row, using the layout parsed below.
                case 0xD1://电池告警阈值2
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(1/15)";

                        // FormCfg1 reply layout: an enable byte, then big-endian 16-bit warning,
                        // protection and recovery values, then one delay byte.
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        // Any nonzero enable byte counts as enabled; only 0x00 disables the row.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        // Values are shown in thousandths with three decimals: bytes 0x0E, 0x42
                        // give 3650, which is shown as "3.650". The same scaling applies to
                        // protection and recovery.
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        // The delay byte is multiplied by 100 before display, so 5 becomes "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((bytes[j++] * 100).ToString());
                    }
                    break;
                // This write acknowledgement reports step 2 of the sequence.
                case 0xD2://电芯最高电压告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(2/15)";

                    }
                    break;
                // This reply uses the same layout and scaling as 0xD1 but fills FormCfg1[1].
                case 0xD3://电芯最高电压告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(2/15)";
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((bytes[j++] * 100).ToString());
                    }
                    break;
                // This write acknowledgement reports step 4.
                case 0xD4://系统最低电压告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(4/15)";
                    }
                    break;
                // This reply uses the same layout as 0xD1 and fills FormCfg1[2], reported as step
                // 4.
                case 0xD5://系统最低电压告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(4/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((bytes[j++] * 100).ToString());
                    }
                    break;
                // This write acknowledgement reports step 3, although its command number is higher
                // than the step-4 pair.
                case 0xD6://系统最低电压告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(3/15)";
                    }
                    break;
                // This reply uses the same layout as 0xD1 and fills FormCfg1[3], reported as step
                // 3.
                case 0xD7://系统压差告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(3/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((bytes[j++] * 100).ToString());
                    }
                    break;
                // This write acknowledgement reports step 5.
                case 0xD8://系统压差告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(5/15)";
                    }
                    break;
                // This reply fills BmsCfgs[0] rather than a FormCfg1 row, and it passes the
                // warning and protection values to SetValue without scaling.
                case 0xD9:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(5/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                        // The delay byte is scaled by 100 here too, so 3 becomes 300.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(bytes[j++] * 100);
                    }
                    break;

                #endregion

                #region 系统告警

                // This write acknowledgement reports step 6.
                case 0xDA://系统电流告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(6/15)";
                    }
                    break;
                // The two thresholds here are signed 16-bit values, stored as magnitudes in
                // BmsCfgs[2].
                case 0xDB://系统电流告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(6/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[j++] == 0x00 ? false : true;
                        // The short cast allows negative raw values. Math.Abs then stores the
                        // magnitude: bytes 0xFF, 0x9C give -100, which is stored as 100. A raw
                        // value of 0x8000 makes Math.Abs(short) throw OverflowException, and
                        // nothing in this branch catches it.
                        short warning = (short) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        short protection = (short) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                        // The delay byte is multiplied by 100, as in the other threshold replies.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(bytes[j++] * 100);
                    }
                    break;
                // This write acknowledgement reports step 9.
                case 0xDC://系统电流告警阈值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(9/15)";
                    }
                    break;
                // This reply carries two full threshold sets of three 16-bit values each, after
                // one shared enable byte. The first set fills FormCfg2[0], and the second set
                // fills FormCfg2[2], which copies the same enable flag.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(9/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        // Each raw value is divided by 10, rounded to two decimals, reduced by 273
                        // and shown with two decimals: raw 3230 becomes 323.0 - 273 = "50.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273)
                           .ToString("F2"));
                        // The second row has no enable byte of its own in the payload, so it
                        // mirrors the first row's enable flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort secondWarning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273)
                           .ToString("F2"));
                    }
                    break;
                // This write acknowledgement reports step 10.
                case 0xDE:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(10/15)";
                    }
                    break;
                // Same layout and scaling as 0xDD, but the sets go to FormCfg2[1] and FormCfg2[3].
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(10/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273)
                           .ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort secondWarning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273)
                           .ToString("F2"));
                    }
                    break;

                #endregion

                // This write acknowledgement reports step 7.
                case 0xE2://辅电源配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(7/15)";

                    }
                    break;
                // This reply has a signed 16-bit threshold, stored as its magnitude, followed by
                // one delay byte.
                case 0xE3://辅电源配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(7/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        // Same sign handling as 0xDB: the short cast followed by Math.Abs stores
                        // the magnitude in BmsCfgs[2].Configs[3].
                        short protection = (short) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                        // This delay byte is scaled by 25, not 100, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(bytes[j++] * 25);
                    }
                    break;
                // This write acknowledgement reports step 11.
                case 0xE4://辅电源配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(11/15)";
                    }
                    break;
                // This reply is a single delay byte. It is scaled by 25 into
                // BmsCfgs[2].Configs[5], so 8 becomes 200.
                case 0xE5://辅电源配置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(11/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        byte shortCircuitDelay = bytes[j++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);

                    }
                    break;
                // This write acknowledgement reports step 13. Its value reply is 0xA0.
                case 0xA8://SOC 相关的设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(13/15)";
                    }
                    break;
                // Two big-endian 16-bit values are parsed into the third and fourth entries of
                // BmsCfgs[3].
                case 0xA0://SOC 相关的设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;

                        ushort sleepVoltage = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        // The first value is in thousandths, and the sleep delay is stored raw.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        ushort sleepDelay = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                    }
                    break;
                // This write acknowledgement reports step 12. Its value reply is 0xB6.
                case 0xB5://SOC 相关的设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(12/15)";
                    }
                    break;
                // This reply holds two 16-bit values for the first two entries of BmsCfgs[3].
                case 0xB6://SOC 相关的设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(12/15)";
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        ushort balanceStartVoltage = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        // The start voltage is divided by 1000, so 3400 becomes 3.4. The
                        // difference value that follows is stored raw.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double) balanceStartVoltage / 1000.0);
                        ushort balanceVoltageDiff = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                    }
                    break;
                // This write acknowledgement reports step 8. Its value reply is 0xAF.
                case 0xAE://SOC 相关的设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(8/15)";
                    }
                    break;
                // This reply holds two 16-bit values and one byte, all for BmsCfgs[1].
                case 0xAF://SOC 相关的设置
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(8/15)";
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        ushort cutOffVoltage = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        // The cut-off voltage is divided by 1000. The cut-off current and the
                        // single low-SOC byte are passed on raw.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double) cutOffVoltage / 1000.0);
                        ushort cutOffCurrent = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowSocWarning = bytes[j++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue((lowSocWarning));
                    }
                    break;
                // This write acknowledgement reports step 14.
                case 0xE0://辅助管理参数4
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(14/15)";
                    }
                    break;
                // Single-set temperature threshold reply for FormCfg2[4], using the same enable
                // byte and the same divide-by-10-minus-273 conversion as 0xDD.
                case 0xE1://辅助管理参数4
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(14/15)";

                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273)
                           .ToString("F2"));

                    }
                    break;
                // This pair ends the configuration sequence. ShowExecuting is cleared whatever num
                // is, and the progress text is emptied instead of showing a step number.
                case 0xE6://辅助管理参数4
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                // Same two-set layout as 0xDD, but the first set goes to FormCfg2[6] and the
                // second to FormCfg2[5], reversing the order used by the other two-set replies.
                case 0xE7://辅助管理参数4
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[j++] == 0x00 ? false : true;
                        ushort warning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        ushort protection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        ushort recovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273)
                           .ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort secondWarning = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(secondWarning / 10.0, 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(secondProtection / 10.0, 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(secondRecovery / 10.0, 2) - 273)
                           .ToString("F2"));
                        

                    }
                    break;
                
                // These three 16-bit capacities go into SystemCfgs[5]. There, SetValue is a
                // property that is assigned, not the method called on BmsCfgs.
                case 0xA6://设备标识
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        ushort remainingCapacity = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        // Each capacity is multiplied by 10, so raw 1000 becomes 10000, which
                        // matches the scaling of the history record.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity *10;
                        ushort fullCapacity = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        ushort designCapacity = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                        // The success flash is shown regardless of num, because this branch does
                        // not check it.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // One big-endian 16-bit value is stored raw in SystemCfgs[3].Configs[0], followed
                // by the success flash.
                case 0xED://设置RTC
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        ushort startUpCurrent = (ushort) ((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // The reply must be exactly three bytes: a CAN protocol code, an RS485 protocol
                // code and a mode byte. Any other length sets all three selections to -1.
                case 0xEB://协议切换
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        if (bytes.Length == 3)
                        {
                            byte canproto = bytes[j++];
                            byte rs485proto = bytes[j++];
                            // The mode byte is stored as it is, while the two protocol codes are
                            // converted to list positions below.
                            BmsInstance.ProtocolSetting.Mode = bytes[j++];

                            // A code is mapped to its position in CANProtocolCodes. The loop does
                            // not break, so if a code appears twice, the last matching position
                            // wins. If nothing matches, the previous selection is kept.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canproto)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            // The RS485 code is mapped the same way, against RS485ProtocolCodes.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485proto)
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
                // The protocol list reply is a count byte followed by that many serial numbers for
                // CAN, then another count byte and its serial numbers for RS485. Each serial
                // number becomes a ProtocolItem whose name is filled in later by 0x61.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        byte canCount = bytes[j++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            // Items are appended to the existing lists, and nothing in this branch
                            // clears them first.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[j++]));
                        }

                        byte r485Count = bytes[j++];
                        BmsInstance.RS485ProtocolNumber = r485Count;
                        for (int i = 0; i < r485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[j++]));
                        }
                    }
                    break;
                // The protocol name reply fills in the ProtocolName of items already created by
                // 0x60. Three PACKCOMMAND bytes describe the payload: [0] gives the text encoding,
                // [1] gives the list, and [2] gives the expected entry count.
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        byte entryCount = bytes[j++];
                        // A PACKCOMMAND[0] of zero means the names are plain ASCII. Any other
                        // value selects the byte-based decoding below.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;

                        // The payload's own count must equal PACKCOMMAND[2]. On a mismatch the
                        // whole reply is ignored after RestoreStatus, and this branch does not
                        // reset the TaskManager counters.
                        if (entryCount == _rpack.PACKCOMMAND[2])
                        {
                            // A PACKCOMMAND[1] of 0x01 selects the RS485 list, and any other value
                            // selects the CAN list.
                            ObservableCollection<ProtocolItem> protocols = _rpack.PACKCOMMAND[1] == 0x01
                                                                               ? BmsInstance.RS485ProtocolList
                                                                               : BmsInstance.CANProtocolList;
                            for (int i = 0; i < entryCount; i++)
                            {
                                // Each entry is one protocol serial byte followed by a name that
                                // ends with NUL.
                                var protocolNumber = bytes[j++];
                                string name = "";
                                if (isAscii)
                                {
                                    // Characters are read one at a time until a NUL or the end of
                                    // the payload. The NUL is consumed, so j points at the next
                                    // entry's serial byte.
                                    while (j < bytes.Length)
                                    {
                                        string asciiStr = Encoding.ASCII.GetString(bytes, j++, 1);
                                        if (asciiStr == "\0")
                                        {
                                            break;
                                        }
                                        name += asciiStr;
                                    }
                                }
                                else
                                {
                                    // The raw name bytes are collected up to the NUL so they can
                                    // be decoded as a whole.
                                    List<byte> nameBytes = new List<byte>();
                                    while (j < bytes.Length)
                                    {
                                        byte nameByte = bytes[j++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }

                                    // The hex form starts with "E" exactly when the first byte is
                                    // in the range 0xE0 to 0xEF. Such names are decoded as UTF-8,
                                    // and all others as GB2312. An empty name gives an empty hex
                                    // string, which takes the GB2312 path and decodes to an empty
                                    // name.
                                    var hexStr = BitConverter.ToString(nameBytes.ToArray()).Replace("-", "");
                                    if(hexStr.StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }

                                // The name is attached to the first item with the same serial.
                                // Names for serials that 0x60 never listed are dropped.
                                var protocol = protocols.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol!=null)
                                {
                                    protocol.ProtocolName = name;
                                }
                                
                            }
                        }
                    }

                    break;
                // The reply must be exactly two bytes: the current CAN and RS485 protocol serials.
                // These are looked up in the lists built by 0x60.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int j = 0;
                        if (bytes.Length == 2)
                        {
                            byte canproto = bytes[j++];
                            // The first matching position wins here, because this loop does break.
                            // A serial with no match keeps the previous selection.
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canproto)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            } 
                            
                            byte rs485proto = bytes[j++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485proto)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            // Mode is set to -2 on both paths of this reply, unlike 0xEB, where it
                            // comes from the payload or becomes -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            // A payload of any length other than two clears both selections to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }

                    break;
                // This reply is judged by content only when num is zero and the payload is longer
                // than 25 bytes with 0xE5 as its first byte. Any other shape only calls
                // RestoreStatus and shows no flash.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            if (bytes.Length>25 && bytes[0] == 0xE5)
                            {
                                // This is the fixed 25-byte sequence that the start of the payload
                                // is compared with.
                                byte[] enhtml = new byte[]{
                                    0xE5,
                                    0xA4,
                                    0x8D,
                                    0xE4,
                                    0xBD,  
                                    0x8D,
                                    0xE5,
                                    0xAF,
                                    0x84, 
                                    0xE5,
                                    0xAD, 
                                    0x98,
                                    0xE5, 
                                    0x99,
                                    0xA8,
                                    0xE7,
                                    0x9A, 
                                    0x84, 
                                    0xE5, 
                                    0x80, 
                                    0xBC, 
                                    0xE6, 
                                    0x98, 
                                    0xAF, 
                                    0x3A
                                };

                                // A payload that starts with the reference sequence shows the
                                // success flash. Any other payload of this shape shows the error
                                // flash. Both paths return immediately, which has the same effect
                                // as break because nothing follows the switch.
                                if (bytes.Take(25).SequenceEqual(enhtml))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }); 
                                    return;
                                }
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                        }
                    }
                    break;
                // Catch-all for command bytes that have no case of their own. Nothing in the
                // payload is parsed; only num decides the outcome.
                default:
                    if (_rpack.Bytes != null)
                    {
                        // A nonzero num restores the status and shows the two-second error flash.
                        // It then leaves without resetting the TaskManager counters.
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

                        // A zero num counts as a successful acknowledgement: the counters are
                        // reset, Analysed is set and the one-second success flash is shown.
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

                #endregion
            }
        }
    }
}
