/*
 * Decodes received RS-485 reply packets into application state. AnalyseData switches on the
 * command code, parses the payload bytes, and writes the results into BmsInstance's monitoring
 * data, configuration forms, version and protocol fields, or short-lived UI flags. Most handled
 * replies call GlobalMaster.RestoreStatus, and the polling replies 0x42, 0x44 and 0x90 also touch
 * TaskManager's shared counters. UI-bound collections are changed on the dispatcher thread, while
 * scalar values are set on the caller's thread. Cell and temperature alarms from 0x44 apply only
 * after a 0x42 reply has built lists of matching length. Multi-byte fields are read high byte
 * first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class TALREBEX_485_WELNOTEC_V10 : RS485Protocal
    {
        /// <summary>
        /// 解析数据
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            {
                // Each case handles one reply command code. The payload is in _rpack.Bytes, and
                // where a case checks it, the device's result code is in _rpack.num. A null Bytes
                // means no payload arrived, and most cases then do nothing at all.
                switch (_rpack.cmd)
                {
                    //启停写操作
                    case 0x63:
                        // Only a result code of 0x09 counts as a failed start/stop write here. Any
                        // other value, including 0x00, takes the success branch.
                        if (_rpack.num == 0x09)//写入不成功
                        {
                            GlobalMaster.RestoreStatus();
                            // The notice is a UI element, so it is raised through the dispatcher
                            // rather than on the receiving thread. Its title and text both come
                            // from string resources.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                    Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // The success flag is raised on a pool thread that sleeps for one
                            // second and then clears it, so the caller is not blocked. The same
                            // pulse pattern recurs throughout this method: one second for
                            // ShowSuccess and two seconds for ShowErr.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    //协议号
                    case 0x00:
                        // A reply shorter than 20 bytes is ignored completely, including the
                        // RestoreStatus call.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and both NUL padding and
                            // spaces are removed. For example, the characters "V1.0" followed by
                            // 16 zero bytes end up as "V1.0".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    //工作参数
                    case 0x90:
                        // With no payload the method returns at once. Nothing follows the switch,
                        // so this has the same effect as break.
                        if (_rpack.Bytes == null)
                            return;
                        // The first payload byte is handed to InitPACKS. Then the selected pack's
                        // TaskManager.communication entry is reset to 0 and Analysed is set.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // TaskManager arrays are indexed by SerialConnectViewModel.SelectPack as
                        // it stands, whereas the BmsInstance arrays in the cases below use
                        // BmsInstance.SelectPack - 1.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        break;
                    //解析采集数据，接收该命令自动读46采集告警
                    case 0x42:
                        if (_rpack.Bytes == null)
                            return;
                        // PACKAnalog parses the payload using the sending address and InfoLen.
                        // Only packs[0] is used below, and a null packs[0] goes to the
                        // length-error branch at the end of this case.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                        if (analog != null && analog.packs[0] != null)
                        {
                            // The cell voltages are summed and compared with the reported pack
                            // voltage, and a sum outside 80%–120% of it drops the whole reply. For
                            // example, a pack voltage of 52000 accepts sums from 41600 to 62400,
                            // so cells adding up to 30000 cause the frame to be discarded.
                            double oneV = 0;
                            // CurrentAdr is set before the plausibility check, so it changes even
                            // for a reply that is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                oneV += item;
                            }
                            if (oneV < analog.packs[0].PackAllVoltage * 0.8 || oneV > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // A rejected frame only increments TaskManager.errIndex. No
                                // monitoring value is changed. This case never sets Analysed or
                                // resets the communication counter, on either path.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            //基本参数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            // Current is scaled by 1/100, so raw -1250 gives -12.5, just as
                            // voltage on the line above is scaled by 1/1000. This signed value
                            // later drives the charge and discharge flags in the 0x44 handler.
                            // SOH, SOC, cycles and capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            //独立采样点电压、电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            // The independent sampling point uses the same scaling as the pack
                            // totals: voltage divided by 1000 and current divided by 100.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                            //单体电压
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is observable and bound to the UI, so it is
                                // rebuilt on the dispatcher thread. The max/min statistics after
                                // this block are computed straight from the parsed array and do
                                // not wait for the rebuild.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their alarm and balance flags are
                                    // saved by position so they survive the rebuild until the next
                                    // 0x44 reply overwrites them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balance = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balance.Add(item.IsBalanced);
                                        }
                                        // Clearing and re-adding makes the bound view receive a
                                        // reset and then one add notification per cell.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // A saved flag is reused only if the new cell count
                                            // does not exceed the old one. If the count grew,
                                            // every cell starts with alarm 0 and not balanced. For
                                            // example, with 16 old cells, 16 new cells keep all
                                            // flags, 15 new keep the first 15, and 17 new reset
                                            // them all. Cells are numbered from 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum > alarms.Count ? (PACKData.AlarmEnum)0 : alarms[i],
                                                analog.packs[0].BatteryNum > balance.Count ? false : balance[i], false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // On first population each cell gets only its 1-based
                                            // number and voltage, and the remaining fields take
                                            // the constructor's defaults.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // Max and min positions come from Array.IndexOf, which returns the
                                // first matching element, plus 1 for 1-based numbering. A repeated
                                // extreme value therefore reports its lowest cell number.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // VoltageDifference is this reply's max minus min cell voltage, in
                                // the same raw units. For example, 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }


                            //温感
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the dispatcher for the same reason
                                // as cells. The last two readings are always labelled as the MOS
                                // and environment entries, and the others get the
                                // TemperatureHeader text plus a 1-based number.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell rebuild, each position keeps its old alarm
                                    // whenever the old list reaches that index. Only positions
                                    // past the old list's end get 0.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)//原先有交互历史温度，一般非初始状态
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();

                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Readings are offset by 2730 and scaled by 0.1, then
                                            // rounded to one decimal: raw 2980 gives 25.0 and raw
                                            // 2680 gives -5.0. With TemperatureNum 2 only the MOS
                                            // and environment entries are produced, and with 1
                                            // only the environment entry.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    i < alarms.Count() ? alarms[i] : 0));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                   Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                   i < alarms.Count() ? alarms[i] : 0));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                               Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                               i < alarms.Count() ? alarms[i] : 0));
                                        }
                                    }
                                    else
                                    {
                                        // On first population the entries carry no alarm value and
                                        // rely on the constructor default.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                   Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                   Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                               Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            // The selected pack's record is republished as CurrentMonitoringData
                            // once all scalar fields are set. The collection rebuilds queued above
                            // may still be pending on the UI thread at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parser produced no first pack. The reply is logged
                            // only when SysConfig.Log is true, and it is always counted in
                            // errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                        break;
                    //解析告警命令
                    case 0x44:
                        // The whole alarm decode is wrapped so that any exception, such as an
                        // index beyond a parsed array, is logged and counted in errIndex instead
                        // of escaping the method.
                        try
                        {
                            if (_rpack.Bytes == null)
                                return;
                            // PACKAlarms parses by address and InfoLen, like the analog reply. A
                            // null packs[0] is logged and counted without touching any state.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            if (alarm == null || alarm.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;

                            // The two equalisation bytes are combined into one per-cell flag array
                            // by BalancedStatus2Array, and that array is indexed in step with the
                            // cell alarms below.
                            bool[] isBalanced = BalancedStatus2Array(new byte[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balance flags are written only when the cell
                            // list built by an earlier 0x42 reply has exactly as many entries as
                            // this alarm array. On a mismatch they are skipped until the counts
                            // agree.
                            if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                {

                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isBalanced[i];
                                }
                            }

                            // Temperature alarms follow the same exact-count rule. As a result,
                            // the MOS and environment entries at the end of the list receive the
                            // last two alarm values.
                            if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // ProtectStates2 bit 7 (0x80) sets FullyCharge. In InstructionsStates,
                            // bit 1 is the charge MOS, bit 2 the discharge MOS, bit 7 the heater,
                            // bit 5 ACin and bit 0 Limit. For example, 0x86 turns on the charge
                            // MOS, discharge MOS and heater and clears the rest.
                            BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                            //MOS开关
                            BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                            //加热  
                            BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                            //电源辅助电压
                            BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                            //限流状态
                            BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                            //充放电状态
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            // Charge and discharge direction come from the sign of the current
                            // stored by the last 0x42 reply, not from this packet. A current of
                            // exactly 0 clears both flags.
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // Two ControlStates bits are inverted: LED alarm and limiting count as
                            // enabled when bits 5 (0x20) and 4 (0x10) are clear, while the beep is
                            // enabled when bit 0 is set. For example, 0x21 gives LED alarm off,
                            // limiting on and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);

                            // The fault, protection and warning texts are stored per pack and then
                            // copied to the Current* properties for the selected pack. The
                            // protection text is also built from InstructionsStates.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates, alarm.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];


                            //启动时获取一次安秒开关状态
                            if (DefaultStatus)
                            {
                                // This runs only on the first alarm reply while DefaultStatus is
                                // set. Bit 3 of ControlStates, inverted, is written into the
                                // configuration entry fetched by that key, and DefaultStatus is
                                // then cleared so later replies leave the setting alone.
                                var sysConfig = GlobalMaster.GetSystemConfig("0x99_0809");
                                sysConfig.BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // Only a fully successful decode resets the selected pack's
                            // communication counter and timeout count and sets Analysed. Every
                            // error path above skips these three updates.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception e)
                        {
                            // Any fields updated before the exception keep their new values. Only
                            // the counters at the end of the try block are skipped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                        break;
                    //SBMS
                    //读单体数量
                    case 0x92:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var package = _rpack.Bytes;

                            var offset = 0;
                            // The first payload byte is the cell count. It goes into SystemCfgs
                            // group 8, entry 0, while the 0x94 reply fills entry 1 of the same
                            // group.
                            var cellNumber = package[offset++];
                            BmsInstance.SystemCfgs[8].Configs[0].SetValue = cellNumber;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    //读温感数量
                    case 0x94:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var package = _rpack.Bytes;

                            var offset = 0;
                            var tempNumber = package[offset++];
                            // Handled the same way as 0x92, but written into entry 1 of the same
                            // group.
                            BmsInstance.SystemCfgs[8].Configs[1].SetValue = tempNumber;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    //读取SBMS软件版本
                    case 0xC1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The software version is the first 20 bytes as ASCII, with NULs and
                            // spaces removed. The payload needs at least 20 bytes for this
                            // GetString call to succeed.
                            var softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = softwareVersion;
                        }
                        break;
                    //读取PACE硬件版本和软件版本
                    case 0xC6:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. For example, a 30-byte payload puts bytes
                            // 0–19 into PACESoftWareVersion and bytes 20–29 into HardwareVersion.
                            // Payloads under 10 bytes give a negative count, which GetString
                            // rejects.
                            int pos = _rpack.Bytes.Length - 10;
                            var paceSoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, pos).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = paceSoftwareVersion;
                            var hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, pos, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hardwareVersion;
                        }
                        break;
                    //读BMS设备信息
                    case 0xC2:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Half of InfoLen is used as the byte count. The first 20 bytes are
                            // BMS info and the rest, if any, is pack info. InfoLen 80 gives 40
                            // bytes: 20 for BMS and 20 for pack.
                            int dataCount = _rpack.InfoLen / 2;
                            var bmsResult = new byte[20];
                            bool exisitPackInfo = false;
                            // packCount is whatever remains after the 20 BMS bytes. It is negative
                            // when dataCount is below 20, and Math.Max keeps the array length at 0
                            // in that case.
                            int packCount = dataCount - 20;
                            var packResult = new byte[Math.Max(packCount, 0)];
                            string strBMS = string.Empty;
                            string strPacker = string.Empty;
                            // Each iteration decodes the whole payload as ASCII and takes
                            // character i. Indexes 0–19 build the BMS text and later ones the pack
                            // text. Inside the loop the i - 20 < packCount test always holds,
                            // because i stays below dataCount.
                            for (int i = 0; i < dataCount; i++)
                            {
                                if (i <= 19)
                                {
                                    // The decoded string must contain at least dataCount
                                    // characters, otherwise Substring throws.
                                    string str1 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strBMS += str1;
                                }
                                else
                                {
                                    exisitPackInfo = true;
                                    if (i - 20 < packCount)
                                    {
                                        string str2 = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        strPacker += str2;

                                    }
                                }
                            }
                            strBMS = strBMS.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when more than 20 characters were
                            // processed; otherwise it keeps its previous value. BMSInfo is
                            // replaced on every non-null reply.
                            if (exisitPackInfo)
                            {
                                strPacker = strPacker.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = strPacker;
                            }
                            BmsInstance.BMSInfo = strBMS;
                        }
                        break;
                    //论询板子运行情况
                    case 0xA1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();

                            // An empty payload ends the record read-out: IsReadBoardRecords is
                            // cleared and no row is added.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                // Record layout: 6 date-time bytes, then a cell count N followed
                                // by N two-byte voltages. Next come a temperature count M and M
                                // two-byte temperatures, then two-byte current, total voltage,
                                // remaining and full capacity, and finally five fault bytes plus
                                // an optional sixth.
                                var package = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                data.PackNo = BmsInstance.SelectPack;
                                int offset = 0;
                                string dataTime = string.Empty;
                                // Date parts are joined without zero padding and the year byte is
                                // offset by 2000. So bytes 24, 3, 5, 9, 7, 2 give "2024-3-5
                                // 9:7:2", unlike the padded format of the 0xB1 reply.
                                dataTime += package[offset++] + 2000;
                                dataTime += "-";
                                dataTime += package[offset++];
                                dataTime += "-";
                                dataTime += package[offset++];
                                dataTime += " ";
                                dataTime += package[offset++];
                                dataTime += ":";
                                dataTime += package[offset++];
                                dataTime += ":";
                                dataTime += package[offset++];
                                data.DataTime = dataTime;
                                // Index is one more than the number of rows already in BoardData
                                // when this reply is parsed.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                var bmsNumber = package[offset++];
                                // Cell voltages are stored as received: unscaled and high byte
                                // first.
                                for (int i = 0; i < bmsNumber; i++)
                                {
                                    data.SingleBMSVoltages.Add((ushort)(package[offset++] << 8)
                                        + package[offset++]);
                                }

                                var tempNumber = package[offset++];
                                for (int i = 0; i < tempNumber; i++)
                                {
                                    // Temperatures use the same 2730 offset as the live readings
                                    // and are divided by 10, so raw 2980 gives 25.0.
                                    var val = (((ushort)(package[offset++] << 8)
                                        + package[offset++] - 2730) / 10.0);
                                    data.Temperatures.Add(val);
                                }

                                // The current's high byte goes through a short cast, which makes
                                // it signed. Bytes 0xFF, 0x38 give -256 + 56 = -200, which becomes
                                // -2.00 after dividing by 100.
                                data.Current = ((short)(package[offset++] << 8)
                                        + package[offset++]) / 100.0;
                                data.TotalVoltage = ((ushort)(package[offset++] << 8)
                                    + package[offset++]) / 1000.0;
                                // Both capacities are multiplied by 10. SOC is then their ratio
                                // times 100, rounded to a whole number and clamped into 0–100.
                                data.RemainingCapacity = ((ushort)(package[offset++] << 8)
                                        + package[offset++]) * 10;
                                data.FullCapacity = ((ushort)(package[offset++] << 8)
                                    + package[offset++]) * 10;
                                var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                                if (soc > 100.0)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                data.SOC = soc;
                                var fault1 = package[offset++];
                                var fault2 = package[offset++];
                                var fault3 = package[offset++];
                                var fault4 = package[offset++];
                                var fault5 = package[offset++];
                                byte fault6 = 0;
                                // The sixth fault byte is read only if at least one byte is left
                                // in the payload; otherwise it stays 0.
                                if (package.Count() >= offset + 1)
                                {
                                    fault6 = package[offset++];
                                }



                                // Max and Min throw when the voltage list is empty, and the catch
                                // below turns that into the end of the read-out.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                                // Fault byte 3 alone feeds the fault text, with a zero second
                                // byte. Bytes 1, 2 and the optional 6 feed the protection text,
                                // and bytes 4 and 5 feed the warning text.
                                data.ErrMsg = GetFaultStr(fault3, 0);
                                data.ProtectMsg = GetProtectStr(fault1, fault2, fault6);
                                data.WarnningMsg = GetAlarmStr(fault4, fault5);
                                // Until isGenedSaveRecordsCloumn is set, every row sends a
                                // GenBoardColumn message carrying this record's cell and
                                // temperature counts.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is appended on the dispatcher because BoardData is
                                // UI-bound. A ScrollLast1 message is sent afterwards in the same
                                // callback.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any decoding error, such as a payload shorter than its own
                                // counts imply, stops the read-out instead of adding a partial
                                // row.
                                BmsInstance.IsReadBoardRecords = false;
                            }

                            break;
                        }
                        else
                        {
                            var taskManager = BootStrapper.Resolve<TaskManager>();
                            // A null payload also ends the read-out.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                    //读写BCU时间
                    case 0xB1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var package = _rpack.Bytes;
                            string year = string.Empty;
                            // Unlike the board records, month, day and time are zero-padded to two
                            // digits. So bytes 24, 1, 9, 8, 5, 3 give "2024-01-09 08:05:03".
                            year += package[0] + 2000;
                            year += "-";
                            year += package[1].ToString("D2");
                            year += "-";
                            year += package[2].ToString("D2");
                            year += " ";
                            year += package[3].ToString("D2");
                            year += ":";
                            year += package[4].ToString("D2");
                            year += ":";
                            year += package[5].ToString("D2");
                            BmsInstance.BMSTime = year;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    //全参数读写 P1
                    case 0xD0:
                        // Each of the following codes is one step of a 15-step parameter exchange.
                        // Paired codes share a step number: 0xD0/0xD1 are step 1, with the Writing
                        // label for the acknowledgement code and Reading for the code that carries
                        // data. A non-zero result code clears ShowExecuting and pulses ShowErr for
                        // two seconds, but the step label is still set and read payloads are still
                        // parsed.
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // No data is read from this acknowledgement; only the progress label
                            // changes.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    case 0xD1:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // The progress label is set before decoding, so it advances even if
                            // the payload turns out to be too short for the reads below.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // FormCfg1 block layout: an enable byte (any non-zero value means
                            // enabled), three two-byte values for warning, protection and
                            // recovery, and one delay byte.
                            BmsInstance.FormCfg1[0].IsEnable = buffer[offset++] == 0 ? false : true;
                            // Both offset++ reads are evaluated left to right, so the first byte
                            // is the high byte. Bytes 0x0C, 0xE4 give 3300, which is shown as
                            // "3.300" after dividing by 1000 and formatting with three decimals.
                            ushort warnV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnV1 / 1000.0, 3).ToString("F3"));//剩余电量低告警
                            ushort protectV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectV1 / 1000.0, 3).ToString("F3"));//剩余电量低保护
                            ushort recoverV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recoverV1 / 1000.0, 3).ToString("F3"));//剩余电量低恢复
                            byte delayV1 = buffer[offset++];
                            // The delay byte is multiplied by 100 before display, so 30 becomes
                            // "3000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delayV1 * 100).ToString());//保护延时时间
                        }
                        break;
                    case 0xD2:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                            break;
                        }
                        break;
                    case 0xD3:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Same layout as 0xD1, filling FormCfg1[1].
                            BmsInstance.FormCfg1[1].IsEnable = buffer[offset++] == 0 ? false : true;
                            ushort warnV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnV1 / 1000.0, 3).ToString("F3"));//剩余电量低告警
                            ushort protectV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectV2 / 1000.0, 3).ToString("F3"));//剩余电量低保护
                            ushort recoverV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recoverV2 / 1000.0, 3).ToString("F3"));//剩余电量低恢复
                            byte delayV2 = buffer[offset++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delayV2 * 100).ToString());//保护延时时间
                        }
                        break;
                    case 0xD4:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xD5:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Same layout, filling FormCfg1[2]; this pair is reported as step 4.
                            BmsInstance.FormCfg1[2].IsEnable = buffer[offset++] == 0 ? false : true;
                            ushort warnV3 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnV3 / 1000.0, 3).ToString("F3"));//剩余电量低告警
                            ushort protectV3 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectV3 / 1000.0, 3).ToString("F3"));//剩余电量低保护
                            ushort recoverV3 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recoverV3 / 1000.0, 3).ToString("F3"));//剩余电量低恢复
                            byte delayV3 = buffer[offset++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delayV3 * 100).ToString());//保护延时时间
                        }
                        break;
                    case 0xD6:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xD7:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Same layout, filling FormCfg1[3]; this pair is reported as step 3.
                            BmsInstance.FormCfg1[3].IsEnable = buffer[offset++] == 0 ? false : true;
                            ushort warnV4 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnV4 / 1000.0, 3).ToString("F3"));//剩余电量低告警
                            ushort protectV4 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectV4 / 1000.0, 3).ToString("F3"));//剩余电量低保护
                            ushort recoverV4 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recoverV4 / 1000.0, 3).ToString("F3"));//剩余电量低恢复
                            byte delayV4 = buffer[offset++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delayV4 * 100).ToString());//保护延时时间
                        }
                        break;
                    case 0xD8:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xD9:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // BmsCfgs[0] block: an enable byte, two raw two-byte values passed on
                            // unscaled, and a delay byte multiplied by 100 (5 becomes 500).
                            BmsInstance.BmsCfgs[0].IsEnable = buffer[offset++] == 0 ? false : true;
                            ushort singleVoltageDiff = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(singleVoltageDiff);//均压压差
                            ushort openBalaceVoltage = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(openBalaceVoltage);//均压开启电压
                            var deltTime1 = buffer[offset++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(deltTime1 * 100);//均压开启持续时间
                        }
                        break;
                    case 0xDA:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xDB:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // For BmsCfgs[2], the two values are read as signed 16-bit numbers and
                            // stored as absolute values. So bytes 0xFF, 0x9C (-100) and bytes
                            // 0x00, 0x64 (100) both give 100.
                            BmsInstance.BmsCfgs[2].IsEnable = buffer[offset++] == 0 ? false : true;
                            short closeBalanceCurrent2 = (short)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(closeBalanceCurrent2));//均压关闭电流
                            short openBala2anceCurrent2 = (short)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(openBala2anceCurrent2));//均压开启电流
                            var deltTime2 = buffer[offset++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(deltTime2 * 100);//均压开启持续时间
                        }
                        break;
                    case 0xDC:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xDD:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // One enable byte is shared by two FormCfg2 entries, followed by six
                            // two-byte temperatures. Each temperature is divided by 10, rounded to
                            // two decimals and reduced by 273, so raw 3230 gives "50.00" and raw
                            // 2530 gives "-20.00".
                            BmsInstance.FormCfg2[0].IsEnable = buffer[offset++] == 0 ? false : true;//电池高温告警
                            ushort warnV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(warnV1 / 10.0, 2)) - 273).ToString("F2"));//电池高温告警
                            ushort protectV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(protectV1 / 10.0, 2)) - 273).ToString("F2"));//电池高温保护
                            ushort recoverV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(recoverV1 / 10.0, 2)) - 273).ToString("F2"));//电池高温恢复

                            // FormCfg2[2] has no enable byte of its own and copies the one just
                            // read for FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;//MOS管高温告警
                            ushort warnV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(warnV2 / 10.0, 2)) - 273).ToString("F2"));//电池高温告警
                            ushort protectV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(protectV2 / 10.0, 2)) - 273).ToString("F2"));//电池高温保护
                            ushort recoverV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(recoverV2 / 10.0, 2)) - 273).ToString("F2"));//电池高温恢复

                        }
                        break;
                    case 0xDE:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xDF:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Same shape as 0xDD: FormCfg2[1] reads the enable byte, FormCfg2[3]
                            // copies it, and both get three converted temperatures.
                            BmsInstance.FormCfg2[1].IsEnable = buffer[offset++] == 0 ? false : true;//电池低温告警
                            ushort warnV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(warnV1 / 10.0, 2)) - 273).ToString("F2"));//电池低温告警
                            ushort protectV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(protectV1 / 10.0, 2)) - 273).ToString("F2"));//电池低温保护
                            ushort recoverV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(recoverV1 / 10.0, 2)) - 273).ToString("F2"));//电池低温恢复

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;//MOS管低温告警
                            ushort warnV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(warnV2 / 10.0, 2)) - 273).ToString("F2"));//电池低温告警
                            ushort protectV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(protectV2 / 10.0, 2)) - 273).ToString("F2"));//电池低温保护
                            ushort recoverV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(recoverV2 / 10.0, 2)) - 273).ToString("F2"));//电池低温恢复
                        }
                        break;
                    case 0xE2:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xE3:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // This step has no enable byte. A signed two-byte value is stored as
                            // its absolute value, then one byte is multiplied by 25, so 4 becomes
                            // 100.
                            short temperatureDiff = (short)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temperatureDiff));//均压温差
                            var openBala3anceTemperature = buffer[offset++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(openBala3anceTemperature * 25);//开启温度值
                        }
                        break;
                    case 0xE4:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xE5:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Only the first byte is used, multiplied by 25, so 2 becomes 50.
                            byte delayMinute = buffer[offset];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(delayMinute * 25);//平衡停止延时分钟数
                        }
                        break;
                    case 0xA8:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xA0:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Step 13 is acknowledged by 0xA8 and read by 0xA0. A two-byte value
                            // divided by 1000 (3000 gives 3.0) goes into BmsCfgs[3] entry 2, and a
                            // raw two-byte value into entry 3.
                            ushort closeSleepVoltage = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(closeSleepVoltage / 1000.0);//PACK休眠关闭电压
                            ushort closeSleepDelayTime = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(closeSleepDelayTime);//PACK休眠关闭延时时间
                        }
                        break;
                    case 0xB5:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xB6:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // Fills BmsCfgs[3] entries 0 and 1 with the same scaling as 0xA0: the
                            // first value divided by 1000 and the second unscaled.
                            ushort openSleepVoltage = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(openSleepVoltage / 1000.0);//PACK休眠开启电压
                            ushort openSleepTime = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(openSleepTime);//PACK休眠开启延时时间
                        }
                        break;
                    case 0xAE:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xAF:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // BmsCfgs[1] receives a two-byte value divided by 1000, a raw two-byte
                            // value and a raw single byte, in that order.
                            ushort openBalanceVoltage = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(openBalanceVoltage / 1000.0);//均压开启电压
                            ushort singleDelayTime = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(singleDelayTime);//单体电压均衡持续时间
                            var publicDelayTime = buffer[offset++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(publicDelayTime);//公共USB持续均衡时间
                        }
                        break;
                    case 0xE0:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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
                    case 0xE1:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0x00)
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

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            // A single threshold block for FormCfg2[4]: an enable byte and three
                            // temperatures, each converted by dividing by 10 and subtracting 273.
                            BmsInstance.FormCfg2[4].IsEnable = buffer[offset++] == 0 ? false : true;//电池温度传感器故障
                            ushort warnV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(warnV1 / 10.0, 2)) - 273).ToString("F2"));//电池温度传感器故障
                            ushort protectV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(protectV1 / 10.0, 2)) - 273).ToString("F2"));//电池温度传感器故障
                            ushort recoverV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(recoverV1 / 10.0, 2)) - 273).ToString("F2"));//电池温度传感器故障
                        }
                        break;
                    case 0xE6:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The final write acknowledgement clears ShowExecuting immediately and
                            // empties ReadStatu. This ends the progress display even when the
                            // result code reports an error.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0x00)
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
                    case 0xE7:

                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The final read step does the same before decoding. Here FormCfg2[6]
                            // reads the enable byte and FormCfg2[5] copies it, the reverse of the
                            // index order used in the earlier pairs.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0x00)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;

                            byte[] buffer = _rpack.Bytes;
                            int offset = 0;
                            BmsInstance.FormCfg2[6].IsEnable = buffer[offset++] == 0 ? false : true;//电池低温告警
                            ushort warnV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(warnV1 / 10.0, 2)) - 273).ToString("F2"));//电池低温告警
                            ushort protectV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(protectV1 / 10.0, 2)) - 273).ToString("F2"));//电池低温保护
                            ushort recoverV1 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(recoverV1 / 10.0, 2)) - 273).ToString("F2"));//电池低温恢复

                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;//MOS管低温告警
                            ushort warnV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(warnV2 / 10.0, 2)) - 273).ToString("F2"));//电池低温告警
                            ushort protectV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(protectV2 / 10.0, 2)) - 273).ToString("F2"));//电池低温保护
                            ushort recoverV2 = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(recoverV2 / 10.0, 2)) - 273).ToString("F2"));//电池低温恢复
                        }
                        break;
                    //echarge小电流
                    case 0xA6:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            var offset = 0;
                            // Three two-byte values are each multiplied by 10 and assigned to
                            // SystemCfgs[5] entries 0–2, so bytes 0x01, 0x2C (300) become 3000.
                            // These entries take a SetValue property rather than the SetValue
                            // method used in the parameter steps.
                            ushort maxV = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = maxV * 10;
                            ushort balanceV = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = balanceV * 10;
                            ushort otherV = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = otherV * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    //自锁
                    case 0xED:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            var offset = 0;
                            // One two-byte value goes unscaled into SystemCfgs[3] entry 0,
                            // followed by a one-second success pulse.
                            var openTime = (ushort)((buffer[offset++] << 8) + buffer[offset++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = openTime;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    //获取协议类型
                    case 0xEB:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            var offset = 0;
                            // Only a payload of exactly three bytes is accepted, read in order as
                            // CAN protocol, RS-485 protocol and mode. Any other length sets all
                            // three to -1.
                            if (buffer.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = buffer[offset++];
                                BmsInstance.ProtocolSetting.RS485Protocol = buffer[offset++];
                                BmsInstance.ProtocolSetting.Mode = buffer[offset++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    //获取协议名称
                    case 0x60:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            var offset = 0;
                            // Layout: a CAN count n, then n serial bytes, then an RS-485 count m
                            // and m serial bytes. For example, 2, 1, 5, 1, 3 gives CAN serials 1
                            // and 5 and RS-485 serial 3. New items are appended to whatever the
                            // lists already hold.
                            var curcule = buffer[offset++];
                            BmsInstance.CANProtocolNumber = curcule;
                            for (int i = 0; i < curcule; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(buffer[offset++]));
                            }
                            var rs485Cur = buffer[offset++];
                            BmsInstance.RS485ProtocolNumber = rs485Cur;
                            for (int i = 0; i < rs485Cur; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(buffer[offset++]));
                            }
                        }
                        break;
                    //获取协议编号
                    case 0x61:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            var offset = 0;
                            var ProtocolName = string.Empty;
                            var length = buffer[offset++];
                            // PACKCOMMAND steers decoding. Byte 0 selects the character mode, byte
                            // 1 equal to 1 picks the RS-485 list (any other value picks the CAN
                            // list), and byte 2 must equal the reply's count, otherwise the whole
                            // reply is ignored.
                            var isChinese = _rpack.PACKCOMMAND[0] == 0;
                            if (length == _rpack.PACKCOMMAND[2])
                            {
                                var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < length; i++)
                                {
                                    // Each entry is a serial byte followed by a NUL-terminated
                                    // name. Reading also stops at the end of the payload if no NUL
                                    // follows.
                                    var protocolNumber = buffer[offset++];
                                    var protocolName = "";
                                    if (isChinese)
                                    {
                                        // When PACKCOMMAND[0] is 0, the name is built up one ASCII
                                        // character at a time.
                                        while (offset < buffer.Length)
                                        {
                                            var cur = Encoding.ASCII.GetString(buffer, offset++, 1);
                                            if (cur == "\0")
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                protocolName += cur;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the raw name bytes are collected and decoded
                                        // as UTF-8 when the first byte is 0xE0–0xEF (its hex text
                                        // starts with E), and as GB2312 in all other cases. An
                                        // empty name decodes to an empty string.
                                        var temp = new List<byte>();
                                        while (offset < buffer.Length)
                                        {
                                            byte cur = buffer[offset++];
                                            if (cur == 0)
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                temp.Add(cur);
                                            }
                                        }
                                        if (BitConverter.ToString(temp.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            protocolName = Encoding.UTF8.GetString(temp.ToArray());
                                        }
                                        else
                                        {
                                            protocolName = Encoding.GetEncoding("GB2312").GetString(temp.ToArray());
                                        }
                                    }
                                    // The name is stored on the list item with the matching
                                    // serial. Serials not already in the list from a 0x60 reply
                                    // are skipped.
                                    var et = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (et != null)
                                        et.ProtocolName = protocolName;
                                }
                            }
                        }
                        break;
                    //设置CAN通讯协议
                    case 0x62:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] buffer = _rpack.Bytes;
                            var offset = 0;
                            // A two-byte reply holds the CAN and RS-485 serials currently in use,
                            // and each is converted to its position in the matching list. For
                            // example, CAN serials 1, 5 with reply byte 5 give CanProtocol 1. A
                            // serial that is not found leaves the previous value unchanged.
                            if (buffer.Length == 2)
                            {
                                var canProtocol = buffer[offset++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                var rs485Protocol = buffer[offset++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 on both branches of this case, unlike the -1
                                // that 0xEB uses for a bad length.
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
                    //检验主机密钥是否正确
                    case 0xFF:
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Feedback is shown only for a zero result code with more than 25
                            // payload bytes whose first byte is 0xE5. The first 25 bytes are then
                            // compared with the inline table: a match pulses ShowSuccess and a
                            // mismatch ShowErr. Any other reply only calls RestoreStatus.
                            if (_rpack.num == 0x00) //验证成功
                            {
                                var package = _rpack.Bytes;
                                if (package.Length > 25 && package[0] == 0xE5)
                                {
                                    byte[] blackbox = new byte[] { 0xE5, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                                    if (package.Take(25).SequenceEqual(blackbox))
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
                            break;
                        }
                        break;
                    default:
                        // Any other command with a payload is treated as a plain write
                        // acknowledgement: result 0x00 pulses success for one second, and anything
                        // else pulses error for two. A null payload is ignored without calling
                        // RestoreStatus.
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.num != 0x00)//写入不成功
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
    }
}
