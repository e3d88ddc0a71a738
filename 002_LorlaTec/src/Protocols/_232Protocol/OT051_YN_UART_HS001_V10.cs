/*
 * Decodes replies from a battery management board and copies their values into the shared
 * BmsInstance state the pages display. It also builds the form rows and setting pages that those
 * replies later fill by position. AnalyseData switches on the reply's command byte. Monitoring
 * replies (0x42 analog values, 0x44 alarm bits) update the selected pack's slot in MonitoringData,
 * and identity replies fill version and serial strings. Paired parameter commands either
 * acknowledge one of fifteen write steps or parse the matching read into FormCfg1, FormCfg2,
 * BmsCfgs and SystemCfgs. Many branches release the busy state with GlobalMaster.RestoreStatus and
 * flash ShowSuccess, ShowErr or ShowUnSup from a pool task that sleeps and then clears the flag.
 * UI-bound collections are changed through DispatcherHelper, every multi-byte field parsed here is
 * read high byte first, and two private helpers give bounds-checked byte and ASCII reads.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT051_YN_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1 为 ovp，0xD3 为 uvp，0xD5 为 cocp（充电过流），0xD7 为 docp（放电过流）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // The 0xD1, 0xD3, 0xD5 and 0xD7 handlers write FormCfg1 positions 0, 1, 2 and 3 in
            // turn, which is the order of these four tuples. Adding or moving a tuple here changes
            // which reply lands in which row. Text resolves each title from resources, and the
            // bool in each tuple goes to VoltageRows unchanged.
            return VoltageRows((Text("OVP"), false), (Text("UVP"), true), (Text("CHGOC"), false), (Text("DSGOC"), false));
        }

        /// <summary>
        /// 温度行：0xDD 为 coth（充电过温）、cuth（充电欠温），0xDF 为 doth（放电过温）、dutr（放电欠温），0xE1 为 moth（MOS 过温），0xE7 为 sth（未给高低，
        /// 检查同 base）、lth（低温）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // The reply handlers write FormCfg2 by fixed index. 0xDD fills 0 and 2, 0xDF fills 1
            // and 3, and 0xE1 fills 4. 0xE7 fills 6 and then 5, with the enable flag of 5 copied
            // from 6. Where the MOS row and the two rows titled from group 0xE7 end up is decided
            // by ChargeDischargeTemperatureRows, so those indices must stay in step with what it
            // produces.
            return ChargeDischargeTemperatureRows(true, (Text("MOS_HIGH_TEMP_GUARD"), false), (GroupTitle(0xE7, 2, "UTP"), true), (GroupTitle(0xE7, 1), false));
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），均衡状态页（[13]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The handlers below address pages by absolute index: SystemCfgs[3], [5], [8], [9],
            // [10], [11] and [13]. The number of pages the base list and WithB35Pages produce
            // therefore decides which page each of those replies writes into.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The equilibrium page is appended after all other pages. The 0x6B handler writes
            // SystemCfgs[13].Configs[0], so anything that adds or removes a page before this one
            // moves it away from the index that reply uses.
            packs.Add(EquilibriumPage());
            return packs;
        }

        /// <summary>
        /// Nothing here compares _rpack.adr with the selected pack. The monitoring branches write
        /// to slot SelectPack - 1 whatever address the reply came from, and adr is only passed to
        /// the decoders and, in 0x42, stored as CurrentAdr. _rpack.num carries the status the board
        /// reports, and the acknowledgement branches treat any nonzero value as a rejection.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // _rpack.cmd selects the branch. Replies with a null payload fall through every branch
            // below without any state change, because each case tests _rpack.Bytes first, with
            // 0x63 the one exception.
            byte by = _rpack.cmd;
            switch (by)
            {
                #region 切换协议返回
                // The protocol switch reply is the one branch that does not look at the payload. A
                // num of 9 posts a warning notice, any other num counts as success, and both paths
                // release the busy state with RestoreStatus before giving feedback.
                case 0x63://切换协议
                    {
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // CheckBeginInvokeOnUI runs the call at once when already on the UI
                            // thread and queues it there otherwise. This keeps the notice on the
                            // UI thread whichever thread delivered the reply. The argument 3 is
                            // the display duration passed to Notice.Show.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0") ?? "", ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // The success flag is raised, held for one second and lowered on a
                            // pool task, so the Thread.Sleep blocks that task and not the caller
                            // of AnalyseData. This pattern, with two seconds for errors and
                            // unsupported replies, recurs throughout the branches below.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                #endregion

                #region 读取协议版本号
                case 0x00:
                    {
                        // Payloads shorter than 20 bytes are ignored entirely, and RestoreStatus
                        // is not called for them either.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded, not just its first 20 bytes, and every
                            // NUL and space is removed. Encoding.ASCII turns bytes above 0x7F into
                            // question marks, so only plain ASCII names come through intact.
                            string name = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = name;
                        }
                    }
                    break;
                #endregion

                #region 获取BMS型号
                case 0x90:
                    {
                        // Bytes[0] is handed to InitPACKS. The same TaskManager slot updates used
                        // by the MCU replies follow: the connection view model's SelectPack
                        // indexes the communication and timeout counters, not
                        // BmsInstance.SelectPack.
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            // Analysed and the zeroed counters tell the task manager a valid reply
                            // arrived for the pack in question. This branch does not call
                            // RestoreStatus.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }
                    break;
                #endregion

                #region 解析模拟量
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog decodes the analog block using the address and InfoLen of
                            // the reply. Only packs[0] is used afterwards, so a single reply
                            // updates only the slot of the currently selected pack.
                            PACKAnalog pACKAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pACKAnalog != null && pACKAnalog.packs[0] != null)
                            {
                                //校验单体电压总数是否吻合                          
                                double TotalVoltage = 0;
                                // CurrentAdr is assigned before the plausibility check, so it
                                // changes even when the frame is then thrown away.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // The cell voltages are summed in the units the decoder delivers.
                                // The sum is compared directly with PackAllVoltage, so the two
                                // must share a scale for the check to mean anything.
                                foreach (double item in pACKAnalog.packs[0].SingleBatteryVoltages)
                                {
                                    TotalVoltage += item;
                                }
                                // The sum of cells must lie within 80 % to 120 % of the reported
                                // pack voltage. With PackAllVoltage 52000 the sum has to fall
                                // between 41600 and 62400. Outside that band the frame is logged
                                // when logging is on, errIndex grows by one, and the method
                                // returns before any monitoring value is touched, without calling
                                // RestoreStatus.
                                if (TotalVoltage < pACKAnalog.packs[0].PackAllVoltage * 0.8 || TotalVoltage > pACKAnalog.packs[0].PackAllVoltage * 1.2)
                                {//单体总和超1.2或者小于0.8倍，丢弃
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    // errIndex counts discarded analog and alarm frames. It is
                                    // incremented here and on the other failure paths of 0x42 and
                                    // 0x44, and never reset in this method.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }

                                // MonitoringData is zero-based while SelectPack is one-based,
                                // hence the SelectPack - 1 used throughout. Pack voltage is scaled
                                // by 1/1000 and current by 1/100: raw 52340 becomes 52.34 V and
                                // raw -1550 becomes -15.5. The sign of SelectCurrent is what the
                                // 0x44 branch later uses for the charge and discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[0].PackCurrent / 100.0;
                                // SOH, SOC, cycle count and the capacity figures below are copied
                                // without scaling. The independent voltage and current use the
                                // same 1/1000 and 1/100 factors as the pack values.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pACKAnalog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pACKAnalog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pACKAnalog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pACKAnalog.packs[0].AllRemainingCapacity;
                                // Cell and temperature lists are rebuilt only when the reply
                                // reports at least one entry. With a count of 0, the previous
                                // lists and the max, min and difference values stay as they were.
                                if (pACKAnalog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is bound to the UI, so it is rebuilt inside
                                    // a dispatcher call that may run after the statements that
                                    // follow it. The max, min and difference below are computed
                                    // from the pACKAnalog array, so they do not depend on when
                                    // that rebuild happens.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells already exist, their alarm and balance flags
                                        // are saved by position before the list is cleared. These
                                        // flags come from 0x44 replies, so without this step every
                                        // 0x42 frame would wipe them until the next 0x44 arrived.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> singleBatteryAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> singleBatteryBalances = new ObservableCollection<bool>();
                                            ObservableCollection<bool> singleBatteryActiveBalances = new ObservableCollection<bool>();
                                            foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                singleBatteryAlarms.Add(item.Alarm);
                                                singleBatteryBalances.Add(item.IsBalanced);
                                                singleBatteryActiveBalances.Add(item.IsActiveBalanced);
                                            }
                                            // Clearing and re-adding raises collection change
                                            // events, so bound views redraw the whole list once
                                            // per analog frame.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < pACKAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // A saved alarm or balance flag is reused only when
                                                // the new cell count is no larger than the saved
                                                // count. If the pack grew, every cell restarts with
                                                // alarm 0 and balancing off. The active-balance
                                                // argument is false on every rebuild and is set
                                                // again only by a later 0x44 reply whose counts
                                                // match.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[0].SingleBatteryVoltages[i], (pACKAnalog.packs[0].BatteryNum <= singleBatteryAlarms.Count) ? singleBatteryAlarms[i] : 0, pACKAnalog.packs[0].BatteryNum <= singleBatteryBalances.Count ? singleBatteryBalances[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < pACKAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // With no previous list there are no flags to carry
                                                // over, so cells are created from number and voltage
                                                // alone.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });

                                    // Max and Min search the reply's array, and Array.IndexOf
                                    // returns the first match, so when two cells share an extreme
                                    // value the lower-numbered one is reported. The + 1 makes the
                                    // position one-based. For voltages {3300, 3350, 3350},
                                    // MaxSingleIndex is 2, MinSingleIndex is 1 and the difference
                                    // is 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures follow the same pattern as cells: a rebuild queued
                                // to the UI thread, keeping per-position alarms from the previous
                                // list when there was one.
                                if (pACKAnalog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Only alarms are carried over for temperatures, since
                                            // TemperatureInfo has no balance flags here.
                                            ObservableCollection<PACKData.AlarmEnum> temperatureAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                temperatureAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < pACKAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // Labelling rule: every sensor except the last two
                                                // is a numbered sensor, the second-to-last is the
                                                // MOS sensor, and the last is the environment
                                                // sensor. With TemperatureNum 6, indices 0 to 3
                                                // become TemperatureHeader 1 to 4, index 4 the MOS
                                                // row and index 5 the environment row. With fewer
                                                // than 3 sensors, the numbered rows disappear first.
                                                if (i < pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Each raw value has 2730 subtracted and is then
                                                    // scaled by 0.1 and rounded to one decimal, so raw
                                                    // 2980 gives 25.0. Unlike the cell branch, a saved
                                                    // alarm is reused whenever its index existed in the
                                                    // old list, even if the sensor count changed.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < temperatureAlarms.Count()) ? temperatureAlarms[i] : 0));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < temperatureAlarms.Count()) ? temperatureAlarms[i] : 0));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < temperatureAlarms.Count()) ? temperatureAlarms[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without an earlier list, temperatures are created
                                            // with no alarm. A 0x44 reply fills alarms in once its
                                            // alarm array has the same length as this list.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < pACKAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected slot only after
                                // the frame passed every check. RestoreStatus likewise runs only
                                // on this success path.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A decode without packs[0] is handled like the voltage mismatch:
                                // an optional log line and an errIndex increment, with no
                                // RestoreStatus and no change to MonitoringData.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;

                            }
                        }
                        break;
                    }
                #endregion

                #region 解析报警信息
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Decoding and applying the alarm block sit inside one try. Any
                            // exception thrown on the way is logged when logging is on and counted
                            // in errIndex, and it does not escape AnalyseData. Values assigned
                            // before the throw stay assigned.
                            try
                            {
                                PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (pACKAlarms != null && pACKAlarms.packs[0] != null)
                                {
                                    // VAlarm takes the pack-level voltage alarm straight from the
                                    // decoded block.
                                    BmsInstance.VAlarm = pACKAlarms.packs[0].PACKAllVoltage;
                                    // BalancedStatus2Array turns the two passive-balance status
                                    // bytes into a flag array that is indexed by cell position in
                                    // the loop below. array2 is built the same way from the two
                                    // active-balance bytes.
                                    bool[] array = BalancedStatus2Array(
                                        new byte[2]
                                        {
                            pACKAlarms.packs[0].EqualisationStates1,
                            pACKAlarms.packs[0].EqualisationStates2
                                        });
                                    bool[] array2 = BalancedStatus2Array(
                                        new byte[2]
                                        {
                            pACKAlarms.packs[0].ActiveEqualisationStates1,
                            pACKAlarms.packs[0].ActiveEqualisationStates2
                                        });
                                    // Per-cell flags are applied only when the cell list already
                                    // holds exactly as many entries as the alarm array. A 0x44
                                    // reply that arrives before a 0x42 reply has built the list
                                    // therefore changes no cell.
                                    if (pACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < pACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // Each cell gets its alarm, passive balance and active
                                            // balance flags from the same index. These are the
                                            // values the next 0x42 rebuild saves and carries over.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = array[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = array2[i];
                                        }
                                    }
                                    // Temperature alarms need the list built by 0x42, including
                                    // its MOS and environment rows, to have the same length as the
                                    // alarm array. Otherwise they are skipped.
                                    if (pACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[0].TemperatureAlarms.Length)
                                    {

                                        for (int i = 0; i < pACKAlarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pACKAlarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Status bits, one mask each. ProtectStates2 bit 7 means fully
                                    // charged, and ProtectStates3 bits 0 and 1 are the Bluetooth
                                    // and Wi-Fi links. InstructionsStates bits 1, 2, 7, 5 and 0
                                    // give charge MOS, discharge MOS, heater, AC input and
                                    // limiting, so InstructionsStates 0x06 turns both MOS states
                                    // on and the other three off.
                                    BmsInstance.PackStates.FullyCharge = ((pACKAlarms.packs[0].ProtectStates2 & 0x80) == 128);
                                    BmsInstance.PackStates.BTStatus = ((pACKAlarms.packs[0].ProtectStates3 & 0x01) == 0x01);
                                    BmsInstance.PackStates.WIFIStatus = ((pACKAlarms.packs[0].ProtectStates3 & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0x02) == 2);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[0].InstructionsStates & 0x04) == 4);
                                    BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = ((pACKAlarms.packs[0].InstructionsStates & 0x20) == 0x20);
                                    BmsInstance.PackStates.Limit = ((pACKAlarms.packs[0].InstructionsStates & 0x01) == 0x01);
                                    // ControlStates bit 6 is the system lock and bit 0 the beeper.
                                    // Bits 5 and 4 are inverted: a set bit means the LED alarm or
                                    // the current limit is disabled. So ControlStates 0x30 turns
                                    // both off, while 0x01 leaves them on and turns the beeper on.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((pACKAlarms.packs[0].ControlStates & 0x40) == 64);
                                    // Charge and discharge direction come from the sign of
                                    // SelectCurrent, set by the latest accepted 0x42 reply, not
                                    // from this frame. A current of exactly zero clears both
                                    // flags.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pACKAlarms.packs[0].ControlStates & 0x20) == 32));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((pACKAlarms.packs[0].ControlStates & 0x10) == 16));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[0].ControlStates & 0x01) == 1);
                                    // Fault, protection and warning texts are stored per pack slot
                                    // and then copied to the Current properties the page shows.
                                    // GetProtectStr gets InstructionsStates and ProtectStates3
                                    // here as its third and fourth inputs. The board-record path
                                    // passes the byte named end and null in those places.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[0].ErrStates, pACKAlarms.packs[0].ErrStates2, pACKAlarms.packs[0].ErrStates3);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[0].ProtectStates1, pACKAlarms.packs[0].ProtectStates2, pACKAlarms.packs[0].InstructionsStates, pACKAlarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[0].AlarmStates1, pACKAlarms.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus gates a one-time copy. The first successful
                                    // 0x44 after it is set seeds the 0x99_0809 config from
                                    // ControlStates bit 3, inverted so that a set bit gives false,
                                    // and clears the gate. Later replies do not write that config.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pACKAlarms.packs[0].ControlStates & 0x08) == 8);
                                        DefaultStatus = false;
                                    }

                                    // RestoreStatus is reached only when packs[0] decoded. Failed
                                    // decodes take the logging path below instead.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex?.ToString());
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                #endregion

                #region 获取版本号
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {

                            // The software version is read from the first 20 bytes. ReadAsciiField
                            // stops at the end of the payload, so a shorter reply gives a shorter
                            // string rather than an exception, and NULs and spaces are then
                            // removed.
                            GlobalMaster.RestoreStatus();
                            string name = (ReadAsciiField(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = name;
                        }
                        break;
                    }
                #endregion

                #region 获取版本号
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. A 30-byte payload splits into bytes 0 to
                            // 19 and 20 to 29. With fewer than 10 bytes, number is 0, the software
                            // version comes out empty and the hardware version takes whatever
                            // bytes exist.
                            int number = Math.Max(_rpack.Bytes.Length - 10, 0);
                            string name = (ReadAsciiField(_rpack.Bytes, 0, number) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = name;
                            string SN = (ReadAsciiField(_rpack.Bytes, number, 10) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = SN;
                        }
                        break;
                    }
                #endregion

                #region 获取BMS SN号和PACK SN号
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // InfoLen is halved and capped at the payload length to give the
                            // number of bytes used. The first 20 are the BMS serial and any after
                            // that the pack serial. For num1 36 the BMS serial is bytes 0 to 19
                            // and the pack serial bytes 20 to 35. With 20 bytes or fewer, two
                            // stays false and PACKInfo keeps its earlier value.
                            int num1 = Math.Max(0, Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length));
                            byte[] sbSN = new byte[20];
                            bool two = false;
                            int num2 = Math.Max(num1 - 20, 0);
                            byte[] packSN = new byte[num2];
                            string sn = string.Empty;
                            string packsn = string.Empty;
                            for (int i = 0; i < num1; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole payload is decoded to ASCII and one character is
                                    // taken per pass. ASCII maps each byte to exactly one
                                    // character, so character i corresponds to byte i.
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    sn += temp;
                                }
                                else
                                {
                                    two = true;
                                    if ((i - 20) < num2)
                                    {
                                        string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packsn += temp;
                                    }
                                }
                            }
                            // NULs and spaces are stripped, so a serial padded with zeros or
                            // blanks to 20 bytes is stored without the padding. An all-padding
                            // field becomes an empty string.
                            sn = sn.Replace("\0", "").Replace(" ", "");
                            if (two)
                            {
                                packsn = packsn.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packsn;
                            }
                            BmsInstance.BMSInfo = sn;
                        }
                        break;
                    }
                #endregion

                #region 串口返回读取板数据
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload is how the board signals that the records have run
                            // out. IsReadBoardRecords is cleared and no record is added. A null
                            // payload or any exception during parsing ends the read in the same
                            // way.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                byte[] resixtText = _rpack.Bytes;
                                // Every record is tagged as pack 1, whatever pack is selected.
                                SinglePackData records = new SinglePackData();
                                records.PackNo = 1;
                                int result = 0;
                                string dt = string.Empty;
                                // Record layout, read with result as the cursor: six date bytes
                                // with the year offset from 2000, then a cell count N and N
                                // two-byte voltages, then a temperature count M and M two-byte
                                // temperatures. After those come current, total voltage, remaining
                                // and full capacity, five status bytes and up to six optional
                                // trailing bytes. Date parts are not zero-padded here, unlike the
                                // 0xB1 time.
                                dt += (resixtText[result++] + 2000);
                                dt += "-";
                                dt += resixtText[result++];
                                dt += "-";
                                dt += resixtText[result++];
                                dt += " ";
                                dt += resixtText[result++];
                                dt += ":";
                                dt += resixtText[result++];
                                dt += ":";
                                dt += resixtText[result++];
                                records.DataTime = dt;
                                // Index numbers a record by its place in BoardData. It is computed
                                // before the record is queued for adding on the UI thread.
                                records.Index = BmsInstance.BoardData.Count + 1;
                                int cellCount = resixtText[result++];
                                for (int i = 0; i < cellCount; i++)
                                {
                                    // Cell voltages are stored as raw big-endian integers, not
                                    // scaled as in the 0x42 path. Max, min and difference below
                                    // are therefore in the same raw units.
                                    records.SingleBMSVoltages.Add((resixtText[result++] << 8) + resixtText[result++]);
                                }
                                int tempCout = resixtText[result++];
                                for (int i = 0; i < tempCout; i++)
                                {
                                    // Temperatures use the same 2730 offset and tenth scaling as
                                    // the live data, so raw 2980 gives (2980 - 2730) / 10.0 =
                                    // 25.0.
                                    double data = (((resixtText[result++] << 8) + resixtText[result++]) - 2730) / 10.0;
                                    records.Temperatures.Add(data);
                                }
                                // The current is cast to short before scaling, so values above
                                // 0x7FFF read as negative: raw 0xFC18 becomes -1000 and then
                                // -10.0. Total voltage is in thousandths, while both capacities
                                // are multiplied by 10.
                                records.Current = (short)((resixtText[result++] << 8) + resixtText[result++]) / 100.0;
                                records.TotalVoltage = ((resixtText[result++] << 8) + resixtText[result++]) / 1000.0;
                                records.RemainingCapacity = ((resixtText[result++] << 8) + resixtText[result++]) * 10;
                                records.FullCapacity = ((resixtText[result++] << 8) + resixtText[result++]) * 10;
                                // SOC is derived from the two capacities and clamped to the range
                                // 0 to 100, so a remaining capacity above the full capacity still
                                // shows 100.
                                var soctemp = Math.Round(records.RemainingCapacity / records.FullCapacity * 100, 0);
                                if (soctemp > 100)
                                    soctemp = 100;
                                if (soctemp < 0)
                                    soctemp = 0;
                                records.SOC = soctemp;
                                // Five status bytes follow at fixed positions. Their local names
                                // only decide which summary helper each one feeds: and and bms go
                                // to protection, can to faults, chk and cmd to warnings.
                                byte and = resixtText[result++];
                                byte bms = resixtText[result++];
                                byte can = resixtText[result++];
                                byte chk = resixtText[result++];
                                byte cmd = resixtText[result++];
                                // Trailing bytes are optional. Each is read only while the payload
                                // still has a byte at result, otherwise it stays 0. The two
                                // increments after end step over two positions that are never
                                // read, whether or not end was present.
                                byte end = 0;
                                if (resixtText.Count() >= result + 1)
                                {
                                    end = resixtText[result++];
                                }
                                result++;
                                result++;
                                byte fan = 0;
                                if (resixtText.Count() >= result + 1)
                                {
                                    fan = resixtText[result++];
                                }
                                byte para = 0;
                                if (resixtText.Count() >= result + 1)
                                {
                                    para = resixtText[result++];
                                }
                                byte get = 0;
                                if (resixtText.Count() >= result + 1)
                                {
                                    get = resixtText[result++];
                                }
                                byte hex = 0;
                                if (resixtText.Count() >= result + 1)
                                {
                                    hex = resixtText[result++];
                                }
                                records.SingleMaxVoltage = records.SingleBMSVoltages.Max();
                                records.SingleMinVoltage = records.SingleBMSVoltages.Min();
                                records.SingleVoltageDiff = records.SingleMaxVoltage - records.SingleMinVoltage;
                                // The fault text combines can with the optional fan and para
                                // bytes, the protection text uses and, bms and end with null as
                                // the fourth input, and RecordReason is built from get and hex. A
                                // missing optional byte enters these helpers as 0.
                                records.ErrMsg = GetFaultStr(can, fan, para);
                                records.ProtectMsg = GetProtectStr(and, bms, end, null);
                                records.WarnningMsg = GetAlarmStr(chk, cmd);
                                records.RecordReason = GetStatusStr(get, hex);
                                // While the board columns have not been generated, every record
                                // sends GenBoardColumn with its own cell and temperature counts.
                                // This branch does not set isGenedSaveRecordsCloumn itself.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(records.SingleBMSVoltages.Count(), records.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is bound to the UI, so the add goes through the
                                // dispatcher. ScrollLast1 is sent right after it inside the same
                                // queued call, so the scroll message follows the new row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(records);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception while parsing, for example an index past the end
                                // of a short record, ends the record read here and discards the
                                // record.
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        break;
                    }
                #endregion

                #region 获取BMS系统时间
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] resixt = _rpack.Bytes;
                            string text = string.Empty;
                            // The BMS time bytes are year offset from 2000, then month, day, hour,
                            // minute and second, each padded to two digits with D2, so a minute of
                            // 7 prints as 07. At least 6 bytes are needed.
                            text += (resixt[0] + 2000);
                            text += "-";
                            text += resixt[1].ToString("D2");
                            text += "-";
                            text += resixt[2].ToString("D2");
                            text += " ";
                            text += resixt[3].ToString("D2");
                            text += ":";
                            text += resixt[4].ToString("D2");
                            text += ":";
                            text += resixt[5].ToString("D2");
                            BmsInstance.BMSTime = text;

                            // After the time is shown, the success flag is flashed for one second.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #endregion

                #region 通用参数写
                // Parameter replies come in pairs. The first command of each pair only
                // acknowledges a write step and sets ReadStatu to Writing, and the second parses
                // the matching read and sets Reading. Step numbers do not follow command order:
                // D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9,
                // DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14, and E6/E7 ends the sequence by
                // clearing ReadStatu.
                case 0xD0:
                    {

                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            // A nonzero num marks the step as rejected: the executing indicator is
                            // cleared and the error flag shown for two seconds. ReadStatu still
                            // advances to this step, so the progress text alone does not show a
                            // failure.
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
                    }
                case 0xD1:
                    {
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
                            // In the read replies, ReadStatu is set and fields are parsed even
                            // when num is nonzero. Fields are read by position with no length
                            // check, so the payload must hold the whole layout.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // Voltage row layout, 8 bytes: an enable byte where nonzero means
                            // enabled, then warning, protection and recovery as big-endian values
                            // in thousandths, then a delay byte in units of 100. For example, 0x0E
                            // 0x42 is 3650 and shows as 3.650, and a delay byte of 20 shows as
                            // 2000.
                            BmsInstance.FormCfg1[0].IsEnable = alarm[resixtSite++] != 0;
                            ushort ovpw = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            // Math.Round to three places followed by F3 always gives exactly three
                            // decimals, since a ushort over 1000 has at most three fractional
                            // digits.
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(ovpw / 1000.0, 3).ToString("F3"));
                            ushort ovp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(ovp / 1000.0, 3).ToString("F3"));
                            ushort cov_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(cov_r / 1000.0, 3).ToString("F3"));
                            byte ovpd = alarm[resixtSite++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((ovpd * 100).ToString());
                        }
                        break;
                    }
                case 0xD2:
                    {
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
                    }
                case 0xD3:
                    {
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
                            // Same 8-byte layout and scaling as 0xD1, written to the second
                            // voltage row FormCfg1[1].
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            BmsInstance.FormCfg1[1].IsEnable = alarm[resixtSite++] != 0;
                            ushort uvpw = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(uvpw / 1000.0, 3).ToString("F3"));//0.001
                            ushort uvp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(uvp / 1000.0, 3).ToString("F3"));
                            ushort uvp_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(uvp_r / 1000.0, 3).ToString("F3"));

                            byte uvpd = alarm[resixtSite++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((uvpd * 100).ToString());
                        }
                        break;
                    }
                case 0xD4:
                    {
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
                    }
                case 0xD5:
                    {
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
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // Same layout and 1/1000 scaling as the voltage rows, applied to the
                            // charge over-current row FormCfg1[2]. Because the raw value is a
                            // ushort, the largest figure this row can show is 65.535.
                            BmsInstance.FormCfg1[2].IsEnable = alarm[resixtSite++] != 0;
                            ushort cocpw = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(cocpw / 1000.0, 3).ToString("F3"));
                            ushort cocp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(cocp / 1000.0, 3).ToString("F3"));
                            ushort cocp_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(cocp_r / 1000.0, 3).ToString("F3"));

                            byte cocpd = alarm[resixtSite++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((cocpd * 100).ToString());
                        }
                        break;
                    }
                case 0xD6:
                    {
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
                    }
                case 0xD7:
                    {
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
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // Discharge over-current row FormCfg1[3], same 8-byte layout and
                            // scaling as 0xD5.
                            BmsInstance.FormCfg1[3].IsEnable = alarm[resixtSite++] != 0;
                            ushort docpw = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(docpw / 1000.0, 3).ToString("F3"));
                            ushort docp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(docp / 1000.0, 3).ToString("F3"));
                            ushort docp_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(docp_r / 1000.0, 3).ToString("F3"));

                            byte docpd = alarm[resixtSite++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((docpd * 100).ToString());
                        }
                        break;
                    }
                case 0xD8:
                    {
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
                    }
                case 0xD9:
                    {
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
                            byte[] balance = _rpack.Bytes;
                            int resixtSite = 0;
                            // BmsCfgs[0] layout, 6 bytes: an enable byte, two big-endian unsigned
                            // values stored without scaling, then one byte multiplied by 100, so a
                            // last byte of 5 stores 500.
                            BmsInstance.BmsCfgs[0].IsEnable = balance[resixtSite++] != 0;
                            ushort dtd = (ushort)((balance[resixtSite++] << 8) + balance[resixtSite++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(dtd);
                            ushort open = (ushort)((balance[resixtSite++] << 8) + balance[resixtSite++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(open);
                            byte enable_err = balance[resixtSite++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(enable_err * 100);

                        }
                        break;
                    }
                case 0xDA:
                    {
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
                    }
                case 0xDB:
                    {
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
                            byte[] ocp = _rpack.Bytes;
                            int resixtSite = 0;
                            // BmsCfgs[2] layout, 7 bytes: an enable byte and three signed 16-bit
                            // values. The first two are stored as magnitudes, so 0xFF38 (-200)
                            // stores 200. The third keeps its sign and is multiplied by 100.
                            BmsInstance.BmsCfgs[2].IsEnable = ocp[resixtSite++] != 0;
                            short rco = (short)((ocp[resixtSite++] << 8) + ocp[resixtSite++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(rco));
                            short dco = (short)((ocp[resixtSite++] << 8) + ocp[resixtSite++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dco));
                            short cocp_ocp2 = (short)((ocp[resixtSite++] << 8) + ocp[resixtSite++]);
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(cocp_ocp2 * 100);
                        }
                        break;
                    }
                case 0xDC:
                    {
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
                    }
                case 0xDD:
                    {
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
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // Charge temperature rows, 13 bytes: one enable byte shared by the
                            // high row FormCfg2[0] and the low row FormCfg2[2], then three
                            // big-endian values for each row. Each value is divided by 10, rounded
                            // and reduced by 273, so raw 3230 shows 323.0 - 273 = 50.00 and raw
                            // 2630 shows -10.00.
                            BmsInstance.FormCfg2[0].IsEnable = alarm[resixtSite++] != 0;
                            ushort coth = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(coth / 10.0, 2) - 273).ToString("F2"));
                            ushort cotp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(cotp / 10.0, 2) - 273).ToString("F2"));
                            ushort coto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(coto_r / 10.0, 2) - 273).ToString("F2"));

                            // The low row has no enable byte of its own. It copies the flag just
                            // read for the high row, so the two rows can only be switched
                            // together.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort cuth = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(cuth / 10.0, 2) - 273).ToString("F2"));
                            ushort cutp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(cutp / 10.0, 2) - 273).ToString("F2"));
                            ushort cuto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(cuto_r / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xDE:
                    {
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
                    }
                case 0xDF:
                    {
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
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // Discharge temperature rows FormCfg2[1] and FormCfg2[3], with the
                            // same 13-byte layout, shared enable byte and minus-273 conversion as
                            // 0xDD.
                            BmsInstance.FormCfg2[1].IsEnable = alarm[resixtSite++] != 0;
                            ushort doth = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(doth / 10.0, 2) - 273).ToString("F2"));
                            ushort dotp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(dotp / 10.0, 2) - 273).ToString("F2"));
                            ushort doto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(doto_r / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort dutr = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dutr / 10.0, 2) - 273).ToString("F2"));
                            ushort dutp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dutp / 10.0, 2) - 273).ToString("F2"));
                            ushort duto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(duto_r / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE2:
                    {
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
                    }
                case 0xE3:
                    {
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
                            byte[] balace = _rpack.Bytes;
                            int resixtSite = 0;

                            // No enable byte in this reply: 4 bytes, two signed values. The first
                            // is stored as a magnitude in Configs[3], and the second is multiplied
                            // by 25 into Configs[4], so 4 stores 100. Both extend the BmsCfgs[2]
                            // group that 0xDB fills.
                            short rcsc = (short)((balace[resixtSite++] << 8) + balace[resixtSite++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(rcsc));
                            short duscr = (short)((balace[resixtSite++] << 8) + balace[resixtSite++]);
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(duscr * 25);
                        }
                        break;
                    }
                case 0xE4:
                    {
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
                    }
                case 0xE5:
                    {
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
                            byte[] balace = _rpack.Bytes;
                            int resixtSite = 0;

                            // Only byte 0 is read. It is multiplied by 25 into Configs[5] of the
                            // same BmsCfgs[2] group, so 8 stores 200.
                            byte rcsc = balace[resixtSite];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(rcsc * 25);
                        }
                        break;
                    }
                case 0xA8:
                    {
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
                    }
                case 0xA0:
                    {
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
                            byte[] leak = _rpack.Bytes;
                            int resixtSite = 0;
                            // 4 bytes. The first value is divided by 1000 for
                            // BmsCfgs[3].Configs[2], so raw 1500 becomes 1.5, and the second is
                            // stored unscaled in Configs[3].
                            ushort eld = (ushort)((leak[resixtSite++] << 8) + leak[resixtSite++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(eld / 1000.0);
                            ushort gd = (ushort)((leak[resixtSite++] << 8) + leak[resixtSite++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(gd);
                        }
                        break;
                    }
                case 0xB5:
                    {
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
                    }
                case 0xB6:
                    {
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
                            byte[] imbalance = _rpack.Bytes;
                            int resixtSite = 0;
                            // Fills Configs[0] and Configs[1] of the same BmsCfgs[3] group as
                            // 0xA0, with the same scaling: the first value in thousandths, the
                            // second raw.
                            ushort ibd = (ushort)((imbalance[resixtSite++] << 8) + imbalance[resixtSite++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(ibd / 1000.0);
                            ushort imd = (ushort)((imbalance[resixtSite++] << 8) + imbalance[resixtSite++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(imd);
                        }
                        break;
                    }
                case 0xAE:
                    {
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
                    }
                case 0xAF:
                    {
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
                            byte[] startEquilibrium = _rpack.Bytes;
                            int resixtSite = 0;
                            // BmsCfgs[1], 5 bytes: a value in thousandths, a raw two-byte value
                            // and a raw single byte, with no enable byte.
                            ushort ies = (ushort)((startEquilibrium[resixtSite++] << 8) + startEquilibrium[resixtSite++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(ies / 1000.0);
                            ushort idv = (ushort)((startEquilibrium[resixtSite++] << 8) + startEquilibrium[resixtSite++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(idv);
                            byte esv = startEquilibrium[resixtSite++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(esv);
                        }
                        break;
                    }
                case 0xE0:
                    {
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
                    }
                case 0xE1:
                    {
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
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // MOS temperature row FormCfg2[4], 7 bytes: its own enable byte
                            // followed by three values with the same minus-273 conversion as the
                            // other temperature rows.
                            BmsInstance.FormCfg2[4].IsEnable = alarm[resixtSite++] != 0;
                            ushort moth = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(moth / 10.0, 2) - 273).ToString("F2"));
                            ushort motp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(motp / 10.0, 2) - 273).ToString("F2"));
                            ushort moto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(moto_r / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // On this final acknowledgement, ShowExecuting is cleared straight
                            // away whatever num says. ReadStatu is emptied to end the progress
                            // text.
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
                    }
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The final read step also clears ShowExecuting straight away, so the
                            // error task below only raises and lowers ShowErr.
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
                            byte[] alarm = _rpack.Bytes;
                            int resixtSite = 0;
                            // 13 bytes. FormCfg2[6] gets the enable byte and the first three
                            // values, and FormCfg2[5] gets the next three, with the same minus-273
                            // conversion.
                            BmsInstance.FormCfg2[6].IsEnable = alarm[resixtSite++] != 0;
                            ushort sth = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(sth / 10.0, 2) - 273).ToString("F2"));
                            ushort stp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(stp / 10.0, 2) - 273).ToString("F2"));
                            ushort sto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(sto_r / 10.0, 2) - 273).ToString("F2"));
                            // FormCfg2[5] has no enable byte in the payload and mirrors
                            // FormCfg2[6], so the two rows are switched together.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort lth = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lth / 10.0, 2) - 273).ToString("F2"));
                            ushort ltp = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ltp / 10.0, 2) - 273).ToString("F2"));
                            ushort lto_r = (ushort)((alarm[resixtSite++] << 8) + alarm[resixtSite++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lto_r / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] rt = _rpack.Bytes;
                            int resixtSite = 0;
                            ushort rt_h = (ushort)((rt[resixtSite++] << 8) + rt[resixtSite++]);
                            // Three big-endian values, each multiplied by 10 into
                            // SystemCfgs[5].Configs[0] to [2], so raw 25 becomes 250. Unlike the
                            // parameter reads, these assign SetValue directly.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = rt_h * 10;
                            ushort rt_default = (ushort)((rt[resixtSite++] << 8) + rt[resixtSite++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = rt_default * 10;
                            ushort rt_l = (ushort)((rt[resixtSite++] << 8) + rt[resixtSite++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = rt_l * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                            // _emsSendData is cleared once the three values are stored and the
                            // success flash has been queued.
                            _emsSendData = false;
                        }
                        break;
                    }
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] heater = _rpack.Bytes;
                            int resixtSite = 0;
                            ushort hact = (ushort)((heater[resixtSite++] << 8) + heater[resixtSite++]);
                            // One raw big-endian value goes into SystemCfgs[3].Configs[0],
                            // followed by the success flash.
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = hact;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] output = _rpack.Bytes;
                            int resixtSite = 0;
                            // Exactly three bytes are stored as the raw CAN protocol, RS485
                            // protocol and mode numbers. Any other length sets all three to -1.
                            // Unlike 0x62, these numbers are not mapped to list positions.
                            if (output.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = output[resixtSite++];
                                BmsInstance.ProtocolSetting.RS485Protocol = output[resixtSite++];
                                BmsInstance.ProtocolSetting.Mode = output[resixtSite++];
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
                case 0xF2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] output = _rpack.Bytes;
                            int resixtSite = 0;
                            // 12 bytes: the start and then the end time, each as a year offset
                            // from 2000 followed by month, day, hour, minute and second.
                            int start_year = output[resixtSite++] + 2000;
                            int start_mon = output[resixtSite++];
                            int start_day = output[resixtSite++];
                            int start_hour = output[resixtSite++];
                            int start_min = output[resixtSite++];
                            int start_sec = output[resixtSite++];
                            int end_year = output[resixtSite++] + 2000;
                            int end_mon = output[resixtSite++];
                            int end_day = output[resixtSite++];
                            int end_hour = output[resixtSite++];
                            int end_min = output[resixtSite++];
                            int end_sec = output[resixtSite++];
                            // Both times are formatted day/month/year hour:minute:second with no
                            // zero padding.
                            BmsInstance.RentalDateStart = $"{start_day}/{start_mon}/{start_year} {start_hour}:{start_min}:{start_sec}";
                            BmsInstance.RentalDateEnd = $"{end_day}/{end_mon}/{end_year} {end_hour}:{end_min}:{end_sec}";
                            if (BmsInstance.IsCheckRental)
                            {
                                // Convert.ToDateTime parses the day/month/year text with the
                                // current culture, so how the first two numbers are read follows
                                // that culture's date order. When the end is three days away or
                                // less, or already past, a notice is shown with duration argument
                                // 10.
                                if (Convert.ToDateTime(BmsInstance.RentalDateEnd) - DateTime.Now <= TimeSpan.FromDays(3))
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, Panuon.UI.Silver.MessageBoxIcon.Success);
                                }
                                // IsCheckRental is cleared whether or not the notice appeared, so
                                // the expiry check runs once each time the flag is set.
                                BmsInstance.IsCheckRental = false;
                            }
                        }
                        break;
                    }
                #endregion

                #region 模式
                case 0x60://查询协议种类
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] output = _rpack.Bytes;
                            int resixtSite = 0;
                            // Layout: a CAN count, that many serial bytes, an RS485 count, then
                            // that many serial bytes. ReadByteAt returns 0 past the end and both
                            // loops stop at the payload end, so a short reply yields fewer entries
                            // and no exception. For 02 05 07 01 03, the CAN list gains serials 5
                            // and 7 and the RS485 list gains serial 3.
                            byte number = ReadByteAt(output, resixtSite++);
                            BmsInstance.CANProtocolNumber = number;
                            for (int i = 0; i < number && resixtSite < output.Length; i++)
                            {
                                // Entries are appended. This handler does not clear either list,
                                // so the lists grow with each 0x60 reply handled.
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(output[resixtSite++]));
                            }
                            byte number485 = ReadByteAt(output, resixtSite++);
                            BmsInstance.RS485ProtocolNumber = number485;
                            for (int i = 0; i < number485 && resixtSite < output.Length; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(output[resixtSite++]));
                            }
                        }
                        break;
                    }
                case 0x61://查询协议名
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] output = _rpack.Bytes;
                            int resixtSite = 0;
                            byte protocolNumber = output[resixtSite++];
                            // PACKCOMMAND bytes decide how this reply is read. Byte 0 picks the
                            // name encoding, with 0 meaning null-terminated ASCII. Byte 1 picks
                            // the list, with 1 meaning RS485 and any other value CAN. Byte 2 must
                            // equal the count at the start of the reply, or the reply is ignored.
                            bool fisrtMode = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                            if (protocolNumber == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<ProtocolItem> list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;

                                for (int i = 0; i < protocolNumber; i++)
                                {
                                    // The loop also stops at the payload end, so a reply holding
                                    // fewer names than its count updates only the names present.
                                    if (resixtSite >= output.Length)
                                    {
                                        break;
                                    }
                                    // Each entry is a serial byte followed by a name ending in a 0
                                    // byte. The cursor moves past the terminator, so the next
                                    // entry starts right after it.
                                    byte protocolSerial = output[resixtSite++];
                                    string name = "";
                                    

                                    // 根据第一个编码模式解析字符串
                                    if (fisrtMode)
                                    {
                                        while (resixtSite < output.Length)
                                        {
                                            string tChar = Encoding.ASCII.GetString(output, resixtSite++, 1);
                                            // A NUL ends the name. A name running to the payload
                                            // end without a NUL is taken up to that end.
                                            if (tChar == "\0")
                                            {
                                                break;
                                            }
                                            name += tChar;
                                        }

                                    }
                                    else
                                    {
                                        // 创建一个 List 来存储读取的数据
                                        List<byte> readBytes = new List<byte>();

                                        // 从字节数组中逐个读取字节，直到遇到0
                                        while (resixtSite < output.Length)
                                        {
                                            // In the other mode, name bytes are collected raw
                                            // until a 0 byte. A hex string starting with E means
                                            // the first byte lies in 0xE0 to 0xEF, and such names
                                            // are decoded as UTF-8, the rest as GB2312. An empty
                                            // name gives an empty hex string and takes the GB2312
                                            // path.
                                            byte currentByte = output[resixtSite++];
                                            if (currentByte == 0)
                                            {
                                                break; // 遇到0跳出循环
                                            }
                                            readBytes.Add(currentByte);
                                        }
                                        // 将读取的字节转换为十六进制字符串
                                        string hexString = BitConverter.ToString(readBytes.ToArray()).Replace("-", "");

                                        // 判断十六进制字符串是否以E开头
                                        if (hexString.StartsWith("E"))
                                        {
                                            // 以E开头则使用UTF-8编码
                                            name = Encoding.UTF8.GetString(readBytes.ToArray());
                                        }
                                        else
                                        {
                                            // 否则使用GB2312编码
                                            name = Encoding.GetEncoding("GB2312").GetString(readBytes.ToArray());
                                        }

                                    }

                                    // Names are matched to list entries by serial. Serials absent
                                    // from the list built by 0x60 are dropped, and when a serial
                                    // appears twice only the first entry is named.
                                    var temp = list.FirstOrDefault(n => n.ProtocolSerial == protocolSerial);
                                    if (temp != null)
                                    {
                                        temp.ProtocolName = name;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] output = _rpack.Bytes;
                            int resixtSite = 0;
                            // A 2-byte reply carries the active CAN and RS485 serials, which are
                            // turned into positions in the lists from 0x60. With CAN serials {5,
                            // 7}, serial 7 sets CanProtocol to 1. A serial not found in its list
                            // leaves the earlier value in place.
                            if (output.Length == 2)
                            {
                                byte can_Protocol = output[resixtSite++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == can_Protocol)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte protocol485 = output[resixtSite++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == protocol485)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 on both paths here, whereas 0xEB stores the
                                // received mode byte or -1.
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
                    }
                #endregion

                #region MCU相关
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The MCU replies reset the selected pack's communication counter and
                            // set Analysed instead of calling RestoreStatus. A nonzero num only
                            // flashes the error flag and parses nothing.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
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
                                byte[] dmu_msg_buf = _rpack.Bytes;
                                int resixtSite = 0;
                                // Capability tag: 1 means data follows, 0 shows the unsupported
                                // flag, and any other value the error flag. ReadByteAt returns 0
                                // past the end, so an empty payload counts as unsupported.
                                byte dmu_capability_tag = ReadByteAt(dmu_msg_buf, resixtSite++);
                                if (dmu_capability_tag == 0x01)
                                {
                                    byte device_status = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    // Device status codes 0 to 4 map to resource strings, and any
                                    // other code is shown as Unknown.
                                    switch (device_status)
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
                                    // The six bytes after the status are shown as twelve hex
                                    // digits with no separators. When fewer than six bytes remain,
                                    // the rest stay zero, and the cursor still advances by six.
                                    byte[] macAddressBytes = new byte[6];
                                    if (resixtSite < _rpack.Bytes.Length)
                                    {
                                        Array.Copy(_rpack.Bytes, resixtSite, macAddressBytes, 0, Math.Min(6, _rpack.Bytes.Length - resixtSite)); // 从第3个字节开始，复制6个字节作为MAC地址的部分
                                    }
                                    string macAddress = BitConverter.ToString(macAddressBytes).Replace("-", "");
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress; ;
                                    resixtSite += 6; // 更新resixtSite，因为我们已经读取了6个字节       
                                    // Length-prefixed fields follow in order: device name, serial
                                    // number, firmware version and a final version string.
                                    // ReadAsciiField clamps each field to the payload, and a
                                    // length of 0 gives an empty string.
                                    byte device_name_len = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    string device_name = (ReadAsciiField(_rpack.Bytes, resixtSite, device_name_len) ?? "").Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = device_name;
                                    resixtSite += device_name_len;
                                    byte sn_len = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    string sn = (ReadAsciiField(_rpack.Bytes, resixtSite, sn_len) ?? "").Replace("\0", "").Trim(); ;
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = sn;
                                    resixtSite += sn_len;
                                    byte iccid_len = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    // For the ICCID, only its length byte is displayed, as decimal
                                    // text, and the next byte read is taken as the firmware
                                    // version length.
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = iccid_len.ToString();
                                    byte firmware_version_len = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    string firmware_version = (ReadAsciiField(_rpack.Bytes, resixtSite, firmware_version_len) ?? "").Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = firmware_version;
                                    resixtSite += firmware_version_len;
                                    byte LVckient_version_len = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    // The last field has spaces removed as well as NULs, while the
                                    // earlier fields are only trimmed at the ends.
                                    string LVckient_version = (ReadAsciiField(_rpack.Bytes, resixtSite, LVckient_version_len) ?? "").Replace("\0", "").Replace(" ", ""); ;
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = LVckient_version;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else if (dmu_capability_tag == 0x00)
                                {
                                    // Tag 0 raises the unsupported flag for two seconds and leaves
                                    // the page values as they were.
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
                case 0x66:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Same bookkeeping and num handling as 0x64, for the online tags page
                            // SystemCfgs[9].
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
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
                                byte[] dmu_msg_buf = _rpack.Bytes;
                                int resixtSite = 0;
                                if (ReadByteAt(dmu_msg_buf, resixtSite++) == 0x01)
                                {
                                    byte online_tags_len = ReadByteAt(dmu_msg_buf, resixtSite++);
                                    // A tag of 1 is followed by a length byte and the tags text,
                                    // with NULs and spaces removed. The else-if reads byte 0
                                    // again, which is the same tag byte, so 0 gives unsupported
                                    // and anything else an error.
                                    string tags = (ReadAsciiField(_rpack.Bytes, resixtSite, online_tags_len) ?? "").Replace("\0", "").Replace(" ", ""); ;
                                    BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = tags;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else if (ReadByteAt(dmu_msg_buf, 0) == 0x00)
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
                case 0x67:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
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
                                byte[] dmu_msg_buf = _rpack.Bytes;
                                // Fixed positions: byte 5 is the result (0 handled, 1 unsupported,
                                // anything else an error), bytes 3 and 4 form a big-endian
                                // sub-command, and byte 8 carries the reading. The 0xF04 and 0xF05
                                // paths need at least 9 bytes.
                                if (dmu_msg_buf[5] == 0x00)
                                {
                                    switch ((dmu_msg_buf[3] << 8) + dmu_msg_buf[4])
                                    {
                                        // Sub-command 0xF03 carries no data and only flashes
                                        // success.
                                        case 0xF03:
                                            {
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                                break;
                                            }

                                        case 0xF04:
                                            {
                                                if (dmu_msg_buf[8] > 0)
                                                {
                                                    // A positive byte 8 is shown as is with the suffix,
                                                    // so 65 shows as 65 dbm*(-1). A zero byte instead
                                                    // shows the text built from the BlueToothName and
                                                    // HasErr resources and flashes the error flag.
                                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = dmu_msg_buf[8] + " dbm*(-1)";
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
                                            }
                                            break;
                                        case 0xF05:
                                            {
                                                if (dmu_msg_buf[8] > 0)
                                                {
                                                    // Same rule as 0xF04, written to SystemCfgs[11] and
                                                    // using the SSID resource in the error text.
                                                    BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = dmu_msg_buf[8] + " dbm*(-1)";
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
                                            }
                                            break;
                                        // Any other sub-command with result 0 flashes the error
                                        // flag and changes no page value.
                                        default:
                                            {
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                    }
                                }
                                else if (dmu_msg_buf[5] == 0x01)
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
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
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
                                byte[] dmu_msg_buf = _rpack.Bytes;
                                int resixtSite = 0;
                                // Byte 0 is the clock source (0 external, anything else internal)
                                // and byte 1 the MCU state (0 normal, anything else abnormal).
                                // Bytes 2 and 3 form a big-endian operating time, shown as a plain
                                // number with no unit conversion.
                                BmsInstance.MCUFreqClockType = dmu_msg_buf[resixtSite++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                                BmsInstance.AbnormalStatusOfMCU = dmu_msg_buf[resixtSite++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                                ushort Internal_mcu_operating_time = (ushort)((dmu_msg_buf[resixtSite++] << 8) + dmu_msg_buf[resixtSite++]);
                                BmsInstance.InternalMCUOperatingTime = Internal_mcu_operating_time.ToString();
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
                case 0x6B:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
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
                                // Any nonzero first byte turns the equilibrium switch on, and only
                                // 0 turns it off.
                                if (_rpack.Bytes[0] == 0x00)
                                {
                                    BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
                                }
                                else
                                {
                                    BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
                                }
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
                #endregion
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] buff = _rpack.Bytes;
                                // Only a successful reply longer than 25 bytes whose first byte is
                                // 0xE5 is judged. Its first 25 bytes are compared with a fixed
                                // byte sequence: a match flashes success, anything else the error
                                // flag. Other replies, including any with nonzero num, only
                                // restore status.
                                if (buff.Length > 25 && buff[0] == 0xE5)
                                {
                                    byte[] strToBesame = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    if (buff.Take(25).SequenceEqual(strToBesame))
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
                        if (_rpack.Bytes != null)
                        {
                            // Commands not listed above fall back to a bare acknowledgement: a
                            // nonzero num flashes the error flag for two seconds and zero the
                            // success flag for one. Both call RestoreStatus first.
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

        /// <summary>
        /// Returns the byte at offset, or 0 for any offset outside the array. Callers can therefore
        /// read counts and tags past the end of a short payload without an exception, and a count
        /// read that way comes back as 0.
        /// </summary>
        private static byte ReadByteAt(byte[] buf, int offset)
        {
            return (offset >= 0 && offset < buf.Length) ? buf[offset] : (byte)0;
        }

        /// <summary>
        /// Decodes count bytes as ASCII from offset, trimmed to what the array holds: an 8-byte
        /// array with offset 5 and count 10 decodes bytes 5 to 7. An offset outside the array, or a
        /// count of 0 or less, returns an empty string. Callers add count to their cursor
        /// themselves, so the cursor can move past the array end.
        /// </summary>
        private static string ReadAsciiField(byte[] buf, int offset, int count)
        {
            if (offset < 0 || offset >= buf.Length || count <= 0)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(buf, offset, Math.Min(count, buf.Length - offset));
        }

    }
}
