/*
 * Decodes each reply frame that a battery management board sends over the serial link, and copies
 * its contents into the shared BmsInstance model, the TaskManager counters and short-lived UI
 * flags. One switch on the command byte picks the payload layout. Most cases need a non-null
 * payload, call GlobalMaster.RestoreStatus, read big-endian fields with a running index and scale
 * them into display units. The 0x42 reply builds the per-cell and per-sensor lists that a later
 * 0x44 reply fills with alarm and balance flags when the counts match, and 0x60 fills the protocol
 * lists that 0x61 names and 0x62 looks up by serial. Configuration reads and writes form a
 * numbered sequence shown in ReadStatu as n/15, which 0xE6 and 0xE7 end. Collections bound to the
 * view change through the UI dispatcher, while ShowSuccess, ShowErr and ShowUnSup are raised and
 * lowered on thread-pool tasks that sleep one or two seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V11 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Handles one decoded reply. _rpack.cmd selects the case, _rpack.num is the board's result
        /// code, _rpack.Bytes is the payload, and InfoLen, adr and PACKCOMMAND feed particular
        /// cases. Scalar properties of BmsInstance are written on the calling thread, and
        /// view-bound collections are changed inside DispatcherHelper.CheckBeginInvokeOnUI. A
        /// rejected 0x42 frame and the empty 0xA1 end marker return early. Every other path ends at
        /// a break, so the caller gets no result and learns of failures only through errIndex, the
        /// log and the UI flags.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Commands not listed below fall to the default case, which treats the reply as a
            // plain acknowledgement keyed only on num.
            switch (_rpack.cmd)
            {
                //测试通讯
                case 0x63:
                    // A handshake whose num is 9 still counts as a working link. It resets the
                    // per-pack communication and TimeOutTimes counters and sets Analysed, and the
                    // user gets a three-second warning keyed YouNeedToDial0 instead of the success
                    // flash. Any other num takes the normal path in the else branch.
                    if (_rpack.num == 9)
                    {
                        // communication and TimeOutTimes are indexed by
                        // SerialConnectViewModel.SelectPack, while MonitoringData elsewhere in
                        // this method is indexed by BmsInstance.SelectPack - 1. These are two
                        // different properties, so changing one selection does not move the other
                        // index.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Notice.Show creates UI, so it is queued on the dispatcher. The counter
                        // resets above have already run on the receiving thread by then.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                        //通讯成功,但目前为0号模式
                    }
                    else
                    {
                        // Normal handshake: RestoreStatus runs, then ShowSuccess is raised on a
                        // thread-pool task for one second and lowered again. The Sleep blocks only
                        // that task, not the thread that delivers replies.
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //获取A4请求,返回电气参数
                case 0x00:

                    // A payload shorter than 20 bytes is ignored and leaves OldProtocol and the
                    // status untouched. A longer one is decoded as ASCII in full, not only its
                    // first 20 bytes. Every NUL and every space is then removed, so gaps between
                    // words disappear as well as padding.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)
                            .Replace("\0", "").Replace(" ", "");
                    }
                    break;
                //获取B0请求,返回模块数
                case 0x90:
                    // A null payload leaves the module count unchanged and skips RestoreStatus.
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used as the module count. InitPACKS runs
                        // before RestoreStatus.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                //获取42请求，返回分析报警
                case 0x42:

                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload using the frame's address and InfoLen.
                        // Only packs[0] is used below, and every value goes into MonitoringData at
                        // BmsInstance.SelectPack - 1, so SelectPack is 1-based and must fall
                        // inside MonitoringData.
                        var analog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null parse result or a missing first pack goes to the else branch,
                        // which counts the frame as an error instead of applying it.
                        if (analog != null && analog.packs[0] != null)
                        {
                            double allCellVoltage = 0;
                            // CurrentAdr is updated before the plausibility check, so it takes the
                            // frame's address even when the frame is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            //单体电压总和与总电压检验(80-120%)
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                allCellVoltage += item;
                            }
                            // Rejects the frame when the cell sum lies outside 80% to 120% of the
                            // reported pack total. Both sides are raw, unscaled values. Example:
                            // PackAllVoltage 52000 accepts sums from 41600 to 62400, so 16 cells
                            // of 3300 (52800) pass, while a sum of 30000 is dropped. A frame with
                            // no cells and a zero total passes, because neither comparison is
                            // true.
                            if (allCellVoltage < analog.packs[0].PackAllVoltage * 0.8 ||
                                allCellVoltage > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging depends on SysConfig.Log; the error count below rises
                                // either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // The early return skips RestoreStatus and the
                                // CurrentMonitoringData update at the end of the case, so a
                                // rejected frame leaves the previous snapshot on screen.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            //开始赋值相关数据
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                analog.packs[0].PackAllVoltage / 1000.0;
                            // Raw values are scaled as they are stored: the total above is divided
                            // by 1000 and the current by 100. A raw total of 52000 becomes 52.0
                            // and a raw current of -1250 becomes -12.5. The sign of SelectCurrent
                            // is what the 0x44 case later reads as charging (positive) or
                            // discharging (negative).
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                analog.packs[0].PackCurrent / 100.0;
                            // SOH, SOC and Cycles are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                                analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                                analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                                analog.packs[0].Cycles;

                            // Pack capacities are copied as reported. The 0xA1 record path, by
                            // contrast, multiplies its capacities by 10.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                               analog.packs[0].PackRemainingCapacity;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                analog.packs[0].PackFullyCapacity;

                            // The independent voltage and current use the same divisors as the
                            // pack total and current, 1000 and 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage =
                                analog.packs[0].IndependentVoltage / 1000.0;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent =
                                analog.packs[0].IndependentCurrent / 100.0;


                            // System-wide capacity totals are stored unscaled in the selected
                            // pack's slot, next to that pack's own capacities.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity =
                                analog.packs[0].AllFullyCapacity;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity =
                                analog.packs[0].AllRemainingCapacity;

                            // Cell data is rebuilt only when the frame reports at least one cell.
                            // With BatteryNum 0, the existing cell list, maximum, minimum, indices
                            // and difference keep their earlier values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is bound to the view, so it is rebuilt on the UI
                                // thread. The lambda captures analog and reads it whenever the
                                // dispatcher runs it, which can be after the maximum and minimum
                                // below are already stored.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // written by the 0x44 case, are saved first so they survive
                                    // the Clear and rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Plain local lists that hold the flags by position while
                                        // the bound collection is emptied.
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var isBalanced = new ObservableCollection<Boolean>();
                                        foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(battery.Alarm);
                                            isBalanced.Add(battery.IsBalanced);
                                        }
                                        // Clearing before adding means the view sees an empty list
                                        // briefly within this dispatcher call. Positions are then
                                        // numbered again from 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the new BatteryNum
                                            // is no larger than the number saved. If the pack now
                                            // reports more cells than before, every cell restarts
                                            // as Normal and not balanced. Example: 16 saved flags
                                            // and a 16-cell frame keep all 16, while a 20-cell
                                            // frame resets all 20 rather than only the four new
                                            // ones.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Add(new SingleBatteryVoltage(i + 1,
                                                    analog.packs[0].SingleBatteryVoltages[i],
                                                    analog.packs[0].BatteryNum <= alarms.Count ? alarms[i]:PACKData.AlarmEnum.Normal,
                                                    analog.packs[0].BatteryNum <= isBalanced.Count? isBalanced[i]:false,false));
                                        }
                                    }
                                    else
                                    {
                                        // First population: cells are numbered from 1 and built
                                        // with the two-argument constructor, so alarm and balance
                                        // state stay unset here until a 0x44 reply with a matching
                                        // count fills them.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(new SingleBatteryVoltage(i + 1,
                                                    analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                //计算最大最小压                    
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                = analog.packs[0].SingleBatteryVoltages.Max();
                                // Maximum and minimum are taken from the parsed frame array, not
                                // from the UI collection, so they are correct as soon as this line
                                // runs, even while the collection rebuild is still queued.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage
                                    = analog.packs[0].SingleBatteryVoltages.Min();
                                //计算最大最小压索引
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex
                                    = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                // Both indices are 1-based positions found with Array.IndexOf,
                                // which returns the first match. With cell voltages 3300, 3350,
                                // 3350, 3280 the maximum index is 2, not 3, and the minimum index
                                // is 4. The voltage difference below is the stored maximum minus
                                // the stored minimum.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex
                                    = Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                //计算压差
                                
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference
                                = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage
                                - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }

                            //温度
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // The temperature list is rebuilt on the UI thread in the same way
                                // as the cell list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Saved temperature alarms are reused index by index: each
                                    // position keeps its old alarm if that position existed
                                    // before, and new positions start as Normal. This differs from
                                    // the all-or-nothing rule for cells. Growing from 4 to 6
                                    // sensors keeps the first four alarms.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var battery in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(battery.Alarm);
                                        }
                                        // The list is cleared only after the alarms are saved;
                                        // reversing the two steps would lose them.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are named specially. For
                                            // TemperatureNum 6, indices 0 to 3 become numbered
                                            // sensors 1 to 4, index 4 gets the MOS header and
                                            // index 5 the ENV header. With a single sensor, index
                                            // 0 equals TemperatureNum - 1, so it is labelled ENV.
                                            // Each reading converts as (raw - 2730) * 0.1, rounded
                                            // to one decimal, so raw 2980 shows 25.0 and raw 2630
                                            // shows -10.0.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),(i < alarms.Count()? alarms[i]:PACKData.AlarmEnum.Normal)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                //MOS
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),(i < alarms.Count()? alarms[i]:PACKData.AlarmEnum.Normal)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                //ENV
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),(i < alarms.Count()? alarms[i]:PACKData.AlarmEnum.Normal)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First population uses the same labels and conversion,
                                        // without alarm values.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                //MOS
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "MOSTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                //ENV
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey(
                                                            "ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });

                            }

                        }
                        else
                        {
                            // A null parse result or a missing packs[0] is logged when enabled,
                            // counted in errIndex and ends the case, the same way as a failed
                            // voltage check.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }


                        // Only a frame that passed both checks gets here. The selected pack's
                        // entry is published as CurrentMonitoringData before RestoreStatus runs.
                        // When BatteryNum or TemperatureNum was zero, that entry still holds the
                        // lists from an earlier frame.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }

                    break;
                case 0x44:
                    //获取44请求，合并原系统，放在此处
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The whole 0x44 decode sits inside try, so a parse or indexing
                            // exception is logged (when enabled) and counted in errIndex instead
                            // of leaving AnalyseData.
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // An alarms object whose first pack is missing is counted as a failed
                            // parse in the else branch.
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                // The pack-level voltage alarm is stored directly, without any
                                // count check.
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                //解析均衡字节
                                var balanced = BalancedStatus2Array(new[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                //单体告警均衡情况
                                if (alarms.packs[0].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==
                                    alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Cell alarms and balance flags are applied only when the
                                    // number of cell alarms equals the number of cells the last
                                    // 0x42 reply built. Before any 0x42 reply, or after the cell
                                    // count changes, this step is skipped and the flags keep their
                                    // old values. balanced is indexed with the same i, so it must
                                    // hold at least as many entries as there are cells.
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        // The elements are updated in place rather than replaced,
                                        // so the 0x42 rebuild can read these values back when it
                                        // rebuilds the list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm =
                                            alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced =
                                            balanced[i];
                                    }
                                }

                                //温度告警
                                if (alarms.packs[0].TemperatureAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
                                    alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    // Temperature alarms follow the same count rule and map by
                                    // position, including the MOS and ENV entries at the end of
                                    // the list.
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        // As with cells, only the Alarm property changes; names
                                        // and readings from the 0x42 reply stay as they are.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
                                            alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                //模组状态
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // ProtectStates2 bit 0x80 gives FullyCharge, ProtectStates3 bit
                                // 0x01 gives BTStatus and bit 0x02 gives WIFIStatus. Example:
                                // ProtectStates3 of 0x03 sets both, and 0x02 sets only WIFIStatus.
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 1;
                                // The lines after this decode InstructionsStates bits 0x02 (charge
                                // MOS), 0x04 (discharge MOS), 0x80 (heater), 0x20 (ACin) and 0x01
                                // (Limit), and ControlStates bits 0x40 (system lock) and 0x01
                                // (beep). ControlStates bits 0x20 and 0x10 are inverted, so a set
                                // bit turns the LED alarm or the limit off. The charge and
                                // discharge flags come from the sign of SelectCurrent stored by
                                // the last 0x42 reply, and a zero current sets neither.
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 2;
                                //充电,MOS
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                //放电,MOS
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                //加热状态
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                //交流
                                BmsInstance.PackStates.ACin = ((alarms.packs[0].InstructionsStates & 0x20) == 0x20);
                                //限流
                                BmsInstance.PackStates.Limit = ((alarms.packs[0].InstructionsStates & 0x01) == 0x01);
                                //府锁
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                //充电
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                //放电
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                //检测开关
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                //报警外部开关
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                //蜂鸣器开关
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                                //赋值报警、保护、告警字符串
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = 
                                    GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                // Each of the three texts is stored in the selected pack's slot.
                                // MalfunctionState is built from the two ErrStates bytes and
                                // WarnningState from the two alarm bytes. ProtectionState combines
                                // four bytes, including InstructionsStates, which was already
                                // decoded into separate flags above.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] =
                                    GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                    GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                //赋值当前报警、保护、告警信息
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                // The Current* properties copy the slot just written, so they show
                                // the selected pack; other packs keep their last texts in their
                                // own slots.
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                //LED灯状态
                                if (DefaultStatus)
                                {
                                    // DefaultStatus makes this a one-time read. The first 0x44
                                    // reply handled after DefaultStatus becomes true copies the
                                    // inverse of ControlStates bit 0x08 into system config
                                    // 0x99_0809 and then clears the flag, so later 0x44 replies
                                    // leave that config value alone.
                                    GlobalMaster.GetSystemConfig("0x99_0809")
                                        .BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus runs only after a fully applied 0x44 reply; both
                                // failure paths skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A null parse result is handled like an exception: logged when
                                // enabled and counted in errIndex.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception text is appended to the log line, so the log shows
                            // which step of the decode failed.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                   
                    }
                    break;
                case 0xC1:
                    //获取C1请求,返回软件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The software version is the first 20 payload bytes as ASCII, with NULs
                        // and spaces removed, so GetString needs at least 20 bytes here. Any bytes
                        // beyond 20 are ignored.
                        string value = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)
                            .Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = value;

                    }
                    break;
                case 0xC6:
                    //产测软件版本号20 + 产测单片机硬件版本号10
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // the software version. A 30-byte payload gives bytes 0 to 19 for software
                        // and 20 to 29 for hardware. The payload must therefore be at least 10
                        // bytes long.
                        int PACESoftWareLength = _rpack.Bytes.Length - 10;
                        string value = Encoding.ASCII.GetString(_rpack.Bytes, 0, PACESoftWareLength) 
                            .Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = value;

                        // The hardware part is cleaned the same way, so embedded spaces are
                        // removed as well as padding.
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, PACESoftWareLength, 10) 
                            .Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;

                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen counts two units per payload byte, so it is halved. With InfoLen
                        // 80 there are 40 bytes: the first 20 form BMSInfo and the remaining 20
                        // form PACKInfo. When the count is 20 or less, hasInfo stays false and
                        // PACKInfo keeps its previous value, while BMSInfo is still replaced.
                        int mcuInfoLength = _rpack.InfoLen / 2;
                        bool hasInfo = false;
                        int packInfoLength = mcuInfoLength - 20;
                        string sBuilder = string.Empty;
                        string PACKBuilder = string.Empty;
                        for (int index = 0; index < mcuInfoLength; index++)
                        {
                            //硬件信息
                            if (index <= 19)
                            {
                                // Each step takes one character from the ASCII decoding of the
                                // whole payload, so characters line up with byte positions. The
                                // payload must cover mcuInfoLength bytes.
                                var modelIdent = (Encoding.ASCII.GetString(_rpack.Bytes)).Substring(index,1);
                                sBuilder += modelIdent;
                            }
                            else
                            {
                                hasInfo = true;
                                if ((index - 20) < packInfoLength)
                                {
                                    var modelIdent = (Encoding.ASCII.GetString(_rpack.Bytes)).Substring(index, 1);
                                    PACKBuilder += modelIdent;
                                }
                            }
                        }
                        // NULs and spaces are removed only after every character has been
                        // collected, so the 20-byte split above is made on raw positions.
                        sBuilder = sBuilder.Replace("\0", "").Replace(" ", "");
                        if (hasInfo)
                        {
                            PACKBuilder = PACKBuilder.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKBuilder;
                        }

                        // BMSInfo is set on every non-null 0xC2 reply, even when the PACK part is
                        // absent.
                        BmsInstance.BMSInfo = sBuilder;
                    }
                    break;
                //板子读取记录0xA1
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the record stream. Reading stops,
                        // RestoreStatus has already run, and no record is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            //读取结束
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        //解析数据
                        try
                        {
                            var data = _rpack.Bytes;
                            var dataItem = new SinglePackData();
                            // Every record decoded here is stored with PackNo 1.
                            dataItem.PackNo = 1;
                            int i = 0;
                            //记录时间
                            string DataTime = string.Empty;
                            // Record time is six bytes: the year as an offset from 2000, then
                            // month, day, hour, minute and second. They are written without zero
                            // padding, so single-digit fields stay one character, unlike the 0xB1
                            // time, which pads to two digits.
                            DataTime += (data[i++] + 2000).ToString();
                            DataTime += "-";
                            DataTime += data[i++].ToString();
                            DataTime += "-";
                            DataTime += data[i++].ToString();
                            DataTime += " ";
                            DataTime += data[i++].ToString();
                            DataTime += ":";
                            DataTime += data[i++].ToString();
                            DataTime += ":";
                            DataTime += data[i++].ToString();
                            dataItem.DataTime = DataTime;
                            // Index is 1-based and is taken from the number of records already in
                            // BoardData when this line runs.
                            dataItem.Index = BmsInstance.BoardData.Count() + 1;

                            //单体数量
                            var num = data[i++];
                            // A count byte n is followed by n big-endian 16-bit cell voltages
                            // stored unscaled. For example, bytes 0x0C 0xE4 give 3300.
                            for (int j = 0; j < num; j++)
                            {
                                // The two data[i++] reads are evaluated left to right, so the
                                // first byte read is the high byte.
                                double value = (ushort)((data[i++] << 8) + data[i++]);
                                dataItem.SingleBMSVoltages.Add(value);
                            }
                            //温度数量
                            num = data[i++];
                            // Temperatures use a count byte and the same 2730 offset as the 0x42
                            // reply, but divide by 10.0 without rounding: raw 2985 gives 25.5.
                            for (int j = 0; j < num; j++)
                            {
                                var value = ((ushort)((data[i++] << 8) + data[i++]) - 2730) / 10.0;
                                dataItem.Temperatures.Add(value);
                            }
                            //电流
                            dataItem.Current = ((data[i++] << 24) + (data[i++] << 16) + (data[i++] << 8) + data[i++]) / 100.0;
                            //总压
                            dataItem.TotalVoltage = ((ushort)((data[i++] << 8) + data[i++])) / 1000.0;
                            //剩余容量
                            dataItem.RemainingCapacity = ((ushort)((data[i++] << 8) + data[i++])) * 10;
                            //满充容量
                            dataItem.FullCapacity = ((ushort)((data[i++] << 8) + data[i++])) * 10;
                            //SOC
                            var dSOC = Math.Round(dataItem.RemainingCapacity / dataItem.FullCapacity * 100, 0);
                            // SOC is computed, not read: remaining over full capacity times 100,
                            // rounded and then clamped to 0 to 100. Before this, the current came
                            // from four big-endian bytes divided by 100. The top byte is shifted
                            // into an int, so 0xFF 0xFF 0xFB 0x1E gives -1250 and then -12.5. The
                            // total voltage came from two bytes divided by 1000, and both
                            // capacities from two bytes multiplied by 10.
                            if (dSOC > 100)
                            {
                                dSOC = 100;
                            }
                            if (dSOC < 0)
                            {
                                dSOC = 0;
                            }
                            dataItem.SOC = dSOC;
                            //MOS状态
                            var MOSStatus = data[i++];
                            var status1 = data[i++];
                            var status2 = data[i++];
                            var cmdStatus = data[i++];
                            var chk = data[i++];
                            byte Cmd = 0;
                            // Each optional byte is read only when index i exists (Count >= i +
                            // 1), and otherwise stays 0, so shorter records still decode with
                            // zeros for the missing fields.
                            if (data.Count() >= i + 1)
                            {
                                Cmd = data[i++];
                            }
                            // Two bytes after Cmd's position are skipped without being read, even
                            // when Cmd itself was absent, so status4 sits two positions after
                            // Cmd's slot.
                            i++;
                            i++;
                            byte status4 = 0;
                            if (data.Count() >= i + 1)
                            {
                                status4 = data[i++];
                            }
                            byte Fan = 0;
                            if (data.Count() >= i + 1)
                            {
                                Fan = data[i++];
                            }
                            byte stopReason = 0;
                            if (data.Count() >= i + 1)
                            {
                                stopReason = data[i++];
                            }

                            byte recordReason = 0;
                            if (data.Count() >= i + 1)
                            {
                                recordReason = data[i++];
                            }
                            // Maximum, minimum and their difference come from the decoded cell
                            // list. A record with zero cells makes Max throw, and the catch below
                            // turns that into the end of reading.
                            dataItem.SingleMaxVoltage = dataItem.SingleBMSVoltages.Max();
                            dataItem.SingleMinVoltage = dataItem.SingleBMSVoltages.Min();
                            dataItem.SingleVoltageDiff = dataItem.SingleMaxVoltage - dataItem.SingleMinVoltage;
                            // The status bytes go to the same text helpers as the 0x44 case,
                            // grouped differently: GetFaultStr gets status2, status4 and Fan,
                            // GetProtectStr gets MOSStatus, status1 and Cmd, GetAlarmStr gets
                            // cmdStatus and chk, and GetStatusStr gets the two reason bytes.
                            dataItem.ErrMsg = GetFaultStr(status2, status4, Fan);
                            dataItem.ProtectMsg = GetProtectStr(MOSStatus, status1, Cmd);
                            dataItem.WarnningMsg = GetAlarmStr(cmdStatus, chk);
                            dataItem.RecordReason = GetStatusStr(stopReason, recordReason);

                            // The GenBoardColumn message carries this record's cell and
                            // temperature counts. isGenedSaveRecordsCloumn is not set in this
                            // method, so the message goes out for each record until other code
                            // sets that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //发送消息生成单体和温度数
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(dataItem.SingleBMSVoltages.Count(),
                            dataItem.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the view, so the add and the ScrollLast1
                            // message run on the UI thread, in that order, so the scroll request
                            // comes after the new row exists.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(dataItem);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception ex)
                        {
                            // Any exception while decoding, for example a record shorter than its
                            // mandatory fields, stops board-record reading and drops the record
                            // without a log entry.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also stops reading, and RestoreStatus is not called.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                //获取上位机时间
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var time = _rpack.Bytes;
                        string datetime = string.Empty;
                        // Board time is six bytes: the year as an offset from 2000, then month,
                        // day, hour, minute and second, each padded to two digits with D2. This
                        // gives a string shaped as year-MM-dd HH:mm:ss, and the payload must hold
                        // at least six bytes.
                        datetime += (time[0] + 2000).ToString();
                        datetime += "-";
                        datetime += time[1].ToString("D2");
                        datetime += "-";
                        datetime += time[2].ToString("D2");
                        datetime += " ";
                        datetime += time[3].ToString("D2");
                        datetime += ":";
                        datetime += time[4].ToString("D2");
                        datetime += ":";
                        datetime += time[5].ToString("D2");
                        BmsInstance.BMSTime = datetime;
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xD0:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // In each of these write acknowledgements, a non-zero num clears
                        // ShowExecuting and shows ShowErr for two seconds. ReadStatu moves to the
                        // Writing step anyway, so the progress text advances after a failed step
                        // too. Steps follow the command, not the case order: 0xD0 1, 0xD2 2, 0xD6
                        // 3, 0xD4 4, 0xD8 5, 0xDA 6, 0xE2 7, 0xAE 8, 0xDC 9, 0xDE 10, 0xE4 11,
                        // 0xB5 12, 0xA8 13 and 0xE0 14, while 0xE6 clears the text.
                        if (_rpack.num != 0)
                        {
                            // The error task also lowers ShowExecuting, so the busy indicator
                            // stops as soon as a step fails.
                            Task.Factory.StartNew(() => 
                            {
                                BmsInstance.ShowExecuting =false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The interpolated string has no placeholders, so the step counter is
                        // fixed for this command.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(1/15)";
                        break;
                    }

                    break;
                case 0xD1:
                    //配置信息读取返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Read replies raise the same error signal, but the payload below is
                        // decoded whether or not num is zero. Reading steps are 0xD1 1, 0xD3 2,
                        // 0xD7 3, 0xD5 4, 0xD9 5, 0xDB 6, 0xE3 7, 0xAF 8, 0xDD 9, 0xDF 10, 0xE5
                        // 11, 0xB6 12, 0xA0 13 and 0xE1 14, and 0xE7 clears the text.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(1/15)"; ;
                        var data = _rpack.Bytes;
                        var i = 0;
                        // This FormCfg1 layout is shared by 0xD1, 0xD3, 0xD5 and 0xD7, which write
                        // FormCfg1 indexes 0, 1, 2 and 3. It starts with an enable byte (any
                        // non-zero value means enabled). Then come warning, protect and recovery
                        // values as big-endian 16-bit numbers, divided by 1000 and shown with
                        // three decimals, and finally a delay byte multiplied by 100. Example:
                        // 0x0E 0x42 is 3650, shown as 3.650.
                        BmsInstance.FormCfg1[0].IsEnable = (data[i++]) != 0;
                        // The two reads in one expression are evaluated left to right, so the
                        // first byte is the high byte; the ushort cast keeps the result between 0
                        // and 65535.
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));

                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));

                        var protectionDelayValue = data[i++];
                        // The delay is a single byte, so the shown value ranges from 0 to 25500 in
                        // steps of 100; a byte of 5 becomes 500.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }

                    break;
                case 0xD2:
                    //配置命令返回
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
                        // Write acknowledgement for step 2; it carries no values to decode.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(2/15)";
                        break;
                    }

                    break;
                case 0xD3:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(2/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Same eight-byte layout as 0xD1, written into FormCfg1[1] as reading step
                        // 2.
                        BmsInstance.FormCfg1[1].IsEnable = (data[i++]) != 0;
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));

                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));

                        var protectionDelayValue = data[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }

                    break;

                case 0xD4:
                    //配置命令返回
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
                        // This case counts as step 4 although it comes right after 0xD2; 0xD6
                        // below is step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(4/15)";
                        break;
                    }

                    break;
                case 0xD5:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(4/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Same layout as 0xD1 into FormCfg1[2]; the progress text calls this step
                        // 4, matching the 0xD4 write.
                        BmsInstance.FormCfg1[2].IsEnable = (data[i++]) != 0;
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));

                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));

                        var protectionDelayValue = data[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }

                    break;


                case 0xD6:
                    //配置命令返回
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
                        // Write acknowledgement for step 3, placed between the step-4 cases.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(3/15)";
                        break;
                    }

                    break;
                case 0xD7:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(3/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Same layout as 0xD1 into FormCfg1[3], shown as reading step 3.
                        BmsInstance.FormCfg1[3].IsEnable = (data[i++]) != 0;
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));

                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recoveryValue / 1000.0, 3).ToString("F3"));

                        var protectionDelayValue = data[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectionDelayValue * 100).ToString());
                        break;
                    }

                    break;
                case 0xD8:
                    //配置命令返回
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
                        // Write acknowledgement for step 5, the write counterpart of the 0xD9
                        // read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(5/15)";
                        break;
                    }

                    break;
                case 0xD9:
                    //配置信息读取返回
                    //单体温度过温<---->充电限温上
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(5/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // BmsCfgs[0] receives raw numbers. After the enable byte, the warning and
                        // protect values are unsigned big-endian 16-bit numbers passed to SetValue
                        // without scaling. There is no recovery field, so six bytes are read in
                        // total.
                        BmsInstance.BmsCfgs[0].IsEnable = (data[i++]) != 0;

                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnningValue);

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protectValue);

                        var protectionDelayValue = data[i++];
                        // The delay byte is scaled by 100 here too, so 3 stores 300.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(protectionDelayValue * 100);
                        break;
                    }

                    break;
                case 0xDA:
                    //配置命令返回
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
                        // Write acknowledgement for step 6, the counterpart of the 0xDB read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(6/15)";
                        break;
                    }

                    break;
                case 0xDB:
                    //配置信息读取返回
                    //单体温度偏高<---->放电限温上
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(6/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // This block fills BmsCfgs[2], not BmsCfgs[1]. The enable byte comes
                        // first, then two 16-bit values cast to short, of which only the absolute
                        // value is kept.
                        BmsInstance.BmsCfgs[2].IsEnable = (data[i++]) != 0;
                        //压差
                        var warnningValue = (short)((data[i++] << 8) + data[i++]);
                        // Because of the short cast, 0xFF 0x38 (-200 as a signed value) and 0x00
                        // 0xC8 both store 200. The value 0x80 0x00 (-32768) has no positive short
                        // counterpart, so Math.Abs throws OverflowException for it.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnningValue));
                        //压差保护
                        var protectValue = (short)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protectValue));
                        //温度保护
                        var protectionDelayValue = data[i++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(protectionDelayValue * 100);
                        break;
                    }

                    break;
                //充电低温告警
                case 0xE2:
                    //配置命令返回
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
                        // Write acknowledgement for step 7, the counterpart of the 0xE3 read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(7/15)";
                        break;
                    }

                    break;
                case 0xE3:
                    //配置信息读取返回
                    //充电低温告警----单体温度偏高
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(7/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        //压差保护
                        var protectValue = (short)((data[i++] << 8) + data[i++]);
                        // 0xE3 fills two config groups and has no enable byte. The first signed
                        // value and byte go to BmsCfgs[2] slots 3 and 4, and the second pair goes
                        // to BmsCfgs[0] slots 3 and 4.
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protectValue));
                        //温度告警
                        var protectionDelayValue = data[i++];
                        // Bytes in this reply are scaled by 50 rather than 100, so a byte of 6
                        // stores 300.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(protectionDelayValue * 50);

                        //温度差<->充电低温告警生效压差
                        var warnningValue = (short)((data[i++] << 8) + data[i++]);
                        // This second absolute value goes to the group that 0xD9 filled, after
                        // that group's three entries.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(warnningValue));
                        protectionDelayValue = data[i++];
                        //温度差
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(protectionDelayValue * 50);
                        break;
                    }

                    break;
                //压差保护充电低温告警
                case 0xDC:
                    //配置命令返回
                    //压差保护充电低温告警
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
                        // Write acknowledgement for step 9, the counterpart of the 0xDD read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(9/15)";
                        break;
                    }

                    break;
                case 0xDD:
                    //配置信息读取返回
                    //压差保护充电低温告警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(9/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Temperature layout: an enable byte, then six unsigned big-endian 16-bit
                        // values in tenths of a degree, offset by 273. Each value is converted as
                        // raw / 10, rounded to two decimals, minus 273 and shown with two
                        // decimals. Raw 2981 becomes 25.10 and raw 2530 becomes -20.00. The first
                        // three values go to FormCfg2[0], the last three to FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = (data[i++]) != 0;
                        //充电低温告警温度上限
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        // Rounding happens before 273 is subtracted. Since raw / 10 has at most
                        // one decimal, the rounding does not change the value.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警温度下限
                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警温度恢复
                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273).ToString("F2"));

                        //提前几度开关用压差5011保护，这三个值以压差5011保护配置为样本
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //充电低温告警上限温度提前恢复
                        var warnningValue2 = (ushort)((data[i++] << 8) + data[i++]);
                        // FormCfg2[2] has no enable byte in this payload. The line above copies
                        // FormCfg2[0]'s flag, so both show the same state after this read.
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnningValue2 / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警上限温度提前保护
                        var protectValue2 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protectValue2 / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警上限温度提前告警
                        var recoveryValue2 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recoveryValue2 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }

                    break;
                case 0xDE:
                    //配置命令返回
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
                        // Write acknowledgement for step 10, the counterpart of the 0xDF read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(10/15)";
                        break;
                    }

                    break;
                case 0xDF:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(10/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Same thirteen-byte layout as 0xDD, but written into FormCfg2[1] and,
                        // with the copied enable flag, into FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = (data[i++]) != 0;
                        //充电低温告警温度上限
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警温度下限
                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警温度恢复
                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[3] takes its enable state from FormCfg2[1], just as FormCfg2[2]
                        // does from FormCfg2[0] in 0xDD.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //充电低温告警上限温度提前恢复
                        var warnningValue2 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnningValue2 / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警上限温度提前保护
                        var protectValue2 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protectValue2 / 10.0, 2) - 273).ToString("F2"));
                        //充电低温告警上限温度提前告警
                        var recoveryValue2 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recoveryValue2 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }

                    break;
                //充电低温告警放电高温告警
                case 0xE4:
                    //配置命令返回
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
                        // Write acknowledgement for step 11, the counterpart of the 0xE5 read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(11/15)";
                        break;
                    }

                    break;
                case 0xE5:
                    //配置信息读取返回 充电低温告警放电高温告警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(11/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Only the first byte is used, scaled by 25: a byte of 4 stores 100 in
                        // BmsCfgs[2].Configs[5]. Any further bytes are ignored, and there is no
                        // enable byte.
                        var protectValue = data[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(protectValue * 25); ;
                        break;
                    }

                    break;
                //温度查
                case 0xA8:
                    //配置命令返回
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
                        // Write acknowledgement for step 13, the counterpart of the 0xA0 read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(13/15)";
                        break;
                    }

                    break;
                //温度查
                case 0xA0:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(13/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        //压差
                        var value = (ushort)((data[i++] << 8) + data[i++]);
                        // The first value is divided by 1000.0 before it is stored, so 3500 stores
                        // 3.5; the second 16-bit value is stored as it is. Together with 0xB6 this
                        // fills four slots of BmsCfgs[3]: 0xB6 fills slots 0 and 1, and this reply
                        // fills slots 2 and 3.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value / 1000.0);
                        //温度
                        var protectionDelayValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(protectionDelayValue);
                        break;
                    }

                    break;
                case 0xB5:
                    //配置命令返回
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
                        // Write acknowledgement for step 12, the counterpart of the 0xB6 read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(12/15)";
                        break;
                    }

                    break;
                //压差 温差
                case 0xB6:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(12/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        //压差
                        var value = (ushort)((data[i++] << 8) + data[i++]);
                        // Same two-value layout as 0xA0, with no enable byte, written into
                        // BmsCfgs[3] slots 0 and 1.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(value / 1000.0);
                        //温差
                        var protectionDelayValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(protectionDelayValue);
                        break;
                    }

                    break;
                //0xAE--放电过流1--压差保护放电温度高
                case 0xAE:
                    //配置命令返回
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
                        // Write acknowledgement for step 8, the counterpart of the 0xAF read.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(8/15)";
                        break;
                    }

                    break;
                //0xAF--放电过流1--压差保护放电温度高
                case 0xAF:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(8/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        //压差
                        var value = (ushort)((data[i++] << 8) + data[i++]);
                        // BmsCfgs[1] gets a scaled value (raw / 1000.0), then an unscaled 16-bit
                        // value, then a delay byte. Five bytes are read, with no enable byte.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(value / 1000.0);
                        //温度
                        var protectionDelayValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(protectionDelayValue);

                        // This delay byte is stored without the factor of 100 used by 0xD9 and
                        // 0xDB, so 5 stores 5.
                        var protectionDelayValue1 = data[i++];
                        //延时
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(protectionDelayValue1);
                        break;
                    }

                    break;
                //0xE0--压差保护放电温度高
                case 0xE0:
                    //配置命令返回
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
                        // Write acknowledgement for step 14, the last numbered write before 0xE6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(14/15)";
                        break;
                    }

                    break;
                //0xE1--压差保护放电温度高
                case 0xE1:
                    //配置信息读取返回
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(14/15)";
                        var data = _rpack.Bytes;
                        var i = 0;
                        //压差保护放电温度高温告警
                        BmsInstance.FormCfg2[4].IsEnable = (data[i++]) != 0;
                        // FormCfg2[4] uses the enable-plus-three-temperatures layout of 0xDD,
                        // seven bytes, with no second group and no copied flag.
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));

                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273).ToString("F2"));

                        break;
                    }

                    break;
                //0xE6--压差保护放电温度高
                case 0xE6:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final write acknowledgement clears ShowExecuting at once, whatever
                        // num is, and empties ReadStatu, which ends the 15-step progress text.
                        BmsInstance.ShowExecuting = false;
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
                        // An empty ReadStatu marks the end of the sequence, unlike the Writing
                        // (n/15) texts of the earlier steps.
                        BmsInstance.ReadStatu = string.Empty;
                        break;
                    }

                    break;
                case 0xE7:
                    //配置信息读取返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last read step also clears ShowExecuting at once, so its error task
                        // only toggles ShowErr. It then decodes thirteen bytes: the first
                        // temperature group goes into FormCfg2[6] and the second into FormCfg2[5].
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
                        var data = _rpack.Bytes;
                        var i = 0;
                        //压差保护放电温度高温告警
                        BmsInstance.FormCfg2[6].IsEnable = (data[i++]) != 0;
                        var warnningValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));

                        var protectValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));

                        var recoveryValue = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recoveryValue / 10.0, 2) - 273).ToString("F2"));

                        // FormCfg2[5] copies its enable flag from FormCfg2[6], just as the 0xDD
                        // and 0xDF pairs do.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //压差保护放电因高温放慢恢复
                        var warnningValue1 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        //压差保护放电因高温告停
                        var protectValue1 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        //压差保护放电因高温告恢复
                        var recoveryValue1 = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recoveryValue1 / 10.0, 2) - 273).ToString("F2"));
                        break;
                    }

                    break;
                //设置续航里程------0xA6----长度：6
                case 0xA6:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        // Three unsigned big-endian 16-bit values, each multiplied by 10, go into
                        // SystemCfgs[5] slots 0 to 2; 0x00 0x64 stores 1000. num is not checked
                        // here.
                        var ch = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = ch * 10;
                        var dod = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = dod * 10;
                        var sh = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = sh * 10;
                        // The success flash runs for every non-null reply to this command, since
                        // num is not examined.
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess =true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }

                    break;
                //设置SOH：移柜长度：
                case 0xED:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        // A single unsigned 16-bit value is stored unscaled in
                        // SystemCfgs[3].Configs[0]; later bytes are ignored and success is shown
                        // without checking num.
                        var sh = (ushort)((data[i++] << 8) + data[i++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = sh;
                        Task.Factory.StartNew(() => 
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;

                    }

                    break;
                //设置协议号
                case 0xEB:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        // A valid reply is exactly three bytes: CAN protocol, RS485 protocol and
                        // mode, stored as raw numbers.
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[i++];
                            BmsInstance.ProtocolSetting.Mode = data[i++];
                        }
                        else
                        {
                            // Any other length, two or four bytes for example, sets all three to
                            // -1. That differs from the -2 that the 0x62 case gives Mode.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                        break;
                    }

                    break;
                //读取协议号0x60
                case 0x60:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        // The payload holds a CAN count and that many serial bytes, then an RS485
                        // count and its serial bytes. Example: 02 03 07 01 05 adds CAN serials 3
                        // and 7 and RS485 serial 5. Entries are appended, and this case does not
                        // clear either list, so a repeated reply adds the same serials again.
                        var canNumber = data[i++]; //CAN协议有几种
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (int j = 0; j < canNumber; j++)
                        {
                            // Each ProtocolItem is built from its serial byte alone. Names are
                            // attached later by the 0x61 case, which looks the items up by that
                            // serial.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[i++]));
                        }
                        var rs485Number = data[i++];//RS485协议有几种
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (int j = 0; j < rs485Number; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[i++]));
                        }

                        break;
                    }

                    break;
                //读取协议号名称0X61
                case 0x61:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        //协议数量
                        var ProtocolNumber = data[i++];
                        //0为读取,1为修改
                        //是不是电气协议，是为true,否为false
                        var IsElectricalOrCommunication = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                        //协议类型是否相同,电气还是通讯
                        if (ProtocolNumber == _rpack.PACKCOMMAND[2])
                        {
                            // This block runs only when the count in the first byte equals
                            // PACKCOMMAND[2]; otherwise the reply is dropped after RestoreStatus.
                            // PACKCOMMAND[1] equal to 1 selects RS485ProtocolList and any other
                            // value selects CANProtocolList. PACKCOMMAND[0] equal to 0 reads names
                            // as plain ASCII.
                            ObservableCollection<ProtocolItem> list = null;
                            //这个协议数据包里面的数据是通讯还是电气类型的
                            if (_rpack.PACKCOMMAND[1] == 1)
                            {
                                //通讯
                                list = BmsInstance.RS485ProtocolList;
                            }
                            else
                            {
                                //电气
                                list = BmsInstance.CANProtocolList;
                            }
                            // Each entry is a serial byte followed by a NUL-terminated name.
                            // Example: 03 41 42 00 names serial 3 "AB". A name without a
                            // terminator runs to the end of the payload, and later entries then
                            // find no bytes left.
                            for (int j = 0; j < ProtocolNumber; j++)
                            {
                                //CAN协议序号
                                var protocolNumber = data[i++];

                                string tmp1 = "";
                                if (IsElectricalOrCommunication)
                                {
                                    // The ASCII loop consumes the terminating NUL, so i then
                                    // points at the next entry's serial byte.
                                    while (i < data.Length)
                                    {
                                        var type = Encoding.ASCII.GetString(data, i++, 1);
                                        if (type == "\0")
                                        {
                                            break;
                                        }

                                        tmp1 += type;
                                    }
                                }
                                else
                                {
                                    // The other branch collects raw bytes up to the NUL so the
                                    // whole name can be decoded at once; multi-byte characters
                                    // cannot be split one byte at a time.
                                    List<Byte> name_bytes = new List<Byte>();
                                    while (i < data.Length)
                                    {
                                        Byte byt = data[i++];
                                        if (byt == 0)
                                        {
                                            break;
                                        }

                                        name_bytes.Add(byt);
                                    }

                                    // BitConverter.ToString gives uppercase hex, so this test
                                    // matches a first byte from 0xE0 to 0xEF. Those names are
                                    // decoded as UTF-8 and all others as GB2312, which needs that
                                    // code page to be available to Encoding.GetEncoding.
                                    if (BitConverter.ToString(name_bytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        tmp1 = System.Text.UTF8Encoding.UTF8.GetString(name_bytes.ToArray());
                                    }
                                    else
                                    {
                                        tmp1 = Encoding.GetEncoding("GB2312").GetString(name_bytes.ToArray());
                                    }

                                }
                                // Names attach to existing entries by ProtocolSerial, so the 0x60
                                // reply must have filled the list first. Serials with no match are
                                // skipped, and when a serial appears twice only the first entry is
                                // renamed.
                                var expected = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (expected != null)
                                {
                                    expected.ProtocolName = tmp1;
                                }
                            }

                            break;
                        }
                    }

                    break;
                //读取协议设置0x62
                case 0x62:
                    //配置命令返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        // The reply must be exactly two bytes, a CAN serial and then an RS485
                        // serial, which are turned back into list positions. With CANProtocolList
                        // serials 3, 7 and 9, a byte of 7 sets CanProtocol to 1.
                        if (data.Length == 2)
                        {

                            var canProtocolNumber = data[i++];
                            // The search is linear and stops at the first match. When no entry
                            // matches, CanProtocol keeps its previous position.
                            for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)
                            {
                                if (BmsInstance.CANProtocolList[j].ProtocolSerial == canProtocolNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                    break;
                                }
                            }
                            var RS485Number = data[i++];
                            for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)
                            {
                                if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == RS485Number)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
                                    break;
                                }
                            }

                            // This reply has no mode byte. Mode becomes -2 in both branches, which
                            // differs from the -1 that a malformed 0xEB reply sets, while a wrong
                            // length here also sets both positions to -1.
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
                //模块状态0x64
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The link counters are reset and Analysed is set before num is checked,
                        // so an error reply still counts as a live exchange. Unlike most cases,
                        // RestoreStatus is not called and TimeOutTimes is not reset.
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
                        }
                        else
                        {

                            var data = _rpack.Bytes;
                            var i = 0;
                            var type = data[i++];
                            // The first byte is a result type. 0x01 carries module data, 0x00
                            // means the feature is unsupported and shows ShowUnSup for two
                            // seconds, and any other value shows ShowErr.
                            if (type == 0x01)
                            {
                                //第一字节模块连接部分
                                var connectStatus = data[i++];
                                // Connection codes 0 to 4 map to localized texts; any other code
                                // shows the literal Unknown, which is not localized.
                                switch (connectStatus)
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

                                byte[] newDataBMS = new byte[6];
                                // Six raw bytes follow the connection byte and are shown as
                                // uppercase hex without separators, so 0A 1B 2C 3D 4E 5F becomes
                                // 0A1B2C3D4E5F. The cursor then moves past them by hand.
                                Array.Copy(_rpack.Bytes, i, newDataBMS, 0, 6);
                                string hexBMS = BitConverter.ToString(newDataBMS).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = hexBMS;
                                i = i + 6;
                                //SN码长度
                                var snCodeLength = data[i++];
                                // Next come length-prefixed ASCII fields: SN, board code, then a
                                // single status byte, module id and vendor address. For each field
                                // the length byte is read, the text decoded and i moved on by that
                                // length, so one wrong length shifts every later field.
                                var snCodeLengthInfo = Encoding.ASCII
                                    .GetString(_rpack.Bytes, i, snCodeLength)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = snCodeLengthInfo;
                                i = i + snCodeLength;
                                //板码长度
                                var boardCodeLength = data[i++];
                                var boardCodeLengthInfo = Encoding.ASCII
                                    .GetString(_rpack.Bytes, i, boardCodeLength)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = boardCodeLengthInfo;
                                i = i + boardCodeLength;

                                //通讯状态
                                var comStatus = data[i++];
                                // This status is a single byte shown as its decimal number, not
                                // mapped to a text like the connection state.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = comStatus.ToString();
                                //模块id
                                var idLength = data[i++];
                                var idInfo = Encoding.ASCII
                                    .GetString(_rpack.Bytes, i, idLength)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = idInfo;
                                i = i + idLength;
                                //厂家地址
                                var vendorAddrLength = data[i++];
                                var vendorAddrInfo = Encoding.ASCII
                                    .GetString(_rpack.Bytes, i, vendorAddrLength)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = vendorAddrInfo;
                                Task.Factory.StartNew(() => 
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (type == 0x00)
                            {
                                //模组不支持功能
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
                //读取蓝牙模块软件版本0x66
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
                        }
                        else
                        {

                            var data = _rpack.Bytes;
                            var i = 0;
                            // Uses the same result-type convention as 0x64. For type 0x01, a
                            // length byte and that many ASCII bytes give the name stored in
                            // SystemCfgs[9].Configs[0].
                            var type = data[i++];
                            if (type == 0x01)
                            {
                                //蓝牙名称长度
                                var btNameLength = data[i++];
                                // NULs and spaces are removed, so a name with internal spaces is
                                // shown without them.
                                var btNameLengthInfo = Encoding.ASCII
                                    .GetString(_rpack.Bytes, i, btNameLength)
                                    .Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = btNameLengthInfo;
                                Task.Factory.StartNew(() => 
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (type == 0)
                            {
                                //模组不支持功能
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
                //读取蓝牙模块RSSI0x67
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {

                            var data = _rpack.Bytes;
                            // This reply is read at fixed offsets, not with a cursor: byte 5 is
                            // the result type, bytes 3 and 4 form the sub-command and byte 8 holds
                            // the signal value. Here type 0x01 means unsupported, the reverse of
                            // 0x64 and 0x66, where 0x00 does.
                            var cmdType = data[5];
                            if (cmdType == 0x00)
                            {
                                // Big-endian sub-command, so bytes 0x0F 0x04 give 0x0F04, the
                                // Bluetooth signal branch.
                                int cmdResult = (data[3] << 8) + data[4];
                                switch (cmdResult)
                                {
                                    //蓝牙SN码长度
                                    case 0x0F03:
                                        // Sub-command 0x0F03 carries no value to store; it only
                                        // flashes success.
                                        Task.Factory.StartNew(() => 
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    //蓝牙RSSL
                                    case 0x0F04:
                                        // A non-zero byte is shown with a dbm*(-1) suffix, so 65
                                        // displays as 65 dbm*(-1). Zero shows the texts keyed
                                        // BlueToothName and HasErr and raises ShowErr.
                                        if (data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =data[8]+" dbm*(-1)" ;
                                            Task.Factory.StartNew(() => 
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue =
                                                ResourceManager.Current.GetStringResourceByKey("BlueToothName") +
                                                ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() => 
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    //WIFI RJSSL
                                    case 0x0F05:
                                        // Same rule for the Wi-Fi value, written to SystemCfgs[11]
                                        // with the SSID-keyed text on zero.
                                        if (data[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8] +" dbm*(-1)";
                                            Task.Factory.StartNew(() => 
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue =
                                                ResourceManager.Current.GetStringResourceByKey("SSID") +
                                                ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() => 
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    default:
                                        // Any other sub-command shows ShowErr and stores nothing.
                                        Task.Factory.StartNew(() => 
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }

                            }
                            else if (cmdType == 0x01)
                            {
                                //模组不支持功能
                                Task.Factory.StartNew(() => 
                                {
                                    // An unsupported reply stores nothing and shows ShowUnSup for
                                    // two seconds.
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

                //读取DM模块传参下位机0x68
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            // This case resets the same link counters as 0x64, and also sets
                            // IsPassThrough and clears the time-out count for the selected pack;
                            // no other case here sets IsPassThrough. num is not checked, and
                            // success or failure comes from data[4].
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            byte reason = data[4];
                            string info = "";
                            // Header offsets: bytes 2 and 3 give the command, byte 4 the result
                            // reason, bytes 5 and 6 the length used by the text fields, and values
                            // start at byte 7. Bytes 05 00, for example, select the status block.
                            int dataLen = (data[5] << 8) | data[6];
                            int cmdData = (data[2] << 8) | data[3];
                            switch (cmdData)
                            {
                                //DM模块状态
                                case 0x0500:
                                    // Status flags are at bytes 7, 9 to 12 and 14 to 18, each
                                    // compared with 0x01 and mapped to localized texts. Byte 8 is
                                    // shown as a plain number and byte 13 is not read.
                                    BmsInstance.DMParameter.GpsSignal = data[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = data[8].ToString();
                                    BmsInstance.DMParameter.SimCard = data[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = data[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = data[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = data[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = data[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = data[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = data[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = data[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = data[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                //DM模块IP端口
                                case 0x0502:
                                    // IP and port are fixed-width fields, 40 bytes from offset 7
                                    // and 6 bytes from offset 47, joined with a colon. Padding
                                    // bytes are kept as decoded, not trimmed.
                                    string dataIp = System.Text.Encoding.ASCII.GetString(data, 7, 40) ?? "";
                                    string dataPort = System.Text.Encoding.ASCII.GetString(data, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = dataIp + ":" + dataPort;
                                    break;
                                //GPS
                                case 0x0503:
                                    // Two-byte big-endian count; 00 0C gives 12.
                                    int GPS = data[7] << 8 | data[8];
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = GPS;
                                    break;
                                //读取里程
                                case 0x0505:
                                    int mileage = data[7] << 8 | data[8];
                                    BmsInstance.DMParameter.ReadMileage = mileage;
                                    break;
                                case 0x0506:
                                    // Variable-length text fields take dataLen bytes from offset
                                    // 7, so the length in bytes 5 and 6 must not extend past the
                                    // payload.
                                    string ICCID = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadICCID = ICCID;
                                    break;
                                case 0x0507:
                                    string GpsService = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadGpsService = GpsService;
                                    break;
                                case 0x0509:
                                    string ConfigInfo = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadConfigInfo = ConfigInfo;
                                    break;
                                case 0x050B:
                                    // A single byte, so this value ranges from 0 to 255.
                                    int LoggingTime = data[7];
                                    BmsInstance.DMParameter.ReadLoggingTime = LoggingTime;
                                    break;
                                case 0x050C:
                                    string Command = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadCommandData = Command;
                                    break;
                                //读取备用服务器IP端口
                                case 0x050F:
                                    // Same fixed 40 + 6 layout as 0x0502, stored as the second
                                    // address.
                                    string otherIp = System.Text.Encoding.ASCII.GetString(data, 7, 40) ?? "";
                                    string otherPort = System.Text.Encoding.ASCII.GetString(data, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = otherIp + ":" + otherPort;
                                    break;
                                case 0x0511:
                                    // Two 32-bit big-endian values at offsets 7 and 11; 00 00 00
                                    // 3C gives 60.
                                    int DataReporting = (data[7] << 24) + (data[8] << 16) + (data[9] << 8) + data[10];
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = DataReporting;
                                    int MonomerData = (data[11] << 24) + (data[12] << 16) + (data[13] << 8) + data[14];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = MonomerData;
                                    break;
                                case 0x0513:
                                    string Apn = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadAPN = Apn;
                                    break;
                                case 0x0580:
                                    string BluetoothCommand = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = BluetoothCommand;
                                    break;
                                case 0x0581:
                                    string Upgrade = System.Text.Encoding.ASCII.GetString(data, 7, dataLen) ?? "";
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Upgrade;
                                    // Only the firmware command turns the reason into text. For
                                    // every other command info stays empty, so a failure notice
                                    // shows only the failure text.
                                    switch (reason)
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

                            // Reason 0 shows a success notice and any other reason a warning. Both
                            // notices are queued on the UI thread.
                            if (reason == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });

                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                });
                            }
                            // ShowExecuting is lowered on this thread right after the notice is
                            // queued, so it may clear before the notice appears. A null payload
                            // leaves it set.
                            BmsInstance.ShowExecuting = false;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                //读取MCU参数0x80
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
                        }
                        else
                        {

                            var data = _rpack.Bytes;
                            var i = 0;
                            //内部MCU频率时钟
                            var mcuFreqClockType = data[i++];
                            // Clock type 0 is shown as external and any other value as internal.
                            // The next byte shows normal when 0 and abnormal otherwise.
                            BmsInstance.MCUFreqClockType =
                                mcuFreqClockType == 0
                                    ? ResourceManager.Current.GetStringResourceByKey("external")
                                    : ResourceManager.Current.GetStringResourceByKey("internal");
                            //进位标志
                            var carryFlag = data[i++];
                            // Any non-zero carry byte counts as abnormal; its exact value is not
                            // kept.
                            BmsInstance.AbnormalStatusOfMCU =
                                carryFlag == 0
                                    ? ResourceManager.Current.GetStringResourceByKey("normal")
                                    : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            //内部MCU运行时间
                            var carryTime = (ushort)((data[i++] << 8) + data[i++]);
                            // The runtime is a big-endian 16-bit count shown as a decimal string,
                            // so it cannot exceed 65535.
                            BmsInstance.InternalMCUOperatingTime = carryTime.ToString();
                            Task.Factory.StartNew(() => 
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }

                    break;
                //跳转BootLoad命令
                case 0xFF:
                    // Only replies with a non-zero num are examined. With num 0 nothing happens,
                    // not even RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.num!=0)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var i = 0;
                        // A first byte of 0xE5 leads to comparing the first 25 bytes with the
                        // fixed table below: a match flashes success and a mismatch shows an
                        // error. With 0xE5 and 25 bytes or fewer, nothing is shown. Any other
                        // first byte shows an error.
                        if (data[i++] == 0xE5)
                                {
                            if (data.Length > 25)
                            {
                                byte[] bytes1 = new byte[]
                                {
                                    0xE5, //E
                                0xA4, 0x8D, 0xE4, 0xBD, 0x8D, //位
                                0xE5, 0xAF, 0x84, 0xE5, 0xAD,0x98,//寄存 
                                0xE5, 0x99, 0xA8,0xE7,0x9A,0x84,//器的
                                0xE5, 0x80, 0xBC, 0xE6, 0x98, //值是
                                    0xAF,0x3A//:
                                };
                                // Length is checked above as more than 25, so Take(25) yields
                                // exactly 25 bytes. SequenceEqual then compares them with the
                                // 25-byte table one by one.
                                if (data.Take(25).SequenceEqual(bytes1))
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
                        else
                        {
                            Task.Factory.StartNew(() => 
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        break;
                    }
                    break;
                default:
                    // Any other command with a payload is treated as a plain acknowledgement: a
                    // non-zero num shows ShowErr for two seconds and zero flashes ShowSuccess for
                    // one second. RestoreStatus runs in both branches, and a null payload is
                    // ignored.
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
