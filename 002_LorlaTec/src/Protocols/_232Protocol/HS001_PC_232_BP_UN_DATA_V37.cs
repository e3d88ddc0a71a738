/*
 * Decodes replies from a battery management board for one serial protocol variant and writes the
 * results into the shared BmsInstance state; it also builds the settings-page list from the base
 * class. AnalyseData switches on the reply's command byte. Each case checks the payload, reads
 * big-endian fields with a running index, scales them, and stores monitoring values, alarm text,
 * configuration entries or device information for the pack numbered BmsInstance.SelectPack.
 * Collection rebuilds and notices are queued to the UI thread, and background tasks raise and then
 * lower short-lived success, error or unsupported flags. Some cases depend on earlier replies:
 * 0x44 applies per-cell alarms only after 0x42 has built a cell list of matching length, and 0x61
 * and 0x62 search the protocol lists that 0x60 appends to. ReadByteAt and ReadAsciiField give
 * bounds-checked reads for the fields that use them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Common;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model;
using LorlaTec.Service;
using Panuon.UI.Silver;
using System.Threading;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Abstract;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS001_PC_232_BP_UN_DATA_V37:RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // The base settings collection is built first and then passed through WithB35Pages,
            // whose result is returned as is. The 0x64, 0x66 and 0x67 handlers below write into
            // SystemCfgs[8] through [11] by fixed index, so those handlers depend on the page
            // order this list produces.
            return WithB35Pages(base.GenSystemSettingPack());
        }

        /// <summary>
        /// Handles one parsed reply. Almost every case skips all work when Bytes is null. Most
        /// cases treat a nonzero _rpack.num as a failure from the board. Most accepted replies call
        /// GlobalMaster.RestoreStatus, but the 0x64, 0x66, 0x67, 0x68 and 0x80 cases reset
        /// TaskManager counters instead. Per-pack data is stored at index SelectPack - 1, so
        /// SelectPack is 1-based; a value of 0 would index -1 and throw.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            // Each case owns its payload layout. Multi-byte numbers are big-endian: the high byte
            // is read first, shifted left by 8, and added to the next byte. C# evaluates the
            // operands left to right, which is what keeps the two index++ reads in that order.
            switch(cmd)
            {
                case 0x63://大屏复位
                    // A status of exactly 9 is reported as a fault in a three-second notice, and
                    // the method returns. Any other status falls through to the one-second success
                    // flag.
                    if(_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the notice at once when already on the
                        // dispatcher thread and queues it otherwise. This lets the notice appear
                        // even when replies are handled on a serial or worker thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() => { Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error); });
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // This success pulse sets ShowSuccess, sleeps one second on a pool thread,
                    // then clears it. The same pattern appears in many cases below, with ShowErr
                    // or ShowUnSup held for two seconds instead.
                    Task.Factory.StartNew(()=> 
                    { 
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                case 0x00://协议查询
                    // Replies shorter than 20 bytes are ignored completely, without calling
                    // RestoreStatus. Longer ones are decoded as ASCII in full, not just the first
                    // 20 bytes.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // ASCIIEncoding turns any byte above 0x7F into '?'. Every NUL and every
                        // space is then removed, including spaces inside the text, before the
                        // string is stored as OldProtocol.
                        string t = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = t;
                    }
                    break;
                case 0x90:
                    if(_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used, and it is passed to InitPACKS. This
                        // case needs at least one byte, because an empty array throws here before
                        // RestoreStatus is reached.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42://普通数据
                    if(_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the analog block for this address and info length.
                        // Only packs[0] is read below, so this handler refreshes a single pack per
                        // frame.
                        var d = new PACKAnalog(_rpack.Bytes, _rpack.adr,_rpack.InfoLen);
                        // If packs[0] is null, the frame is treated as having a bad length. The
                        // else branch then logs and counts it without touching MonitoringData.
                        if (d != null && d.packs[0] != null)
                        {
                            double vs = 0;
                            // CurrentAdr is recorded before the voltage check. A frame that is
                            // later rejected still leaves its address here.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach(var item in d.packs[0].SingleBatteryVoltages)
                            {
                                vs += item;
                            }
                            // This plausibility check requires the sum of the cell voltages to lie
                            // within 20 percent of the reported pack voltage. For example, with
                            // PackAllVoltage 52000 the sum must fall between 41600 and 62400, or
                            // the whole frame is dropped.
                            if (vs < d.packs[0].PackAllVoltage * 0.8 || vs > 1.2 * d.packs[0].PackAllVoltage)
                            {
                                // Logging only happens when the application config has Log set to
                                // true. The error counter below is incremented in both cases.
                                if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog( $"解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames. Returning here skips
                                // RestoreStatus, so a rejected frame does not count as a
                                // successful read.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            // The raw values are scaled for display: voltages are divided by 1000
                            // and currents by 100. For example, a raw 52340 is stored as 52.34 and
                            // a raw 1500 current as 15.00. SOH, SOC, cycles and capacities are
                            // copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = d.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = d.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = d.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = d.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = d.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = d.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = d.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = d.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = d.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = d.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = d.packs[0].AllRemainingCapacity;
                            // Cell data is refreshed only when the frame reports at least one
                            // cell. With zero cells, the previous cell list and the min and max
                            // statistics are kept as they were.
                            if(d.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is rebuilt on the dispatcher thread, so its
                                // change notifications come from there. The rebuild is queued, so
                                // it can run after this method has already returned.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => 
                                {
                                    // Before clearing, each existing cell's Alarm and IsBalanced
                                    // values are saved, so that the last 0x44 results survive a
                                    // voltage refresh. With an empty list there is nothing to
                                    // keep, and the simpler branch below is used.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> _tempAlarmEnums = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> _tempIsBalanced = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _tempAlarmEnums.Add(item.Alarm);
                                            _tempIsBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < d.packs[0].BatteryNum; i++)
                                        {
                                            // Saved alarm and balance values are reused only when
                                            // the new cell count is no larger than the saved
                                            // count. For example, 16 saved cells and 16 new cells
                                            // reuse them index by index, while 16 saved and 20 new
                                            // give every cell the default alarm and false.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage( i + 1, d.packs[0].SingleBatteryVoltages[i], d.packs[0].BatteryNum <= _tempAlarmEnums.Count ? _tempAlarmEnums[i]:default(PACKData.AlarmEnum), d.packs[0].BatteryNum <= _tempIsBalanced.Count ? _tempIsBalanced[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < d.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1 in frame order and carry
                                            // only their voltage. This gives them the
                                            // constructor's defaults for alarm and balance state.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, d.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min are taken straight from the parsed array on the
                                // calling thread. They do not wait for the queued UI rebuild, so
                                // these fields can update before the cell list does.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = d.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = d.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and +1 turns it into a
                                // 1-based cell number. When cells tie, the lowest number wins. For
                                // example, voltages {3300, 3350, 3350} give max 3350 and
                                // MaxSingleIndex 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(d.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(d.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the array's raw units, not divided by
                                // 1000. In the example above it is 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures follow the same save-clear-rebuild pattern as the
                            // cells. They are skipped entirely when the frame reports no sensors.
                            if(d.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => 
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Only alarm states are saved for temperatures, because
                                        // TemperatureInfo has no balance flag.
                                        ObservableCollection<PACKData.AlarmEnum> _tempAlarmEnums = new ObservableCollection<PACKData.AlarmEnum>();

                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _tempAlarmEnums.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < d.packs[0].TemperatureNum; i++)
                                        {
                                            // All sensors except the last two are labelled with
                                            // TemperatureHeader and a 1-based number; the
                                            // second-to-last is MOS and the last is ENV. With 6
                                            // sensors this gives 1 to 4, then MOS, then ENV. With
                                            // 2 sensors this gives just MOS and ENV, and with 1
                                            // sensor only ENV. A raw 2980 becomes (2980 - 2730) ×
                                            // 0.1 = 25.0. Unlike the cells, alarms here are reused
                                            // per index whenever i is below the saved count.
                                            if(i < d.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1),i < _tempAlarmEnums.Count()? _tempAlarmEnums[i]:default(PACKData.AlarmEnum)));
                                            else if(i == d.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _tempAlarmEnums.Count() ? _tempAlarmEnums[i] : default(PACKData.AlarmEnum)));
                                            else if(i == d.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _tempAlarmEnums.Count() ? _tempAlarmEnums[i] : default(PACKData.AlarmEnum)));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < d.packs[0].TemperatureNum; i++)
                                        {
                                            // This is the same labelling and conversion as above,
                                            // without saved alarms, for the first time the
                                            // temperature list is filled.
                                            if (i < d.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == d.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            else if (i == d.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is set after all scalar fields. The queued
                            // cell and temperature rebuilds may still be pending when this runs.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Only a frame that passes every check reaches RestoreStatus and the
                            // early return. Failed frames fall through to the error counter
                            // instead.
                            GlobalMaster.RestoreStatus();
                            return;
                        }
                        else
                        {
                            // Here the parser produced no pack, and the frame is logged as having
                            // a bad length.
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44://告警状态
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsing and every index access below sit inside the try block. A
                            // malformed frame that throws is therefore logged and counted exactly
                            // like one that parses to nothing.
                            var d = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (d != null && d.packs[0] != null)
                            {
                                BmsInstance.VAlarm = d.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one flag per cell
                                // by BalancedStatus2Array. The loop below indexes this array by
                                // cell position, so it must be at least as long as the cell list;
                                // otherwise the catch below handles it.
                                bool[] _equalisationStates = BalancedStatus2Array(new byte[] { d.packs[0].EqualisationStates1, d.packs[0].EqualisationStates2 });
                                // Per-cell alarms are applied only when the cell list built by a
                                // previous 0x42 has exactly as many entries as this frame's alarm
                                // array. Before any 0x42, or after a change in cell count, they
                                // are skipped without an error.
                                if (d.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == d.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for(int i = 0; i < d.packs[0].SingleBatteryAlarms.Length;i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = d.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = _equalisationStates[i];
                                    }
                                }
                                // Temperature alarms are applied only when the alarm count matches
                                // the sensor list from 0x42 exactly. That list includes the MOS
                                // and ENV entries.
                                if (d.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == d.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < d.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = d.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Bit 7 of ProtectStates2 sets FullyCharge, and bits 0 and 1 of
                                // ProtectStates3 set BTStatus and WIFIStatus.
                                BmsInstance.PackStates.FullyCharge = (d.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (d.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (d.packs[0].ProtectStates3 & 0x02) == 0x02;
                                // InstructionsStates bits map as follows: bit 1 is the charge MOS,
                                // bit 2 the discharge MOS, bit 7 the heater, bit 5 ACin and bit 0
                                // Limit.
                                BmsInstance.PackStates.UpdateChargeMOSState((d.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((d.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((d.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (d.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (d.packs[0].InstructionsStates & 0x01) == 0x01;
                                // ControlStates bit 6 enables the system lock and bit 0 the
                                // beeper. Bits 5 and 4 are inverted, so a set bit turns the LED
                                // alarm or the limit off.
                                BmsInstance.PackStates.UpdateSystemLockEnable((d.packs[0].ControlStates & 0x40) == 0x40);
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent, as stored by the last 0x42 frame, not from this
                                // frame. A current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((d.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((d.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((d.packs[0].ControlStates & 0x01) == 0x01);
                                // The status bytes are turned into text by GetFaultStr,
                                // GetProtectStr and GetAlarmStr and stored per pack. The Current*
                                // copies below then show the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(d.packs[0].ErrStates, d.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(d.packs[0].ProtectStates1, d.packs[0].ProtectStates2, d.packs[0].InstructionsStates, d.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(d.packs[0].AlarmStates1, d.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus makes this a one-time step. The first 0x44 that
                                // parses sets config 0x99_0809 to the inverse of ControlStates bit
                                // 3, and after that later frames leave that setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (d.packs[0].ControlStates & 0x08) != 0x08;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Here the parser returned no pack. No state is changed, and
                                // RestoreStatus is not called.
                                if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch(Exception ex)
                        {
                            // Any exception from parsing or from indexing the cell, temperature or
                            // equalisation arrays ends up here. Fields set before the exception
                            // keep their new values.
                            if (BootStrapper.Resolve<LorlaTec.Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1://固件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only the first 20 bytes are read, and they are clamped to the payload
                        // length. NULs and all spaces are removed before the text is stored as the
                        // firmware version.
                        string t = (ReadAsciiField(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = t;
                    }
                    break;
                case 0xC6://pace固件版本
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // holds the PACE version. For example, a 30-byte payload gives bytes 0 to
                        // 19 and 20 to 29. With fewer than 10 bytes, num is negative, so
                        // ReadAsciiField returns empty for both fields.
                        int num = _rpack.Bytes.Length - 10;
                        string t = (ReadAsciiField(_rpack.Bytes, 0, num) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = t;
                        string t2 = (ReadAsciiField(_rpack.Bytes, num, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = t2;
                    }
                    break;
                case 0xC2://硬件版本和PACK信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Half of InfoLen sets how many characters are taken. The first 20 go to
                        // BMSInfo and the rest, up to numPart - 20, go to PACKInfo. For example,
                        // an InfoLen of 80 gives 40 characters: 20 for the BMS and 20 for the
                        // pack. The loop also stops at the end of Bytes.
                        int numPart = _rpack.InfoLen / 2;
                        byte[] bmsRomArr = new byte[20];
                        // PackInfo is set only once the loop passes index 19. A reply of 20
                        // characters or fewer therefore leaves the previous PACKInfo unchanged.
                        bool PackInfo = false;
                        int packRomLen = Math.Max(numPart - 20, 0);
                        byte[] packRomArr = new byte[packRomLen];
                        var bmsStr = string.Empty;
                        var packStr = string.Empty;
                        for (int i = 0; i < numPart && i < _rpack.Bytes.Length; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding yields exactly one char per byte, so character i
                                // of the decoded text matches byte i of the payload.
                                var t = Encoding.ASCII.GetString(_rpack.Bytes)[i] + "";
                                bmsStr += t;
                            }
                            else
                            {
                                PackInfo = true;
                                if (i - 20 < packRomLen)
                                {
                                    var t = Encoding.ASCII.GetString(_rpack.Bytes)[i] + "";
                                    packStr += t;
                                }
                            }
                        }
                        // NULs and every space are stripped from the BMS text, just as for the
                        // other version strings.
                        bmsStr = bmsStr.Replace("\0", "").Replace(" ", "");
                        if (PackInfo)
                        {
                            packStr = packStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packStr;
                        }
                        BmsInstance.BMSInfo = bmsStr;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload means there are no more stored records. Clearing
                        // IsReadBoardRecords ends the record read.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            var result = _rpack.Bytes;
                            // Each 0xA1 reply carries one stored record. It is always filed as
                            // pack 1 and appended to BoardData.
                            var temp = new LorlaTec.Model.SinglePackData();
                            temp.PackNo = 1;
                            int index = 0;
                            string s = string.Empty;
                            // The timestamp is built from six single bytes, and the year byte is
                            // offset by 2000. Unlike 0xB1, these parts are not zero-padded, so a
                            // month byte of 5 gives "5" here but "05" there.
                            s += (result[index++] + 2000).ToString();
                            s += "-";
                            s += result[index++].ToString();
                            s += "-";
                            s += result[index++].ToString();
                            s += " ";
                            s += result[index++].ToString();
                            s += ":";
                            s += result[index++].ToString();
                            s += ":";
                            s += result[index++].ToString();
                            temp.DataTime = s;
                            // Index is one more than the number of records already in BoardData.
                            // Because the Add is queued to the UI, the count reflects only the
                            // records added so far.
                            temp.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte is followed by that many big-endian 16-bit cell
                            // voltages, stored raw. For example, 0x0C 0xE4 is 3300.
                            int len_0 = result[index++];
                            for (int m = 0; m < len_0; m++)
                            {
                                temp.SingleBMSVoltages.Add((ushort)(result[index++] << 8) + (ushort)(result[index++]));
                            }

                            // A count byte is followed by 16-bit temperatures, each converted as
                            // (raw - 2730) / 10. For example, 0x0B 0xA4 is 2980, which gives 25.0.
                            int len_1 = result[index++];
                            for (int m = 0; m < len_1; m++)
                            {
                                double value = (double)((((ushort)(result[index++] << 8) + (ushort)(result[index++])) - 2730) / 10.0);
                                temp.Temperatures.Add(value);
                            }
                            // The current is signed: the 16-bit value is cast to short before
                            // dividing by 100. For example, 0xFA 0x24 is -1500, which gives
                            // -15.00.
                            temp.Current = (short)((result[index++] << 8) + (result[index++])) / 100.0;
                            // The total voltage is an unsigned 16-bit value divided by 1000. For
                            // example, 52340 becomes 52.34.
                            temp.TotalVoltage = ((ushort)(result[index++] << 8) + (ushort)(result[index++])) / 1000.0;
                            // Both capacities are 16-bit values multiplied by 10. For example,
                            // 0x01 0xF4 is 500, which becomes 5000.
                            temp.RemainingCapacity = ((ushort)(result[index++] << 8) + (ushort)(result[index++])) * 10;
                            temp.FullCapacity = ((ushort)(result[index++] << 8) + (ushort)(result[index++])) * 10;
                            // SOC is the remaining capacity divided by the full capacity, times
                            // 100, rounded to a whole number, and then clamped into the range 0 to
                            // 100.
                            temp.SOC = Math.Round((temp.RemainingCapacity / temp.FullCapacity) * 100.0, 0);
                            if (temp.SOC > 100)
                                temp.SOC = 100;
                            if (temp.SOC < 0)
                                temp.SOC = 0;
                            // Five status bytes are always expected here. If the record is too
                            // short, indexing throws and the catch ends the record read.
                            byte _akpf = result[index++];
                            byte _AkState = result[index++];
                            byte _enablestate = result[index++];
                            byte _heaterstate = result[index++];
                            byte _chk = result[index++];
                            byte _cmd1 = 0;
                            // From here on, each byte is read only if the record still has one,
                            // and a missing byte counts as 0. result.Count() >= index + 1 is the
                            // same test as index < Length.
                            if (result.Count() >= index + 1)
                                _cmd1 = result[index++];
                            // Two bytes are skipped without any length check. Every optional read
                            // after this then tests the advanced index.
                            index++;
                            index++;
                            byte _ende = 0;
                            if (result.Count() >= index + 1)
                                _ende = result[index++];
                            byte _fanstate = 0;
                            if (result.Count() >= index + 1)
                                _fanstate = result[index++];
                            byte _recordingReasonHighByte = 0;
                            if (result.Count() >= index + 1)
                                _recordingReasonHighByte = result[index++];
                            byte _recordingReasonLowByte = 0;
                            if (result.Count() >= index + 1)
                                _recordingReasonLowByte = result[index++];
                            // Max and Min need at least one cell voltage. A record whose cell
                            // count is 0 throws here, and the catch then stops the record read.
                            temp.SingleMaxVoltage = temp.SingleBMSVoltages.Max();
                            temp.SingleMinVoltage = temp.SingleBMSVoltages.Min();
                            temp.SingleVoltageDiff = temp.SingleMaxVoltage - temp.SingleMinVoltage;
                            // Which byte reaches which text helper is set by its position in the
                            // record, not by the local variable names. Position decides which
                            // helper and which argument each byte feeds.
                            temp.ErrMsg = GetFaultStr(_enablestate, _ende, _fanstate);
                            temp.ProtectMsg = GetProtectStr(_akpf, _AkState, _cmd1, default(byte?));
                            temp.WarnningMsg = GetAlarmStr(_heaterstate, _chk);
                            temp.RecordReason = GetStatusStr(_recordingReasonHighByte, _recordingReasonLowByte);
                            // The message carries the cell count and the temperature count, which
                            // the receiver uses to generate BoardData columns. This handler does
                            // not set isGenedSaveRecordsCloumn itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(temp.SingleBMSVoltages.Count(), temp.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the dispatcher thread, followed by a
                            // ScrollLast1 message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => { BmsInstance.BoardData.Add(temp); Messenger.Default.Send(new object(), "ScrollLast1"); });

                        }
                        catch (System.Exception)
                        {
                            // Any short or malformed record ends the record read instead of
                            // propagating the exception. Records that were already added stay in
                            // BoardData.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {       //如果返回不正确的话，
                        // A null payload also ends the record read, and in this case RestoreStatus
                        // is skipped.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1://硬件时间A1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var result = _rpack.Bytes;
                        string s = string.Empty;
                        // The board time is built from six bytes, with the year byte offset by
                        // 2000. The other parts are padded to two digits with D2, so a minute byte
                        // of 7 gives "07". At least six bytes are needed.
                        s += (result[0] + 2000).ToString();
                        s += "-";
                        s += result[1].ToString("D2");
                        s += "-";
                        s += result[2].ToString("D2");
                        s += " ";
                        s += result[3].ToString("D2");
                        s += ":";
                        s += result[4].ToString("D2");
                        s += ":";
                        s += result[5].ToString("D2");
                        BmsInstance.BMSTime = s;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xd0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // In a write acknowledgement, a nonzero status clears ShowExecuting and
                        // shows the error flag for two seconds. The progress label below is set
                        // either way.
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
                        // The step labels are fixed per command code. The write and read codes of
                        // one settings group share the same step number.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xd1:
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
                        // Read replies show the Reading label first, then decode the payload, even
                        // when the status was nonzero.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // The layout is one enable byte (nonzero means on), three big-endian
                        // 16-bit thresholds divided by 1000 and shown with three decimals, then a
                        // delay byte multiplied by 100. At least 8 bytes are needed.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        // For example, a raw 3700 is shown as "3.700". The delay byte 0x0A later
                        // becomes "1000".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)_yjz / 1000, 3)).ToString("F3"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((double)_bhz / 1000, 3)).ToString("F3"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)_bhhfz / 1000, 3)).ToString("F3"));
                        byte _ybsj = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_ybsj * 100).ToString());
                    }
                    break;
                case 0xd2:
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
                case 0xd3:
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
                        // This uses the same 8-byte layout and scaling as 0xd1, written to
                        // FormCfg1[1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)_yjz / 1000, 3)).ToString("F3"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)_bhz / 1000, 3)).ToString("F3"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)_bhhfz / 1000, 3)).ToString("F3"));
                        byte _ybsj = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_ybsj * 100).ToString());
                    }
                    break;
                case 0xd4:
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
                        // This code shows step 4. The 0xd6/0xd7 pair shows step 3, so the step
                        // number follows these fixed strings and not the command value.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xd5:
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
                        // This uses the same 8-byte layout and scaling as 0xd1, written to
                        // FormCfg1[2].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)_yjz / 1000, 3)).ToString("F3"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)_bhz / 1000, 3)).ToString("F3"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)_bhhfz / 1000, 3)).ToString("F3"));
                        byte _ybsj = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_ybsj * 100).ToString());
                    }
                    break;
                case 0xd6:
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
                case 0xd7:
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
                        // This uses the same 8-byte layout and scaling as 0xd1, written to
                        // FormCfg1[3].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)_yjz / 1000, 3)).ToString("F3"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)_bhz / 1000, 3)).ToString("F3"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)_bhhfz / 1000, 3)).ToString("F3"));
                        byte _ybsj = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_ybsj * 100).ToString());
                    }
                    break;
                case 0xd8:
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
                case 0xd9:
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
                        // The layout is one enable byte, two 16-bit values passed to SetValue
                        // unscaled, and a delay byte multiplied by 100. That makes 6 bytes in all.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(_yjz);
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(_bhz);
                        byte _ybsj = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(_ybsj * 100);
                    }
                    break;
                case 0xda:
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
                case 0xdb:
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
                        // This follows the 0xd9 layout, but both 16-bit values are read as signed
                        // and stored as their magnitude.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        // For example, 0xFC 0x18 is -1000, which is stored as 1000. Math.Abs on a
                        // short throws OverflowException for -32768.
                        short _yjz = (short)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(_yjz));
                        short _bhz = (short)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(_bhz));
                        byte _ybsj = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_ybsj * 100);
                    }
                    break;
                case 0xdc:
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
                case 0xdd:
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
                        // The temperature thresholds are 16-bit values divided by 10, rounded to
                        // two places, with 273 subtracted, and shown with two decimals. For
                        // example, 3230 gives 323.0 - 273 = "50.00". One enable byte plus six
                        // values makes 13 bytes.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round((double)_yjz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round((double)_bhz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round((double)_bhhfz / 10, 2)) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own, so it copies FormCfg2[0]'s
                        // flag. It then takes the second set of three values.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort _yfjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round((double)_yfjz / 10, 2)) - 273).ToString("F2"));
                        ushort _yfbhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round((double)_yfbhz / 10, 2)) - 273).ToString("F2"));
                        ushort _yfbhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round((double)_yfbhhfz / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xde:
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
                case 0xdf:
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
                        // This uses the same 13-byte layout as 0xdd: FormCfg2[1] gets the enable
                        // byte and the first three values, and FormCfg2[3] copies that flag and
                        // takes the last three.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round((double)_yjz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round((double)_bhz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round((double)_bhhfz / 10, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort _yfjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round((double)_yfjz / 10, 2)) - 273).ToString("F2"));
                        ushort _yfbhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round((double)_yfbhz / 10, 2)) - 273).ToString("F2"));
                        ushort _yfbhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round((double)_yfbhhfz / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xe2:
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
                case 0xe3:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // A signed 16-bit value is stored as its magnitude. The following byte is
                        // multiplied by 25, so 4 becomes 100.
                        short _jsd = (short)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(_jsd));
                        byte _jsqbsj = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_jsqbsj * 25);
                    }
                    break;
                case 0xe4:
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
                case 0xe5:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Only the first byte is used. It is multiplied by 25 and stored in
                        // Configs[5]; index is not advanced because nothing follows.
                        byte _jsqbsj = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_jsqbsj * 25);
                    }
                    break;
                case 0xA8:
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
                case 0xA0:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // The first 16-bit value is divided by 1000.0 in floating point, so 2500
                        // gives 2.5. The second is stored raw.
                        ushort _sohyjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)(_sohyjz / 1000.0));
                        ushort _jldqsjdxdcz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(_jldqsjdxdcz);
                    }
                    break;
                case 0xB5:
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
                case 0xB6:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        // This uses the same two-field layout as 0xA0, written to Configs[0] and
                        // [1] of BmsCfgs[3] instead of [2] and [3].
                        ushort _sohyjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(_sohyjz / 1000.0));
                        ushort _jldqsjdxdcz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(_jldqsjdxdcz);
                    }
                    break;
                case 0xAE:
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
                case 0xAF:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;

                        // The layout is two 16-bit fields as in 0xA0, the first divided by 1000,
                        // plus a third single byte stored raw in BmsCfgs[1].
                        ushort _sohyjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(_sohyjz / 1000.0));
                        ushort _jldqsjdxdcz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(_jldqsjdxdcz);
                        byte _sohqtqdrjwz = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(_sohqtqdrjwz);
                    }
                    break;
                case 0xe0:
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
                case 0xe1:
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
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Only one threshold set is read here: an enable byte and three 16-bit
                        // temperatures with the same divide-by-10, minus-273 conversion.
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round((double)_yjz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round((double)_bhz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round((double)_bhhfz / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xe6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This last write acknowledgement clears ShowExecuting at once, whatever
                        // the status. It also empties the progress label instead of showing a
                        // step.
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
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                case 0xe7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The final read reply ends the sequence in the same way: ShowExecuting is
                        // cleared at once and the label is emptied before the payload is decoded.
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
                        BmsInstance.ReadStatu = "";
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Here the first set of values and the enable byte go to FormCfg2[6], and
                        // FormCfg2[5] copies the flag and takes the second set. This is the
                        // reverse of the lower-to-higher order used by 0xdd and 0xdf.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        ushort _yjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round((double)_yjz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round((double)_bhz / 10, 2)) - 273).ToString("F2"));
                        ushort _bhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round((double)_bhhfz / 10, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort _yfjz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round((double)_yfjz / 10, 2)) - 273).ToString("F2"));
                        ushort _yfbhz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round((double)_yfbhz / 10, 2)) - 273).ToString("F2"));
                        ushort _yfbhhfz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round((double)_yfbhhfz / 10, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Three 16-bit values are each multiplied by 10 and assigned through the
                        // SetValue property. For example, 0x00 0x64 is 100, which becomes 1000.
                        // The success pulse is shown without checking the status.
                        ushort _fcdljz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = _fcdljz * 10;
                        ushort _zsdzlmz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = _zsdzlmz * 10;
                        ushort _ljqdyhccz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = _ljqdyhccz * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // A single 16-bit value is stored unscaled in SystemCfgs[3].Configs[0],
                        // followed by the success pulse.
                        ushort _fcdljz = (ushort)((bytes[index++] << 8) + (bytes[index++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = _fcdljz;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Only a payload of exactly 3 bytes is accepted, as the CAN protocol,
                        // RS485 protocol and mode in that order. Any other length sets all three
                        // to -1.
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
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // Each list is a count byte followed by that many one-byte protocol
                        // serials. ReadByteAt returns 0 past the end, so a truncated reply reads
                        // as an empty list.
                        byte _CANCmdCount = ReadByteAt(bytes, index++);
                        BmsInstance.CANProtocolNumber = _CANCmdCount;
                        // The loop also stops at the end of the payload, so CANProtocolNumber can
                        // report more entries than were actually added. Entries are appended to
                        // whatever the list already holds, because this handler does not clear it.
                        for (int i = 0; i < _CANCmdCount && index < bytes.Length; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem( bytes[index++]));
                        }
                        // The RS485 count is read from wherever the CAN entries ended. If the CAN
                        // loop stopped early, this reads the byte after the last one consumed.
                        byte _RS485CmdCount = ReadByteAt(bytes, index++);
                        BmsInstance.RS485ProtocolNumber = _RS485CmdCount;
                        for (int i = 0; i < _RS485CmdCount && index < bytes.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        byte count = ReadByteAt(bytes, index++); // 数量
                        // The request that caused this reply decides how it is parsed.
                        // PACKCOMMAND[0] of 0 selects the ASCII name format, PACKCOMMAND[1] of 1
                        // selects the RS485 list (anything else selects CAN), and PACKCOMMAND[2]
                        // is the expected count.
                        bool isACII = _rpack.PACKCOMMAND[0] == 0; // 是否是ASCII格式
                        // If the count does not match, the whole reply is ignored and no names
                        // change.
                        if (count == _rpack.PACKCOMMAND[2]) // 检查读取的数量是否与预期一致
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                // 读取协议编号
                                if (index >= bytes.Length)
                                {
                                    break;
                                }
                                // Each entry is a protocol serial byte followed by a name that
                                // ends with a zero byte. The terminator is consumed, so index
                                // lands on the next entry.
                                byte protocolNumber = bytes[index++];
                                string protocolName = "";

                                // 读取协议名称
                                if (isACII)
                                {
                                    // ASCII格式处理
                                    while (index < bytes.Length)
                                    {
                                        // In ASCII mode, one byte is decoded at a time, and bytes
                                        // above 0x7F become '?'.
                                        string charToAdd = Encoding.ASCII.GetString(bytes, index++, 1);
                                        if (charToAdd == "\0") // 空字符表示结束
                                        {
                                            break;
                                        }
                                        protocolName += charToAdd;
                                    }
                                }
                                else
                                {
                                    // UTF-8或GB2312格式处理
                                    List<byte> nameBytes = new List<byte>();
                                    while (index < bytes.Length)
                                    {
                                        byte currentByte = bytes[index++];
                                        if (currentByte == 0) // 空终止符
                                        {
                                            break;
                                        }
                                        nameBytes.Add(currentByte);
                                    }
                                    // 将字节转换为字符串 (根据编码选择)
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());

                                    }
                                }
                                // 找到匹配的协议并更新名称
                                var matchedProtocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (matchedProtocol != null)
                                {
                                    matchedProtocol.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // A 2-byte payload holds a CAN serial and an RS485 serial, and each is
                        // turned into its position in the matching list. For example, CAN serials
                        // {3, 7, 9} with byte 7 give CanProtocol 1. A serial that is not found
                        // leaves the previous value.
                        if (bytes.Length == 2)
                        {
                            byte _CANCmd = bytes[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == _CANCmd)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            
                            byte _RS485Cmd = bytes[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == _RS485Cmd)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths, which keeps this result apart from
                            // 0xEB, where a bad length gives -1.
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
                        // This resets the communication counter for the pack selected in
                        // SerialConnectViewModel, not BmsInstance.SelectPack, and marks the reply
                        // as analysed. RestoreStatus is not called in this case.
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
                            return;
                        }
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        // The first byte is a result code: 1 means data follows, 0 means
                        // unsupported, and anything else is an error. This read is not
                        // bounds-checked, so an empty payload throws here.
                        if (bytes[index++] == 1)
                        {
                            byte iType = ReadByteAt(bytes, index++);
                            // The state byte is mapped to localized text. Values outside 0 to 4
                            // show the literal "Unknown".
                            switch (iType)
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
                            byte[] addrArr = new byte[6];
                            // A fixed 6-byte field is copied, and any bytes the payload lacks stay
                            // zero. It is shown as 12 uppercase hex digits without separators.
                            Array.Copy(_rpack.Bytes, index, addrArr, 0, Math.Min(6, Math.Max(bytes.Length - index, 0)));
                            string str = BitConverter.ToString(addrArr).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = str;
                            index += 6;
                            // Each text field is a length byte followed by that many ASCII bytes.
                            // index moves by the declared length even when ReadAsciiField clamped
                            // the read, so fields after a short payload read as 0 or empty.
                            byte mLen = ReadByteAt(bytes, index++);
                            string macStr = (ReadAsciiField(_rpack.Bytes, index, mLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = macStr;
                            index += mLen;
                            byte nLen = ReadByteAt(bytes, index++);
                            string userName = (ReadAsciiField(_rpack.Bytes, index, nLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = userName;
                            index += nLen;
                            // The port is a single byte, so it can only show 0 to 255, in decimal.
                            byte port = ReadByteAt(bytes, index++);
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = port.ToString();
                            byte iLen = ReadByteAt(bytes, index++);
                            string ip = (ReadAsciiField(_rpack.Bytes, index, iLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ip;
                            index += iLen;
                            byte sLen = ReadByteAt(bytes, index++);
                            string serverUrl = (ReadAsciiField(_rpack.Bytes, index, sLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = serverUrl;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (bytes[0] == 0)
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
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        // This uses the same counter reset and status check as 0x64. Again,
                        // RestoreStatus is not called.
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
                            return;
                        }
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes[index++] == 1)
                        {
                            // After result code 1, the next byte gives the length of an ASCII
                            // name, which is stored in SystemCfgs[9].Configs[0].
                            byte iType = ReadByteAt(bytes, index++);
                            string userName = (ReadAsciiField(_rpack.Bytes, index, iType) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = userName;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (bytes[0] == 0)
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
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        var bytes = _rpack.Bytes;
                        // Byte 5 is the result (0 means OK, 1 means unsupported) and bytes 3 and 4
                        // form the sub-command. None of these reads are bounds-checked, so a
                        // payload under 9 bytes throws when byte 8 is needed.
                        if (bytes[5] == 0)
                        {
                            // For example, bytes 3 and 4 of 0x0F and 0x04 give 0x0F04.
                            switch ((bytes[3] << 8) + bytes[4])
                            {
                                case 0x0F03://执行
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04://WIFI
                                    // A nonzero byte 8 is shown as a number followed by the fixed
                                    // suffix. Zero puts the localized error text into the same
                                    // field and shows the error flag.
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
                                    break;
                                case 0x0F05://BLE
                                    // This matches the 0x0F04 branch but writes SystemCfgs[11]
                                    // instead of [10].
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
                                    break;
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (bytes[5] == 0x01)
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
                    break;
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Besides the usual counter reset, pass-through mode is set and the
                            // timeout count for the selected pack is cleared. No _rpack.num check
                            // is made in this case.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var bytes = _rpack.Bytes;
                            // The layout is: bytes 2 and 3 the command code, byte 4 the reply
                            // status, bytes 5 and 6 the data length, and data from byte 7 on.
                            byte packReplyStatus = bytes[4];
                            string info = "";
                            // The data length is big-endian. For example, 0x00 0x14 gives 20, and
                            // ReadAsciiField clamps it to what the payload actually holds.
                            int dataLength = (((int)bytes[5]) << 8) | ((int)bytes[6]);
                            var commandCodeBig = (bytes[2] << 8) + bytes[3];
                            switch (commandCodeBig)
                            {
                                case 0x0500://读取设备状态
                                    // Each status byte is compared with 1 to choose between two
                                    // localized strings. Byte 13 is not read, Signal is shown as a
                                    // raw decimal, and at least 19 bytes are needed.
                                    BmsInstance.DMParameter.GpsSignal = bytes[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = bytes[8].ToString();
                                    BmsInstance.DMParameter.SimCard = bytes[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = bytes[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = bytes[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = bytes[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = bytes[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = bytes[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = bytes[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = bytes[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = bytes[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;

                                case 0x0502://读取IP端口号
                                    // Fixed-width fields of 40 and 6 bytes are joined with ':'.
                                    // Unlike the version strings, NUL padding is not stripped
                                    // here.
                                    string targetIpAndPort1 = ReadAsciiField(bytes, 7, 40) ?? "";     // 提取IP地址
                                    string targetPort1 = ReadAsciiField(bytes, 47, 6) ?? ""; // 提取端口号
                                    BmsInstance.DMParameter.ReadIp = targetIpAndPort1 + ":" + targetPort1;
                                    break;

                                case 0x0503://读取BMS系统上的GPS卫星个数
                                    // This is a big-endian 16-bit count taken from bytes 7 and 8.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (bytes[7] << 8) | bytes[8];
                                    break;

                                case 0x0505://读取累计里程
                                    BmsInstance.DMParameter.ReadMileage = ((bytes[7] << 8) | bytes[8]);
                                    break;

                                case 0x0506://读取ICCID
                                    // These text reads use the data length from the header,
                                    // clamped to the payload.
                                    BmsInstance.DMParameter.ReadICCID = ReadAsciiField(bytes, 7, dataLength) ?? "";
                                    break;

                                case 0x0507://读取GPS保活机制
                                    BmsInstance.DMParameter.ReadGpsService = ReadAsciiField(bytes, 7, dataLength) ?? "";
                                    break;

                                case 0x0509://读取配置信息
                                    BmsInstance.DMParameter.ReadConfigInfo = ReadAsciiField(bytes, 7, dataLength) ?? "";
                                    break;

                                case 0x050B://读取读取记录时间
                                    BmsInstance.DMParameter.ReadLoggingTime = bytes[7];
                                    break;

                                case 0x050C://读取指令3数据回发帧
                                    BmsInstance.DMParameter.ReadCommandData = ReadAsciiField(bytes, 7, (int)dataLength) ?? "";
                                    break;
                                
                                case 0x050F://读取远程升级修改ip端口和zip包MD5码（  主机支持）
                                    string targetIpAndPort = ReadAsciiField(bytes, 7, 40) ?? "";     // 提取IP地址
                                    string targetPort = ReadAsciiField(bytes, 47, 6) ?? ""; // 提取端口号
                                    BmsInstance.DMParameter.ReadOtherIp = targetIpAndPort + ":" + targetPort;
                                    break;

                                case 0x0511://读取截取数据上报频率
                                    
                                    // These are two big-endian 32-bit values. The sum is an int,
                                    // so a first byte of 0x80 or above gives a negative result.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (bytes[7] << 24) + (bytes[8] << 16) + (bytes[9] << 8) + (bytes[10]);
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (bytes[11] << 24) + (bytes[12] << 16) + (bytes[13] << 8) + (bytes[14]);
                                    break;

                                case 0x0513://读取接入点APN
                                    BmsInstance.DMParameter.ReadAPN = ReadAsciiField(bytes, 7, dataLength) ?? "";
                                    break;
                                case 0x0580: // 读取蓝牙透传数据
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = ReadAsciiField(bytes, 7, (int)dataLength) ?? "";
                                    break;

                                case 0x0581: // 读取蓝牙升级固件
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadAsciiField(bytes, 7, (int)dataLength) ?? "";
                                    // The reply status is turned into text only for this code. For
                                    // the other codes, a failure notice shows just the prefix and
                                    // a space.
                                    switch (packReplyStatus)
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

                                // These codes need no decoding. They still get the common success
                                // or failure notice below.
                                case 0x0501://写入设备号
                                    break;
                                case 0x0504://写入配置信息

                                    break;

                                case 0x0508://读取通信模式选项
                                    break;
                                case 0x050A://写入读取记录时间
                                    break;
                                case 0x050D://指令3数据透传回帧
                                    break;
                                case 0x050E://查询国家运营商
                                    break;
                                case 0x0510://设置截取数据上报频率
                                    break;
                                case 0x0512://设置接入点APN
                                    break;

                                default:
                                    break;
                            }
                            // The notice is chosen by the reply status alone, for every command
                            // code, including unknown ones.
                            if (packReplyStatus == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Success); });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => { Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3.0, Panuon.UI.Silver.MessageBoxIcon.Error); });
                            }
                            // ShowExecuting is cleared after the notice has been queued, whatever
                            // the outcome.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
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
                            return;
                        }
                        // The layout is a clock-type byte (0 means external), an abnormal-status
                        // byte (0 means normal) and a 16-bit operating time shown in decimal. At
                        // least 4 bytes are needed.
                        var rsp = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.MCUFreqClockType = rsp[i++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = rsp[i++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        ushort _life = (ushort)((rsp[i++] << 8) + rsp[i++]);
                        BmsInstance.InternalMCUOperatingTime = _life.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xff:
                    if(_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is checked only for status 0. It must be longer than 25
                        // bytes and start with 0xE5, and its first 25 bytes must match the fixed
                        // table. Anything else shows no flag, although RestoreStatus has already
                        // run.
                        if (_rpack.num == 0)
                        {
                            byte[] responseBytes = _rpack.Bytes;

                            // 检查响应数据是否合法
                            if (responseBytes.Length > 25 && responseBytes[0] == 0xE5)
                            {
                                // 提取字符串部分并转换为测试字符串的UTF-8编码
                                byte[] expectedStrBytes = new byte[]
                                {
                                    0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98,
                                    0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF,
                                    0x3A
                                };

                                // Take(25) copies the leading bytes so they can be compared
                                // element by element with SequenceEqual.
                                byte[] receivedBytes = responseBytes.Take(25).ToArray().ToArray();
                                if (receivedBytes.SequenceEqual(expectedStrBytes))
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
                    // Any command without its own case is treated as a bare acknowledgement. A
                    // nonzero status shows the error flag and anything else shows success; both
                    // paths call RestoreStatus first.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns 0 instead of throwing for any index outside the array. Callers therefore get a
        /// zero count or length when a reply is shorter than declared. A null array still throws.
        /// </summary>
        private static byte ReadByteAt(byte[] bytes, int index)
        {
            return index >= 0 && index < bytes.Length ? bytes[index] : (byte)0;
        }

        /// <summary>
        /// Returns empty for a negative index, a length of zero or less, or an index at or past the
        /// end. Otherwise it decodes up to the available bytes; for example, with 10 bytes, index 7
        /// and length 6, only 3 bytes are read. It never returns null, so the callers' ?? fallbacks
        /// never apply.
        /// </summary>
        private static string ReadAsciiField(byte[] bytes, int index, int length)
        {
            if (index < 0 || length <= 0 || index >= bytes.Length)
                return string.Empty;
            return Encoding.ASCII.GetString(bytes, index, Math.Min(length, bytes.Length - index));
        }
    }
}
