using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Interface;
using Panuon.UI.Silver;
using LorlaTec.Model.Monitoring;
using System.Windows.Media.Media3D;
using System.Windows;
using LorlaTec.Service;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_BP_V22 : RS232Protocal
    {
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x63:
                    //配置升级
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(new Action(() => {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        }));
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0x00:
                    // The old-protocol reply needs at least 20 bytes. NULs and spaces are stripped
                    // from the whole ASCII payload.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    //获取pack数量
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        // The first payload byte is the pack count, and it sizes the per-pack data
                        // through InitPACKS.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        var d2 = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (d2 != null && d2.packs[0] != null)
                        {
                            double totalv = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // The sum uses the raw cell values, in the same units as
                            // PackAllVoltage, so no scaling is needed before the comparison.
                            foreach (var bs in d2.packs[0].SingleBatteryVoltages)
                            {
                                totalv += bs;
                            }
                            // Sanity check on the reply: the cell voltages must sum to within ±20%
                            // of the reported pack voltage, or the frame is dropped and only
                            // errIndex grows. For example, a pack total of 52000 accepts a cell
                            // sum from 41600 to 62400.
                            if (totalv < d2.packs[0].PackAllVoltage * 0.8 || totalv > d2.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + d2.packs[0].PackAllVoltage.ToString() + "单体电压:" + totalv.ToString() + ",丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                            else
                            {
                                // Scaling follows the wire units: voltage raw/1000, current
                                // raw/100. For example, 52340 becomes 52.34 and -1250 becomes
                                // -12.5. The sign of SelectCurrent is what later marks charging or
                                // discharging.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = d2.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = d2.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = d2.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = d2.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = d2.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = d2.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = d2.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = d2.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = d2.packs[0].IndependentCurrent / 100.0;
                                if (d2.packs[0].BatteryNum > 0)
                                {
                                    // The row rebuild is queued on the UI thread. The statistics
                                    // below run right away on the calling thread from the decoded
                                    // array, not from the rows, so they do not wait for the
                                    // rebuild.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // The cell rows are rebuilt on every 0x42 reply, but the
                                        // alarm and balance flags come from the 0x44 reply. Those
                                        // flags are copied out first so the rebuild does not wipe
                                        // them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> obs_Voltage = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> obs_VoltageBalanced = new ObservableCollection<bool>();
                                            foreach (var voltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                obs_Voltage.Add(voltage.Alarm);
                                                obs_VoltageBalanced.Add(voltage.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < d2.packs[0].BatteryNum; i++)
                                            {
                                                // The old flags are reused only when the new cell
                                                // count is no larger than the old one. Otherwise
                                                // every row starts with alarm 0 and no balancing,
                                                // which also avoids indexing past the saved lists.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), d2.packs[0].SingleBatteryVoltages[i], (d2.packs[0].BatteryNum <= obs_Voltage.Count) ? obs_Voltage[i] : 0, (d2.packs[0].BatteryNum <= obs_VoltageBalanced.Count) ? obs_VoltageBalanced[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < d2.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), d2.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    }));
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = d2.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = d2.packs[0].SingleBatteryVoltages.Min();
                                    // The index is 1-based for display. When two cells tie,
                                    // IndexOf gives the first one.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(d2.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(d2.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // Example: cells with a maximum of 3350 and a minimum of 3310
                                    // give a difference of 40, in the raw cell units.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                if (d2.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // The same preserve-and-rebuild as for cells: the
                                        // temperature alarms written by 0x44 survive the rebuild
                                        // when the index still exists.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> obs_Temperature = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var tem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                obs_Temperature.Add(tem.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // With TemperatureNum of 1, the single channel is
                                            // labelled ambient, because the "< Num-2" and "==
                                            // Num-2" tests both fail for index 0.
                                            for (int i = 0; i < d2.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two temperature channels are always the
                                                // MOS and ambient sensors, and every channel before
                                                // them is numbered 1..n. The raw value is in 0.1 K
                                                // with a 2730 offset, so 2980 becomes
                                                // (2980-2730)*0.1 = 25.0.
                                                if (i < (d2.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((d2.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < obs_Temperature.Count()) ? obs_Temperature[i] : 0)));
                                                else if (i == (d2.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((d2.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < obs_Temperature.Count()) ? obs_Temperature[i] : 0)));
                                                else if (i == (d2.packs[0].TemperatureNum - 1))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((d2.packs[0].Temperatures[i] - 2730) * 0.1, 1), (PACKData.AlarmEnum)((i < obs_Temperature.Count()) ? obs_Temperature[i] : 0)));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < d2.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < (d2.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((d2.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                else if (i == (d2.packs[0].TemperatureNum - 2))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((d2.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                else if (i == (d2.packs[0].TemperatureNum - 1))
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((d2.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }));
                                }
                                // This is published after the queued UI updates. Views bound to
                                // CurrentMonitoringData may briefly show the old rows.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Clearing the per-pack communication counter and the timeout
                                // count, and setting Analysed, is how TaskManager learns that the
                                // poll got a reply. Every case that does this treats the reply as
                                // answered even if its payload is later skipped.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44:
                    //告警
                    if (_rpack.Bytes != null)
                    {
                        // Any exception inside the alarm decode, for example an index past the end
                        // of the arrays, is logged and counted like a rejected frame instead of
                        // leaving the handler.
                        try
                        {
                            var d3 = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (d3 != null && d3.packs[0] != null)
                            {
                                BmsInstance.VAlarm = d3.packs[0].PACKAllVoltage;
                                // Two equalisation bytes give one flag per cell. Index i of the
                                // flag array is read for cell i, so the cell count must stay
                                // within the bits these two bytes provide.
                                bool[] balanceArrays = BalancedStatus2Array(new byte[] { d3.packs[0].EqualisationStates1, d3.packs[0].EqualisationStates2 });
                                // Alarms are applied only when the count matches the rows built by
                                // 0x42. An alarm reply that arrives before the first voltage
                                // reply, or after a cell count change, is ignored for the cells.
                                if (d3.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == d3.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < d3.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = d3.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceArrays[i];
                                    }
                                }
                                // The temperature alarms are applied only when their count matches
                                // the displayed temperature rows, including the MOS and ambient
                                // entries.
                                if (d3.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == d3.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < d3.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = d3.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Bit masks on the status bytes: ProtectStates2 bit 7 means fully
                                // charged. InstructionsStates bit 1 is the charge MOS, bit 2 the
                                // discharge MOS, bit 7 the heater, bit 5 AC in, and bit 0 the
                                // current limit.
                                BmsInstance.PackStates.FullyCharge = (d3.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((d3.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((d3.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((d3.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (d3.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (d3.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((d3.packs[0].ErrStates2 & 0x40) == 0x40);
                                // The charge or discharge flag comes from the current last decoded
                                // by 0x42, not from this alarm reply. A current of exactly 0
                                // leaves both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // These two control bits are inverted: a set bit means the feature
                                // is off. Beep (bit 0) is not inverted.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((d3.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((d3.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((d3.packs[0].ControlStates & 0x01) == 0x01);
                                // The per-pack strings are kept in arrays indexed by SelectPack-1,
                                // and the Current* properties mirror the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(d3.packs[0].ErrStates, d3.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(d3.packs[0].ProtectStates1, d3.packs[0].ProtectStates2, d3.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(d3.packs[0].AlarmStates1, d3.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus makes this a one-shot. The 0x99_0809 setting is
                                // seeded from control bit 3 (inverted) only on the first
                                // successful alarm decode, so later user edits are not overwritten
                                // by each poll.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((d3.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0xc1:
                    //softwareversion
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // At most 20 bytes are read as the version, so a longer payload is
                        // truncated, not rejected.
                        var str = Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                case 0xc6:
                    //软件版本，硬件版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Layout: the last 10 bytes are the hardware version and everything before
                        // them is the software version. A payload under 10 bytes stops after the
                        // timeout reset, leaving both versions unchanged.
                        int index = _rpack.Bytes.Length - 10;
                        if (index < 0) break;
                        var str = Encoding.ASCII.GetString(_rpack.Bytes, 0, index).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = str;
                        var str2 = Encoding.ASCII.GetString(_rpack.Bytes, index, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = str2;
                    }
                    break;
                case 0xc2:
                    //软硬件信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Half of InfoLen, capped by the buffer length, is the number of payload
                        // bytes used. Example: InfoLen 80 gives 40 bytes, of which bytes 0..19 are
                        // BMS info and 20..39 are pack info.
                        int i = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] bms = new byte[20];
                        bool flag = false;
                        // Everything past the first 20 bytes is pack info. With 20 or fewer bytes,
                        // len is 0.
                        int len = Math.Max(i - 20, 0);
                        byte[] pack = new byte[len];
                        string bmss = string.Empty;
                        string packs = string.Empty;
                        for (int j = 0; j < i; j++)
                        {
                            if (j <= 19)
                            {
                                // The whole payload is decoded again for each character, so j must
                                // stay below the decoded string length or Substring throws.
                                string val = Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
                                bmss += val;
                            }
                            else
                            {
                                flag = true;
                                if (j - 20 < len)
                                {
                                    string val = Encoding.ASCII.GetString(_rpack.Bytes).Substring(j, 1);
                                    packs += val;
                                }
                            }
                        }
                        bmss = bmss.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is written only when the reply carries more than 20 bytes, so a
                        // short reply keeps the previous pack info and still replaces BMSInfo.
                        if (flag)
                        {
                            packs = packs.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packs;
                        }
                        BmsInstance.BMSInfo = bmss;
                    }
                    break;
                case 0xa1:
                    //历史记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty history payload marks the end of the board records and stops
                        // the reading loop.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                byte[] dt = _rpack.Bytes;
                                var data = new SinglePackData()
                                {
                                    PackNo = 1,
                                };
                                int ptr = 0;
                                string dataTime = "";
                                // The record starts with 6 bytes: year offset from 2000, month,
                                // day, hour, minute, second. Fields are not zero-padded here,
                                // unlike 0xb1; for example, 24,3,5,9,7,2 gives "2024-3-5 9:7:2".
                                dataTime += (dt[ptr++] + 2000);
                                dataTime += "-";
                                dataTime += (dt[ptr++]);
                                dataTime += "-";
                                dataTime += (dt[ptr++]);
                                dataTime += " ";
                                dataTime += (dt[ptr++]);
                                dataTime += ":";
                                dataTime += (dt[ptr++]);
                                dataTime += ":";
                                dataTime += (dt[ptr++]);
                                data.DataTime = dataTime;
                                // The record number is its 1-based position among the records
                                // already added. Because the add itself is queued on the UI
                                // thread, records decoded in quick succession may see the same
                                // count.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                int i, j;
                                {
                                    // A cell count byte comes first, then that many 2-byte
                                    // big-endian voltages. The temperature block uses the same
                                    // count-then-values form.
                                    i = dt[ptr++];
                                    for (int k = 0; k < i; k++)
                                    {
                                        data.SingleBMSVoltages.Add(((dt[ptr++] << 8) + (dt[ptr++])));
                                    }
                                }
                                {
                                    j = dt[ptr++];
                                    for (int k = 0; k < j; k++)
                                    {
                                        // Temperatures are 0.1 K with a 2730 offset: 2980 becomes
                                        // 25.0 °C.
                                        double tmp = (((dt[ptr++] << 8) + (dt[ptr++])) - 2730) / 10.0;
                                        data.Temperatures.Add(tmp);
                                    }
                                }

                                // Current is signed, so a negative value is discharge: 0xFB1E is
                                // -1250, which becomes -12.5. Voltage is unsigned /1000, and
                                // capacities are unsigned *10.
                                data.Current = ((short)((dt[ptr++] << 8) + (dt[ptr++])) / 100.00);
                                data.TotalVoltage = ((ushort)((dt[ptr++] << 8) + (dt[ptr++])) / 1000.0);
                                data.RemainingCapacity = ((ushort)((dt[ptr++] << 8) + (dt[ptr++])) * 10);
                                data.FullCapacity = ((ushort)((dt[ptr++] << 8) + (dt[ptr++])) * 10);
                                // SOC is clamped to 0..100 so a remaining capacity above full
                                // cannot show over 100%.
                                double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100.0, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                data.SOC = soc;
                                // Five status bytes always follow: protect 1 and 2, fault, alarm 1
                                // and 2. A sixth byte, the instruction states for the protect
                                // text, is optional and defaults to 0 when the record ends early.
                                byte dataBit1 = dt[ptr++];
                                byte dataBit2 = dt[ptr++];
                                byte dataBit3 = dt[ptr++];
                                byte dataBit4 = dt[ptr++];
                                byte dataBit5 = dt[ptr++];
                                byte dataBit6 = 0;
                                if (dt.Count() >= ptr + 1)
                                {
                                    dataBit6 = dt[ptr++];
                                }
                                // Max and Min need at least one cell. A record with a zero cell
                                // count throws and is handled by the catch below as an end of
                                // reading.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // Fault text uses only one byte here. The second fault byte is
                                // passed as 0 because records do not carry it.
                                data.ErrMsg = (GetFaultStr(dataBit3, 0));
                                data.ProtectMsg = (GetProtectStr(dataBit1, dataBit2, dataBit6));
                                data.WarnningMsg = (GetAlarmStr(dataBit4, dataBit5));
                                // Grid columns are generated from the first record's cell and
                                // temperature counts. Later records are assumed to have the same
                                // shape.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                }));
                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xb1:
                    //修改PACE时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var dt = _rpack.Bytes;
                        // Six bytes are needed for the clock. Each part except the year is padded
                        // to two digits: 24,3,5,9,7,2 gives "2024-03-05 09:07:02".
                        if (dt.Length < 6) break;
                        string dataTime = "";
                        dataTime += (dt[0] + 2000);
                        dataTime += "-";
                        dataTime += (dt[1].ToString("D2"));
                        dataTime += "-";
                        dataTime += (dt[2].ToString("D2"));
                        dataTime += " ";
                        dataTime += (dt[3].ToString("D2"));
                        dataTime += ":";
                        dataTime += (dt[4].ToString("D2"));
                        dataTime += ":";
                        dataTime += (dt[5].ToString("D2"));
                        BmsInstance.BMSTime = dataTime;
                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // A non-zero response number means the board refused the step. The error
                        // is flashed for two seconds, but the step label still advances.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        // The "(n/15)" labels track a 15-step configuration sequence. Write
                        // replies (0xd0, 0xd2 ...) and read replies (0xd1, 0xd3 ...) of the same
                        // group share a step number. Note that 0xd4/0xd5 are step 4 and 0xd6/0xd7
                        // are step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xd1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var recs = _rpack.Bytes;
                        int ptrs = 0;
                        // Layout of 8 bytes: enable flag, then warning, protect and recovery as
                        // big-endian values /1000 shown with 3 decimals, then a delay byte ×100.
                        // For example, 0x0E10 gives "3.600" and a delay byte of 20 gives "2000".
                        if (recs.Length < 8) break;
                        BmsInstance.FormCfg1[0].IsEnable = recs[ptrs++] != 0;
                        UInt16 bs26 = (UInt16)((recs[ptrs++] << 8) + recs[ptrs++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(bs26 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs27 = (UInt16)((recs[ptrs++] << 8) + recs[ptrs++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(bs27 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs28 = (UInt16)((recs[ptrs++] << 8) + recs[ptrs++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(bs28 / 1000.0, 3)).ToString("F3"));
                        byte bs29 = recs[ptrs++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((bs29 * 100).ToString());
                    }
                    break;
                case 0xd2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xd3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var sbs = _rpack.Bytes;
                        int ptrss = 0;
                        if (sbs.Length < 8) break;
                        BmsInstance.FormCfg1[1].IsEnable = sbs[ptrss++] != 0;
                        UInt16 bs30 = (UInt16)((sbs[ptrss++] << 8) + sbs[ptrss++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(bs30 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs31 = (UInt16)((sbs[ptrss++] << 8) + sbs[ptrss++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(bs31 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs32 = (UInt16)((sbs[ptrss++] << 8) + sbs[ptrss++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(bs32 / 1000.0, 3)).ToString("F3"));
                        byte bs33 = sbs[ptrss++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((bs33 * 100).ToString());
                    }
                    break;
                case 0xd4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xd5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var cisss = _rpack.Bytes;
                        int ptrsss = 0;
                        if (cisss.Length < 8) break;
                        BmsInstance.FormCfg1[2].IsEnable = cisss[ptrsss++] != 0;
                        UInt16 bs34 = (UInt16)((cisss[ptrsss++] << 8) + cisss[ptrsss++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(bs34 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs35 = (UInt16)((cisss[ptrsss++] << 8) + cisss[ptrsss++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(bs35 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs36 = (UInt16)((cisss[ptrsss++] << 8) + cisss[ptrsss++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(bs36 / 1000.0, 3)).ToString("F3"));
                        byte bs37 = cisss[ptrsss++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((bs37 * 100).ToString());
                    }
                    break;
                case 0xd6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xd7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var acs = _rpack.Bytes;
                        int ptra = 0;
                        if (acs.Length < 8) break;
                        BmsInstance.FormCfg1[3].IsEnable = acs[ptra++] != 0;
                        UInt16 bs38 = (UInt16)((acs[ptra++] << 8) + acs[ptra++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(bs38 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs39 = (UInt16)((acs[ptra++] << 8) + acs[ptra++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(bs39 / 1000.0, 3)).ToString("F3"));
                        UInt16 bs40 = (UInt16)((acs[ptra++] << 8) + acs[ptra++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(bs40 / 1000.0, 3)).ToString("F3"));
                        byte bs41 = acs[ptra++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((bs41 * 100).ToString());
                    }
                    break;
                case 0xd8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xd9:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bc1s = _rpack.Bytes;
                        int bc1s1 = 0;
                        // Layout of 6 bytes: enable, two unsigned 16-bit values stored raw, then a
                        // delay byte ×100.
                        if (bc1s.Length < 6) break;
                        BmsInstance.BmsCfgs[0].IsEnable = bc1s[bc1s1++] != 0;
                        UInt16 bs42 = (UInt16)((bc1s[bc1s1++] << 8) + bc1s[bc1s1++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(bs42);
                        UInt16 bs43 = (UInt16)((bc1s[bc1s1++] << 8) + bc1s[bc1s1++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(bs43);
                        byte bs44 = bc1s[bc1s1++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(bs44 * 100);
                    }
                    break;
                case 0xda:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xdb:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bc2s = _rpack.Bytes;
                        int bc2s2 = 0;
                        if (bc2s.Length < 6) break;
                        BmsInstance.BmsCfgs[2].IsEnable = bc2s[bc2s2++] != 0;
                        // These two thresholds are signed on the wire. Only their magnitude is
                        // stored, so 0xFC18 (-1000) is kept as 1000.
                        Int16 bs45 = (Int16)((bc2s[bc2s2++] << 8) + bc2s[bc2s2++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(bs45));
                        Int16 bs46 = (Int16)((bc2s[bc2s2++] << 8) + bc2s[bc2s2++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(bs46));
                        byte bs47 = bc2s[bc2s2++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(bs47 * 100);
                    }
                    break;
                case 0xdc:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xdd:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var chs = _rpack.Bytes;
                        int chs1 = 0;
                        // One 13-byte reply fills two forms, indexes 0 and 2: one enable byte,
                        // then three values per form. The second form has no enable byte of its
                        // own and copies the first.
                        if (chs.Length < 13) break;
                        BmsInstance.FormCfg2[0].IsEnable = chs[chs1++] != 0;
                        UInt16 bs48 = (UInt16)((chs[chs1++] << 8) + chs[chs1++]);
                        // Temperature thresholds are in 0.1 K with a 273 offset: 3231 gives
                        // 323.1-273 = "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(bs48 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs49 = (UInt16)((chs[chs1++] << 8) + chs[chs1++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(bs49 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs50 = (UInt16)((chs[chs1++] << 8) + chs[chs1++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(bs50 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 bs51 = (UInt16)((chs[chs1++] << 8) + chs[chs1++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(bs51 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs52 = (UInt16)((chs[chs1++] << 8) + chs[chs1++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(bs52 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs53 = (UInt16)((chs[chs1++] << 8) + chs[chs1++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(bs53 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xde:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xdf:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var cfs = _rpack.Bytes;
                        int cfs1 = 0;
                        // Same 13-byte two-form layout as 0xdd, for forms 1 and 3.
                        if (cfs.Length < 13) break;
                        BmsInstance.FormCfg2[1].IsEnable = cfs[cfs1++] != 0;
                        UInt16 bs54 = (UInt16)((cfs[cfs1++] << 8) + cfs[cfs1++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(bs54 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs55 = (UInt16)((cfs[cfs1++] << 8) + cfs[cfs1++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(bs55 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs56 = (UInt16)((cfs[cfs1++] << 8) + cfs[cfs1++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(bs56 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 bs57 = (UInt16)((cfs[cfs1++] << 8) + cfs[cfs1++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(bs57 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs58 = (UInt16)((cfs[cfs1++] << 8) + cfs[cfs1++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(bs58 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs59 = (UInt16)((cfs[cfs1++] << 8) + cfs[cfs1++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(bs59 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var cns = _rpack.Bytes;
                        int cns1 = 0;
                        // A signed 16-bit value stored as its magnitude, then one byte ×25. For
                        // example, 4 gives 100.
                        if (cns.Length < 3) break;
                        Int16 bs60 = (Int16)((cns[cns1++] << 8) + cns[cns1++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(bs60));
                        byte bs61 = cns[cns1++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(bs61 * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var cos = _rpack.Bytes;
                        int cos1 = 0;
                        if (cos.Length < 1) break;
                        // Only the first byte is used, scaled ×25.
                        byte bs62 = cos[cos1];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(bs62 * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var css = _rpack.Bytes;
                        int css1 = 0;
                        // The first word is /1000 and the second is kept raw. 0xB6 uses the same
                        // layout for the first two configs of this group.
                        if (css.Length < 4) break;
                        UInt16 bs63 = (UInt16)((css[css1++] << 8) + css[css1++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(bs63 / 1000.00);
                        UInt16 bs64 = (UInt16)((css[css1++] << 8) + css[css1++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(bs64);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var css12 = _rpack.Bytes;
                        int css121 = 0;
                        if (css12.Length < 4) break;
                        UInt16 bs65 = (UInt16)((css12[css121++] << 8) + css12[css121++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(bs65 / 1000.00);
                        UInt16 bs66 = (UInt16)((css12[css121++] << 8) + css12[css121++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(bs66);
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var csss = _rpack.Bytes;
                        int csss1 = 0;
                        // Five bytes: a word /1000, a raw word, then a raw byte with no ×100
                        // scaling, unlike the other delay bytes.
                        if (csss.Length < 5) break;
                        UInt16 bs67 = (UInt16)((csss[csss1++] << 8) + csss[csss1++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(bs67 / 1000.00);
                        UInt16 bs68 = (UInt16)((csss[csss1++] << 8) + csss[csss1++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(bs68);
                        byte bs69 = csss[csss1++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(bs69);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var css123 = _rpack.Bytes;
                        int css1231 = 0;
                        // Seven bytes is a single form: enable plus three temperature thresholds
                        // in the 0xdd encoding.
                        if (css123.Length < 7) break;
                        BmsInstance.FormCfg2[4].IsEnable = css123[css1231++] != 0;
                        UInt16 bs70 = (UInt16)((css123[css1231++] << 8) + css123[css1231++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(bs70 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs71 = (UInt16)((css123[css1231++] << 8) + css123[css1231++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(bs71 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs72 = (UInt16)((css123[css1231++] << 8) + css123[css1231++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(bs72 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // 0xE6/0xE7 end the sequence, so the executing indicator and the step
                        // label are cleared even if the board reports an error.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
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
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        var cft = _rpack.Bytes;
                        int cft1 = 0;
                        // Same two-form layout as 0xdd, but the enable flag belongs to form 6 and
                        // is copied to form 5.
                        if (cft.Length < 13) break;
                        BmsInstance.FormCfg2[6].IsEnable = cft[cft1++] != 0;
                        UInt16 bs73 = (UInt16)((cft[cft1++] << 8) + cft[cft1++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(bs73 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs74 = (UInt16)((cft[cft1++] << 8) + cft[cft1++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(bs74 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs75 = (UInt16)((cft[cft1++] << 8) + cft[cft1++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(bs75 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 bs76 = (UInt16)((cft[cft1++] << 8) + cft[cft1++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(bs76 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs77 = (UInt16)((cft[cft1++] << 8) + cft[cft1++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(bs77 / 10.0, 2) - 273).ToString("F2"));
                        UInt16 bs78 = (UInt16)((cft[cft1++] << 8) + cft[cft1++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(bs78 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xa6:
                    //系统限值
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var css = _rpack.Bytes;
                        int css1 = 0;
                        // Three unsigned words, each ×10. Unlike the configuration steps, success
                        // is always flashed here whatever the response number.
                        if (css.Length < 6) break;
                        UInt16 bs130 = (UInt16)((css[css1++] << 8) + css[css1++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = bs130 * 10;
                        UInt16 bs131 = (UInt16)((css[css1++] << 8) + css[css1++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = bs131 * 10;
                        UInt16 bs132 = (UInt16)((css[css1++] << 8) + css[css1++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = bs132 * 10;

                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xED:
                    //系统基本信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var cssw1 = _rpack.Bytes;
                        int cssw11 = 0;
                        if (cssw1.Length < 2) break;
                        UInt16 bs133 = (UInt16)((cssw1[cssw11++] << 8) + cssw1[cssw11++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = bs133;

                        Task.Factory.StartNew(new Action(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xEB:
                    //系统协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var ls = _rpack.Bytes;
                        int ptrw = 0;
                        // Exactly 3 bytes are accepted: CAN protocol, RS485 protocol and mode. Any
                        // other length sets all three to -1, which is the "unknown" marker.
                        if (ls.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = ls[ptrw++];
                            BmsInstance.ProtocolSetting.RS485Protocol = ls[ptrw++];
                            BmsInstance.ProtocolSetting.Mode = ls[ptrw++];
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
                    //系统协议列表
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var ls1 = _rpack.Bytes;
                        int ptr1 = 0;
                        // Layout: a CAN count followed by that many protocol serials, then an
                        // RS485 count followed by its serials. Each block is length-checked before
                        // it is read, so a short reply adds nothing from that block onward.
                        if (ls1.Length < 1) break;
                        byte cantyps = ls1[ptr1++];
                        // The +1 covers the RS485 count byte that follows the CAN list. For
                        // example, 3 CAN entries need at least 5 bytes: 1 count, 3 serials and the
                        // next count.
                        if (ls1.Length < ptr1 + cantyps + 1) break;
                        BmsInstance.CANProtocolNumber = cantyps;
                        for (int i = 0; i < cantyps; i++)
                        {
                            // Entries are appended, not replaced, so the lists must be cleared
                            // before a new request or they will hold duplicates.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(ls1[ptr1++]));
                        }
                        byte rs485typs = ls1[ptr1++];
                        if (ls1.Length < ptr1 + rs485typs) break;
                        BmsInstance.RS485ProtocolNumber = rs485typs;
                        for (int i = 0; i < rs485typs; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(ls1[ptr1++]));
                        }
                    }
                    break;
                case 0x61:
                    //获取协议描述
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var ls = _rpack.Bytes;
                        int ptrl = 0;
                        if (ls.Length < 1) break;
                        byte nun = ls[ptrl++];
                        // PACKCOMMAND describes the request this answers: [0] == 0 means ASCII
                        // names, [1] == 1 selects the RS485 list (otherwise CAN), and [2] is the
                        // number of entries asked for. A reply whose count differs is ignored.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        if (nun == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> pros = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nun; i++)
                            {
                                if (ptrl >= ls.Length) break;
                                byte protocolNumber = ls[ptrl++];
                                string preProtocolName = "";
                                if (isAscii)
                                {
                                    // Each entry is a serial byte followed by a name ended by a
                                    // NUL. The last name may run to the end of the buffer without
                                    // a terminator.
                                    while (ptrl < ls.Length)
                                    {
                                        string pfnChar = Encoding.ASCII.GetString(ls, ptrl++, 1);
                                        if (pfnChar == "\0")
                                        {
                                            break;
                                        }
                                        else
                                            preProtocolName += pfnChar;
                                    }
                                }
                                else
                                {
                                    List<byte> temByte = new List<byte>();
                                    while (ptrl < ls.Length)
                                    {
                                        byte b = ls[ptrl++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            temByte.Add(b);
                                        }
                                    }
                                    // A first byte in 0xE0..0xEF, whose hex text begins with "E",
                                    // is read as UTF-8. Anything else is read as GB2312. Only the
                                    // first byte decides, so a GB2312 name starting with such a
                                    // byte is decoded as UTF-8.
                                    if (BitConverter.ToString(temByte.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        preProtocolName = Encoding.UTF8.GetString(temByte.ToArray());
                                    }
                                    else
                                    {
                                        preProtocolName = Encoding.GetEncoding("GB2312").GetString(temByte.ToArray());
                                    }
                                }
                                // Names are matched to list entries by serial. A serial not
                                // present from 0x60 is silently dropped.
                                ProtocolItem temItem = pros.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (temItem != null)
                                {
                                    temItem.ProtocolName = preProtocolName;
                                }
                            }
                        }
                    }

                    break;
                case 0x62:
                    //获取当前协议
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        var ls = _rpack.Bytes;
                        int ptrl = 0;
                        // Exactly two bytes: CAN serial then RS485 serial. Each is turned into its
                        // position in the list from 0x60; if no entry matches, the previous
                        // selection stays.
                        if (ls.Length == 2)
                        {
                            var canp = ls[ptrl++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canp)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var ps485 = ls[ptrl++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == ps485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode -2 is used on both paths of this reply, unlike the -1 of 0xEB.
                            BmsInstance.ProtocolSetting.Mode = (int)(-2);
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = (int)(-2);
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] ls = _rpack.Bytes;
                            // On a response number of 0, success needs a payload longer than 25
                            // bytes whose first 25 bytes equal the fixed prefix below. Any other
                            // such payload flashes an error, and payloads of 25 bytes or fewer
                            // show nothing.
                            if (ls.Length > 25 && ls[0] == 0xE5)
                            {
                                byte[] pzzh = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (ls.Take(25).SequenceEqual(pzzh))
                                {
                                    Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() => {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }
                            }
                        }
                    }
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any command not listed is judged only by its response number: non-zero
                        // flashes the error, and zero counts as answered and flashes success.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Task.Factory.StartNew(new Action(() => {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
            }
        }
    }
}
