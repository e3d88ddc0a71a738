/*
 * Decodes reply packets from a battery management unit on a serial link and writes the values into
 * shared state held by BmsInstance, GlobalMaster and the TaskManager resolved through
 * BootStrapper. AnalyseData switches on the packet's command byte. Most branches first zero the
 * per-pack communication and timeout counters and set Analysed, which lets the polling side see
 * that a reply arrived, and then read big-endian fields from the payload. Observable collections
 * bound to the view are rebuilt through the UI dispatcher, while ShowSuccess, ShowErr and
 * ShowUnSup are raised briefly from background tasks. The numbered configuration replies report
 * their progress through ReadStatu, and TryReadAsciiField reads the length-prefixed strings of the
 * network-setting replies.
 */
using System;
using System.Text;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace LorlaTec.Protocols
{
    /// <summary>
    /// 232协议V2.7接口
    /// </summary>
    public partial class TALREBEX_232_BP_V27 : RS232Protocal
    {
        /// <summary>
        /// Handles one reply that has already been split into cmd, adr, num, InfoLen, Bytes and
        /// PACKCOMMAND; it sends nothing and handles a single command per call. Throughout, a
        /// nonzero num is taken as the device reporting failure. BmsInstance.SelectPack is used
        /// one-based to index per-pack arrays, while the TaskManager counters are indexed by the
        /// SelectPack of the SerialConnectViewModel instead. A few branches index into Bytes
        /// without checking its length, so a payload shorter than the layout they read throws out
        /// of this method.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Command codes without a case fall to the default branch, which only reports success
            // or failure from num, so a command that carries data needs its own case here.
            switch (_rpack.cmd)
            {
                //通讯异常
                case 0x63:
                    // A num of 9 is handled as a communication fault and shows an error notice;
                    // any other num value counts as success and only raises the success flag.
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus runs in both branches before the feedback, so the busy
                        // state is cleared whatever the outcome.
                        GlobalMaster.RestoreStatus();
                        // The notice creates WPF elements, so it is queued to the UI thread;
                        // CheckBeginInvokeOnUI runs it at once when the caller is already on that
                        // thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(
                           () =>
                           {
                               Panuon.UI.Silver.Notice.Show($"{GlobalMaster.GetStringResourceByKey("Toggle", "Fault")}", ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                           });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is held for one second on a thread-pool task so that
                        // Thread.Sleep never blocks the thread that receives packets. The same
                        // pattern, with two seconds for ShowErr and ShowUnSup, recurs in most
                        // branches below.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //协议版本
                case 0x00:
                    // Version text is taken only when at least 20 payload bytes arrived. The whole
                    // payload is decoded as ASCII and every NUL and space is removed, inner ones
                    // included, so a padded "AB 12" followed by NULs is stored as "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                //电池簇数
                case 0x90:
                    // The first payload byte sizes the per-pack structures through InitPACKS. Only
                    // null is checked, so an empty payload throws on Bytes[0].
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These three assignments are the acknowledgement the TaskManager poller
                        // looks for: the pack's communication counter and timeout count go back to
                        // zero and Analysed marks that the pending request got its answer. Nearly
                        // every branch repeats them; a branch that leaves them out lets the poller
                        // keep counting the request as unanswered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                //模拟量
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the analog block; only packs[0] is read below, so this
                        // handler always treats the reply as describing the pack selected in
                        // BmsInstance.SelectPack.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            double beVoltage = 0;
                            // The address of the reply is remembered before the plausibility
                            // check, so it is updated even for a packet that is then dropped.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Plausibility check before anything is stored: the cell voltages are
                            // summed and the sum must lie between 80% and 120% of the reported
                            // pack total. With a total of 52000 the sum may range from 41600 to
                            // 62400; a sum of 40000 drops the packet.
                            foreach (var num in packAnalog.packs[0].SingleBatteryVoltages) { beVoltage += num; }
                            if (beVoltage < packAnalog.packs[0].PackAllVoltage * 0.8 || beVoltage > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded replies. The return leaves the method
                                // before the acknowledgement at the end of this case, so a
                                // rejected packet is not marked as answered.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // Scaling of the raw fields: total and independent voltage are divided
                            // by 1000 and both currents by 100, so a raw current of -250 is stored
                            // as -2.5. SOH, SOC, cycles and the capacities are copied as received.
                            // The sign of SelectCurrent is read later by the 0x44 branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000.0;//副电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100.0;//副电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;

                            // The cell list and the cell statistics are only touched when the
                            // reply reports at least one cell; a count of 0 leaves the previous
                            // values in place.
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                //添加或改变
                                DispatcherHelper.CheckBeginInvokeOnUI(
                                    () =>
                                    {
                                        // Runs on the UI thread because SingleBatteries is bound
                                        // to the view. When a list already exists, each cell's
                                        // alarm level and balancing flag, set by an earlier 0x44
                                        // reply, are copied out before Clear so the rebuilt
                                        // entries can keep them instead of all showing normal
                                        // until the next alarm reply.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> oldStage = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> oldBal = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                oldStage.Add(item.Alarm);
                                                oldBal.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            //添加
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                // Old states are reused only when the new cell count
                                                // is not larger than the old list; otherwise every
                                                // cell starts as Normal and unbalanced. With 16 old
                                                // entries and 16 cells the states carry over index
                                                // by index; with 16 old entries and 20 cells all 20
                                                // are reset. Cells are numbered from 1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), packAnalog.packs[0].SingleBatteryVoltages[i], packAnalog.packs[0].BatteryNum <= oldStage.Count ? oldStage[i] : PACKData.AlarmEnum.Normal, packAnalog.packs[0].BatteryNum <= oldBal.Count ? oldBal[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill of an empty list: entries are numbered
                                            // from 1 and built with the two-argument constructor,
                                            // so alarm and balance take that type's defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), packAnalog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });

                                // The extremes are computed from the parsed array, not from
                                // SingleBatteries, because the dispatcher call above may not have
                                // run yet. IndexOf returns the first match, so with voltages 3300,
                                // 3350, 3350 the maximum is 3350 at index 1, stored as cell 2
                                // after the +1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference is read back from the two properties written just
                                // above, so these assignments must stay in this order.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperature entries are rebuilt on the UI thread in the same way as
                            // the cells, but only when the reply reports at least one sensor.
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                //添加或改变
                                DispatcherHelper.CheckBeginInvokeOnUI(
                                    () =>
                                    {
                                        // Only the alarm level is kept for temperatures. Unlike
                                        // the cell list, each entry reuses the old level whenever
                                        // its index exists in the old list, so growing from 6 to 8
                                        // sensors keeps the first 6 levels and starts the last 2
                                        // as Normal.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            //告警状态暂存
                                            ObservableCollection<PACKData.AlarmEnum> oldStage = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldStage.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            //添加
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                // Naming rule: every sensor except the last two is a
                                                // numbered probe, the second-to-last gets the MOS
                                                // header and the last the environment header. Raw
                                                // values are tenths offset by 2730, so 2980 gives
                                                // (2980 - 2730) * 0.1 = 25.0 and 2680 gives -5.0,
                                                // rounded to one decimal. With TemperatureNum 1 only
                                                // the environment entry is made; with 2, one MOS and
                                                // one environment entry.
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}" + (i + 1), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldStage.Count() ? oldStage[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldStage.Count() ? oldStage[i] : PACKData.AlarmEnum.Normal));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldStage.Count() ? oldStage[i] : PACKData.AlarmEnum.Normal));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill of an empty list, with the same naming
                                            // and conversion as above but no stored alarm level
                                            // passed to TemperatureInfo.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            //添加
                                            for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}" + (i + 1), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader")}", Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry and
                            // the reply is acknowledged; both happen only after the plausibility
                            // check passed.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Reached when packs[0] is null, which this branch reports as a wrong
                            // data length. The packet is counted in errIndex and the method
                            // returns without an acknowledgement.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                //告警
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Parsing and all updates of the alarm reply sit inside a try, so a
                        // malformed payload is logged and counted in errIndex instead of leaving
                        // this method as an exception.
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms == null || packAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // This break leaves the whole switch, not only the try block, so
                                // none of the state below is changed and RestoreStatus is not
                                // called.
                                break;
                            }

                            // VAlarm is taken from the pack-voltage alarm field of this reply.
                            BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;

                            // The two balancing bytes are expanded into per-cell flags by
                            // BalancedStatus2Array; tmpStates is then indexed by cell position.
                            bool[] tmpStates = BalancedStatus2Array(new byte[2] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });

                            //告警状态暂存
                            if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                // Alarm and balance states are written in place only when the cell
                                // list built by the last 0x42 reply has exactly as many entries as
                                // this reply has alarms. A mismatch, for example before any 0x42
                                // reply or while its UI rebuild is still queued, skips the update
                                // without any message.
                                for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = tmpStates[i];
                                }
                            }
                            // Temperature alarm levels follow the same rule: they are applied only
                            // when the count matches the Temperatures list as it stands when this
                            // runs.
                            if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Bit decoding: 0x80 of the second protection byte marks full charge.
                            // In the instruction byte 0x01 is limit, 0x02 the charge MOS, 0x04 the
                            // discharge MOS, 0x20 ACin and 0x80 the heater. InstructionsStates
                            // 0x06, for instance, turns both MOS states on and the rest off.
                            BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                            // In the control byte, bits 0x40 and 0x01 read as enabled when set,
                            // while 0x20 (LED alarm) and 0x10 (limit) are inverted: a set bit
                            // reports the feature off. ControlStates 0x21 therefore gives LED
                            // alarm off and beep on.
                            BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);//C6
                            // Charge and discharge direction are not bits of this reply; they come
                            // from the sign of SelectCurrent stored by the latest 0x42 reply, and
                            // a current of exactly zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));//C5
                            BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x010) == 0x010));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                            // Fault, protection and warning texts are built by GetFaultStr,
                            // GetProtectStr and GetAlarmStr into the per-pack arrays and then
                            // mirrored into the Current properties shown for the selected pack.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus acts as a one-shot flag: only the first successful
                            // alarm reply after it is set copies the inverted 0x08 control bit
                            // into the 0x99_0809 system setting, and clearing it leaves that
                            // setting alone on later replies.
                            if (DefaultStatus == true)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);//C3
                                DefaultStatus = false;
                            }
                            // RestoreStatus runs only on the success path. This branch never
                            // resets the TaskManager counters, so the alarm reply is not
                            // acknowledged to the poller the way most other replies are.
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Any exception from parsing or from indexing the per-pack data ends
                            // here: it is logged with the exception text when logging is on and
                            // counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                //机器序列号
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // At most the first 20 payload bytes are decoded as ASCII, with every NUL
                        // and space removed, and the result is stored in SoftWareVersion.
                        var sn = (Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length))).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sn;
                    }
                    break;
                //硬件版本
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The last 10 bytes hold the hardware version and everything before them
                        // the software version. A 30-byte payload gives 20 bytes of software text
                        // and 10 of hardware text; with fewer than 10 bytes both values stay
                        // unchanged, although the reply is still acknowledged.
                        var verLen = _rpack.Bytes.Length - 10;
                        if (verLen >= 0)
                        {
                            var temp = (Encoding.ASCII.GetString(_rpack.Bytes, 0, verLen)).Replace("\0", "").Replace(" ", "");//软件版本
                            BmsInstance.PACESoftWareVersion = temp;
                            var temp2 = (Encoding.ASCII.GetString(_rpack.Bytes, verLen, 10)).Replace("\0", "").Replace(" ", "");//硬件版本
                            BmsInstance.HardwareVersion = temp2;
                        }
                    }
                    break;
                //基本产品信息
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // InfoLen halved gives the number of payload bytes used. Characters 0 to
                        // 19 form BMSInfo and characters from index 20 on form PACKInfo, which is
                        // only replaced when such characters exist. With len 32 and a 32-byte
                        // payload, BMSInfo comes from bytes 0 to 19 and PACKInfo from bytes 20 to
                        // 31; the loop also stops at the end of Bytes when it is shorter than len.
                        int len = _rpack.InfoLen / 2;
                        bool moreInfo = false;
                        int morelen = len - 20;
                        string info1 = string.Empty;
                        string info2 = string.Empty;
                        for (int i = 0; i < len && i < _rpack.Bytes.Length; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken by decoding the whole payload as ASCII
                                // and picking position i, so a byte above 0x7F appears as a
                                // question mark.
                                var v = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                info1 += v;
                            }
                            else
                            {
                                moreInfo = true;
                                if ((i - 20) < morelen)
                                {
                                    var v = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    info2 += v;
                                }
                            }
                        }
                        // Both strings lose every NUL and space, inner ones included.
                        info1 = info1.Replace("\0", "").Replace(" ", "");
                        if (moreInfo)
                        {
                            info2 = info2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = info2;
                        }
                        BmsInstance.BMSInfo = info1;
                    }
                    break;
                //板采数据记录
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Board-record reading ends in three ways: an empty payload, a null
                        // payload or an exception while parsing. Each of them clears
                        // IsReadBoardRecords; an empty payload is still acknowledged first.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] data = _rpack.Bytes;
                            // One SinglePackData is built per reply and appended to BoardData.
                            // PackNo is always 1 here, and Index is one more than the rows already
                            // present, so rows are numbered from 1 in arrival order.
                            var temp = new SinglePackData();
                            temp.PackNo = 1;
                            int index = 0;

                            // Timestamp of six bytes: year as an offset from 2000, then month,
                            // day, hour, minute and second. Unlike the 0xB1 reply no zero padding
                            // is applied, so month 3 and minute 7 are written as "3" and "7".
                            string dateTime = string.Empty;
                            dateTime += (data[index++] + 2000).ToString();
                            dateTime += "-";
                            dateTime += data[index++].ToString();
                            dateTime += "-";
                            dateTime += data[index++].ToString();
                            dateTime += " ";
                            dateTime += data[index++].ToString();
                            dateTime += ":";
                            dateTime += data[index++].ToString();
                            dateTime += ":";
                            dateTime += data[index++].ToString();
                            temp.DataTime = dateTime;

                            temp.Index = BmsInstance.BoardData.Count() + 1;

                            //BMS电压 2字节
                            {
                                // Cell voltages: a count byte followed by that many big-endian
                                // 16-bit values, so 0x0C 0xE4 reads as 3300. C# evaluates the left
                                // operand and its index++ first, which is what keeps the high byte
                                // first.
                                Byte voltageLen = data[index++];
                                for (int j = 0; j < voltageLen; ++j)
                                {
                                    temp.SingleBMSVoltages.Add((double)((data[index++] << 8) + (data[index++])));
                                }
                            }

                            //温度
                            {
                                // Temperatures: a count byte followed by 16-bit values in tenths
                                // offset by 2730, so 0x0B 0xA4 (2980) becomes 25.0.
                                Byte tempLen = data[index++];
                                for (int j = 0; j < tempLen; ++j)
                                {
                                    double tem = ((UInt16)((data[index++] << 8) + (data[index++])) - 2730) / 10.0;
                                    temp.Temperatures.Add(tem);
                                }
                            }

                            //电流
                            temp.Current = (Int16)((data[index++] << 8) + (data[index++])) / 100.0;
                            //总压
                            temp.TotalVoltage = (UInt16)((data[index++] << 8) + (data[index++])) / 1000.0;
                            //剩余容量
                            temp.RemainingCapacity = (UInt16)((data[index++] << 8) + (data[index++])) * 10;
                            //满充容量
                            temp.FullCapacity = (UInt16)((data[index++] << 8) + (data[index++])) * 10;
                            //SOC
                            double soc = Math.Round((double)temp.RemainingCapacity / temp.FullCapacity * 100, 0);
                            // Current is read as signed, so 0xFF 0x38 (-200) gives -2.0; total
                            // voltage is divided by 1000 and both capacities are multiplied by 10.
                            // SOC is remaining over full capacity as a rounded percentage clamped
                            // to 0 through 100, so 4500 over 10000 gives 45. A full capacity of 0
                            // with a remaining capacity above 0 gives infinity, clamped to 100; 0
                            // over 0 gives NaN, which passes both clamps unchanged.
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            temp.SOC = soc;

                            #region 保护1 保护2 故障 警告1 警告2
                            //保护状态1
                            Byte protect1 = data[index++];
                            //保护状态2
                            Byte protect2 = data[index++];
                            //故障状态1
                            Byte malfunction1 = data[index++];
                            //警告状态1
                            Byte alarm1 = data[index++];
                            //警告状态2
                            Byte alarm2 = data[index++];
                            //：0x00（无效数据）， 0x5A（保护状态）， 0xA5（5S 补偿数据上报状态）， 0xAA（补偿数据上报状态）
                            Byte cmd = 0;
                            // The trailing byte is optional: it is read only when present,
                            // otherwise 0 is passed to GetProtectStr. The five status bytes before
                            // it are read unconditionally, so a record shorter than that throws
                            // and ends the reading through the catch.
                            if (data.Count() >= index + 1)
                            {
                                cmd = data[index++];
                            }
                            // Max and Min throw on an empty list, so a record with a cell count of
                            // 0 also lands in the catch and stops the reading.
                            temp.SingleMaxVoltage = temp.SingleBMSVoltages.Max();
                            temp.SingleMinVoltage = temp.SingleBMSVoltages.Min();
                            temp.SingleVoltageDiff = temp.SingleMaxVoltage - temp.SingleMinVoltage;
                            // The record carries a single fault byte, so 0 is passed as the second
                            // fault byte. The optional trailing byte goes in the position where
                            // the 0x44 branch passes InstructionsStates.
                            temp.ErrMsg = GetFaultStr(malfunction1, 0);
                            temp.ProtectMsg = GetProtectStr(protect1, protect2, cmd);
                            temp.WarnningMsg = GetAlarmStr(alarm1, alarm2);

                            // While isGenedSaveRecordsCloumn is false, each record sends a
                            // GenBoardColumn message sized from its cell and temperature counts,
                            // which the table side uses to create its columns; this branch never
                            // sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(temp.SingleBMSVoltages.Count(), temp.Temperatures.Count()), "GenBoardColumn");
                            }
                            #endregion
                            // BoardData is bound to the view, so the row is added on the UI thread
                            // and the ScrollLast1 message is sent right after it.
                            DispatcherHelper.CheckBeginInvokeOnUI(
                                    () =>
                                    {
                                        BmsInstance.BoardData.Add(temp);
                                        Messenger.Default.Send(new object(), "ScrollLast1");
                                    });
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
                //时间
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Device clock: same six-byte layout as the record timestamp, but each
                        // field after the year is padded to two digits, so month 3 becomes "03".
                        // Only null is checked, so a payload shorter than six bytes throws.
                        byte[] bytes = _rpack.Bytes;
                        string datetime = string.Empty;
                        datetime += (bytes[0] + 2000).ToString();
                        datetime += "-";
                        datetime += bytes[1].ToString("D2");
                        datetime += "-";
                        datetime += bytes[2].ToString("D2");
                        datetime += " ";
                        datetime += bytes[3].ToString("D2");
                        datetime += ":";
                        datetime += bytes[4].ToString("D2");
                        datetime += ":";
                        datetime += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = datetime;
                        // After the clock is stored the success flag is raised for one second.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //电池包配置信息
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Write acknowledgements of the configuration sequence carry no data to
                        // parse. A nonzero num hides the executing indicator and shows the error
                        // for two seconds; in either case ReadStatu shows the localized writing
                        // text with the step number. The step numbers are not in command-code
                        // order; this code is step 1 of 15.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(1/15)";
                    }
                    break;
                // Each read reply pairs with a write code and shows the localized reading text
                // with the same step number; this one fills FormCfg1[0] for step 1. Values are
                // parsed even when num reported an error.
                case 0xD1:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(1/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Layout: enable byte (nonzero means enabled), then warning, protection
                        // and recovery thresholds as big-endian 16-bit values divided by 1000 and
                        // printed with three decimals, then a delay byte multiplied by 100. Raw
                        // 3650 becomes "3.650" and delay 5 becomes "500". The payload needs at
                        // least 8 bytes or indexing throws.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        Byte delay = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2, handled like 0xD0.
                case 0xD2:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(2/15)";
                    }
                    break;
                // Read reply for step 2, with the same layout as 0xD1 but stored into FormCfg1[1].
                case 0xD3:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(2/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        Byte delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 4; step 3 belongs to 0xD6 and 0xD7, which come
                // later in this switch.
                case 0xD4:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(4/15)";
                    }
                    break;
                // Read reply for step 4, same layout as 0xD1, stored into FormCfg1[2].
                case 0xD5:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(4/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        Byte delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());

                    }
                    break;
                // Write acknowledgement for step 3.
                case 0xD6:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(3/15)";
                    }
                    break;
                // Read reply for step 3, same layout as 0xD1, stored into FormCfg1[3].
                case 0xD7:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(3/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                        Byte delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5.
                case 0xD8:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(5/15)";

                    }
                    break;
                // Read reply for step 5, filling BmsCfgs[0].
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(5/15)";
                        byte[] bytes = _rpack.Bytes;

                        int index = 0;

                        // Layout: enable byte, two unsigned 16-bit values passed unscaled to
                        // SetValue, then a delay byte multiplied by 100. Unlike the FormCfg1
                        // replies the values stay numeric instead of being formatted as strings.
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        UInt16 tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tmp);
                        tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(tmp);
                        Byte  delay = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(6/15)";
                    }
                    break;
                // Read reply for step 6, filling BmsCfgs[2].
                case 0xDB:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(6/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        // Values are read as signed 16-bit and stored as their absolute value, so
                        // 0xFF 0x9C (-100) and 0x00 0x64 (100) are both stored as 100; the sign
                        // does not survive. The trailing delay byte is multiplied by 100 as in
                        // 0xD9.
                        Int16 tmp = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tmp));
                        tmp = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tmp));
                        Byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                //设置12值
                case 0xDC:
                    // Write acknowledgement for step 9.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(9/15)";
                    }
                    break;
                // Read reply for step 9, holding two groups of thresholds.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(9/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Temperature thresholds: each value is divided by 10 and 273 is
                        // subtracted, printed with two decimals, so 3230 becomes "50.00" and 2630
                        // becomes "-10.00". One enable byte is followed by two groups of three
                        // thresholds; the second group goes to FormCfg2[2] and copies the enable
                        // flag of FormCfg2[0]. At least 13 bytes are needed.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(10/15)";
                    }
                    break;
                // Read reply for step 10.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(10/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same two-group layout as 0xDD, stored into FormCfg2[1] and FormCfg2[3],
                        // with the second group sharing the first group's enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(7/15)";
                    }
                    break;
                // Read reply for step 7, which continues filling BmsCfgs[2] after the values set
                // by 0xDB.
                case 0xE3:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(7/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // No enable byte here: a signed 16-bit value is stored as its absolute
                        // value in Configs[3], then a delay byte is multiplied by 25 rather than
                        // 100, so 4 becomes 100.
                        Int16 tmp = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tmp));
                        Byte delay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(11/15)";
                    }
                    break;
                // Read reply for step 11.
                case 0xE5:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(11/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A single delay byte multiplied by 25 goes into Configs[5]; index is not
                        // advanced because nothing follows it. An empty payload throws here.
                        Byte delay = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delay * 25);
                    }
                    break;
                // Write acknowledgement for step 13, paired with the 0xA0 read.
                case 0xA8:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(13/15)";
                    }
                    break;
                // Read reply for step 13.
                case 0xA0:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Two unsigned 16-bit values: the first divided by 1000 into
                        // BmsCfgs[3].Configs[2], so raw 2500 becomes 2.5, the second unscaled into
                        // Configs[3].
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value / 1000.0);
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 12, paired with the 0xB6 read.
                case 0xB5:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(12/15)";
                    }
                    break;
                // Read reply for step 12.
                case 0xB6:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(12/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Same two-value layout as 0xA0, but stored into Configs[0] and Configs[1]
                        // of BmsCfgs[3].
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(value / 1000.0);
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
                    }
                    break;
                // Write acknowledgement for step 8, paired with the 0xAF read.
                case 0xAE:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(8/15)";
                    }
                    break;
                // Read reply for step 8.
                case 0xAF:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(8/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // BmsCfgs[1] gets a value divided by 1000, an unscaled 16-bit value and
                        // finally a raw byte, which unlike the delay bytes elsewhere is not
                        // multiplied.
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(value / 1000.0);
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                        Byte tmp = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp);
                    }
                    break;
                //设置34值
                case 0xE0:
                    // Write acknowledgement for step 14.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}" + "(14/15)";
                    }
                    break;
                // Read reply for step 14.
                case 0xE1:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}" + "(14/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // One group of three temperature thresholds into FormCfg2[4], with the
                        // same divide-by-10, minus 273 conversion and two decimals as 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement of the last pair in the sequence.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The executing indicator is hidden at once and ReadStatu is cleared
                        // instead of showing a step number, which ends the progress display
                        // whether or not num reported an error.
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
                // Read reply of the last pair in the sequence.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Closes the read sequence the same way as 0xE6 before parsing; the error
                        // flash here does not touch ShowExecuting because it was already hidden.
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
                        int index = 0;
                        // The first group goes to FormCfg2[6] and the second to FormCfg2[5], which
                        // copies its enable flag; this is the reverse of the index order used by
                        // 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        UInt16 value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                        value = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                //配置容量
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Capacity configuration: three unsigned 16-bit values, each multiplied by
                        // 10, so raw 1000 is stored as 10000. num is not consulted; the one-second
                        // success flash always follows parsing.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;

                        UInt16 tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = tmp * 10;

                        tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = tmp * 10;

                        tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = tmp * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //SOH修正
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // SOH correction: one unsigned 16-bit value stored unscaled in
                        // SystemCfgs[3].Configs[0], followed by the success flash.
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;

                        UInt16 tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tmp;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //协议选择
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes set the CAN protocol, RS485 protocol and mode as raw
                        // byte values; any other length sets all three to -1. The 0x62 branch, by
                        // contrast, turns serials into list positions.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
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
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // A CAN count byte with that many serial bytes, then an RS485 count byte
                        // with its serials; {2, 5, 7, 1, 3} gives CAN serials 5 and 7 and RS485
                        // serial 3. Each read is bounds-checked, so a short payload yields fewer
                        // items instead of throwing, while the counts are stored as sent.
                        Byte can = index < bytes.Length ? bytes[index++] : (byte)0;
                        BmsInstance.CANProtocolNumber = can;
                        for (int i = 0; i < can && index < bytes.Length; ++i)
                        {
                            // Items are appended; this branch does not clear CANProtocolList or
                            // RS485ProtocolList first, so each repeated reply adds its entries
                            // again.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                        Byte rs485 = index < bytes.Length ? bytes[index++] : (byte)0;
                        BmsInstance.RS485ProtocolNumber = rs485;
                        for (int i = 0; i < rs485 && index < bytes.Length; ++i)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        // This branch calls RestoreStatus but does not reset the TaskManager
                        // counters.
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        byte number = index < bytes.Length ? bytes[index++] : (byte)0;
                        //是否是ascii发送
                        bool asciiSend = _rpack.PACKCOMMAND[0] == 0;
                        //返回指令和发送指令个数一致
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            //是485还是Can
                            var protocolLis = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // The reply is matched against the request kept in PACKCOMMAND: byte 0
                            // chooses ASCII (0) or encoded names, byte 1 chooses the RS485 list
                            // (1) or the CAN list, and byte 2 is the requested count. Each entry
                            // is a serial byte followed by a NUL-terminated name; a missing
                            // terminator ends the name at the end of the payload.
                            for (int i = 0; i < number && index < bytes.Length; ++i)
                            {
                                byte protocolNumber = bytes[index++];
                                string name = "";
                                if (asciiSend)
                                {
                                    while (index < bytes.Length)
                                    {
                                        string v = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (v == "\0")
                                            break;
                                        name += v;
                                    }
                                }
                                else
                                {
                                    List<byte> tempBytes = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        var tempByte = bytes[index++];
                                        if (tempByte == 0)
                                            break;
                                        tempBytes.Add(tempByte);
                                    }
                                    // Encoded names choose their decoder by the first byte: a hex
                                    // string starting with E means a first byte from 0xE0 to 0xEF,
                                    // which in UTF-8 starts a three-byte character, so the name is
                                    // decoded as UTF-8; otherwise GB2312 is used. An empty name
                                    // gives an empty hex string and takes the GB2312 path.
                                    if (BitConverter.ToString(tempBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = Encoding.UTF8.GetString(tempBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = Encoding.GetEncoding("GB2312").GetString(tempBytes.ToArray());
                                    }
                                }
                                // Names are attached by serial, not by position, and only to items
                                // that 0x60 already added; a serial missing from the chosen list
                                // is skipped.
                                var protocolItem = protocolLis.FirstOrDefault(n => n.ProtocolSerial ==
                                  protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly two bytes, a CAN serial and an RS485 serial, are each turned
                        // into their position in the matching list; a serial not found leaves that
                        // property as it was. Mode is set to -2 in both outcomes, and a wrong
                        // length sets both protocol fields to -1.
                        if (bytes.Length == 2)
                        {
                            byte serial = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count; ++i)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == serial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            serial = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; ++i)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == serial)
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
                //Client端参数记录查询
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // Only communication and Analysed are reset here, not TimeOutTimes. A
                        // nonzero num shows the error flash; otherwise the first payload byte
                        // decides whether the reply is parsed (0x01), reported as unsupported
                        // (0x00) or shown as an error.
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
                            // The 8-byte minimum covers the flag, the state byte and the 6-byte
                            // identifier copied below, so Array.Copy stays inside the payload; the
                            // later fields are bounds-checked by TryReadAsciiField.
                            if (bytes.Length >= 8 && bytes[index++] == 0x01)
                            {
                                // State codes 0 to 4 map to localized texts; any other value shows
                                // the literal text Unknown.
                                byte lanModel = bytes[index++];
                                switch (lanModel)
                                {
                                    case 0:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                           $"{ResourceManager.Current.GetStringResourceByKey("Offline")}";
                                        break;
                                    case 1:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            $"{ResourceManager.Current.GetStringResourceByKey("DistributionNetwork")}";
                                        break;
                                    case 2:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            $"{ResourceManager.Current.GetStringResourceByKey("Connecting")}";
                                        break;
                                    case 3:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            $"{ResourceManager.Current.GetStringResourceByKey("Online")}";
                                        break;
                                    case 4:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =
                                            $"{ResourceManager.Current.GetStringResourceByKey("Unbound")}";
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                byte[] identify = new byte[6];
                                Array.Copy(_rpack.Bytes, index, identify, 0, 6);
                                // The identifier is shown as uppercase hex without separators, so
                                // bytes 01 A2 0F give "01A20F" for their part.
                                var str = BitConverter.ToString(identify).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = str;
                                index += 6;

                                string ssid = string.Empty, passWord = string.Empty, computerName = string.Empty, ipV = string.Empty;
                                byte num = 0;
                                // Remaining fields in order: length-prefixed SSID and password, a
                                // plain number byte, then length-prefixed computer name and
                                // address. The && chain stops at the first field that does not
                                // fit, and nothing from this group is stored unless all five were
                                // read; otherwise the error flash is shown. State and identifier
                                // set above remain either way.
                                bool complete = TryReadAsciiField(bytes, ref index, out ssid)
                                    && TryReadAsciiField(bytes, ref index, out passWord)
                                    && index < bytes.Length;
                                if (complete)
                                {
                                    num = bytes[index++];
                                    complete = TryReadAsciiField(bytes, ref index, out computerName)
                                        && TryReadAsciiField(bytes, ref index, out ipV);
                                }
                                if (complete)
                                {
                                    // SSID, password and computer name lose their NULs and outer
                                    // whitespace but keep inner spaces, while the address has
                                    // every space removed.
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid.Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = passWord.Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = num.ToString();
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = computerName.Replace("\0", "").Trim();
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ipV.Replace("\0", "").Replace(" ", "");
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
                            else if (bytes.Length > 0 && bytes[0] == 0x00)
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
                //透传
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x64, this branch resets communication and Analysed but not
                        // TimeOutTimes.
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
                            // Flag byte 0x01 followed by one length-prefixed ASCII string, stored
                            // in SystemCfgs[9].Configs[0] with NULs and spaces removed. 0x00 is
                            // reported as unsupported, and an empty payload, any other flag or a
                            // string that does not fit shows the error flash.
                            if (bytes.Length > 0 && bytes[index++] == 0x01)
                            {
                                string ssid;
                                if (TryReadAsciiField(bytes, ref index, out ssid))
                                {
                                    BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ssid.Replace("\0", "").Replace(" ", "");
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
                            else if (bytes.Length > 0 && bytes[0] == 0x00)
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
                //软件比对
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
                            // MCU status: byte 0 selects the external (0) or internal clock text,
                            // byte 1 the normal (0) or abnormal text, then a big-endian 16-bit
                            // operating time is shown as a plain number. At least 4 bytes are
                            // needed.
                            byte[] bytes = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.MCUFreqClockType = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytes[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 tmp = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.InternalMCUOperatingTime = tmp.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            // The success flash needs num 0, a payload longer than 25 bytes, a
                            // first byte of 229 and a match with the fixed 25-byte prefix; a
                            // differing prefix shows the error flash. Shorter payloads or another
                            // first byte show nothing, although RestoreStatus has already run.
                            if (bytes.Length > 25 && bytes[0] == 229)
                            {
                                byte[] successHead = new byte[25] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                // Take(25) with SequenceEqual compares only the prefix; the bytes
                                // after it are ignored.
                                if (bytes.Take(25).SequenceEqual(successHead))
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
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any other command is treated as a plain acknowledgement: a nonzero num
                        // restores status and shows the error flash, while a zero num resets the
                        // TaskManager counters and shows the success flash. RestoreStatus is
                        // called only on the error path here.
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
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads one length-prefixed ASCII string at index and moves index past it. With bytes {3,
        /// 'a', 'b', 'c', 9} and index 0 it returns true with value "abc" and index 4. It returns
        /// false with an empty value when index is outside the array or the length byte claims more
        /// bytes than remain; in the second case index has already moved past the length byte. A
        /// length of 0 succeeds with an empty string, and bytes must not be null.
        /// </summary>
        private static bool TryReadAsciiField(byte[] bytes, ref int index, out string value)
        {
            value = string.Empty;
            if (index < 0 || index >= bytes.Length)
                return false;
            int len = bytes[index++];
            if (len > bytes.Length - index)
                return false;
            value = Encoding.ASCII.GetString(bytes, index, len);
            index += len;
            return true;
        }

    }
}
