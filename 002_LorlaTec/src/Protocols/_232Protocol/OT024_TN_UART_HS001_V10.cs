/*
 * Turns each reply packet received over the serial link into updates of shared battery-monitoring
 * state. AnalyseData switches on the command byte, decodes the payload using big-endian 16-bit
 * fields and fixed scale factors, and writes the results into BmsInstance, GlobalMaster and the
 * configuration collections that the views read. Most branches first call
 * GlobalMaster.RestoreStatus, then briefly raise a ShowSuccess, ShowErr or ShowUnSup flag on a
 * background task, mostly using the packet's num as the pass or fail code. Changes to observable
 * collections are queued onto the UI thread through the MvvmLight dispatcher helper, while scalar
 * properties are set on the calling thread. Some replies rely on earlier ones: 0x44 only fills
 * cell and probe lists whose counts match what 0x42 built, and 0x61 and 0x62 look up the protocol
 * entries that 0x60 appended.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT024_TN_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one received reply. Only the branch selected by cmd runs. Inside a branch, Bytes
        /// is the payload, num is mostly read as a result code where zero means success, adr is the
        /// responding address, and InfoLen is a length handed to the parsers. Nothing is returned;
        /// every effect is a write to shared state or a timed UI flag. A branch that indexes past
        /// the end of a short payload throws out of this method, except where a try block catches
        /// it.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Command bytes with no case of their own fall to the default branch at the end. That
            // branch only shows success or error from num and reads no payload, so a new reply
            // layout needs its own case to be decoded.
            switch (_rpack.cmd)
            {
                // Unlike most branches, this one checks num for the specific value 9 to decide on
                // failure. Every other num value, zero or not, is reported as a success flash.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            // The status reset happens in both arms, before the notice is queued,
                            // so the application leaves its waiting state even though the user is
                            // shown a fault.
                            GlobalMaster.RestoreStatus();
                            // Notice.Show creates a window, so it has to run on the UI thread.
                            // CheckBeginInvokeOnUI runs the lambda at once when already on that
                            // thread and queues it otherwise, which keeps this method callable
                            // from the serial receive thread.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The title is built from two resource keys through GlobalMaster,
                                // and the body comes from ResourceManager. The number 3 and the
                                // Error icon are passed through to the notice call unchanged.
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[]{"Toggle","Fault"}),ResourceManager.Current.GetStringResourceByKey("SoftwareSetting") , 3,Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // Timed flash pattern used throughout: on a thread-pool task the flag
                            // is set true, the task sleeps 1000 ms, then clears the flag. The
                            // sleep therefore never blocks the receive path. Two flashes that
                            // overlap share the same flag, so the earlier task's reset can end the
                            // later flash early.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);//等待
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // A payload shorter than 20 bytes is ignored entirely, and RestoreStatus is not
                // called for it either.
                case 0x00://协议号
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII, not just the first 20 bytes,
                            // and every NUL and space is removed. For example, the bytes of "AB
                            // 12" followed by NUL padding become "AB12".
                            BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // The first payload byte is the pack count passed to InitPACKS. An empty but
                // non-null array throws at Bytes[0] before the status is reset.
                case 0x90://并联PACK个数
                    {
                        if (_rpack.Bytes != null)
                        {
                            // InitPACKS runs before RestoreStatus, so anything that resumes after
                            // the reset already sees the new per-pack arrays. Later branches index
                            // those arrays with SelectPack - 1.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                // Analog reply. Only the first pack in the parsed result is used, and every value
                // goes into the MonitoringData entry of the currently selected pack, not
                // necessarily the pack at adr.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog does the byte-level parsing from the payload, the address
                            // and InfoLen. This branch only maps its fields onto the view model,
                            // applies scaling and rebuilds the cell and probe lists.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // When the parse yields no first pack, the reply is dropped: an
                            // optional log line is written, errIndex is incremented, and the
                            // method returns without resetting the status, so the wait state stays
                            // as it was.
                            if (analog is null || analog.packs[0] is null)
                            {
                                // The log switch is read with Convert.ToBoolean on every failure,
                                // so a change to SysConfig.Log takes effect without a restart.
                                if (Convert.ToBoolean(LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log))
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            double sum = 0;
                            // CurrentAdr records which address answered last, even though the
                            // values below are stored under SelectPack.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double item in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // SelectPack is 1-based; a SelectPack of 0 makes the index -1 and
                            // throws. The raw total voltage is divided by 1000, so 52480 becomes
                            // 52.48.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllVoltage=Convert.ToDouble(analog.packs[0].PackAllVoltage)/1000;//PACK总电压
                            // The raw current is divided by 100, and its sign is kept: -1250
                            // becomes -12.5. The 0x44 branch later reads this sign to set the
                            // normal charge and discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent=Convert.ToDouble(analog.packs[0].PackCurrent)/100;//充电电流放电电流方向
                            // SOH, SOC, cycle count and the two capacity fields are copied without
                            // any scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectSOH=analog.packs[0].SOH;//SOH
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectSOC=analog.packs[0].SOC;//SOC
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Cycles=analog.packs[0].Cycles;//循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;//剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].FullCapacity = analog.packs[0].PackFullyCapacity;//满充容量
                            // The independent voltage and current use the same divisors as the
                            // pack values, 1000 and 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].IndependentVoltage=Convert.ToDouble(analog.packs[0].IndependentVoltage)/1000;//独立电池电压和充放电电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].IndependentCurrent=Convert.ToDouble(analog.packs[0].IndependentCurrent)/100;
                            // The parallel total capacities are stored raw, in the units the
                            // parser returns.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllFullCapacity=analog.packs[0].AllFullyCapacity;//并联总满充容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].AllRemainCapacity=analog.packs[0].AllRemainingCapacity;//并联总剩余容量

                            #region 更新界面
                            // With a BatteryNum of zero, the cell list and the max, min and
                            // difference values from the previous reply are left untouched.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is an ObservableCollection, so it is rebuilt on
                                // the UI thread. The work is queued, so the max and min
                                // assignments after this block can run before the list is rebuilt.
                                // The lambda reads SelectPack when it runs, not when it was
                                // queued.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // which the 0x44 branch sets, are saved into temporary lists
                                    // first. That way a refresh of voltages does not wipe the
                                    // alarm display.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> temp = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> temp2 = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries)
                                        {
                                            //保存到临时表
                                            temp.Add(item.Alarm);
                                            temp2.Add(item.IsBalanced);
                                        }
                                        //更新界面
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Clear();
                                        // A saved alarm is reused only when the new BatteryNum is
                                        // not larger than the saved count. With 16 old and 16 new
                                        // cells, all keep their alarms; with 16 old and 8 new, the
                                        // first 8 keep theirs; with 16 old and 20 new, every cell
                                        // starts at 0 and false until the next 0x44.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            //加载默认
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum > temp.Count ? 0 : temp[i], analog.packs[0].BatteryNum > temp2.Count ? false : temp2[i]));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Clear();
                                        // With no previous cells, nothing needs preserving, and
                                        // the constructor without alarm arguments supplies the
                                        // defaults.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            //加载默认
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage((i + 1), analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min run over the whole parsed voltage array on the
                                // calling thread, not over the rebuilt collection. The array has
                                // to be non-empty, which BatteryNum > 0 is expected to ensure.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max(); ;//独立电池最大
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min(); ;//最小
                                // Array.IndexOf returns the first match, so with ties the lowest
                                // cell wins; +1 makes the index 1-based. For voltages 3300, 3350,
                                // 3350, the max is 3350 at index 2 and the min is 3300 at index 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the raw cell units: 3350 - 3300 gives
                                // 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack-1].MinSingleBatteryVoltage;//压差
                            }

                            // Probe labelling rule: every probe except the last two gets a
                            // numbered header, the second to last is labelled MOS and the last is
                            // labelled environment. With six probes, that gives numbered headers 1
                            // to 4, then MOS, then environment.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // The rebuild is queued to the UI thread for the same reason as
                                // the cell list, and it reads the parsed temperatures captured in
                                // analog.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Temperature alarms set by 0x44 are saved by position before
                                    // Clear, so they survive the rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> temp = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures)
                                        {
                                            //保存到临时表
                                            temp.Add(item.Alarm);
                                        }
                                        //更新界面
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Clear();
                                        // With a TemperatureNum of 1, only the environment label
                                        // is produced, since i == TemperatureNum - 1 matches at i
                                        // = 0. With 2, the result is MOS followed by environment.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            //加载默认
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw value becomes degrees by subtracting 2730
                                                // and multiplying by 0.1, rounded to one decimal:
                                                // 2980 gives 25.0 and 2630 gives -10.0. Unlike the
                                                // cell case, an alarm is reused for each index below
                                                // the saved count.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The MOS probe uses the same conversion and the
                                                // same per-index alarm reuse, and only its label
                                                // differs.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                // The last probe gets the environment label, with
                                                // the same conversion and alarm handling.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no earlier probes, the list is built with default
                                        // alarms, using the same labelling rule as the branch
                                        // above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            //加载默认
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Same label and conversion as the saved-alarm path,
                                                // using the constructor without an alarm argument.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is set to the same object stored for the
                            // selected pack. The UI-thread rebuilds queued above therefore show up
                            // through it once they run.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack-1];
                            #endregion
                            // The status is reset only after a successful parse. The failure path
                            // returned earlier without it.
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                // Alarm and status reply. All parsing and applying happens inside a try block, so
                // a malformed payload is logged and counted in errIndex instead of escaping the
                // method.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Parse failures that yield no first pack follow the same log,
                                // errIndex and return path as the analog reply.
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarms is null || alarms.packs[0] is null)
                                {
                                    if (Convert.ToBoolean(LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log))
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    return;
                                }
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array
                                // into the bool array that is read below by cell index.
                                bool[] balanceds = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the count equals the cell list
                                // built by 0x42. If 0x42 has not run, or its queued rebuild has
                                // not finished, the cell alarms in this reply are skipped.
                                if (alarms.packs[0].SingleBatteryAlarms != null)
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            // Alarms are written into the existing cell objects in
                                            // place, not by rebuilding the list. The 0x42 rebuild
                                            // then copies them forward by index.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                        }
                                    }
                                }
                                if (alarms.packs[0].TemperatureAlarms != null)
                                {
                                    // The same count-match rule applies to the temperature probes.
                                    // The raw alarm at position i goes to the probe at position i,
                                    // which includes the MOS and environment entries at the end.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                }
                                // Each flag is a bit test: (x & m) == m is true when that bit is
                                // set. For example, a ProtectStates2 of 0x81 sets the flag for
                                // 0x80, while 0x01 does not.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;//满充
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;//蓝牙
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;//WIFI
                                // The MOS, heater, system lock and alarm enables go through Update
                                // methods, while FullyCharge, BTStatus, WIFIStatus, ACin and Limit
                                // are plain property sets.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);//充电MOS

                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);//放电MOS

                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);//加热中

                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;//AC-in

                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;//限功率

                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);//系统加锁

                                // The normal charge and discharge flags come from the signed
                                // current stored by the most recent 0x42 reply, not from this
                                // packet. A current of exactly zero leaves both false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;//正常充电

                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;//正常放电
                                // LED alarm and limit enable are inverted, so a set bit means
                                // disabled. A ControlStates of 0x20 turns the LED alarm off, and
                                // 0x10 turns the limit off.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);//蜂鸣器告警

                                // The fault, protection and warning texts are stored per pack at
                                // SelectPack - 1, built by the GetFaultStr, GetProtectStr and
                                // GetAlarmStr helpers from the raw status bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                // The Current* properties mirror the selected pack's three
                                // strings, which is what the single-pack view shows.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // One-shot initialisation: while DefaultStatus is true, bit 0x08
                                // of ControlStates is copied inverted into the system config
                                // "0x99_0809". The flag is then cleared, so later replies leave
                                // that setting to the user.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue=(alarms.packs[0].ControlStates & 0x08) != 0x08;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            catch (Exception ex)
                            {
                                // Any exception during the parse or apply steps ends here. The
                                // status is not reset on this path.
                                if (Convert.ToBoolean(LorlaTec.Service.BootStrapper.Resolve<ConfigManager>().SysConfig.Log))
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            break;
                        }
                    }
                    break;
                // Firmware version reply. Exactly the first 20 bytes are decoded. A payload
                // shorter than 20 bytes makes Encoding.GetString throw ArgumentOutOfRangeException
                // out of this method, after RestoreStatus has already run.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // NULs and spaces are removed, so padding in the fixed 20-byte field
                            // does not appear in the version shown.
                            string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = str;
                        }
                    }
                    break;
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes are the hardware version and everything before
                            // them is the software version. A 30-byte payload splits into 20 plus
                            // 10. With fewer than 10 bytes the computed count is negative, and
                            // GetString throws.
                            int phasepackage = _rpack.Bytes.Length - 10;
                            string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, phasepackage)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = str;
                            string str2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, phasepackage, 10)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = str2;
                        }
                    }
                    break;
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Half of InfoLen is used as the number of payload bytes to read.
                            // Bytes 0 to 19 form the BMS text, and byte 20 onward forms the PACK
                            // text. With InfoLen 80, bytes 0 to 19 and 20 to 39 are read.
                            int num = _rpack.InfoLen / 2;
                            bool ishasSemaphore = false;
                            int i2 = num - 20;
                            string packageSoftwareVersion = string.Empty;
                            string semaphoreVersion = string.Empty;

                            for (int i = 0; i < num; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each byte is decoded as a single ASCII character and
                                    // appended. The same cleanup as the other version fields is
                                    // applied after the loop.
                                    string ss = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, 1);
                                    packageSoftwareVersion += ss;
                                }
                                else
                                {
                                    ishasSemaphore = true;
                                    if (i - 20 < i2)
                                    {
                                        string ss = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, 1);
                                        semaphoreVersion += ss;
                                    }
                                }
                            }
                           packageSoftwareVersion = packageSoftwareVersion?.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is overwritten only when more than 20 bytes were read;
                            // otherwise it keeps its previous value. BMSInfo is set on every
                            // reply.
                            if (ishasSemaphore)
                            {
                                semaphoreVersion = semaphoreVersion?.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = semaphoreVersion;
                            }
                            BmsInstance.BMSInfo = packageSoftwareVersion;
                        }
                    }
                    break;
                // Board record reply, received once per record. A null payload, an empty payload
                // or any decode exception sets IsReadBoardRecords to false, which is how the end
                // of the record read is reported.
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                            else
                            {
                                try
                                {
                                    byte[] source = _rpack.Bytes;
                                    SinglePackData tmp = new SinglePackData();
                                    tmp.PackNo = 1;
                                    int index = 0;
                                    string datetime = string.Empty;
                                    // The year byte gets 2000 added, and month, day, hour, minute
                                    // and second follow without zero padding. Single-digit parts
                                    // therefore appear as one digit, unlike the padded format of
                                    // the 0xB1 time reply.
                                    datetime += source[index++] + 2000;
                                    datetime += "-";
                                    datetime += (int)source[index++];
                                    datetime += "-";
                                    datetime += (int)source[index++];
                                    datetime += " ";
                                    datetime += (int)source[index++];
                                    datetime += ":";
                                    datetime += (int)source[index++];
                                    datetime += ":";
                                    datetime += (int)source[index++];
                                    tmp.DataTime = datetime;
                                    // Index numbers the records starting from 1. It is read from
                                    // BoardData's count now, while the add happens later on the UI
                                    // thread.
                                    tmp.Index = BmsInstance.BoardData.Count() + 1;
                                    // Each count byte is followed by that many 16-bit values.
                                    // Operands are evaluated left to right, so the first index++
                                    // gives the high byte: 0x0C, 0xE4 gives 3300.
                                    int numOfCell = source[index++];
                                    for (int i = 0; i < numOfCell; i++)
                                    {
                                        tmp.SingleBMSVoltages.Add(Convert.ToDouble((((ushort)source[index++]) << 8) + source[index++]));
                                    }
                                    // Temperatures use the same offset as the live reading: 2980
                                    // becomes (2980 - 2730) / 10 = 25.0.
                                    int numOfTemp = source[index++];
                                    for (int i = 0; i < numOfTemp; i++)
                                    {
                                        ushort valtemp = Convert.ToUInt16((((ushort)source[index++]) << 8) + source[index++]);
                                        Double tempofBoard = (valtemp - 2730) / 10d;
                                        tmp.Temperatures.Add(tempofBoard);
                                    }
                                    // Only the current is cast to short, so it keeps its sign:
                                    // 0xFF, 0x38 gives -200, which is -2.00. Total voltage is
                                    // divided by 1000, and both capacities are multiplied by 10.
                                    tmp.Current = (short)((((ushort)source[index++]) << 8) + source[index++]) / 100d;
                                    tmp.TotalVoltage = Convert.ToUInt16((((ushort)source[index++]) << 8) + source[index++]) / 1000d;
                                    tmp.RemainingCapacity = Convert.ToUInt16((((ushort)source[index++]) << 8) + source[index++]) * 10;
                                    tmp.FullCapacity = Convert.ToUInt16((((ushort)source[index++]) << 8) + source[index++]) * 10;
                                    // SOC is recomputed from the two capacities instead of being
                                    // read from the record, and is then clamped to the range 0 to
                                    // 100.
                                    Double soc = Math.Round((tmp.RemainingCapacity / tmp.FullCapacity) * 100);
                                    if (soc > 100)
                                        soc = 100;
                                    if (soc < 0)
                                        soc = 0;
                                    tmp.SOC = soc;
                                    // The next five bytes are consumed in a fixed order into adr,
                                    // onOffState, bmsFault1, bmsFault2 and CHK. They reach the
                                    // three message helpers below by position, so the order here
                                    // decides which helper sees which byte.
                                    byte adr = source[index++];
                                    byte onOffState = source[index++];//系统开关量
                                    byte bmsFault1 = source[index++];
                                    byte bmsFault2 = source[index++];
                                    byte CHK = source[index++];
                                    byte cmd = 0;
                                    // The trailing cmd byte is optional. When the payload ends
                                    // here, 0 is used, and it is still passed to GetProtectStr as
                                    // a non-null byte?.
                                    if (source.Count() >= index + 1)
                                    {
                                        cmd = source[index++];
                                    }
                                    // With zero cells, Max throws on the empty list, and the catch
                                    // below ends the record read.
                                    tmp.SingleMaxVoltage = tmp.SingleBMSVoltages.Max();
                                    tmp.SingleMinVoltage = tmp.SingleBMSVoltages.Min();
                                    tmp.SingleVoltageDiff = tmp.SingleMaxVoltage - tmp.SingleMinVoltage;
                                    tmp.ErrMsg = GetFaultStr(bmsFault1, 0);
                                    tmp.ProtectMsg = GetProtectStr(adr, onOffState, new byte?(cmd));
                                    tmp.WarnningMsg = GetAlarmStr(bmsFault2, CHK);
                                    // The column-generation message is sent while
                                    // isGenedSaveRecordsCloumn is false. Nothing in this method
                                    // sets that flag. The message carries the cell and temperature
                                    // counts so the columns can match this record's layout.
                                    if (!BmsInstance.isGenedSaveRecordsCloumn)
                                    {
                                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(tmp.SingleBMSVoltages.Count(), tmp.Temperatures.Count()), "GenBoardColumn");
                                    }
                                    // The record is added on the UI thread, and a ScrollLast1
                                    // message is sent there right after the add, so the scroll
                                    // happens after the row exists.
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        BmsInstance.BoardData.Add(tmp);
                                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                    });
                                }
                                catch (Exception)
                                {
                                    // Any index overrun from a short record lands here and stops
                                    // the read without storing a partial record.
                                    BmsInstance.IsReadBoardRecords = false;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    break;
                // Device clock reply. At least six bytes are required, and each part except the
                // year is zero-padded to two digits with D2, so 9 becomes "09".
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] rec = _rpack.Bytes;
                            string datetime = string.Empty;
                            datetime += rec[0] + 2000;
                            datetime += "-";
                            datetime += rec[1].ToString("D2");
                            datetime += "-";
                            datetime += rec[2].ToString("D2");
                            datetime += " ";
                            datetime += rec[3].ToString("D2");
                            datetime += ":";
                            datetime += rec[4].ToString("D2");
                            datetime += ":";
                            datetime += rec[5].ToString("D2");
        
                            BmsInstance.BMSTime = datetime;
                            // A success flash is shown for each time reply received; this branch
                            // does not check num.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);//等待
                                BmsInstance.ShowSuccess = false;
                            });

                        }
                    }
                    break;

                // Each configuration transfer step has a write acknowledgement, which only updates
                // the progress text, and a read reply, which also decodes values. Step numbers do
                // not follow command order; 0xD4 is step 4 and 0xD6 is step 3.
                case 0xD0://状态值
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // When num is nonzero, the executing indicator is cleared and the
                            // error flag is raised for 2000 ms. The progress text below is still
                            // updated, so the sequence text advances even after a failed step.
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
                // Read reply for step 1, stored in FormCfg1[0]. The 8-byte layout is an enable
                // byte, three 16-bit values in thousandths and a one-byte delay in units of 100.
                case 0xD1://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu =ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] rec = _rpack.Bytes;
                            int packindex = 0;
                            // Any nonzero enable byte means enabled.
                            BmsInstance.FormCfg1[0].IsEnable = rec[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            // The raw value is divided by 1000 and formatted with three decimals:
                            // 0x0E, 0x10 is 3600, which becomes "3.600". The protect and recovery
                            // values below use the same scaling.
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(threshold / 1000f, 3).ToString("F3"));
                            ushort limitvol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(limitvol / 1000f, 3).ToString("F3"));
                            ushort releasevol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(releasevol / 1000f, 3).ToString("F3"));
                            byte limitime = rec[packindex++];
                            // The delay byte is multiplied by 100 and passed as text: 20 becomes
                            // "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((limitime * 100).ToString());
                        }
                    }
                    break;
                case 0xD2://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
                // Step 2 has the same layout as step 1 except that the delay is a 16-bit value,
                // which makes the payload 9 bytes. 0x00, 0x0A gives 10, which becomes "1000".
                case 0xD3://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            byte[] rec = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg1[1].IsEnable = rec[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(threshold / 1000f, 3).ToString("F3"));
                            ushort limitvol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(limitvol / 1000f, 3).ToString("F3"));
                            ushort releasevol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(releasevol / 1000f, 3).ToString("F3"));
                            ushort limitime = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((limitime * 100).ToString());
                        }
                    }
                    break;
                case 0xD4://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }


                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
                // Step 4 decodes into FormCfg1[2] with the 8-byte, one-byte-delay layout of step
                // 1.
                case 0xD5://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            byte[] rec = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg1[2].IsEnable = rec[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(threshold / 1000f, 3).ToString("F3"));
                            ushort limitvol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(limitvol / 1000f, 3).ToString("F3"));
                            ushort releasevol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(releasevol / 1000f, 3).ToString("F3"));
                            byte limitime = rec[packindex++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((limitime * 100).ToString());
                        }
                    }
                    break;
                case 0xD6://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                // Step 3 decodes into FormCfg1[3], again with the one-byte delay.
                case 0xD7://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            byte[] rec = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg1[3].IsEnable = rec[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(threshold / 1000f, 3).ToString("F3"));
                            ushort limitvol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(limitvol / 1000f, 3).ToString("F3"));
                            ushort releasevol = Convert.ToUInt16((rec[packindex++] << 8) + rec[packindex++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(releasevol / 1000f, 3).ToString("F3"));
                            byte limitime = rec[packindex++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((limitime * 100).ToString());
                        }
                    }
                    break;
                case 0xD8://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                // Step 5 fills BmsCfgs[0]: an enable byte, then two 16-bit values passed to
                // SetValue unscaled, then a delay byte multiplied by 100.
                case 0xD9://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = resource[packindex++] == 0 ? false : true;
                            // The high byte comes first here too: 0x01, 0x2C gives 300.
                            ushort val = (ushort)((((ushort)resource[packindex++]) << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(val);
                            val = (ushort)((((ushort)resource[packindex++]) << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(val);
                            byte logtmp = resource[packindex++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(logtmp * 100);
                        }
                    }
                    break;
                case 0xDA://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                // Step 6 fills BmsCfgs[2] with the same layout as step 5, except that the two
                // 16-bit values are signed and only their magnitude is stored.
                case 0xDB://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = resource[packindex++] == 0 ? false : true;
                            // Casting to Int16 makes 0xFF, 0x9C equal -100, and Math.Abs stores
                            // 100. The value 0x80, 0x00 is -32768, for which Math.Abs throws
                            // OverflowException.
                            Int16 currentTmp = (Int16)((((UInt16)resource[packindex++]) << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(currentTmp));
                            currentTmp = (Int16)((((UInt16)resource[packindex++]) << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(currentTmp));
                            byte logtmp = resource[packindex++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(logtmp * 100);
                        }
                    }
                    break;
                case 0xDC://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                // One step 9 packet fills two temperature forms: FormCfg2[0] from the first triple
                // and FormCfg2[2] from the second. The layout is 13 bytes: one enable byte and six
                // 16-bit values.
                case 0xDD://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg2[0].IsEnable = source[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            // Temperature thresholds are divided by 10 and then reduced by 273,
                            // formatted with two decimals: 3230 becomes 323.0 - 273, shown as
                            // "50.00".
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            ushort limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            ushort releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));

                            // The second triple has no enable byte of its own, so FormCfg2[2]
                            // copies the enable state of FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            threshold =Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));


                        }
                    }
                    break;
                case 0xDE://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;
                // Step 10 has the same 13-byte, two-form layout as step 9, filling FormCfg2[1] and
                // then FormCfg2[3], which shares its enable flag.
                case 0xDF://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg2[1].IsEnable = source[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            ushort limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            ushort releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            threshold =Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE2://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                // Step 7 has no enable byte. A signed 16-bit current is stored as its magnitude in
                // BmsCfgs[2].Configs[3], and the next byte times 25 goes to Configs[4]: 8 becomes
                // 200.
                case 0xE3://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            Int16 currentTmp = (Int16)((((UInt16)resource[packindex++]) << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(currentTmp));
                            byte logtmp = resource[packindex++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(logtmp * 25);
                        }
                    }
                    break;
                case 0xE4://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                // Step 11 reads a single byte at index 0, multiplies it by 25 and stores it in
                // BmsCfgs[2].Configs[5].
                case 0xE5://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            byte logtmp = resource[packindex];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(logtmp * 25);
                        }
                    }
                    break;
                case 0xA8://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                // Step 13 fills BmsCfgs[3].Configs[2] with the first value divided by 1000 as a
                // double, so 3650 becomes 3.65. Configs[3] gets the second value raw.
                case 0xA0://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            ushort val = Convert.ToUInt16((resource[packindex++] << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(val / 1000d);
                            val = Convert.ToUInt16((resource[packindex++] << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(val);
                        }
                    }
                    break;
                case 0xB5://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });

                            }

                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                case 0xB6://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Step 12 fills BmsCfgs[3].Configs[0] with the first value in
                            // thousandths and Configs[1] with the second value raw.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            ushort val = Convert.ToUInt16((resource[packindex++] << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(val / 1000d);
                            val = Convert.ToUInt16((resource[packindex++] << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(val);
                        }
                    }
                    break;
                case 0xAE://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xAF://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Step 8 fills BmsCfgs[1]: a value in thousandths, a raw 16-bit value,
                            // and a final byte stored without the times-100 scaling used in steps
                            // 5 and 6.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            byte[] resource = _rpack.Bytes;
                            int packindex = 0;
                            ushort val = Convert.ToUInt16((resource[packindex++] << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(val / 1000d);
                            val = Convert.ToUInt16((resource[packindex++] << 8) + resource[packindex++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(val);
                            byte logtmp = resource[packindex++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(logtmp);
                        }
                    }
                    break;
                case 0xE0://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1://状态值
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Step 14 fills only FormCfg2[4], from a 7-byte packet containing an
                            // enable byte and one temperature triple.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg2[4].IsEnable = source[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            ushort limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            ushort releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Final write acknowledgement. The executing indicator is cleared immediately and
                // the progress text is emptied, which ends the step display.
                case 0xE6://状态值
                    {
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
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;

                        }
                    }
                    break;
                // Final read. As in the final write, the indicator and progress text are cleared.
                // FormCfg2[6] is filled first from its own enable byte, and FormCfg2[5] follows
                // and copies that flag.
                case 0xE7://状态值
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            BmsInstance.FormCfg2[6].IsEnable = source[packindex++] == 0 ? false : true;
                            ushort threshold = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            ushort limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            ushort releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));


                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            threshold =Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(threshold / 10f, 2) - 273).ToString("F2"));
                            limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(limitvol / 10f, 2) - 273).ToString("F2"));
                            releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(releasevol / 10f, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // Three 16-bit values, each multiplied by 10, are assigned through the SetValue
                // property of SystemCfgs[5]. The success flash is shown whatever num is.
                case 0xA6://状态值
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            ushort threshold = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = threshold * 10;
                            ushort limitvol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = limitvol * 10;
                            ushort releasevol = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = releasevol * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);//等待
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // A single raw 16-bit value goes to SystemCfgs[3].Configs[0], followed by a
                // success flash without a num check.
                case 0xED://状态值
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            ushort threshold = Convert.ToUInt16((source[packindex++] << 8) + source[packindex++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = threshold;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);//等待
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xEB://状态值
                    {
                        if (_rpack.Bytes != null)
                        {

                            GlobalMaster.RestoreStatus();
                            byte[] source = _rpack.Bytes;
                            int packindex = 0;
                            // Only an exactly 3-byte payload is accepted, and its raw bytes are
                            // stored as the CAN protocol, RS485 protocol and mode. Any other
                            // length sets all three to -1.
                            if (source.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = source[packindex++];
                                BmsInstance.ProtocolSetting.RS485Protocol = source[packindex++];
                                BmsInstance.ProtocolSetting.Mode = source[packindex++];
                                
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;//当前协议
                // The payload is a CAN count followed by that many serial bytes, then an RS485
                // count followed by its serial bytes. Entries are appended and the lists are not
                // cleared here, so a repeated reply adds its entries again.
                case 0x60://支持的协议列表
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] procSrc = _rpack.Bytes;
                            int procIndex = 0;
                            byte canProtNum = procSrc[procIndex++];
                            BmsInstance.CANProtocolNumber = canProtNum;
                            for (int i = 0; i < canProtNum; i++)
                            {
                                // Each new item carries only its serial. Its name is filled in by
                                // a later 0x61 reply that matches on ProtocolSerial.
                                BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(procSrc[procIndex++]));
                            }
                            byte rs485ProtNum = procSrc[procIndex++];
                            BmsInstance.RS485ProtocolNumber = rs485ProtNum;
                            for (int i = 0; i < rs485ProtNum; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(procSrc[procIndex++]));
                            }
                        }
                    }
                    break;
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] procSrc = _rpack.Bytes;
                            int procIndex = 0;
                            byte protCount = procSrc[procIndex++];
                            // PACKCOMMAND holds the request sent for this reply. Element 0 chooses
                            // ASCII when it is zero, element 1 picks the RS485 list when it is
                            // 0x01 and the CAN list otherwise, and element 2 is the expected entry
                            // count.
                            bool isAscii = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                            // When the first byte disagrees with the requested count, the whole
                            // reply is ignored and no names change.
                            if (protCount == _rpack.PACKCOMMAND[2])
                            {
                                ObservableCollection<Model.Setting.ProtocolItem> source = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < protCount; i++)
                                {
                                    // Each entry is one serial byte followed by a name ending in a
                                    // zero byte. The scan also stops at the end of the payload, so
                                    // the last name may omit its terminator.
                                    byte pser = procSrc[procIndex++];
                                    string name = "";
                                    if (isAscii)
                                    {
                                        // In ASCII mode the name is built one character at a time
                                        // until a NUL or the end of the payload.
                                        while (procIndex < procSrc.Length)
                                        {
                                            string tmp = System.Text.Encoding.ASCII.GetString(procSrc, procIndex++, 1);
                                            if (tmp == "\0")
                                                break;
                                            name += tmp;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> nameList = new List<byte>();
                                        while (procIndex < procSrc.Length)
                                        {
                                            byte tmp = procSrc[procIndex++];
                                            if (tmp == 0x00)
                                                break;
                                            nameList.Add(tmp);
                                        }


                                        // The raw name bytes become a hex string only to test the
                                        // first digit. A first byte from 0xE0 to 0xEF starts with
                                        // "E" and is decoded as UTF-8, and anything else is
                                        // decoded as GB2312. An empty name falls to GB2312 and
                                        // yields an empty string.
                                        string tmps=BitConverter.ToString(nameList.ToArray()).Replace("-", string.Empty);

                                        if (tmps.StartsWith("E") )
                                        {
                                            name = Encoding.UTF8.GetString(nameList.ToArray());
                                        }
                                        else
                                        {
                                            name = Encoding.GetEncoding("GB2312").GetString(nameList.ToArray());
                                        }
                                    }
                                    // Only the first entry with a matching serial is renamed. A
                                    // serial that is not in the list is decoded and then dropped.
                                    Model.Setting.ProtocolItem temp = source.FirstOrDefault(n => n.ProtocolSerial == pser);
                                    if (temp != null)
                                        temp.ProtocolName = name;
                                }
                            }

                        }
                    }
                    break;
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] procSrc = _rpack.Bytes;
                            int procIndex = 0;
                            // This form reports protocols by serial, and they are converted here
                            // into positions in the lists from 0x60. A serial that is not found
                            // leaves the previous position in place. Mode -2 marks this form,
                            // unlike the raw values stored by the 0xEB reply.
                            if (procSrc.Length == 2)
                            {
                                byte canProt = procSrc[procIndex++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProt)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte rsProt = procSrc[procIndex++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsProt)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            else
                            {
                                // Any length other than 2 clears both selections to -1 but still
                                // sets mode -2.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                    }
                    break;
                // The Wi-Fi information reply. It does not call RestoreStatus. Instead it clears
                // the communication counter for the pack selected in the serial connect view model
                // and sets Analysed. A nonzero num shows an error and stops before the payload is
                // read.
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] procSrc = _rpack.Bytes;
                            int procIndex = 0;
                            // The first byte is the support flag. 1 means the data follows.
                            // Otherwise the same byte decides the notice: 0 means unsupported,
                            // any other value means error.
                            if (procSrc[procIndex++] == 0x01)
                            {
                                // Mode byte values 0 to 4 map to localised status texts, and
                                // anything else is shown as the fixed text "Unknown" without
                                // localisation.
                                byte mode = procSrc[procIndex++];
                                switch (mode)
                                {
                                    case 0:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;
                                    case 1:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =ResourceManager.Current.GetStringResourceByKey( "DistributionNetwork");
                                        break;
                                    case 2:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;
                                    case 3:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue =ResourceManager.Current.GetStringResourceByKey( "Online");
                                        break;
                                    case 4:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                // The six bytes after the mode are shown as twelve uppercase hex
                                // digits with the separators removed.
                                byte[] ma = new byte[6];
                                Array.Copy(_rpack.Bytes, procIndex, ma, 0, 6);
                                string macaddr = BitConverter.ToString(ma).Replace("-", string.Empty);
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macaddr;
                                procIndex += 6;

                                // Each text field is a length byte followed by that many ASCII
                                // bytes. Spaces and NULs are removed, so a name containing spaces
                                // is shown without them. A length that runs past the payload makes
                                // GetString throw.
                                byte wifislen = procSrc[procIndex++];

                                string wifiname = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, procIndex, wifislen)
                                     ?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiname;
                                procIndex += wifislen;

                                byte wifipwlen = procSrc[procIndex++];
                                string wifipasw = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes,
                                    procIndex, wifipwlen)
                                     ?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifipasw;
                                procIndex += wifipwlen;

                                // No text follows this byte; its value is shown as a decimal
                                // number.
                                byte wifiadminlen = procSrc[procIndex++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = wifiadminlen.ToString();

                                byte blenamelen = procSrc[procIndex++];
                                string blename = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes,
                                    procIndex, blenamelen)
                                     ?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = blename;
                                procIndex += blenamelen;

                                byte blepwlen = procSrc[procIndex++];
                                string blepsw = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes,
                                    procIndex, blepwlen)
                                     ?.Replace("\0", "").Replace(" ", ""));
                                // The Bluetooth password is the last field, so the index is not
                                // advanced after it.
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = blepsw;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);//等待
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // The same first byte is checked again: 0x00 raises the
                                // unsupported flag, and any other value other than 0x01 raises the
                                // error flag.
                                if (procSrc[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);//等待
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);//等待
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                // Same handshake and num handling as the Wi-Fi reply. After a 0x01 flag byte comes
                // a length byte and that many ASCII bytes, which go to SystemCfgs[9].Configs[0].
                case 0x66:
                    {
                        if (_rpack.Bytes != null)
                        {
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] procSrc = _rpack.Bytes;
                            int procIndex = 0;
                            if (procSrc[procIndex++] == 0x01)
                            {
                                byte cslen = procSrc[procIndex++];
                                string cstm = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, procIndex, cslen)
                                      ?.Replace("\0", "").Replace(" ", ""));
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = cstm;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);//等待
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (procSrc[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);//等待
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);//等待
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                case 0x67:
                    {
                        if (_rpack.Bytes != null)
                        {
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] procSrc = _rpack.Bytes;
                            // Fixed offsets are used: byte 5 is the result (0 success, 1
                            // unsupported, anything else error), and bytes 3 and 4 form a
                            // big-endian sub-command. At least 6 bytes are required, and 9 for the
                            // two sub-commands that read byte 8.
                            if (procSrc[5]==0x00)
                            {
                                switch ((procSrc[3]<<8)+procSrc[4])
                                {
                                    // Sub-command 0x0F03 has no data, and a zero result is shown
                                    // only as a success flash.
                                    case 0x0F03: //蓝牙开启
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);//等待
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        }

                                    // Byte 8 is shown as a number followed by the text "
                                    // dbm*(-1)", so 65 becomes "65 dbm*(-1)". A value of 0 is
                                    // shown as a Bluetooth error text and raises the error flag.
                                    case 0x0F04: //蓝牙状态
                                        if (procSrc[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = procSrc[8].ToString() + " dbm*(-1)" ;
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);//等待
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }

                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");

                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);//等待
                                                BmsInstance.ShowErr = false;
                                            });
                                        }

                                        break;
                                    // Same handling as the Bluetooth status, but the text goes to
                                    // SystemCfgs[11] and the error text is built from the SSID
                                    // resource.
                                    case 0x0F05:
                                        if (procSrc[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = procSrc[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);//等待
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }

                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");

                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);//等待
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    // Any other sub-command with a zero result is still reported
                                    // as an error.
                                    default:
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);//等待
                                                BmsInstance.ShowErr = false;
                                            });
                                            break;

                                        }
                                }
                            }
                            else
                            {
                                if (procSrc[5] == 0x01)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        System.Threading.Thread.Sleep(2000);//等待
                                        BmsInstance.ShowUnSup = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);//等待
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                // The MCU information reply, using the same handshake and num check as the Wi-Fi
                // reply. Byte 0 selects external when zero and internal otherwise. Byte 1 selects
                // normal when zero and abnormal otherwise. Then comes a 16-bit running time.
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().communication[LorlaTec.Service.BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            LorlaTec.Service.BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] procSrc = _rpack.Bytes;
                            int procIndex = 0;
                           BmsInstance.MCUFreqClockType = (procSrc[procIndex++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");

                            BmsInstance.AbnormalStatusOfMCU = (procSrc[procIndex++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");

                            // The running time is shown as the raw decimal number, without units
                            // or scaling.
                            UInt16 mcurut = Convert.ToUInt16((ushort)((((ushort)procSrc[procIndex++]) << 8) + procSrc[procIndex++]));
                            BmsInstance.InternalMCUOperatingTime =mcurut.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);//等待
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Only a zero num is examined here. A nonzero num, or a payload that
                            // is too short or does not start with 0xE5, resets the status but
                            // shows no flash.
                            if (_rpack.num == 0)
                            {
                                byte[] res = _rpack.Bytes;
                                if(res.Length > 25 && res[0]==0xE5)
                                {
                                    // The first 25 bytes are compared with this fixed 25-byte
                                    // sequence. A match shows success, and any difference shows an
                                    // error.
                                    byte[] shiftbytes = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    if (res.Take(25).SequenceEqual(shiftbytes))
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);//等待
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        return;
                                    }
                                    else
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);//等待
                                            BmsInstance.ShowErr = false;
                                        });
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Fallback for unlisted commands: the status is reset only for a non-null payload,
                // and then num alone picks a 2000 ms error flash or a 1000 ms success flash.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);//等待
                                    BmsInstance.ShowErr = false;
                                });

                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);//等待
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }

                    break;
            }
        }

    }
}
