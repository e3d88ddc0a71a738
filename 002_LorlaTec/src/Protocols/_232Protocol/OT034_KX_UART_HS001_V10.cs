/*
 * Turns replies from a battery management board into application state. AnalyseData switches on
 * each reply's command byte and reads its payload into the shared BmsInstance model, GlobalMaster
 * system configs and TaskManager counters; most multi-byte numbers are read high byte first.
 * GenSystemSettingPack builds the settings pages that some of those replies fill. Live data starts
 * with the 0x42 analog reply, which rebuilds the selected pack's cell and temperature rows; the
 * 0x44 alarm reply can attach per-row alarms only once those rows exist in matching number.
 * Parameter replies come in write/read pairs that report a step out of 15 in ReadStatu, while
 * collection changes go through the UI dispatcher and status flags are pulsed on background tasks.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using Panuon.UI.Silver.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 客户建议的通讯协议
    /// </summary>
    public partial class OT034_KX_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）；容量页加按名称读写的实际满充容量（SysConfig_ElectricityMO_RealFullyCapacity）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // WithB35Pages wraps the base page list, and the result is then addressed by position,
            // so at least six pages must come back for the capacity row to be appended at index 5.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The key string is the same literal that the 0xEF branch passes to
            // GlobalMaster.GetSystemConfig when it stores the capacity it reads, so the two must
            // change together.
            packs[5].Configs.Add(SystemRow("SysConfig_ElectricityMO_RealFullyCapacity", Text("MO_RealFullyCapacity")));
            return packs;
        }

        #region 解析数据

        /// <summary>
        /// Dispatches one parsed reply on its cmd byte. num carries the board's result code: most
        /// branches treat 0 as success, while 0x63 singles out 9 as failure. Bytes is the payload.
        /// Every monitoring update targets MonitoringData[SelectPack - 1], so SelectPack is taken
        /// as 1-based. Most branches do nothing when Bytes is null. A reply is acknowledged either
        /// through GlobalMaster.RestoreStatus or, in the module branches, through TaskManager
        /// counters; discarded monitoring frames raise TaskManager.errIndex instead.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                #region 切换运行状态
                // The switch-mode reply carries its outcome only in num. A value of 9 is reported
                // as a failure through an error notice, and any other value, including 0, counts
                // as success and pulses ShowSuccess for one second. RestoreStatus runs first on
                // both paths, and this branch never reads Bytes, so it acts even on a null
                // payload.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates UI, so it is posted to the dispatcher instead of
                        // running on the thread that parses replies; its title and text come from
                        // resource lookups.
                        DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3, MessageBoxIcon.Error);

                        }));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The pulse runs in its own task so that the one-second sleep does not
                        // stall reply parsing. The same pattern recurs in the branches below, with
                        // two seconds for ShowErr and ShowUnSup.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                #endregion
                #region 查询协议版本号
                case 0x00:
                    // A version reply shorter than 20 bytes is ignored outright, leaving
                    // OldProtocol and the pending status untouched. Otherwise the whole payload is
                    // read as ASCII and every NUL and space is stripped, so a zero-padded "V1 .0"
                    // becomes "V1.0".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0","").Replace(" ","");
                    }
                    break;
                #endregion
                #region 获取BMS串数和PACK数
                //获取BMS串数和PACK数
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is handed to InitPACKS and any further bytes
                        // are ignored. An empty array throws here, before RestoreStatus can run.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                #endregion
                #region  读取模拟量
                //读取模拟量
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the reply's address and InfoLen.
                        // Only packs[0] is read below, and its values are stored under the
                        // currently selected pack, not under adr.
                        PACKAnalog packAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (packAnalog != null && packAnalog.packs[0] != null)
                        {
                            // The cell voltages are summed and compared with the pack total as a
                            // plausibility check on the frame, before any monitoring field is
                            // touched.
                            double singleVoltagesTotal = 0;
                            // CurrentAdr is updated before the check, so it changes even when the
                            // frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var voltage in packAnalog.packs[0].SingleBatteryVoltages)
                            {
                                singleVoltagesTotal += voltage;
                            }

                            // A frame is kept only when the cell sum lies within 80% to 120% of
                            // PackAllVoltage. For example, 16 cells of 3300 sum to 52800; with a
                            // pack total of 53000 the window is 42400 to 63600 and the frame
                            // passes. With a pack total of 30000 the window is 24000 to 36000 and
                            // the frame is dropped.
                            if (singleVoltagesTotal < packAnalog.packs[0].PackAllVoltage * 0.8 || singleVoltagesTotal > packAnalog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A discarded frame bumps errIndex and returns from AnalyseData
                                // without calling RestoreStatus, so nothing from it reaches
                                // MonitoringData.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            //总电压，总电流，SOH,SOC,循环次数,电池剩余容量,电池满充容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packAnalog.packs[0].PackAllVoltage / 1000;
                            // Pack current is divided by 100 here, and total voltage on the
                            // previous line is divided by 1000. SOH, SOC, cycles and the
                            // capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packAnalog.packs[0].PackCurrent / 100;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packAnalog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same 1000 and 100
                            // divisors as the pack totals.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packAnalog.packs[0].IndependentVoltage / 1000;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packAnalog.packs[0].IndependentCurrent / 100;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packAnalog.packs[0].AllRemainingCapacity;

                            //单体电压
                            if (packAnalog.packs[0].BatteryNum > 0)
                            {
                                // The cell rows are rebuilt only when BatteryNum is positive; with
                                // 0, the existing rows and the max/min statistics are left as they
                                // were. SingleBatteries is an ObservableCollection, so clearing
                                // and refilling it is posted to the UI dispatcher, and that action
                                // may run after the statistics below have already been written on
                                // this thread.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // Alarm and balance flags on the current rows come from
                                    // earlier 0x44 replies. They are copied out before Clear so
                                    // they can be reapplied to the rebuilt rows.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> statues = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            statues.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the old row count
                                            // is at least BatteryNum; otherwise every new row
                                            // starts as 无告警 and not balanced. With 16 old rows and
                                            // BatteryNum 16, each cell keeps its flags. With 15
                                            // old rows and BatteryNum 16, all flags are reset
                                            // until the next 0x44 reply. Cells are numbered from 1
                                            // via i + 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i], packAnalog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.无告警, packAnalog.packs[0].BatteryNum <= statues.Count ? statues[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // With no previous rows, the cells are created from
                                            // voltages alone, using whatever alarm and balance
                                            // state the two-argument constructor sets.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                }));



                                // These statistics are taken from the whole SingleBatteryVoltages
                                // array on the parsing thread, not from the rebuilt rows.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Positions are 1-based, and Array.IndexOf makes the first
                                // matching cell win a tie. For voltages [3300, 3350, 3290], the
                                // max is 3350 at index 2 and the min is 3290 at index 3, so
                                // VoltageDifference on the following lines is 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            //温度
                            if (packAnalog.packs[0].TemperatureNum > 0)
                            {
                                // Temperature rows are rebuilt on the dispatcher only when
                                // TemperatureNum is positive. The last two readings are labelled
                                // as the MOS and environment sensors, and the rest are numbered
                                // sensors.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // As with cells, alarms from earlier 0x44 replies are saved
                                    // before the list is cleared. Here, though, each index keeps
                                    // its old alarm whenever that index existed before, however
                                    // the two counts compare.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // Readings are tenths of a kelvin offset by 2730,
                                            // converted as (raw - 2730) * 0.1 and rounded to one
                                            // decimal, so 2981 becomes 25.1. With TemperatureNum
                                            // 6, indexes 0 to 3 get the header plus 1 to 4, index
                                            // 4 is MOS and index 5 is environment. With
                                            // TemperatureNum 1, the only reading is labelled
                                            // environment.
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.无告警));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.无告警));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.无告警));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without previous rows, the same labelling and conversion
                                        // apply, but no alarm argument is passed.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < packAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                }));

                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry once
                            // the scalar fields are set; the row collections may still be waiting
                            // on the dispatcher at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is reached only on this accepted path; both discard
                            // paths skip it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // When PACKAnalog yields no first pack, the frame is discarded the
                            // same way as a failed plausibility check: an optional log line, an
                            // errIndex increment, and no RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        } 
                    }
                    break;
                #endregion
                #region 查询告警和保护状态
                //查询告警和保护状态
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Everything in this branch, including PACKAlarms parsing and the indexing
                        // below, sits in one try. A malformed frame is therefore logged and
                        // counted in errIndex instead of propagating to the caller.
                        try
                        {
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);


                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                //BMS告警
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // BalancedStatus2Array merges the two equalisation status values
                                // into per-cell flags, and the loop below indexes the result with
                                // the same i as the alarm array.
                                bool[] balanceds = BalancedStatus2Array(packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2);
                                // Per-cell alarms are applied only when the number of rows built
                                // by the last 0x42 reply equals the number of alarms in this
                                // frame. When the row list is still empty or sized differently,
                                // this part is skipped and only the pack-level states below
                                // change. The analog reply therefore has to be processed first for
                                // cell alarms to appear.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }


                                // Temperature alarms follow the same rule, checked against the
                                // rows built from the 0x42 temperature count with the MOS and
                                // environment sensors included.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                //状态
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;

                                // ProtectStates3 carries the Bluetooth flag in bit 0 and the WiFi
                                // flag in bit 1. The full-charge flag on the line before comes
                                // from bit 7 of ProtectStates2.
                                BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;


                                // The InstructionsStates bits used here are 0x02 charge MOS, 0x04
                                // discharge MOS, 0x80 heater, 0x20 ACin and 0x01 Limit. For
                                // example, a value of 0x26 sets charge MOS, discharge MOS and
                                // ACin, and clears heater and Limit.
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);


                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                // In ControlStates, bit 0x40 (system lock) and bit 0x01 (beep) are
                                // taken as set. Bits 0x20 (LED alarm) and 0x10 (limit) are
                                // inverted, so a set bit means disabled. Bit 0x08 is used further
                                // down and is also inverted.
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction come from the SelectCurrent
                                // stored by the latest 0x42 reply, not from this frame. A current
                                // of exactly 0 clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);





                                //BMS告警1,告警2[6，7位]
                                //告警
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                //保护
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                //预警
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                                //实时
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                // The fault, protection and warning texts above are built by
                                // GetFaultStr, GetProtectStr and GetAlarmStr from the raw status
                                // values. The Current* properties then mirror the per-pack arrays
                                // just filled, so the live state matches the selected pack's
                                // entry.
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus works as a one-shot. The first successful alarm
                                // frame after it is set copies ControlStates bit 0x08, inverted,
                                // into system config 0x99_0809, then clears the flag so later
                                // frames leave that setting alone.
                                if (DefaultStatus == true)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus is called only when the frame was decoded; the
                                // failure and exception paths below leave the status as it was.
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
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #endregion
                #region 查询固件软件版本信息
                //查询固件软件版本信息
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The firmware version is the first 20 payload bytes read as ASCII, with
                        // NULs and spaces removed. Encoding.GetString throws on a payload shorter
                        // than 20 bytes.
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                #endregion
                #region 查询出厂硬件版本信息
                //查询出厂硬件版本信息
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // holds the software version. A 30-byte payload splits into 20 and 10. A
                        // payload under 10 bytes gives a negative length, and GetString throws.
                        int MCUVersionLen = _rpack.Bytes.Length - 10;
                        string st0 = Encoding.ASCII.GetString(_rpack.Bytes, 0, MCUVersionLen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = st0;
                        string st1 = Encoding.ASCII.GetString(_rpack.Bytes, MCUVersionLen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = st1;
                    }
                    break;
                #endregion
                #region 查询BMS_INFO和PACK_INFO信息
                //查询BMS_INFO和PACK_INFO信息
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // InfoLen is halved to get the payload byte count num. The first 20 bytes
                        // form the BMS info and the following num - 20 bytes form the pack info.
                        // For example, InfoLen 80 gives num 40, with bytes 0 to 19 for BMS info
                        // and bytes 20 to 39 for pack info.
                        int num = _rpack.InfoLen / 2;
                        bool isPackInfo = false;
                        int len = num - 20;
                        byte[] bytes1 = new byte[Math.Max(len, 0)];

                        string st0 = string.Empty;
                        string st1 = string.Empty;
                        // Each character is cut from a fresh ASCII decoding of the whole payload,
                        // so Bytes must be at least num bytes long for Substring to succeed.
                        for (int i = 0; i < num; i++)
                        {
                            if (i <= 19)
                            {
                                string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                st0 += s;
                            }
                            else
                            {
                                isPackInfo = true;
                                if (i - 20 < len)
                                {
                                    string s = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    st1 += s;
                                }
                            }
                        }
                        st0 = st0.Replace("\0", "").Replace(" ", "");

                        // Pack info is written only when num exceeds 20. With 20 bytes or fewer,
                        // only BMSInfo changes and PACKInfo keeps its previous text.
                        if (isPackInfo)
                        {
                            st1 = st1.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = st1;
                        }
                        BmsInstance.BMSInfo = st0;
                    }
                    break;
                #endregion

                #region  上位机读取板子出厂记录
                //上位机来解析
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends record reading by clearing IsReadBoardRecords, and
                        // the branch returns before any row is added; the pending status has
                        // already been restored.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] bytes = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();

                            data.PackNo = 1;
                            int index = 0;
                            string st = string.Empty;
                            // The timestamp takes six bytes: the year as an offset from 2000, then
                            // month, day, hour, minute and second. They are appended as plain
                            // integers without zero padding, unlike the 0xB1 branch, which pads
                            // with D2. A year byte y becomes 2000 + y.
                            st += bytes[index++] + 2000;
                            st += "-";
                            st += bytes[index++];
                            st += "-";
                            st += bytes[index++];
                            st += " ";
                            st += bytes[index++];
                            st += ":";
                            st += bytes[index++];
                            st += ":";
                            st += bytes[index++];

                            data.DataTime = st;
                            // Index numbers the record from 1, following the rows already in
                            // BoardData.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Cell voltages are count-prefixed: one count byte, then that many
                            // big-endian 16-bit values. A count of 2 followed by 0x0C 0xE4 0x0C
                            // 0xF0 yields 3300 and 3312. The reads evaluate left to right, so the
                            // first byte of each pair is the high byte.
                            int bmsVoltageCount = (byte)bytes[index++];
                            for (int i = 0; i < bmsVoltageCount; i++)
                            {
                                data.SingleBMSVoltages.Add((UInt16)(bytes[index++] << 8) + (bytes[index++]));
                            }

                            int tempCount = (byte)bytes[index++];
                            for (int i = 0; i < tempCount; i++)
                            {
                                // Temperatures use the same count prefix. Each 16-bit value is in
                                // tenths of a kelvin offset by 2730, so 2981 becomes 25.1.
                                double temp = (((UInt16)(bytes[index++] << 8) + (bytes[index++])) - 2730) / 10.0;
                                data.Temperatures.Add(temp);
                            }

                            // Current is signed: the shifted high byte is cast to Int16 before the
                            // low byte is added. For example, 0xFF 0x38 gives -256 + 56 = -200,
                            // stored as -2.0.
                            data.Current = (double)((Int16)(bytes[index++] << 8) + (bytes[index++])) / 100;

                            data.TotalVoltage = (double)((UInt16)(bytes[index++] << 8) + (bytes[index++])) / 1000;
                            // Capacities arrive in tens, so both are multiplied by 10; total
                            // voltage on the previous line is divided by 1000.
                            data.RemainingCapacity = ((UInt16)(bytes[index++] << 8) + (bytes[index++])) * 10;
                            data.FullCapacity = ((UInt16)(bytes[index++] << 8) + (bytes[index++])) * 10;
                           
                            // SOC is recomputed from the two capacities, rounded to a whole
                            // percent and clamped to 0..100; remaining 5000 and full 10000 give
                            // 50. A full capacity of 0 gives Infinity, which is clamped to 100, or
                            // NaN when remaining is also 0, which neither clamp changes.
                            double soc = Math.Round(((double)data.RemainingCapacity / (double)data.FullCapacity) * 100d, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }

                            data.SOC = soc;
                            // Five status bytes at fixed positions are required here. A payload
                            // that ends before them throws, and the catch below then ends record
                            // reading.
                            byte adr = bytes[index++];
                            byte andd = bytes[index++];
                            byte bms = bytes[index++];
                            byte can = bytes[index++];
                            byte chk = bytes[index++];
                            byte cmd = 0;
                            // From here on, each field is optional: it is read only if the array
                            // still has a byte at index, and otherwise it stays 0. Two bytes after
                            // cmd are skipped unconditionally, so a payload that ends at cmd
                            // leaves end, fan, record and status at 0.
                            if (bytes.Count() >= index + 1)
                            {
                                cmd = bytes[index++];
                            }
                            index++;//命令取反
                            index++;//命令取反
                            byte end = 0;
                            if (bytes.Count() >= index + 1)
                            {
                                end = bytes[index++];
                            }
                            byte fan = 0;
                            if (bytes.Count() >= index + 1)
                            {
                                fan = bytes[index++];
                            }
                            byte record = 0;
                            if (bytes.Count() >= index + 1)
                            {
                                record = bytes[index++];
                            }
                            byte status = 0;
                            if (bytes.Count() >= index + 1)
                            {
                                status = bytes[index++];
                            }


                            // Max and Min need at least one cell voltage. An empty list throws,
                            // which the catch below treats as the end of reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The status texts are assembled as follows: bms, end and fan give the
                            // fault text; adr, andd and cmd give the protection text; can and chk
                            // give the warning text; record and status give the reason text.
                            data.ErrMsg = GetFaultStr(bms, end, fan);
                            data.ProtectMsg = GetProtectStr(adr, andd, cmd);
                            data.WarnningMsg = GetAlarmStr(can, chk);
                            data.RecordReason = GetStatusStr(record, status);

                            // The grid columns depend on the cell and temperature counts of the
                            // record. A column-building message carrying both counts is therefore
                            // sent while isGenedSaveRecordsCloumn is false; this branch does not
                            // set that flag itself.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {

                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is changed on the UI dispatcher, and the ScrollLast1
                            // message is sent in the same action so that it follows the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                BmsInstance.BoardData.Add(data);

                                Messenger.Default.Send<Object>(new object(), "ScrollLast1");
                            }));

                        }
                        catch (Exception)
                        {
                            // Any exception while decoding, such as a payload that ends before a
                            // required field, stops record reading instead of propagating.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, but unlike the empty case it
                        // does not restore the status.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion
                #region 上位机读取BMS时间

                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        string st = string.Empty;
                        // The BMS clock takes six bytes. The year is an offset from 2000, and the
                        // other five fields are padded to two digits with D2, so a minute byte of
                        // 5 prints as 05. A payload under six bytes throws.
                        st += bytes[0] + 2000;
                        st += "-";
                        st += bytes[1].ToString("D2");
                        st += "-";
                        st += bytes[2].ToString("D2");
                        st += " ";
                        st += bytes[3].ToString("D2");
                        st += ":";
                        st += bytes[4].ToString("D2");
                        st += ":";
                        st += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = st;
                      
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));

                    }
                    break;

                #endregion   

                #region 写参数
                // Parameter transfer runs in 15 steps, each with a write reply and a read reply on
                // separate commands. The steps follow this mapping rather than command order:
                // D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9,
                // DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13, E0/E1 14. E6/E7 finish the sequence by
                // clearing ReadStatu.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num hides the executing indicator and pulses ShowErr for two
                        // seconds. The progress text below is still advanced, so it moves on even
                        // after a failed step.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read replies report progress the same way as writes, then decode the payload
                // whether or not num was 0.
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // D1, D3, D5 and D7 share this layout: an enable byte (non-zero means on),
                        // three big-endian 16-bit thresholds in millivolts for warning, protection
                        // and recovery, then one delay byte in units of 100. For example, 0x0E
                        // 0x10 is 3600 and is shown as 3.600, and a delay byte of 20 gives 2000.
                        // The payload must hold nine bytes.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((tmp0 / 1000.0), 3)).ToString("F3"));
                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((tmp1 / 1000.0), 3)).ToString("F3"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((tmp2 / 1000.0), 3)).ToString("F3"));

                        // The delay is multiplied by 100 and passed as a plain integer string,
                        // whereas the thresholds are formatted to three decimals.
                        byte tmp3 = bytes[n++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue("" + (tmp3 * 100));
                    }
                    break;
                // D2 is the write acknowledgement for step 2; it only updates status and progress.
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // D3 uses the same nine-byte layout as D1 and is stored in FormCfg1[1].
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[n++] != 0;

                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((tmp0 / 1000.0), 3)).ToString("F3"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((tmp1 / 1000.0), 3)).ToString("F3"));


                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((tmp2 / 1000.0), 3)).ToString("F3"));


                        byte tmp3 = bytes[n++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue("" + (tmp3 * 100));
                    }
                    break;
                // D4 reports step 4 while D6 below reports step 3; the step numbers, not the
                // command values, set the displayed order.
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // D5 uses the same nine-byte layout and is stored in FormCfg1[2].
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((tmp0 / 1000.0), 3)).ToString("F3"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((tmp1 / 1000.0), 3)).ToString("F3"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((tmp2 / 1000.0), 3)).ToString("F3"));

                        byte tmp3 = bytes[n++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue("" + (tmp3 * 100));
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // D7 reads the same nine-byte layout into FormCfg1[3], under step 3.
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[n++] != 0;

                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((tmp0 / 1000.0), 3)).ToString("F3"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((tmp1 / 1000.0), 3)).ToString("F3"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((tmp2 / 1000.0), 3)).ToString("F3"));

                        byte tmp3 = bytes[n++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue("" + (tmp3 * 100));
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // D9 fills BmsCfgs[0] with an enable byte, two big-endian 16-bit values passed to
                // SetValue unscaled, then a delay byte multiplied by 100, seven bytes in all.
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(tmp0);

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(tmp1);

                        byte tmp2 = bytes[n++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(tmp2 * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";

                    }
                    break;
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[n++] != 0;
                        // DB reads its two values as signed 16-bit numbers and stores their
                        // magnitude, so 0xFF 0x9C (-100) and 0x00 0x64 both become 100. 0x80 0x00
                        // is -32768, for which Math.Abs throws OverflowException.
                        Int16 tmp0 = (Int16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(tmp0));
                        Int16 tmp1 = (Int16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(tmp1));

                        byte tmp2 = bytes[n++];
                        // The third field is again a delay byte in units of 100.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(tmp2 * 100);
                    }
                    break;

                // E2 acknowledges the write of step 7; its read reply is E3.
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";

                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // E3 has no enable byte. It holds a signed 16-bit value, stored as its
                        // magnitude in BmsCfgs[2].Configs[3], then one byte multiplied by 25 into
                        // Configs[4], so 4 becomes 100.
                        Int16 tmp0 = (Int16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(tmp0));

                        byte tmp2 = bytes[n++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(tmp2 * 25);
                    }
                    break;

                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";

                    }
                    break;
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // DD layout: one enable byte, then six 16-bit values. The first three go
                        // to FormCfg2[0]; the last three go to FormCfg2[2], which has no enable
                        // byte of its own and copies FormCfg2[0]'s. Thirteen bytes in all.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        // Temperature thresholds are 16-bit tenths of a kelvin. Each is divided by
                        // 10, rounded to two decimals, reduced by 273 and printed with F2, so 3331
                        // gives 333.1 - 273 = 60.10.
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(tmp0 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 tmp3 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp4 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(tmp4 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp5 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(tmp5 / 10.0, 2)) - 273).ToString("F2"));


                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";

                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // DF follows the DD layout. FormCfg2[1] gets the enable byte and the first
                        // three values, and FormCfg2[3] shares that enable and takes the next
                        // three.
                        BmsInstance.FormCfg2[1].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(tmp0 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));


                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 tmp3 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp4 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(tmp4 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp5 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(tmp5 / 10.0, 2)) - 273).ToString("F2"));

                    }
                    break;
                // AE acknowledges the write of step 8; AF below decodes the matching read.
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // AF carries no enable byte. It holds a 16-bit value divided by 1000 into
                        // BmsCfgs[1].Configs[0], a raw 16-bit value into Configs[1], and a raw
                        // byte into Configs[2], five bytes in all.
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)tmp0 / 1000);

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tmp1);

                        byte tmp2 = bytes[n++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tmp2);

                    }
                    break;

                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // E5 reads a single byte, multiplied by 25 like the E3 byte, into
                        // BmsCfgs[2].Configs[5], so 8 becomes 200.
                        byte tmp0 = bytes[n];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(tmp0 * 25);
                    }
                    break;
                // B5 acknowledges the write of step 12; its read reply is B6.
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // B6 and A0 together fill BmsCfgs[3]. B6 supplies Configs[0] (divided by
                        // 1000) and Configs[1] (raw); A0 supplies Configs[2] and Configs[3] with
                        // the same scaling. For example, 0x0C 0x80 is 3200 and is stored as 3.2.
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)tmp0 / 1000);

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tmp1);
                    }
                    break;
                // A8 acknowledges the write of step 13, whose read reply is A0 rather than a
                // neighbouring command value.
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // A0 fills the second half of BmsCfgs[3] from four bytes shaped like B6.
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)tmp0 / 1000);

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tmp1);
                    }
                    break;

                // E0 acknowledges the write of step 14; its read reply is E1.
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";

                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = LorlaTec.Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";

                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // E1 has the single-group layout: an enable byte, then three temperature
                        // thresholds for FormCfg2[4], seven bytes in all.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(tmp0 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));

                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // E6 ends the write sequence. The executing flag is cleared on this thread
                        // rather than inside the error task, and ReadStatu below is emptied
                        // instead of showing a step.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // E7 closes the read sequence the same way, so its error task below only
                        // toggles ShowErr.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // E7 uses the DD layout with the targets reversed. The enable byte and the
                        // first three values go to FormCfg2[6], and the next three go to
                        // FormCfg2[5], which copies that enable.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[n++] != 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(tmp0 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(tmp1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(tmp2 / 10.0, 2)) - 273).ToString("F2"));


                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 tmp3 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(tmp3 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp4 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(tmp4 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 tmp5 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(tmp5 / 10.0, 2)) - 273).ToString("F2"));

                    }
                    break;

                //系统参数
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        // A6 holds three big-endian 16-bit values for SystemCfgs[5], each
                        // multiplied by 10, so 500 becomes 5000. Here SetValue is assigned as a
                        // property, unlike the SetValue method calls on BmsCfgs.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = tmp0 * 10;
                        UInt16 tmp1 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = tmp1 * 10;
                        UInt16 tmp2 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = tmp2 * 10;
                        // A6, like ED below, pulses ShowSuccess without consulting num.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                        // ED stores one raw big-endian 16-bit value in SystemCfgs[3].Configs[0].
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = tmp0;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // Protocol settings are accepted only as exactly three bytes: CAN, RS485
                        // and mode, in that order. Any other length sets all three to -1.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[n++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[n++];
                            BmsInstance.ProtocolSetting.Mode = bytes[n++];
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
                #region 读参数
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        // The protocol catalogue is two count-prefixed lists of serial bytes, CAN
                        // first; for example, 02 01 05 01 03 gives CAN serials 1 and 5 and RS485
                        // serial 3. Both lists are appended to without being cleared, so a
                        // repeated reply adds its serials again.
                        byte canNumber = bytes[n++];
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int i = 0; i < canNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[n++]));
                        }

                        // The RS485 count byte sits right after the CAN serials, so its position
                        // depends on the CAN count.
                        byte num485 = bytes[n++];
                        BmsInstance.RS485ProtocolNumber = num485;
                        for (int i = 0; i < num485; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[n++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;
                        byte num485 = bytes[n++];
                        // PACKCOMMAND belongs to the request this reply answers. Element 0 selects
                        // the name decoding (0 means ASCII), element 1 selects the target list (1
                        // means RS485, anything else CAN), and element 2 is the number of names
                        // expected. A reply whose own count differs is ignored after
                        // RestoreStatus.
                        bool isRS485 = _rpack.PACKCOMMAND[0] == 0;
                        if (num485 == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> datas = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < num485; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name;
                                // the serial is looked up in the chosen list once the name is
                                // read.
                                byte protocolNumber = bytes[n++];

                                string protocolStr = "";
                                if (isRS485)
                                {
                                    // ASCII names are read one byte at a time until a NUL or the
                                    // end of the payload. The NUL is consumed, so n lands on the
                                    // next serial.
                                    while (n < bytes.Length)
                                    {
                                        var tmp = Encoding.ASCII.GetString(bytes, n++, 1);
                                        if (tmp == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            protocolStr += tmp;
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-ASCII names are collected as raw bytes up to a NUL, so
                                    // the encoding can be chosen once the whole name is known.
                                    List<byte> tmpBytes = new List<byte>();
                                    while (n < bytes.Length)
                                    {
                                        var tmp = bytes[n++];
                                        if (tmp == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            tmpBytes.Add(tmp);
                                        }
                                    }
                                    // The encoding is picked from the first byte. If its hex text
                                    // starts with E, the byte is 0xE0 to 0xEF and the name is
                                    // decoded as UTF-8; anything else is decoded as GB2312. An
                                    // empty name gives an empty hex string and decodes to an empty
                                    // string.
                                    var hexStr = BitConverter.ToString(tmpBytes.ToArray()).Replace("-", "");
                                    if (hexStr.StartsWith("E"))
                                    {
                                        protocolStr = Encoding.UTF8.GetString(tmpBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolStr = Encoding.GetEncoding("GB2312").GetString(tmpBytes.ToArray());
                                    }
                                }

                                // A serial with no list entry is skipped by the null check below.
                                var data = datas.FirstOrDefault(item => item.ProtocolSerial == protocolNumber);
                                if (data != null)
                                {
                                    data.ProtocolName = protocolStr;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int n = 0;

                        // The current selection arrives as exactly two bytes, a CAN serial and an
                        // RS485 serial, and each is turned into its position in the matching list.
                        // With CAN serials [1, 5, 9] and a serial of 5, CanProtocol becomes 1. A
                        // serial not found in the list leaves the previous value.
                        if (bytes?.Length == 2)
                        {
                            var canIndex = bytes[n++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canIndex)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Index = bytes[n++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Index)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }

                            // Mode is set to -2 on both paths here, while the 0xEB branch uses -1
                            // for a wrongly sized reply.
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
                #region 模块信息
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        //关闭超时
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Module-information replies are acknowledged through TaskManager: the
                        // communication entry for the selected pack is zeroed and Analysed is set.
                        // These branches do not call GlobalMaster.RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero num only pulses ShowErr; the payload is not read.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int n = 0;
                            // The first byte is a support flag: 1 means data follows. The else-if
                            // tests the same byte to choose unsupported versus
                            // error.
                            if (bytes[n++] == 1)
                            {
                                // Network status values 0 to 4 map to localized texts; any other
                                // value is shown as the literal Unknown.
                                byte netStatus = bytes[n++];
                                switch (netStatus)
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

                                // The MAC occupies six bytes and is shown as 12 uppercase hex
                                // digits without separators. Array.Copy does not move n, so n is
                                // advanced by 6 afterwards.
                                byte[] macBytes = new byte[6];
                                Array.Copy(_rpack.Bytes, n, macBytes, 0, 6);
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = BitConverter.ToString(macBytes).Replace("-", "");
                                n += 6;

                                // The remaining fields are length-prefixed ASCII strings (one
                                // length byte, then that many bytes), apart from one plain byte
                                // shown as a decimal number. A length byte of 4 reads the next
                                // four bytes and moves n past them.
                                byte len2 = bytes[n++];
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, n, len2).Replace("\0", "").Replace(" ", "");
                                n += len2;

                                byte len3 = bytes[n++];
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, n, len3).Replace("\0", "").Replace(" ", "");
                                n += len3;

                                byte value4 = bytes[n++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = value4.ToString();

                                byte len5 = bytes[n++];
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, n, len5).Replace("\0", "").Replace(" ", "");
                                n += len5;

                                // The last string needs no index advance because nothing follows
                                // it.
                                byte len6 = bytes[n++];
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = Encoding.ASCII.GetString(_rpack.Bytes, n, len6).Replace("\0", "").Replace(" ", "");

                                // The success pulse is raised only after every field has been
                                // decoded; a short payload throws before reaching it.
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                            else if (bytes[0] == 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                }));
                            }
                            else
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                        }
                    }
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        //关闭超时
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int n = 0;
                            // 0x66 has the same leading flag byte as 0x64, followed by one
                            // length-prefixed ASCII string for SystemCfgs[9].
                            if (bytes[n++] == 1)
                            {
                                byte len = bytes[n++];
                                string text = Encoding.ASCII.GetString(_rpack.Bytes, n, len).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = text;
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                            else if (bytes[0] == 0)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                }));
                            }
                            else
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                        }
                    }
                    break;
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        //关闭超时
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            // In 0x67 the outcome sits at byte 5: 0 means handled, 1 means
                            // unsupported, and anything else is an error. Bytes 3 and 4 form a
                            // big-endian sub-command, so 0x0F followed by 0x04 gives 0x0F04.
                            if (bytes[5] == 0)
                            {
                                switch ((bytes[3] << 8) + bytes[4])
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));
                                        break;
                                    case 0x0F04:
                                        // A signal byte of 0 is treated as an error. A positive
                                        // value is shown with the dbm*(-1) suffix, so 65 reads as
                                        // 65 dbm*(-1).
                                        if (bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(new Action(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            }));
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(new Action(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            }));
                                        }
                                        break;
                                    // 0x0F05 follows the same rule as 0x0F04, but it writes page
                                    // 11 and uses the SSID resource text in its error message.
                                    case 0x0F05:
                                        if (bytes[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(new Action(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            }));
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(new Action(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            }));
                                        }
                                        break;
                                    // Any other sub-command with result 0 is reported as an error.
                                    default:
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                        break;
                                }
                            }
                            else if (bytes[5] == 1)
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                }));
                            }
                            else
                            {
                                Task.Factory.StartNew(new Action(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                }));
                            }
                        }
                    }
                    break;
                #endregion
                #region 透传
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            //关闭超时
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            //是透传样式，超时后无其他指令可发。
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            // TimeOutTimes for the selected pack is zeroed alongside the
                            // communication counter.
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            // Pass-through frames carry a big-endian sub-command in bytes 2 and 3,
                            // a result code in byte 4 (0 means success), a big-endian content
                            // length in bytes 5 and 6, and content from byte 7 onward.
                            var packSN = _rpack.Bytes[4];
                            string info = "";

                            var contentLen = (_rpack.Bytes[5] << 8) | _rpack.Bytes[6];
                            var cmd = (_rpack.Bytes[2] << 8) | _rpack.Bytes[3];
                            switch (cmd)
                            {
                                //DM
                                case 0x0500://获取当前设备数据
                                    // Each status byte from 7 to 18, except byte 13, is compared
                                    // with 0x01 and turned into a localized text; byte 8 is the
                                    // only one shown as a number.
                                    BmsInstance.DMParameter.GpsSignal = _rpack.Bytes[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = _rpack.Bytes[8].ToString();
                                    BmsInstance.DMParameter.SimCard = _rpack.Bytes[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = _rpack.Bytes[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = _rpack.Bytes[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = _rpack.Bytes[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = _rpack.Bytes[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = _rpack.Bytes[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = _rpack.Bytes[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = _rpack.Bytes[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = _rpack.Bytes[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // The IP and port are fixed-width ASCII fields, 40 bytes at
                                    // offset 7 and 6 bytes at offset 47, joined with a colon.
                                    // Padding NULs are kept here, unlike the Replace calls used in
                                    // other branches.
                                    string ip1 = Encoding.ASCII.GetString(_rpack.Bytes, 7, 40) ?? "";
                                    string port1 = Encoding.ASCII.GetString(_rpack.Bytes, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = ip1 + ":" + port1;
                                    break;
                                case 0x0503://当前板子存储的星数
                                    // This is a two-byte big-endian count, so 0x01 0x2C reads as
                                    // 300.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (_rpack.Bytes[7] << 8) | _rpack.Bytes[8];
                                    break;
                                case 0x0505://板子存储的总里程
                                    BmsInstance.DMParameter.ReadMileage = (_rpack.Bytes[7] << 8) | _rpack.Bytes[8];
                                    break;
                                case 0x0506:
                                    // Variable-length text uses the length from bytes 5 and 6, so
                                    // the payload must reach 7 + contentLen bytes.
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    break;
                                case 0x050B:
                                    BmsInstance.DMParameter.ReadLoggingTime = _rpack.Bytes[7];
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    break;
                                case 0x050F:
                                    string ip2 = Encoding.ASCII.GetString(_rpack.Bytes, 7, 40) ?? "";
                                    string port2 = Encoding.ASCII.GetString(_rpack.Bytes, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = ip2 + ":" + port2;
                                    break;
                                case 0x0511:
                                    // These are two 32-bit big-endian values, at bytes 7 to 10 and
                                    // 11 to 14; 00 00 0E 10 gives 3600. A first byte of 0x80 or
                                    // more makes the int sum negative.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (_rpack.Bytes[7] << 24) + (_rpack.Bytes[8] << 16) + (_rpack.Bytes[9] << 8) + _rpack.Bytes[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (_rpack.Bytes[11] << 24) + (_rpack.Bytes[12] << 16) + (_rpack.Bytes[13] << 8) + _rpack.Bytes[14];
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    break;
                                case 0x0580://蓝牙
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    break;

                                case 0x0581://蓝牙OTA固件升级
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(_rpack.Bytes, 7, contentLen) ?? "";
                                    
                                    // For the firmware-upgrade reply, the result code is also
                                    // turned into detail text for the notice, and codes above 5
                                    // leave info empty. For every other sub-command info stays
                                    // empty, so a failure notice carries no detail.
                                    switch (packSN)
                                    {
                                        case 0x00:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 0x01:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 0x02:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 0x03:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 0x04:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 0x05:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;


                            }

                            #region 执行结果
                            // Every pass-through reply that reaches this point ends in a notice,
                            // marked as success when the result code is 0, including plain
                            // parameter reads.
                            if (packSN == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"),
                                        ResourceManager.Current.GetStringResourceByKey("Execute"),
                                        3, MessageBoxIcon.Success);
                                }));
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info,//失败
                                        ResourceManager.Current.GetStringResourceByKey("Execute"),
                                        3, MessageBoxIcon.Error);
                                }));
                            }
                            #endregion
                            // The executing flag is cleared on this thread once the notice has
                            // been queued.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // Exceptions from this branch, such as a payload shorter than the fixed
                        // offsets, pass on to the caller of AnalyseData unchanged.
                        throw;
                    }



                    break;
                #endregion
                #region MCU
                case 0x80:
                    //关闭超时
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero num pulses ShowErr and leaves the MCU fields unchanged.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            byte[] bytes = _rpack.Bytes;
                            int n = 0;
                            // In the MCU reply, byte 0 selects the clock type text (0 external,
                            // otherwise internal) and byte 1 the status text (0 normal, otherwise
                            // abnormal). Bytes 2 and 3 hold a big-endian running time shown as a
                            // decimal number, so 0x01 0x00 shows 256.
                            BmsInstance.MCUFreqClockType = bytes[n++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = bytes[n++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 tmp0 = (UInt16)((bytes[n++] << 8) + bytes[n++]);
                            BmsInstance.InternalMCUOperatingTime = tmp0.ToString();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
                #endregion




                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;
                            // Success is recognised only when num is 0 and the payload has more
                            // than 25 bytes whose first 25 equal the fixed sequence c. On a match
                            // or a mismatch, the branch returns right after the pulse. Other
                            // replies with num 0, and any with a non-zero num, only restore the
                            // status.
                            if ((bytes?.Length > 25) && (bytes?[0] == 0xE5))
                            {
                                var c = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(c))
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));

                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                                return;
                               
                            }
                        }
                    }
                    break;
                case 0x0EF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] bytes = _rpack.Bytes;

                            // The first four payload bytes are converted by
                            // GlobalMaster.ByteArray2Double and multiplied by 10, then stored in
                            // the capacity row that GenSystemSettingPack adds. Nothing is stored
                            // when num is non-zero.
                            GlobalMaster.GetSystemConfig("SysConfig_ElectricityMO_RealFullyCapacity").SetValue = (GlobalMaster.ByteArray2Double(bytes.Take(4).ToArray())) * 10;
                        }
                        // MessageWindowInfo is given the outcome in both cases: true only when num
                        // is 0.
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0 ? true : false);
                    }
                    break;
                default:
                    // Any command without its own case is treated as a plain acknowledgement. num
                    // 0 pulses ShowSuccess for one second, any other value pulses ShowErr for two,
                    // and a null payload is ignored entirely.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
