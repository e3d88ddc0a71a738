/*
 * Decodes each reply frame of this RS485 battery-management protocol and writes the results into
 * the shared BmsInstance state that the monitoring and settings views read. AnalyseData switches
 * on the command byte. The live-data replies (0x42 analog values, 0x44 alarms and states) fill the
 * selected pack's MonitoringData entry and reset the TaskManager's per-pack counters. Parameter
 * reads decode big-endian fields into FormCfg1, FormCfg2, BmsCfgs and SystemCfgs, while write
 * acknowledgements only advance the "(n/15)" progress text or flash an error. Cell and sensor
 * lists are rebuilt through the UI dispatcher, and the success, error and unsupported indicators
 * are raised and lowered from pool threads with a sleep in between.
 */
using Autofac;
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
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_GX_V10 : RS485Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），均衡状态页（[13]）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Adding the equilibrium page after the B35 pages keeps it in the position the summary
            // gives as [13], which the 0x6B handler writes to. Inserting a page before it would
            // shift that index.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            packs.Add(EquilibriumPage());
            return packs;
        }


        /// <summary>
        /// Takes one parsed reply. _rpack.cmd picks the branch, _rpack.Bytes holds the payload, and
        /// in most branches _rpack.num is a status where 0 means success. A null payload makes most
        /// branches do nothing. Many branches assume the full payload layout is present: a short
        /// payload raises an index exception, and only the 0x44 and 0xa1 branches catch it.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            var cmd = _rpack.cmd;

            //接收数据分析处理
            switch (cmd)
            {
                //开关控制
                case 0x63:
                    // For the switch-control reply, a num of 9 counts as failure and any other
                    // value as success. Both paths call RestoreStatus before reporting, and this
                    // branch does not look at Bytes.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        //提示失败

                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            // The notice is marshalled with CheckBeginInvokeOnUI, which runs the
                            // action at once when already on the UI thread and queues it
                            // otherwise.
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });

                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        //提示成功
                        Task.Factory.StartNew(() =>
                        {
                            // This is the success-indicator pattern used throughout the method. It
                            // sets the flag, keeps a pool thread asleep for one second, then
                            // clears the flag. The error and unsupported indicators follow the
                            // same pattern with two seconds.
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //获取通信协议
                case 0x00:
                    // At least 20 payload bytes are required. Shorter replies are ignored without
                    // calling RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();

                        // The whole payload, not just its first 20 bytes, is decoded as ASCII. NUL
                        // padding and every space are removed, so only the printable, space-free
                        // characters remain in OldProtocol.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;

                //读取兼容包数
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is the pack count handed to InitPACKS. A non-null
                        // but empty array would throw here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // After the packs are initialised, the TaskManager entry for the pack
                        // selected in SerialConnectViewModel is reset: its communication counter
                        // and timeout count go to 0 and Analysed is set. These are the same three
                        // writes made after a good 0x44 reply.
                        var taskmanger = BootStrapper.Resolve<TaskManager>();
                        var AlarmBn = BootStrapper.Resolve<SerialConnectViewModel>();
                        taskmanger.communication[AlarmBn.SelectPack] = 0;
                        taskmanger.Analysed = true;
                        taskmanger.TimeOutTimes[AlarmBn.SelectPack] = 0;
                    }
                    break;

                // Live analog data for the selected pack. The values are accepted only if they
                // pass the voltage plausibility check below.
                case 0x42:
                    //接收电池模拟量数据  
                    if (_rpack.Bytes != null)
                    {
                        // Only packs[0] of the parsed frame is used below, so a frame that carries
                        // several packs contributes just its first one.
                        var pdata = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);//解析数据，将累电表的数据提取出来
                        if (pdata != null && pdata.packs[0] != null)
                        {
                            //防错
                            double tmp = 0;
                            // CurrentAdr is updated before the plausibility check, so it also
                            // takes the address of a frame that is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the raw cell voltages so they can be checked against the pack
                            // voltage the frame reports.
                            foreach (var ai in pdata.packs[0].SingleBatteryVoltages)
                            {
                                tmp += ai;
                            }
                            // Rejects the frame when the cell sum lies outside 80%..120% of
                            // PackAllVoltage. For example, PackAllVoltage 53000 accepts sums from
                            // 42400 to 63600. Sixteen cells at 3300 sum to 52800 and pass, while a
                            // sum of 39600 is discarded.
                            if (tmp < pdata.packs[0].PackAllVoltage * 0.8 || tmp > pdata.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame increments the TaskManager error counter and
                                // returns without calling RestoreStatus or touching
                                // MonitoringData, so the previous readings stay in place.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // SelectPack is 1-based here, so pack 1 is MonitoringData[0]. Voltage
                            // is scaled by ÷1000 and current by ÷100: raw 53120 and −1250 become
                            // 53.12 and −12.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)pdata.packs[0].PackAllVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)pdata.packs[0].PackCurrent / 100;
                            // SOH, SOC, cycles and all the capacity fields are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pdata.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pdata.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pdata.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pdata.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pdata.packs[0].PackFullyCapacity;
                            // The independent readings use the same ÷1000 and ÷100 scaling as the
                            // pack totals.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pdata.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pdata.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pdata.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pdata.packs[0].AllRemainingCapacity;

                            // The cell list is rebuilt only when the frame reports cells. A count
                            // of zero keeps the old list and leaves the max, min and difference
                            // values as they were.
                            if (pdata.packs[0].BatteryNum > 0)
                            {
                                // The rebuild runs through the UI dispatcher and may finish after
                                // AnalyseData returns. Code that reads SingleBatteries right after
                                // this call can still see the old list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's alarm and balance
                                    // state is captured first, so the new entries can keep what
                                    // the last 0x44 reply set.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var tmp1 = new ObservableCollection<PACKData.AlarmEnum>();
                                        var ss1 = new ObservableCollection<bool>();
                                        var sa1 = new ObservableCollection<bool>();
                                        foreach (var t in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            tmp1.Add(t.Alarm);
                                            ss1.Add(t.IsBalanced);
                                            sa1.Add(t.IsActiveBalanced);
                                        }
                                        // Clear-and-add replaces every entry. Per-cell state
                                        // survives only through the snapshots taken just above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pdata.packs[0].BatteryNum; i++)
                                        {
                                            // Old alarm and balance values are reused only when
                                            // the new cell count does not exceed the old one. If
                                            // the pack grows from 15 to 16 cells, all 16 start as
                                            // NoAlarm and unbalanced until the next 0x44 reply.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, pdata.packs[0].SingleBatteryVoltages[i], pdata.packs[0].BatteryNum <= tmp1.Count ? (PACKData.AlarmEnum)tmp1[i] : PACKData.AlarmEnum.NoAlarm, pdata.packs[0].BatteryNum <= ss1.Count ? ss1[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first frame, or after the list was emptied, cells
                                        // are created with the constructor's defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pdata.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pdata.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max, min and their positions are taken straight from the frame's
                                // array, not from the queued list. They are therefore current even
                                // before the UI rebuild runs.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pdata.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pdata.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and +1 makes the position
                                // 1-based like the cell numbers. For example, [3300, 3350, 3290,
                                // 3350] gives max 3350 at cell 2, min 3290 at cell 3 and a
                                // difference of 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pdata.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pdata.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures use the same rebuild-on-the-UI-thread scheme as the
                            // cells. A sensor count of zero leaves the old list untouched.
                            if (pdata.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only alarms are carried over here, and by position: entry i
                                    // keeps its alarm whenever the old list had an entry i, even
                                    // when the sensor count changes.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var tmp1 = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var t in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tmp1.Add(t.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pdata.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are labelled MOS and
                                            // environment, and all others get the numbered header.
                                            // For example, with six sensors, indices 0–3 become
                                            // header 1–4, index 4 is MOS and index 5 is
                                            // environment.
                                            if (i < pdata.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw values are tenths of a kelvin offset by 2730.
                                                // A raw 2980 gives (2980 − 2730) × 0.1 = 25.0, and
                                                // 2630 gives −10.0, rounded to one decimal.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pdata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp1.Count() ? (PACKData.AlarmEnum)tmp1[i] : PACKData.AlarmEnum.NoAlarm));
                                            }
                                            else if (i == pdata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pdata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp1.Count() ? (PACKData.AlarmEnum)tmp1[i] : PACKData.AlarmEnum.NoAlarm));
                                            }
                                            else if (i == pdata.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pdata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tmp1.Count() ? (PACKData.AlarmEnum)tmp1[i] : PACKData.AlarmEnum.NoAlarm));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Same labelling and conversion as above, but with no
                                        // alarm carry-over because there was no previous list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pdata.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < pdata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pdata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pdata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pdata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pdata.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pdata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is assigned after the scalar fields are
                            // written. The list rebuilds queued above may still run after this
                            // point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus runs only for accepted frames. Both rejection paths
                            // skip it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parser produced no first pack. It is logged when
                            // logging is enabled and counted in errIndex, the same as the voltage
                            // rejection.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;

                // Alarm and status reply for the selected pack. It applies per-cell and per-sensor
                // alarms, balancing flags, state bits and the fault, protection and warning texts.
                case 0x44:
                    //接收电池报警数据
                    if (_rpack.Bytes != null)
                    {
                        // The whole branch sits inside this try, so a malformed frame ends in the
                        // catch below instead of escaping AnalyseData.
                        try
                        {
                            var pdata = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen, 0x20);
                            if (pdata == null || pdata.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                            else
                            {
                                // The pack-voltage alarm value is stored on BmsInstance itself,
                                // not per pack.
                                BmsInstance.VAlarm = pdata.packs[0].PACKAllVoltage;

                                bool[] aNormal;
                                bool[] aActive;

                                // The four equalisation bytes go to BalancedStatus2Array, and its
                                // result is indexed by cell number. It must yield at least as many
                                // entries as there are cell alarms; a shorter array throws and
                                // lands in the catch.
                                aNormal = BalancedStatus2Array(new byte[4] {pdata.packs[0].EqualisationStates1
                        , pdata.packs[0].EqualisationStates2
                        , pdata.packs[0].EqualisationStates3
                        , pdata.packs[0].EqualisationStates4});

                                // Active balancing uses the same conversion on its own four bytes.
                                aActive = BalancedStatus2Array(new byte[4] {pdata.packs[0].ActiveEqualisationStates1
                        , pdata.packs[0].ActiveEqualisationStates2
                        , pdata.packs[0].ActiveEqualisationStates3
                        , pdata.packs[0].ActiveEqualisationStates4});

                                // Cell alarms are applied only when the current cell list has
                                // exactly as many entries as the frame has alarms. While a 0x42
                                // rebuild is still queued, or the counts differ, this frame's cell
                                // alarms and balance flags are skipped and wait for a later 0x44
                                // reply.
                                if (pdata.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pdata.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < pdata.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pdata.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = aNormal[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = aActive[i];
                                    }
                                }
                                // Temperature alarms follow the same equal-length rule against the
                                // current sensor list.
                                if (pdata.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pdata.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < pdata.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pdata.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                //新增一些状态
                                BmsInstance.PackStates.FullyCharge = (pdata.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // Along with the fully-charged bit 0x80 of ProtectStates2 just
                                // above, these are bit tests. ProtectStates3 bits 0x01 and 0x02
                                // give the BT and WIFI flags. InstructionsStates bits 0x02, 0x04,
                                // 0x80, 0x20 and 0x01 give charge MOS, discharge MOS, heater,
                                // AC-in and limit.
                                BmsInstance.PackStates.BTStatus = (pdata.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (pdata.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((pdata.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pdata.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((pdata.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (pdata.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (pdata.packs[0].InstructionsStates & 0x01) == 0x01;
                                // In ControlStates, 0x40 (system lock) and 0x01 (beeper) mean
                                // enabled when set. 0x20 (LED alarm) and 0x10 (limit) are inverted
                                // and mean enabled when clear. For example, ControlStates 0x30
                                // reports both LED alarm and limit as disabled.
                                BmsInstance.PackStates.UpdateSystemLockEnable((pdata.packs[0].ControlStates & 0x40) == 0x40);
                                // Direction comes from the current stored by the last accepted
                                // 0x42 frame. Positive is charging, negative is discharging, and
                                // exactly 0 sets both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pdata.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((pdata.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pdata.packs[0].ControlStates & 0x01) == 0x01);


                                // Fault, protection and warning texts are kept per pack at
                                // SelectPack − 1 and then copied into the Current* properties for
                                // the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pdata.packs[0].ErrStates, pdata.packs[0].ErrStates2, pdata.packs[0].ErrStates3);
                                // ProtectStates3 is passed as the fourth argument here. The
                                // history branch passes null in that place.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pdata.packs[0].ProtectStates1, pdata.packs[0].ProtectStates2, pdata.packs[0].InstructionsStates, pdata.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pdata.packs[0].AlarmStates1, pdata.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //只有第一次才更新
                                if (DefaultStatus)
                                {
                                    // DefaultStatus limits this write to the first successful 0x44
                                    // reply, so later replies never overwrite that setting. The
                                    // setting is true when ControlStates bit 0x08 is clear.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pdata.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                //更新数据刷新
                                var taskmanger = BootStrapper.Resolve<TaskManager>();
                                // This index is SerialConnectViewModel's SelectPack, not the
                                // BmsInstance.SelectPack used for MonitoringData above.
                                var AlarmBn = BootStrapper.Resolve<SerialConnectViewModel>();
                                taskmanger.communication[AlarmBn.SelectPack] = 0;
                                taskmanger.Analysed = true;
                                taskmanger.TimeOutTimes[AlarmBn.SelectPack] = 0;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception while parsing or applying the frame is logged when
                            // logging is enabled and counted in errIndex. Updates already made
                            // before the exception stay in place.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;

                //接收版本信息
                case 0xc1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The version is the first 20 payload bytes as ASCII, with NULs and spaces
                        // removed. A payload shorter than 20 bytes makes GetString throw.
                        string swver = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = swver;
                    }
                    break;

                case 0xc6:
                    //读固件版本与硬件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // The last 10 bytes are the hardware version and everything before them is
                        // the firmware version. For example, a 30-byte payload splits 20/10. With
                        // fewer than 10 bytes the count goes negative and GetString throws.
                        int tmp = _rpack.Bytes.Length - 10;
                        string paceswver = (Encoding.ASCII.GetString(_rpack.Bytes, 0, tmp)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceswver;
                        string hwver = (Encoding.ASCII.GetString(_rpack.Bytes, tmp, 10)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hwver;
                    }
                    break;

                //硬件信息
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // InfoLen is halved to get the byte count. The first 20 bytes form the BMS
                        // info and any bytes beyond that become the pack info. For example,
                        // InfoLen 80 gives 40 bytes, split 20 and 20; InfoLen 40 gives 20 bytes
                        // and leaves PACKInfo unchanged.
                        int infoLength = _rpack.InfoLen / 2;
                        var bmsInfoBytes = new byte[20];
                        bool hasPackInfo = false;
                        var packInfoBytes = new byte[Math.Max(infoLength - 20, 0)];
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        for (int i = 0; i < infoLength; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is cut from an ASCII decoding of the whole
                                // payload. Position i must therefore lie within Bytes, and an
                                // InfoLen above twice the payload length makes Substring throw.
                                string newAdd = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo = bmsInfo + newAdd;
                            }
                            else
                            {
                                // hasPackInfo becomes true as soon as any position past 19 exists.
                                // It alone decides whether PACKInfo is replaced.
                                hasPackInfo = true;
                                if ((i - 20) < (infoLength - 20))
                                {
                                    string newAdd = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo = packInfo + newAdd;
                                }
                            }
                        }
                        //去除末尾0
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }

                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;


                //历史记录
                case 0xa1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload clears IsReadBoardRecords. A parse exception and a null
                        // payload do the same below, and this is how reading the stored records
                        // stops.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // Record layout, in order: six date/time bytes; a cell count followed
                            // by 2-byte cell voltages; a sensor count followed by 2-byte
                            // temperatures; 2-byte current, total voltage, remaining and full
                            // capacity; then the status bytes. Every 2-byte field is big-endian.
                            byte[] buf = _rpack.Bytes;
                            SinglePackData log = new SinglePackData();
                            log.PackNo = BmsInstance.SelectPack;
                            int offset = 0;
                            string tmp = string.Empty;
                            // The year byte is offset by 2000, and the other fields are printed
                            // without zero padding. A minute byte of 7 therefore prints as 7,
                            // unlike the padded RTC string built by 0xb1.
                            tmp += buf[offset++] + 2000;
                            tmp += "-";
                            tmp += buf[offset++].ToString();
                            tmp += "-";
                            tmp += buf[offset++].ToString();
                            tmp += " ";

                            tmp += buf[offset++].ToString();
                            tmp += ":";
                            tmp += buf[offset++].ToString();
                            tmp += ":";
                            tmp += buf[offset++].ToString();
                            log.DataTime = tmp;

                            // Index is one past the current BoardData count, so clearing BoardData
                            // restarts the numbering at 1.
                            log.Index = BmsInstance.BoardData.Count() + 1;

                            byte num;
                            num = buf[offset++];
                            for (int i = 0; i < num; i++)
                            {
                                // Cell voltages are kept raw: the high byte shifted left by 8 plus
                                // the low byte, so 0x0C 0xE4 becomes 3300.
                                log.SingleBMSVoltages.Add(((buf[offset++] << 8) + buf[offset++]));
                            }

                            num = buf[offset++];
                            for (int j = 0; j < num; j++)
                            {
                                // Same kelvin-offset conversion as the live data: raw 2980 gives
                                // 25.0.
                                double value = (((buf[offset++] << 8) + buf[offset++]) - 2730) / 10.0;
                                log.Temperatures.Add(value);
                            }

                            // The cast to short makes the current signed before scaling. 0xFF 0x9C
                            // is −100, which gives −1.00.
                            log.Current = (double)((short)((buf[offset++] << 8) + buf[offset++])) / 100.0;
                            // Total voltage is in thousandths: 0xCF 0x08 is 53000, which gives
                            // 53.0.
                            log.TotalVoltage = ((buf[offset++] << 8) + buf[offset++]) / 1000.0;

                            // Both capacities are scaled by 10, so raw 500 is stored as 5000.
                            log.RemainingCapacity = ((buf[offset++] << 8) + buf[offset++]) * 10;
                            log.FullCapacity = ((buf[offset++] << 8) + buf[offset++]) * 10;
                            // SOC is remaining over full as a rounded percentage, clamped to
                            // 0..100. A remaining value above full still shows 100.
                            double d = Math.Round((log.RemainingCapacity / log.FullCapacity) * 100, 0);
                            if (d > 100)//充电，bms端出现错误
                            {
                                d = 100;
                            }
                            if (d < 0)
                            {
                                d = 0;
                            }
                            log.SOC = d;

                            // These five status bytes must be present. Each field after them is
                            // read only when a byte remains and defaults to 0 otherwise.
                            byte ProtectStates1 = buf[offset++];
                            byte ProtectStates2 = buf[offset++];
                            byte ErrStates1 = buf[offset++];
                            byte AlarmStates1 = buf[offset++];
                            byte AlarmStates2 = buf[offset++];
                            byte InstructionsStates = 0;
                            // buf.Count() >= offset + 1 means at least one unread byte is left at
                            // offset.
                            if (buf.Count() >= offset + 1)
                            {
                                InstructionsStates = buf[offset++];
                            }
                            // Two bytes after the instruction byte are stepped over without being
                            // read. The offset advances even when the payload has already ended,
                            // in which case the following length checks fail and leave the
                            // defaults.
                            offset++;
                            offset++;
                            byte ErrStates2 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                ErrStates2 = buf[offset++];
                            }
                            byte ErrStates3 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                ErrStates3 = buf[offset++];
                            }
                            byte RecordStatus1 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                RecordStatus1 = buf[offset++];
                            }
                            byte RecordStatus2 = 0;
                            if (buf.Count() >= offset + 1)
                            {
                                RecordStatus2 = buf[offset++];
                            }

                            // Max and Min throw on a record with zero cells. That exception ends
                            // the read through the catch below.
                            log.SingleMaxVoltage = log.SingleBMSVoltages.Max();
                            log.SingleMinVoltage = log.SingleBMSVoltages.Min();
                            log.SingleVoltageDiff = log.SingleMaxVoltage - log.SingleMinVoltage;
                            log.ErrMsg = GetFaultStr(ErrStates1, ErrStates2, ErrStates3);
                            // The history record has no ProtectStates3, so null is passed in its
                            // place.
                            log.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, InstructionsStates, null);
                            log.WarnningMsg = GetAlarmStr(AlarmStates1, AlarmStates2);
                            // The record-reason text is built from the two optional status bytes,
                            // which are 0 when absent.
                            log.RecordReason = GetStatusStr(RecordStatus1, RecordStatus2);

                            // The record table's columns are requested from this record's cell and
                            // sensor counts while isGenedSaveRecordsCloumn is false. That flag is
                            // not changed in this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(log.SingleBMSVoltages.Count(), log.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is added and the ScrollLast1 message sent in the same
                            // dispatcher callback, so the message always follows the add.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(log);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception while parsing the record ends the read in the same way
                            // as an empty payload.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                //读RTC
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        byte[] buf = _rpack.Bytes;
                        string tmp = string.Empty;
                        // RTC reply of six bytes. The year byte is offset by 2000 and the other
                        // fields are padded to two digits with D2, so 7 becomes 07.
                        tmp += buf[0] + 2000;
                        tmp += "-";
                        tmp += buf[1].ToString("D2");
                        tmp += "-";
                        tmp += buf[2].ToString("D2");
                        tmp += " ";

                        tmp += buf[3].ToString("D2");
                        tmp += ":";
                        tmp += buf[4].ToString("D2");
                        tmp += ":";
                        tmp += buf[5].ToString("D2");
                        BmsInstance.BMSTime = tmp;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xd0:
                    //写版本2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // In parameter write acknowledgements, num is the status. A nonzero value
                        // stops the executing indicator and flashes the error for two seconds, and
                        // the progress text is updated either way.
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

                        // ReadStatu shows this reply's step in the 15-step sequence. Step numbers
                        // are fixed per command here and are not taken from the reply.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 1 + "/" + "15)";
                    }
                    break;

                case 0xd1:
                    //读版本2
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 1 + "/" + "15)";
                        // Read layout for the FormCfg1 entries: an enable byte (nonzero means
                        // enabled); warning, protection and recovery values as big-endian ushorts
                        // in thousandths; then a delay byte in units of 100. For example, 0x0E
                        // 0x10 is 3600, shown as 3.600, and a delay byte of 5 is shown as 500.
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Parsing does not depend on num. An error reply is decoded the same way
                        // when it carries a payload.
                        BmsInstance.FormCfg1[0].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        // ToString("F3") always yields three decimals, so a value of exactly 3 is
                        // shown as 3.000.
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        var value1 = (byte)tmpData[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((value1 * 100).ToString());
                    }
                    break;

                case 0xd2:
                    //写版本3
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 2 + "/" + "15)";
                    }
                    break;

                case 0xd3:
                    //读版本 3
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 2 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Same layout as 0xd1, written to FormCfg1[1] as step 2.
                        BmsInstance.FormCfg1[1].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        var value1 = (byte)tmpData[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((value1 * 100).ToString());
                    }
                    break;

                case 0xd4:
                    //写版本4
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 4 + "/" + "15)";
                    }
                    break;

                case 0xd5:
                    //读版本 4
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 4 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Same layout as 0xd1, written to FormCfg1[2]. This command reports step
                        // 4.
                        BmsInstance.FormCfg1[2].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        var value1 = (byte)tmpData[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((value1 * 100).ToString());
                    }
                    break;

                case 0xd6:
                    //写版本5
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 3 + "/" + "15)";
                    }
                    break;

                case 0xd7:
                    //读版本 5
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
                        // 0xd7 reports step 3 and 0xd5 reports step 4, so the progress text
                        // follows the numbers fixed in each branch rather than the command order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 3 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Same layout as 0xd1, written to FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(value / 1000.0, 3).ToString("F3")));
                        var value1 = (byte)tmpData[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((value1 * 100).ToString());
                    }
                    break;

                case 0xd8:
                    //写放电电流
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 5 + "/" + "15)";
                    }
                    break;

                case 0xd9:
                    //读放电电流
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 5 + "/" + "15)";
                        // BmsCfgs[0] layout: an enable byte, two ushort values passed to SetValue
                        // unscaled (0x00 0x64 gives 100), then a delay byte times 100.
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[0].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value);
                        var value1 = (byte)tmpData[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value1 * 100);
                    }
                    break;

                case 0xda:
                    //充电电流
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 6 + "/" + "15)";
                    }
                    break;

                case 0xdb:
                    //充电电流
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 6 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = (tmpData[index++] != 0);

                        // Both values are read as signed shorts and stored as their magnitude, so
                        // 0xFF 0x38 (−200) and 0x00 0xC8 both become 200.
                        var tmp = (short)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tmp));
                        tmp = (short)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tmp));
                        var value1 = (byte)tmpData[index++];
                        // The delay byte is scaled by 100, as in 0xd9: a byte of 3 gives 300.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value1 * 100);
                    }
                    break;

                case 0xdc:
                    //写限电流、限电压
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 9 + "/" + "15)";
                    }
                    break;

                case 0xdd:
                    //读限电流、限电压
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 9 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // FormCfg2[0] and FormCfg2[2] share one enable byte. Six temperature
                        // values follow, three for each entry.
                        BmsInstance.FormCfg2[0].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        // Temperature thresholds are tenths of a kelvin with a 273 offset. Raw
                        // 3280 gives 328.0 − 273 = 55.00, and 2530 gives −20.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        // The second entry copies the enable flag just read, because the frame
                        // carries only one for both entries.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xde:
                    //写版本8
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 10 + "/" + "15)";
                    }
                    break;

                case 0xdf:
                    //读版本 8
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 10 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Same layout as 0xdd, for FormCfg2[1] and FormCfg2[3] as step 10.
                        BmsInstance.FormCfg2[1].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xe2:
                    //写版本6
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 7 + "/" + "15)";
                    }
                    break;

                case 0xe3:
                    //读版本 6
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 7 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // There is no enable byte here. A signed short is stored as its magnitude
                        // (0x00 0x32 gives 50), then a byte times 25 (4 gives 100).
                        var tmp = (short)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tmp));
                        var value1 = (byte)tmpData[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value1 * 25);
                    }
                    break;

                case 0xe4:
                    //写版本9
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 11 + "/" + "15)";
                    }
                    break;

                case 0xe5:
                    //读版本 9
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 11 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // A single byte times 25 goes into BmsCfgs[2].Configs[5], so 8 gives 200.
                        var BB1 = tmpData[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(BB1 * 25);
                    }
                    break;
                case 0xa8:
                    //写主从模式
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 13 + "/" + "15)";
                    }
                    break;

                case 0xa0:
                    //读主从模式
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 13 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // The first value is in thousandths (2500 becomes 2.5) and goes to
                        // Configs[2]. The second is stored raw in Configs[3].
                        var v1CA2 = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(v1CA2 / 1000.0);
                        var v1D03 = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(v1D03);
                    }
                    break;

                case 0xb5:
                    //写从机参数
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 12 + "/" + "15)";
                    }
                    break;

                case 0xb6:
                    //读从机参数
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 12 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // Same two-field layout as 0xa0, but into Configs[0] and Configs[1] of
                        // BmsCfgs[3], as step 12.
                        var v1C12 = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(v1C12 / 1000.0));
                        var v1C13 = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(v1C13);
                    }
                    break;


                case 0xae:
                    //写版本7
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 8 + "/" + "15)";
                    }
                    break;
                case 0xaf:
                    //读版本 7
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 8 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // BmsCfgs[1] layout: a ushort in thousandths, a raw ushort, then a raw
                        // byte.
                        var v1C12 = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(v1C12 / 1000.0));
                        var v1C13 = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(v1C13);
                        var v1C14 = (byte)tmpData[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(v1C14);
                    }
                    break;

                case 0xe0:
                    //写版本10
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 14 + "/" + "15)";
                    }
                    break;

                case 0xe1:
                    //读版本 10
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 14 + "/" + "15)";
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // FormCfg2[4] only: an enable byte and three thresholds, with the same
                        // kelvin-offset conversion as 0xdd.
                        BmsInstance.FormCfg2[4].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xe6:
                    //写保存参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The save acknowledgement ends the write sequence. The executing
                        // indicator stops and the progress text is cleared whatever num is, with
                        // an error flash when num is nonzero.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num == 0)
                        {
                            BmsInstance.ReadStatu = String.Empty;
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = String.Empty;
                    }
                    break;
                case 0xe7:
                    //读保存参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last read step. It clears the progress text, then decodes FormCfg2[6]
                        // first and FormCfg2[5] second.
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
                        BmsInstance.ReadStatu = String.Empty;
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[6].IsEnable = (tmpData[index++] != 0);

                        ushort value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        // FormCfg2[5] has no enable byte of its own and copies the one just read
                        // for FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));

                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                        value = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;

                case 0xa6:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        ushort tmp;
                        // Three big-endian values in units of 10 go into SystemCfgs[5]. 0x01 0xF4
                        // is 500 and is stored as 5000.
                        tmp = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = tmp * 10;
                        tmp = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = tmp * 10;
                        tmp = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = tmp * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //设置主板超时
                case 0xed:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        ushort tmp;
                        // One raw big-endian ushort goes into SystemCfgs[3].Configs[0].
                        tmp = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tmp;


                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;


                case 0xeb:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are expected: CAN protocol, RS485 protocol and mode.
                        // They are stored as received, unlike 0x62, which converts serials into
                        // list positions. Any other length sets all three to −1.
                        if (tmpData.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = tmpData[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = tmpData[index++];
                            BmsInstance.ProtocolSetting.Mode = tmpData[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xf2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // Twelve bytes: the start and then the end, each as a year offset by 2000
                        // followed by month, day, hour, minute and second.
                        int year = tmpData[index++] + 2000;
                        int mon = tmpData[index++];
                        int day = tmpData[index++];
                        int hour = tmpData[index++];
                        int min = tmpData[index++];
                        int sec = tmpData[index++];
                        int yearend = tmpData[index++] + 2000;
                        int monend = tmpData[index++];
                        int dayend = tmpData[index++];
                        int hourend = tmpData[index++];
                        int minend = tmpData[index++];
                        int secend = tmpData[index];
                        // Both strings are formatted as day/month/year with unpadded fields.
                        BmsInstance.RentalDateStart = $"{day}/{mon}/{year} {hour}:{min}:{sec}";
                        BmsInstance.RentalDateEnd = $"{dayend}/{monend}/{yearend} {hourend}:{minend}:{secend}";

                        if (BmsInstance.IsCheckRental)
                        {
                            // RentalDateEnd is parsed back with Convert.ToDateTime, which follows
                            // the current culture's date order. The warning appears when the end
                            // is three days away or less, including an end already past.
                            if (Convert.ToDateTime(BmsInstance.RentalDateEnd) - DateTime.Now <= TimeSpan.FromDays(3))
                            {
                                Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("RentalTips"), ResourceManager.Current.GetStringResourceByKey("RentalSecretKey"), 10, Panuon.UI.Silver.MessageBoxIcon.Warning);
                            }

                            // The check runs once per IsCheckRental request. Later 0xf2 replies
                            // only refresh the two strings.
                            BmsInstance.IsCheckRental = false;
                        }
                    }
                    break;

                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Payload: a CAN count and that many protocol serial bytes, then an RS485
                        // count and that many serials. Items are appended to the existing lists,
                        // which are not cleared here.
                        byte CANCount = tmpData[index++];
                        BmsInstance.CANProtocolNumber = CANCount;
                        for (int i = 0; i < CANCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(tmpData[index++]));
                        }
                        byte RTUCount = tmpData[index++];
                        BmsInstance.RS485ProtocolNumber = RTUCount;
                        for (int i = 0; i < RTUCount; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(tmpData[index++]));
                        }
                    }
                    break;

                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        string msg = string.Empty;
                        byte _numberProtocols = tmpData[index++];
                        // PACKCOMMAND bytes steer decoding. Byte 0 equal to 0 selects plain ASCII
                        // names. Byte 1 equal to 0x01 selects the RS485 list, and any other value
                        // selects the CAN list. Byte 2 must equal the count in the reply, or the
                        // whole reply is ignored.
                        bool isEng = _rpack.PACKCOMMAND[0] == 0;

                        if (_numberProtocols == _rpack.PACKCOMMAND[2])
                        {
                            var tmpProtocl = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < _numberProtocols; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The terminator is consumed, so index lands on the next entry's
                                // serial.
                                var _protocolNumber = tmpData[index++];
                                string _protocolName = "";
                                if (isEng)
                                {
                                    while (index < tmpData.Length)
                                    {
                                        // ASCII names are built one byte at a time until a NUL or
                                        // the end of the payload.
                                        var tmp = Encoding.ASCII.GetString(tmpData, index++, 1);

                                        if (tmp == "\0")
                                            break;

                                        _protocolName += tmp;
                                    }
                                }
                                else
                                {
                                    List<byte> bytes = new List<byte>();
                                    while (index < tmpData.Length)
                                    {
                                        byte tmp = tmpData[index++];
                                        if (tmp == 0)
                                        {
                                            break;
                                        }
                                        bytes.Add(tmp);
                                    }
                                    // The encoding is chosen from the first name byte. When its
                                    // hex form starts with E (0xE0–0xEF), the name is decoded as
                                    // UTF-8; otherwise it is decoded as GB2312.
                                    if (BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        _protocolName = Encoding.UTF8.GetString(bytes.ToArray());
                                    }
                                    else
                                    {
                                        _protocolName = Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                    }
                                }

                                // Names are matched to list items by serial. Serials missing from
                                // the list are ignored, and if a serial appears twice only the
                                // first item is updated.
                                var protocol = tmpProtocl.FirstOrDefault(n => n.ProtocolSerial == _protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = _protocolName;
                                }
                            }
                        }
                    }
                    break;

                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // Two bytes, the CAN serial then the RS485 serial, are converted into
                        // positions in the protocol lists. For example, with CAN serials [3, 7,
                        // 9], a byte of 7 gives CanProtocol 1. A serial not found leaves that
                        // setting unchanged, and Mode is −2 in both outcomes.
                        if (tmpData.Length == 2)
                        {
                            var CAN = tmpData[index++];

                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CAN)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            var RTU = tmpData[index++];

                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RTU)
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

                case 0x64:

                    if (_rpack.Bytes != null)
                    {
                        // These TaskManager writes run before num is checked, so an error reply
                        // also resets them.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A nonzero num flashes the error and leaves the branch before the payload
                        // is read.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // A first byte of 1 means the data follows. Otherwise the same byte
                        // tells the case apart: 0 means unsupported, anything else an error.
                        if (tmpData[index++] == 0x01)
                        {
                            // The status byte is mapped to a localized connection text. Values
                            // above 4 show the literal Unknown.
                            var result = tmpData[index++];
                            switch (result)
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
                            //6字节MAC地址 

                            byte[] macBytes = new byte[6];
                            // The six bytes after the status byte are shown as 12 upper-case hex
                            // digits without separators.
                            Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
                            var mac = BitConverter.ToString(macBytes).Replace("-", "");

                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;

                            index += 6;

                            // From here on, fields are length-prefixed: firmware, license, a
                            // one-byte number, SSID and password. Each is a length byte followed
                            // by that many ASCII bytes, so a length of 5 advances index by 6 in
                            // total.
                            var firmwareLength = tmpData[index++];
                            var firmwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, index, firmwareLength).Replace("\0", "").Trim();

                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = firmwareVersion;

                            index += firmwareLength;

                            var licenseLength = tmpData[index++];
                            var license = Encoding.ASCII.GetString(_rpack.Bytes, index, licenseLength).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = license;

                            index += licenseLength;

                            // This single byte is shown as its decimal number, not decoded as
                            // text.
                            var tmpnum = tmpData[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = tmpnum.ToString();

                            var ssidLength = tmpData[index++];
                            var ssid = Encoding.ASCII.GetString(_rpack.Bytes, index, ssidLength).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;

                            index += ssidLength;

                            var passwordLength = tmpData[index++];
                            // Unlike the other strings, this one has all spaces removed instead of
                            // being trimmed, so inner spaces are dropped too.
                            var password = Encoding.ASCII.GetString(_rpack.Bytes, index, passwordLength).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (tmpData[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;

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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;
                        // Same reply convention as 0x64: a first byte of 0x01 is success, 0x00 is
                        // unsupported and any other value is an error. On success, a length byte
                        // precedes the module SN stored in SystemCfgs[9].
                        if (tmpData[index++] == 0x01)
                        {
                            var moduleSNLength = tmpData[index++];
                            var moduleSN = Encoding.ASCII.GetString(_rpack.Bytes, index, moduleSNLength).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = moduleSN;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (tmpData[0] == 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;

                case 0x67:
                    //WIFI和蓝牙设置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] tmpData = _rpack.Bytes;
                        // Byte 5 is the result: 0 is success, 1 is unsupported and anything else
                        // is an error. Bytes 3 and 4 form the big-endian register that selects the
                        // handling below.
                        if (tmpData[5] == 0)
                        {
                            switch (((tmpData[3] << 8) + tmpData[4]))
                            {
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;

                                case 0x0F04:
                                    // Byte 8 holds the signal strength as a positive number shown
                                    // with the suffix, so 65 becomes "65 dbm*(-1)". A 0 is shown
                                    // as an error against the Bluetooth name.
                                    if (tmpData[8] > 0)
                                    {
                                        //蓝牙信号
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = tmpData[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;

                                case 0x0F05:
                                    // Same handling for SystemCfgs[11], with the SSID label in the
                                    // error text.
                                    if (tmpData[8] > 0)
                                    {
                                        //wifi
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = tmpData[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;

                                default:
                                    // Any other register in a successful reply is still reported
                                    // as an error.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else
                        {
                            if (tmpData[5] == 1)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;

                //接收MCU信息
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] tmpData = _rpack.Bytes;
                        int index = 0;

                        // Byte 0: 0 means external, anything else internal. Byte 1: 0 means
                        // normal, anything else abnormal. Bytes 2–3 are a big-endian operating
                        // time shown as a plain number.
                        BmsInstance.MCUFreqClockType = tmpData[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = tmpData[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        var tmp = (ushort)((tmpData[index++] << 8) + tmpData[index++]);
                        BmsInstance.InternalMCUOperatingTime = tmp.ToString();

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0x6B:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        byte[] tmpData = _rpack.Bytes;
                        // Any nonzero first byte counts as enabled.
                        if (tmpData[0] == 0x00)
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
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0xff:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0, more than 25 bytes and a first byte of 0xE5 is
                        // judged. Its first 25 bytes are compared with the fixed prefix, giving
                        // success on a match and an error otherwise. Every other 0xff reply shows
                        // nothing.
                        if (_rpack.num == 0)
                        {
                            byte[] tmpData = _rpack.Bytes;
                            if (tmpData.Length > 25 && tmpData[0] == 0xE5)
                            {
                                byte[] prefix1 = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 58 };
                                if (tmpData.Take(25).SequenceEqual(prefix1))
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
                    break;

                default:
                    if (_rpack.Bytes != null)
                    {
                        // Commands without their own branch are treated as plain acknowledgements.
                        // A nonzero num flashes the error for two seconds, and zero flashes
                        // success for one second.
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
