/*
 * Decodes reply frames from a battery management board received over a serial link and pushes the
 * results into shared application state. AnalyseData switches on the frame's command byte. Each
 * branch reads the payload of the RecivePack and writes values into BmsInstance: live readings,
 * alarm and protection states, version and production strings, history records, configuration
 * forms and protocol lists. Most branches also call GlobalMaster.RestoreStatus. Outcomes are shown
 * by raising and dropping ShowSuccess or ShowErr on background tasks, configuration replies
 * advance a ReadStatu step counter out of 15, and on-screen collections are changed through
 * DispatcherHelper; rejected live-data frames are logged when logging is on and counted in
 * TaskManager.errIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_WELNOTEC_V10: LorlaTec.Abstract.RS232Protocal
    {
       /// <summary>
       /// Handles one received frame: _rpack.cmd picks the branch, _rpack.Bytes is the payload, and
       /// _rpack.num acts as a status code in most branches, where any nonzero value is shown as an
       /// error. When Bytes is null, every branch except 0x63 and 0xA1 does nothing at all, not
       /// even RestoreStatus.
       /// </summary>
       public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // The 0x63 reply is handled without looking at Bytes. A num of 0x09 is shown as a
                // failure notice on the UI thread, and any other num flashes ShowSuccess for one
                // second; RestoreStatus runs in both paths.
                case 0x63://关进程命令应答
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it goes through CheckBeginInvokeOnUI,
                        // which runs it at once on the UI thread and otherwise posts it to the
                        // dispatcher without waiting.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The one-second success flash runs on a thread-pool task so the Sleep
                        // does not hold up frame handling; the same pattern, with two seconds for
                        // errors, recurs throughout the method.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00://设置从机地址请求应答
                    {
                        // Replies shorter than 20 bytes are ignored entirely, including
                        // RestoreStatus. The whole payload is decoded as ASCII and every NUL and
                        // space is removed, so a padded "AB 12\0\0" becomes "AB12" before it is
                        // stored in OldProtocol.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            var str = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")?.Replace(" ", "");
                            BmsInstance.OldProtocol = $"{str}";
                        }
                    }
                    break;
                // Only the first payload byte is used, as the count passed to InitPACKS. The
                // communication entry keyed by the SelectPack of SerialConnectViewModel, not by
                // BmsInstance.SelectPack, is reset to 0 and TaskManager.Analysed is set; this
                // branch does not call RestoreStatus.
                case 0x90://协议/总组数个数请求
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                // Live analog data, of which only packs[0] is used; PACKAnalog parses it using the
                // frame's address and InfoLen. The frame is kept only when the summed cell
                // voltages lie within 80% to 120% of the reported pack voltage, and a frame
                // outside that range is discarded.
                case 0x42://模拟量请求数据 
                    if (_rpack.Bytes != null)
                    {
                        var analogs = new LorlaTec.Interface.PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analogs != null && analogs.packs[0] != null)
                        {
                            var totalVoltage = 0.0;
                            // CurrentAdr is set before the voltage check, so it changes even for
                            // frames that are then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analogs.packs[0].SingleBatteryVoltages)
                            {
                                totalVoltage += item;
                            }
                            // Worked bounds: with PackAllVoltage 52000 the cell sum must lie
                            // between 41600 and 62400 inclusive. A sum of 40000 fails, so the
                            // frame is logged, errIndex rises, and the break leaves the switch
                            // with no data update and no RestoreStatus.
                            if (totalVoltage < analogs.packs[0].PackAllVoltage * 0.8 || totalVoltage > analogs.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // Every write targets MonitoringData[SelectPack - 1], so SelectPack is
                            // 1-based and must be at least 1. Pack voltage is scaled by 1/1000 and
                            // current by 1/100, so 52000 becomes 52.0 and 1250 becomes 12.5. SOH,
                            // SOC, cycles and capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogs.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogs.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogs.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogs.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogs.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogs.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogs.packs[0].PackFullyCapacity;
                            // Independent voltage and current use the same 1/1000 and 1/100
                            // scaling as the pack values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogs.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogs.packs[0].IndependentCurrent / 100.0;
                            // The cell list and the derived max, min and spread are updated only
                            // when the frame reports at least one cell; with zero cells the
                            // previous list and statistics stay as they were.
                            if (analogs.packs[0].BatteryNum > 0)
                            {
                                // The collection is rebuilt on the UI thread. The lambda captures
                                // analogs, so the rebuild reads this frame's values even if it
                                // runs after the method has returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
//如果已经有个数据，就保存之前的告警状态
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Alarm and balancing flags are not carried in this frame
                                        // (0x44 writes them), so they are copied out before Clear
                                        // and re-applied by position. They are reused only if the
                                        // old list had at least as many cells as the new one: 16
                                        // old and 15 new keeps the first 15, while 15 old and 16
                                        // new resets every cell to Normal and not balanced.
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var isBalanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                        isBalanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < analogs.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[0].SingleBatteryVoltages[i], alarms.Count >= analogs.packs[0].BatteryNum ? alarms[i] : PACKData.AlarmEnum.Normal, isBalanceds.Count >= analogs.packs[0].BatteryNum ? isBalanceds[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // With no earlier cells, the list is filled with the
                                        // two-argument constructor, leaving alarm and balance
                                        // state to that constructor.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < analogs.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analogs.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max, min and their positions come from the frame's array on the
                                // calling thread, not from the collection being rebuilt on the UI
                                // thread. Array.IndexOf returns the first match, made 1-based:
                                // voltages [3300, 3350, 3350] give max 3350 at index 2, min 3300
                                // at index 1 and a difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogs.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogs.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature labelling: the last two channels take the MOS and ENV
                            // resource names, and all earlier ones take TemperatureHeader plus a
                            // 1-based number. With 6 channels, indices 0 to 3 become header 1 to
                            // 4, index 4 is MOS and index 5 is ENV; with one channel it is
                            // labelled ENV, and with two they are MOS and ENV.
                            if (analogs.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Temperature alarms are kept per position: entry i reuses
                                        // the old alarm whenever the old list had more than i
                                        // entries. The cell list differs, keeping alarms only when
                                        // the whole old list is long enough.
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < analogs.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogs.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw temperatures are tenths with an offset of
                                                // 2730, rounded to one decimal: 2980 gives (2980 -
                                                // 2730) x 0.1 = 25.0, and 2600 gives -13.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == analogs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == analogs.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: the same labelling and conversion, with the
                                        // alarm left to the TemperatureInfo constructor.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < analogs.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogs.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogs.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analogs.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // Only a frame that passed the checks reaches here.
                            // CurrentMonitoringData is pointed at the selected pack's entry,
                            // RestoreStatus runs, and return skips the length-error logging below.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                            return;
                        }
                        // Reached when PACKAnalog produced no first pack; the frame is counted as
                        // an error and RestoreStatus is not called.
                        if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                        {
                            LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                        }
                        BootStrapper.Resolve<TaskManager>().errIndex++;
                    }
                    break;
                // Alarm and status frame. Any exception while parsing or applying it is caught,
                // logged when logging is on and counted in errIndex, so an exception here does not
                // leave AnalyseData.
                case 0x44://告警请求数据
                    if (_rpack.Bytes != null)
                    {
                       try
                        {
                            var alarms = new LorlaTec.Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            // VAlarm takes the pack-voltage alarm. The next line expands the two
                            // equalisation status bytes into per-cell flags with
                            // BalancedStatus2Array, read below with the same index as the cell
                            // alarms.
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                            //更改均衡状态
                            var ab = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                            //单体电压
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                // Per-cell alarms and balance flags are applied only when the
                                // alarm array is as long as the cell list built from the last 0x42
                                // frame. This frame must therefore follow an analog frame with the
                                // same cell count; on a mismatch the cell entries are left
                                // unchanged.
                                for (var i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = ab[i];
                                }
                            }
                            //温度
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                // Temperature alarms follow the same rule: they land only when
                                // their count matches the channels created by the last analog
                                // frame.
                                for (var i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // Status bits: ProtectStates2 bit 7 is the full-charge flag, and
                            // InstructionsStates bit 1 drives the charge MOS state, bit 2
                            // discharge MOS, bit 7 heater, bit 5 ACin and bit 0 Limit. For
                            // InstructionsStates 0x26, charge MOS, discharge MOS and ACin are set
                            // while heater and Limit are clear.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // Charge and discharge current flags come from the sign of the current
                            // stored by the last analog frame, not from this frame; a current of
                            // exactly 0 clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm and limit enables are inverted, a set bit meaning
                            // disabled, while the beep enable follows bit 0 directly:
                            // ControlStates 0x21 gives LED off, limit on and beep on.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x1);
                            // The fault, protection and warning texts are stored per pack, then
                            // copied into the Current properties for the selected pack; the
                            // protection text also takes InstructionsStates.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // While DefaultStatus is true, the first alarm frame seeds the
                            // "0x99_0809" system config entry from ControlStates bit 3, inverted.
                            // It then clears the flag, so later frames leave that setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                       catch (Exception ex)
                        {
                            // The exception text is logged; this path does not call RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Only the first 20 bytes are decoded, with NULs and spaces removed, and the
                // result is stored in SoftWareVersion.
                case 0xC1://协议版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "")?.Replace(" ", "");
                        BmsInstance.SoftWareVersion = $"{str}";
                    }
                    break;
                // The last 10 bytes of the payload form the hardware version and everything before
                // them the software version; a 30-byte payload gives bytes 0 to 19 and 20 to 29.
                // NULs and spaces are removed from both.
                case 0xC6://软件版本号 硬件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var indexSplit = _rpack.Bytes.Length - 10;
                        var str1 = Encoding.ASCII.GetString(_rpack.Bytes, 0, indexSplit)?.Replace("\0", "")?.Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = $"{str1}";
                        var str2 = Encoding.ASCII.GetString(_rpack.Bytes, indexSplit, 10)?.Replace("\0", "")?.Replace(" ", "");
                        BmsInstance.HardwareVersion = $"{str2}";
                    }
                    break;
                case 0xC2://生产信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen / 2 characters are read from the payload, the first 20 going to
                        // the BMS string and the rest to the PACK string. InfoLen 80 gives 40
                        // characters: 0 to 19 for BMS and 20 to 39 for PACK.
                        var indexSplit = _rpack.InfoLen / 2;
                        var flag = false;

                        var pack = string.Empty;
                        var bms = string.Empty;


                        for (var i = 0; i < indexSplit; i++)
                        {
                            if (i <= 19)
                            {
                                // Each step decodes the whole payload as ASCII and takes the
                                // single character at position i.
                                var inpo = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bms += inpo;
                            }
                            else
                            {
                                flag = true;
                                // For i of 20 or more, this test reduces to i < indexSplit, so
                                // each such character is appended.
                                if (i - 20 < indexSplit - 20)
                                {
                                    var infos = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack += infos;
                                }
                            }
                        }
                        bms = bms?.Replace("\0", "")?.Replace(" ", "");
                        // PACKInfo is replaced only when reading went past the first 20
                        // characters; BMSInfo is always replaced, even with an empty string.
                        if (flag)
                        {
                            pack = pack?.Replace("\0", "")?.Replace(" ", "");
                            BmsInstance.PACKInfo = $"{pack}";
                        }
                        BmsInstance.BMSInfo = $"{bms}";
                    }
                    break;
                // History record. RestoreStatus runs first, and an empty payload clears
                // IsReadBoardRecords and returns. All multi-byte values are big-endian: six
                // date-time bytes, a cell count then that many 16-bit cell values, a temperature
                // count then that many 16-bit temperatures, signed current, total voltage and
                // remaining and full capacity as 16-bit values, five status bytes and an optional
                // command byte.
                case 0xA1://电压温度记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            var bytes = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = 1;
                            var index = 0;
                            var dt = string.Empty;
                            // The year byte is an offset from 2000 and no field is zero-padded, so
                            // bytes 24, 3, 5, 9, 7, 2 give "2024-3-5 9:7:2", unlike the padded
                            // format used for 0xB1.
                            dt += (bytes[index++] + 2000).ToString();
                            dt += "-";
                            dt += bytes[index++].ToString();
                            dt += "-";
                            dt += bytes[index++].ToString();
                            dt += " ";
                            dt += bytes[index++].ToString();
                            dt += ":";
                            dt += bytes[index++].ToString();
                            dt += ":";
                            dt += bytes[index++].ToString();
                            data.DataTime = dt;//时间
                            // Index numbers records from 1 using the count of BoardData at parse
                            // time; the record itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            //电池组点数  
                            var bms = bytes[index++];
                            for (var i = 0; i < bms; i++)
                            {
                                // Each pair is read high byte first, because C# evaluates the left
                                // index++ before the right one: 0x0C, 0xE4 gives 3300.
                                data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));
                            }
                            //温度个数
                            var tem = bytes[index++];
                            for (var i = 0; i < tem; i++)
                            {
                                // Temperatures are tenths with an offset of 2730: 0x0B, 0xA4 is
                                // 2980, which gives 25.0.
                                var T = (((ushort)((bytes[index++] << 8) + bytes[index++])) - 2730) / 10.0;
                                data.Temperatures.Add(T);
                            }
                            //总电流 
                            data.Current = ((short)((bytes[index++] << 8) + bytes[index++])) / 100.0;
                            //总电压
                            data.TotalVoltage = ((ushort)((bytes[index++] << 8) + bytes[index++])) / 1000.0;
                            //剩余容量
                            data.RemainingCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                            //满充容量
                            data.FullCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                            //SOC
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            // Current was read as a signed 16-bit value over 100 (0xFF, 0x9C gives
                            // -1.0), total voltage over 1000, and both capacities times 10. SOC is
                            // remaining over full times 100, rounded and then clamped to the range
                            // 0 to 100.
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            data.SOC = soc;

                            // Five status bytes follow in fixed order and feed the text helpers
                            // below. The third goes to the fault text with a zero second byte, the
                            // first two go with the command byte to the protection text, and the
                            // last two go to the warning text.
                            var front_power = bytes[index++];
                            var end_power = bytes[index++];
                            var bms_power = bytes[index++];
                            var can_power = bytes[index++];
                            var chk_power = bytes[index++];
                            byte cmd = 0;
                            // The command byte is read only when at least one byte remains after
                            // the five status bytes; otherwise 0 is passed to the protection text.
                            if (bytes.Count() >= index + 1)
                                cmd = bytes[index++];

                            //单体压差最大最小
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            // Max above and Min here throw on a record with no cells, and the
                            // catch below turns that into stopping the read.
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            //故障
                            data.ErrMsg = GetFaultStr(bms_power, 0);
                            //保护
                            data.ProtectMsg = GetProtectStr(front_power, end_power, cmd);
                            //告警
                            data.WarnningMsg = GetAlarmStr(can_power, chk_power);
                            // Column generation is requested with this record's cell and
                            // temperature counts while isGenedSaveRecordsCloumn is false; this
                            // branch never sets that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {

                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count), "GenBoardColumn");

                            }
                            // The record is added on the UI thread, and the "ScrollLast1" message
                            // is then sent from there.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any exception while parsing, such as a payload shorter than its
                            // counts require, stops record reading and drops the frame;
                            // RestoreStatus has already run.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                    }
                    else
                    {
                        // A null payload also stops record reading; the resolved TaskManager is
                        // not used further.
                        var boo8 = BootStrapper.Resolve<TaskManager>();
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // Device time reply: the year byte is an offset from 2000 and the other fields are
                // padded to two digits, so 24, 3, 5, 9, 7, 2 gives "2024-03-05 09:07:02". Success
                // is then flashed for one second without checking num.
                case 0xB1://设置时间回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var time = string.Empty;
                        time += (bytes[0] + 2000).ToString();
                        time += "-";
                        time += bytes[1].ToString("D2");
                        time += "-";
                        time += bytes[2].ToString("D2");
                        time += " ";
                        time += bytes[3].ToString("D2");
                        time += ":";
                        time += bytes[4].ToString("D2");
                        time += ":";
                        time += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = $"{time}";
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Configuration write reply: a nonzero num clears ShowExecuting and flashes
                // ShowErr for two seconds. Either way, ReadStatu shows the localized Writing text
                // with this command's step, 1 of 15. Step numbers follow the sequence, not the
                // command codes: 0xD4 is step 4 and 0xD6 is step 3.
                case 0xD0://获取故障状态和设置电池串数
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
                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(1/15)";
                    }
                    break;
                // Configuration read reply for FormCfg1[0], decoded even when num is nonzero. The
                // 8-byte layout is an enable byte, then warning, protection and recovery
                // thresholds as big-endian 16-bit values scaled by 1/1000 to three decimals, then
                // a delay byte times 100. Warning bytes 0x0E, 0x10 (3600) give "3.600", and a
                // delay byte of 20 gives "2000".
                case 0xD1://读取获取故障状态和设置电池串数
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(1/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        var prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(prot / 1000.0, 3).ToString("F3"));
                        var protc = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(protc / 1000.0, 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue($"{delay * 100}");
                    }
                    break;
                // Write reply for step 2, handled like 0xD0.
                case 0xD2://配置1 低压写参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(2/15)";
                    }
                    break;
                // Read reply for FormCfg1[1], with the same 8-byte layout and scaling as 0xD1, at
                // step 2.
                case 0xD3://配置1 低压读参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(2/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        var prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(prot / 1000.0, 3).ToString("F3"));
                        var protc = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(protc / 1000.0, 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue($"{delay * 100}");
                    }
                    break;
                // Write reply for step 4, handled like 0xD0.
                case 0xD4://配置2 低压写参数回复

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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(4/15)";
                    }
                    break;
                // Read reply filling FormCfg1[2] at step 4, with the same 8-byte layout and
                // scaling as 0xD1.
                case 0xD5://配置2  SOC写参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(4/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        var prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(prot / 1000.0, 3).ToString("F3"));
                        var protc = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(protc / 1000.0, 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue($"{delay * 100}");
                    }
                    break;
                // Write reply for step 3, which comes before step 4 although its command code is
                // higher.
                case 0xD6://配置2  PACK写参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(3/15)";
                    }
                    break;
                // Read reply filling FormCfg1[3] at step 3, with the same layout and scaling as
                // 0xD1.
                case 0xD7://配置2  PACK写参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(3/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnning / 1000.0, 3).ToString("F3"));
                        var prot = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(prot / 1000.0, 3).ToString("F3"));
                        var protc = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(protc / 1000.0, 3).ToString("F3"));
                        var delay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue($"{delay * 100}");
                    }
                    break;
                // Write reply for step 5.
                case 0xD8://电池参数配置01，电池类型；额定电压；额定容量；循环次数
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(5/15)";
                    }
                    break;
                // Read reply for BmsCfgs[0]: an enable byte, two big-endian 16-bit values stored
                // unscaled in Configs[0] and Configs[1], then a byte times 100 for Configs[2], so
                // 5 becomes 500.
                case 0xD9://电池参数配置01，电池类型；额定电压；额定容量；循环次数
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(5/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var electricity_type = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(electricity_type);
                        var rated_voltage = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(rated_voltage);
                        var cycle_times = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(cycle_times * 100);
                    }
                    break;
                // Write reply for step 6.
                case 0xDA://均衡参数及小电流告警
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(6/15)";
                    }
                    break;
                // Read reply for BmsCfgs[2] Configs 0 to 2, after an enable byte. The two 16-bit
                // fields are read as signed and stored as absolute values, so 0xFF, 0x38 (-200) is
                // stored as 200; the last byte is multiplied by 100.
                case 0xDB://均衡参数及小电流告警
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(6/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        var xz = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(xz));
                        var kz = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(kz));
                        var jh = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(jh * 100);
                    }
                    break;
                // Write reply for step 9.
                case 0xDC://配置2，高低温、其他写参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(9/15)";
                    }
                    break;
                // Read reply for FormCfg2[0] and FormCfg2[2], which share the single enable byte.
                // Six big-endian 16-bit thresholds follow, each divided by 10 and reduced by 273
                // to two decimals: 2980 gives 298.0 - 273 = "25.00", and 2530 gives "-20.00".
                case 0xDD://配置2，高低温、其他读参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(9/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        var gwwarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(gwwarnning / 10.0, 2))-273).ToString("F2"));
                        var gwg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(gwg / 10.0, 2))-273).ToString("F2"));
                        var gwh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(gwh / 10.0, 2))-273).ToString("F2"));

                        // The second entry copies the enable state instead of reading another
                        // byte, so its three values start right after the first three.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var gwarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(gwarnning / 10.0, 2))-273).ToString("F2"));
                        var gg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(gg / 10.0, 2))-273).ToString("F2"));
                        var gh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(gh / 10.0, 2))-273).ToString("F2"));
                    }
                    break;
                // Write reply for step 10.
                case 0xDE://配置2，高低温、其他读参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(10/15)";
                    }
                    break;
                // Read reply for FormCfg2[1] and FormCfg2[3], with the same layout, shared enable
                // byte and conversion as 0xDD.
                case 0xDF://配置2，高低温、其他读参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(10/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        var qgwwarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(qgwwarnning / 10.0, 2))-273).ToString("F2"));
                        var qgwg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(qgwg / 10.0, 2))-273).ToString("F2"));
                        var qgwh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(qgwh / 10.0, 2))-273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var qgarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(qgarnning / 10.0, 2))-273).ToString("F2"));
                        var qgg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(qgg / 10.0, 2))-273).ToString("F2"));
                        var qgh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(qgh / 10.0, 2))-273).ToString("F2"));
                    }
                    break;
                // Write reply for step 7.
                case 0xE2://均衡参数原软件回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(7/15)";
                    }
                    break;
                // Read reply for BmsCfgs[2] Configs 3 and 4, with no enable byte. The signed
                // 16-bit value is stored as its absolute value, and the following byte is
                // multiplied by 25, so 8 becomes 200.
                case 0xE3://均衡参数原软件回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(7/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var xz = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(xz));

                        var kz = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(kz * 25);

                    }
                    break;
                // Write reply for step 11.
                case 0xE4://循环周期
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(11/15)";
                    }
                    break;
                // Read reply for step 11: only the first byte is used, times 25, for
                // BmsCfgs[2].Configs[5].
                case 0xE5://循环周期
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(11/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var kz = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(kz * 25);

                    }
                    break;
                // Write reply for step 13.
                case 0xA8://从机测量调整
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(13/15)";
                    }
                    break;
                // Read reply for step 13: a big-endian 16-bit value scaled by 1/1000 (3300 gives
                // 3.3) for BmsCfgs[3].Configs[2], and a raw 16-bit value for Configs[3].
                case 0xA0://从机测量调整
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(13/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var dy = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(dy/1000.0);
                        var wd = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(wd);
                    }
                    break;
                // Write reply for step 12.
                case 0xB5://从机测量调整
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(12/15)";
                    }
                    break;
                // Read reply for step 12, with the same layout as 0xA0 but filling BmsCfgs[3]
                // Configs 0 and 1.
                case 0xB6://从机测量调整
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(12/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var dy = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(dy/1000.0);
                        var wd = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(wd);
                    }
                    break;
                // Write reply for step 8.
                case 0xAE://从机SOC及休眠时间调整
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
                    }
                    break;
                // Read reply for step 8, filling BmsCfgs[1] with a 16-bit value over 1000, a raw
                // 16-bit value and a raw byte, 5 bytes in all.
                case 0xAF://从机SOC及休眠时间调整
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(8/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var dy = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(dy/1000.0);
                        var wd = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(wd);
                        var xxzt = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(xxzt);
                    }
                    break;
                // Write reply for step 14.
                case 0xE0://其他温度参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Writing")+ "(14/15)";
                    }
                    break;
                // Read reply for FormCfg2[4]: an enable byte and three thresholds converted as in
                // 0xDD, with no paired entry.
                case 0xE1://其他温度参数回复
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

                        BmsInstance.ReadStatu=ResourceManager.Current.GetStringResourceByKey("Reading")+ "(14/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        var qgwwarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(qgwwarnning / 10.0, 2))-273).ToString("F2"));
                        var qgwg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(qgwg / 10.0, 2))-273).ToString("F2"));
                        var qgwh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(qgwh / 10.0, 2))-273).ToString("F2"));
                    }
                    break;
                // 0xE6 is the final write reply. ShowExecuting is cleared whatever num is, and
                // ReadStatu is emptied, which removes the step counter; a nonzero num still
                // flashes the error.
                case 0xE0 + 0x06://保存配置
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // 0xE7 is the final read reply. It clears ShowExecuting and ReadStatu like 0xE6,
                // then fills FormCfg2[6] and FormCfg2[5] in that order, the second sharing the
                // first's enable byte, with the same conversion as 0xDD.
                case 0xE1 + 0x06://读取温度配置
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        var gwwarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(gwwarnning / 10.0, 2))-273).ToString("F2"));
                        var gwg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(gwg / 10.0, 2))-273).ToString("F2"));
                        var gwh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(gwh / 10.0, 2))-273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var gwarnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(gwarnning / 10.0, 2))-273).ToString("F2"));
                        var gg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(gg / 10.0, 2))-273).ToString("F2"));
                        var gh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(gh / 10.0, 2))-273).ToString("F2"));
                    }
                    break;
                // Unlike the configuration replies, these branches assign the SetValue property
                // directly. Three big-endian 16-bit values times 10 go to SystemCfgs[5] Configs 0
                // to 2 (0x00, 0x32 gives 500), and success is flashed without checking num.
                case 0xA6://设置保护参数回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var deltat = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = deltat * 10;
                        var deltav = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = deltav * 10;
                        var deltai = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = deltai * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One big-endian 16-bit value is stored unscaled in SystemCfgs[3].Configs[0];
                // success is flashed without checking num.
                case 0xED://设置加密充电功能开关
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var bj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = bj;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The first byte is stored in SystemCfgs[8].Configs[0], and success is flashed
                // without checking num.
                case 0x92://设置wifi配网回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var bj = bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = bj;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // The first byte is stored in SystemCfgs[8].Configs[1], and success is flashed
                // without checking num.
                case 0x94://wifi波特率回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        var bj = bytes[index++];
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = bj;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Only a payload of exactly three bytes is accepted, giving the CAN protocol,
                // RS485 protocol and mode in that order; any other length sets all three to -1.
                case 0xEB://协议选择回复
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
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
                // The payload holds two count-prefixed lists of protocol serial bytes, CAN first:
                // [2, 5, 7, 1, 3] gives CAN serials 5 and 7 and RS485 serial 3. Items are
                // appended, and this branch does not clear either list first.
                case 0x60://查询所有协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var can_number = bytes[index++];
                        BmsInstance.CANProtocolNumber = can_number;
                        for (var i = 0; i < can_number; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }

                        var rs485_number = bytes[index++];
                        BmsInstance.RS485ProtocolNumber = rs485_number;
                        for (var i = 0; i < rs485_number; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                // Protocol names are used only when the reply's count byte equals PACKCOMMAND[2].
                // PACKCOMMAND[1] of 1 selects the RS485 list and any other value the CAN list, and
                // PACKCOMMAND[0] of 0 selects ASCII names. Each entry is a serial byte followed by
                // a name ending at a NUL byte or at the end of the payload.
                case 0x61://协议名称
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var number = bytes[index++];
                        var packType = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            var protocolItemList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (var i = 0; i < number; i++)
                            {
                                var protocolNumber = bytes[index++];
                                var protocolName = "";
                                if (packType)
                                {
                                    while (index < bytes.Length)
                                    {
                                        // In ASCII mode the name is built one character at a time
                                        // until a NUL character.
                                        var tempName = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (tempName == "\0") break;
                                        protocolName += tempName;
                                    }
                                }
                                else
                                {
                                    // Otherwise the name bytes are collected up to a zero byte,
                                    // and the encoding is chosen from the first byte's hex text. A
                                    // leading E, as for 0xE4, selects UTF-8, and anything else, as
                                    // for 0xC4, selects GB2312; an empty name gives an empty hex
                                    // string and so decodes through GB2312 to an empty string.
                                    var divideLateByteLst = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        byte divieLaterByte = bytes[index++];
                                        if (divieLaterByte == 0) break;
                                        divideLateByteLst.Add(divieLaterByte);
                                    }

                                    if (BitConverter.ToString(divideLateByteLst.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = System.Text.Encoding.UTF8.GetString(divideLateByteLst.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = System.Text.Encoding.GetEncoding("GB2312").GetString(divideLateByteLst.ToArray());
                                    }
                                }

                                // Names are attached by serial; a serial with no matching item
                                // from the 0x60 lists is skipped.
                                var temp = protocolItemList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (temp != null)
                                {
                                    temp.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                // Only a two-byte payload is used. Each byte is a serial converted to its position
                // in the CAN or RS485 list, so with CAN serials [5, 7] a byte of 7 sets
                // CanProtocol to 1, and a serial missing from the list leaves that setting
                // unchanged. Mode becomes -2 in both paths, while the CAN and RS485 settings
                // become -1 only for other lengths.
                case 0x62://拨码协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length == 2)
                        {
                            var canType = bytes[index++];
                            for (var i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canType)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var n485Type = bytes[index++];
                            for (var i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == n485Type)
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

            // For an 0xFF reply with a payload, RestoreStatus always runs. Feedback is shown only
            // when num is 0 and the payload is longer than 25 bytes and begins with 0xE5; the
            // first 25 bytes are then compared with a fixed 25-byte sequence, flashing success on
            // a match and the error otherwise. Other 0xFF payloads show nothing.
            case 0xFF:  //增加隔离命令识别
                if (_rpack.Bytes != null)
                {
                    GlobalMaster.RestoreStatus();
                    if (_rpack.num == 0)
                    {
                        byte[] bytes = _rpack.Bytes;
                        if (bytes.Length > 25 && bytes[0] == 0xE5)
                        {
                            byte[] targetSequence = new byte[]
                            {
                            0xE5,0xA4,0x8D,0xE4,0xBD,0x8D,0xE5,0xAF,0x84,0xE5,0xAD,0x98,
                            0xE5,0x99,0xA8,0xE7,0x9A,0x84,0xE5,0x80,0xBC,0xE6,0x98,0xAF,0x3A
                            };

                            // 截取前25字节并比较
                            if (bytes.Take(25).SequenceEqual(targetSequence))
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
                            // This break leaves the switch, the same as the break after the block.
                            break;
                        }
                    }
                }
                break;
                // Any other command with a payload runs RestoreStatus, and num decides the flash:
                // nonzero shows the error for two seconds, zero shows success for one second. A
                // null payload does nothing.
                default:
                    if (_rpack.Bytes!= null)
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
    }//class
}
