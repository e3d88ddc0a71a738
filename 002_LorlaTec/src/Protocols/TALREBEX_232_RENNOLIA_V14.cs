/*
 * Decodes the serial replies of a battery management unit and writes the decoded values into the
 * shared BmsInstance view model. The only method, AnalyseData, switches on the reply's command
 * byte. Live pack telemetry, alarm and status bits, stored history records, device texts, the
 * protocol tables and a fifteen-step parameter write/read sequence each go to their own part of
 * BmsInstance. Multi-byte fields are read big-endian, as (high << 8) + low, with a running index.
 * Status flags are pulsed on thread-pool tasks so that the receiving thread is not blocked.
 * Replies that fail validation increment the TaskManager error counter instead of touching the
 * displayed data.
 */
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Interface;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Setting;
using Task = System.Threading.Tasks.Task;
using System.Threading;
using LorlaTec.Interface.PACKData;
using System.Collections.Generic;
using LorlaTec.Model.Monitoring;

namespace LorlaTec.Protocols
{
    /// <summary>
    /// PACE V1.3协议
    /// </summary>
    public partial class TALREBEX_232_RENNOLIA_V14 : RS232Protocal
    {
        /// <summary>
        /// Runs once per reply that has already been framed into a RecivePack. The result is only
        /// side effects on BmsInstance, GlobalMaster and TaskManager. Most branches first check
        /// that Bytes is non-null, so a null payload falls through to break with nothing changed.
        /// Most accepted replies call GlobalMaster.RestoreStatus before using the payload. The 0x90
        /// and 0x80 branches reset the TaskManager counters instead, and the rejected 0x42/0x44
        /// paths call neither.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command code picks the decoder. A code with no case of its own goes to default,
            // which only reports success or error from num.
            switch (_rpack.cmd)
            {
                // In this branch, num value 9 is the only one treated as failure. Any other value
                // counts as success, unlike the later branches, where any non-zero num is an
                // error.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        // Runs before either outcome is reported, so both paths leave GlobalMaster
                        // in the same state.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is a UI call, so it is marshalled onto the dispatcher thread
                        // instead of running on the receiving thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3.0, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is pulsed for one second on a pool thread. The Sleep
                        // therefore holds only that task, not the serial handler. The same pattern
                        // recurs below, with 1000 ms for success and 2000 ms for ShowErr.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00:
                    // Payloads shorter than 20 bytes are ignored and OldProtocol keeps its
                    // previous value.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and all NUL padding and every
                        // space are removed. For example, "AB 12\0\0" becomes "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is passed to InitPACKS. An empty, non-null array
                        // would throw here because the branch does not check its length.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These counters are indexed by SerialConnectViewModel.SelectPack, not by
                        // BmsInstance.SelectPack. Both the communication count and the timeout
                        // count for that pack restart at zero once this reply arrives.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The analog reply is parsed with the pack address and InfoLen. Only
                        // packs[0] is read from the result.
                        PACKAnalog d = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (d != null && d.packs[0] != null)
                        {
                            double sum = 0.0;
                            // CurrentAdr is recorded before the plausibility check, so it is
                            // updated even when the frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            //解析数据
                            foreach (var item in d.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }

                            // The plausibility check requires the summed cell readings to fall
                            // within ±20% of the reported pack total. For example, with a total of
                            // 52000 the sum must lie between 41600 and 62400. A sum of 40000
                            // fails, the frame is logged when logging is on, and errIndex is
                            // incremented. Nothing in MonitoringData changes in that case.
                            if (sum < d.packs[0].PackAllVoltage * 0.8 || sum > d.packs[0].PackAllVoltage * 1.2)
                            {
                                if ((BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true))
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                // SelectPack is one-based, so pack 1 is stored at
                                // MonitoringData[0]. The raw integers are scaled here: the totals
                                // are divided by 1000 and the currents by 100. For example, 52000
                                // gives 52.0 and -1500 gives -15.0.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = d.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = d.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = d.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = d.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = d.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = d.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = d.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = d.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = d.packs[0].IndependentCurrent / 100.0;

                                // With a cell count of zero, both the cell list and the max/min
                                // statistics keep their previous values.
                                if (d.packs[0].BatteryNum > 0)
                                {
                                    //单体数据处理
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        //原来有，后面去改变数据
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // The per-cell Alarm and IsBalanced values, which the
                                            // 0x44 branch sets, are copied out before Clear. This
                                            // keeps the rebuilt list from losing them between
                                            // alarm polls.
                                            ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                            ObservableCollection<bool> isbalances = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(item.Alarm);
                                                isbalances.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < d.packs[0].BatteryNum; i++)
                                            {
                                                // Old flags are kept only when the old list had at
                                                // least BatteryNum entries, and then they are kept
                                                // for every index. If the count grew, for example
                                                // from 16 to 17 cells, all cells restart as T_0_无预警
                                                // and not balanced.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new LorlaTec.Model.Monitoring.SingleBatteryVoltage(i + 1, d.packs[0].SingleBatteryVoltages[i], d.packs[0].BatteryNum <= alarms.Count ? alarms[i] : AlarmEnum.T_0_无预警, d.packs[0].BatteryNum <= isbalances.Count ? isbalances[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < d.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new LorlaTec.Model.Monitoring.SingleBatteryVoltage(i + 1, d.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Max and Min run over the whole SingleBatteryVoltages array.
                                    // Array.IndexOf returns the first match, and the +1 makes the
                                    // index one-based. For example, [3300, 3350, 3290] gives max
                                    // 3350 at cell 2, min 3290 at cell 3, and a difference of 60.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = d.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = d.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(d.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(d.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                if (d.packs[0].TemperatureNum > 0)
                                {
                                    // The temperature list is likewise rebuilt on the UI thread.
                                    // The last two sensors are always labelled with the MOS and
                                    // ENV headers, and the ones before them are numbered.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Old temperature alarms are matched by index. Unlike
                                            // the cell branch, any index below the old count keeps
                                            // its alarm and the rest default to T_0_无预警.
                                            ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                            foreach (var info in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(info.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < d.packs[0].TemperatureNum; i++)
                                            {
                                                // Take TemperatureNum = 6 as an example. Indices 0–3
                                                // become "TemperatureHeader" + 1..4, index 4 becomes
                                                // MOS and index 5 becomes ENV. With TemperatureNum =
                                                // 1, index 0 is the last one and is labelled ENV.
                                                if (i < d.packs[0].TemperatureNum - 2)
                                                {
                                                    // A reading is converted by subtracting 2730 and
                                                    // multiplying by 0.1, rounded to one decimal. For
                                                    // example, 2980 gives 25.0 and 2630 gives -10.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.T_0_无预警));
                                                }
                                                else if (i == d.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.T_0_无预警));
                                                }
                                                else if (i == d.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : AlarmEnum.T_0_无预警));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // This is the first fill, when no earlier temperatures
                                            // exist, so every sensor uses the constructor overload
                                            // without an alarm.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < d.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < d.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == d.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == d.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((d.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                //合并后再赋值，防止切换为“电芯数据”后再加入新数据清空电芯数据显示空白的问题
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Reached only after a frame passes the plausibility check.
                                // Discarded frames skip it.
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        else
                        {
                            // This is reached when packs[0] is null. The frame is dropped and
                            // counted in errIndex in the same way as a failed voltage check.
                            if ((BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true))
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The try covers parsing and all property updates. Any exception in this
                        // branch, including an index beyond SingleBatteries or Temperatures, is
                        // logged when logging is on and counted in errIndex.
                        try
                        {
                            PACKAlarms packAlarm = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarm != null && packAlarm.packs[0] != null)
                            {
                                BmsInstance.VAlarm = packAlarm.packs[0].PACKAllVoltage;
                                // Two equalisation bytes are expanded into one bool per cell. The
                                // result is read by cell index in the loop below.
                                bool[] balances = BalancedStatus2Array(new byte[] { packAlarm.packs[0].EqualisationStates1, packAlarm.packs[0].EqualisationStates2 });
                                // Alarms are applied only when the alarm array has exactly as many
                                // entries as the current cell list built by 0x42. On a mismatch,
                                // for example before the first 0x42 has filled the list, the cell
                                // alarms are skipped for this reply.
                                if (packAlarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balances[i];
                                    }
                                }
                                // Temperature alarms use the same exact-count guard against the
                                // list that the 0x42 branch built.
                                if (packAlarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarm.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Each state is a single bit test. ProtectStates2 bit 0x80 means
                                // fully charged. In InstructionsStates, 0x02 is charge MOS, 0x04
                                // is discharge MOS, 0x80 is heater, 0x20 is ACin and 0x01 is
                                // Limit.
                                BmsInstance.PackStates.FullyCharge = (packAlarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarm.packs[0].InstructionsStates & 0x01) == 0x01;
                                // ErrStates2 bit 0x40 drives the system lock state.
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarm.packs[0].ErrStates2 & 0x40) == 0x40);
                                // The current direction comes from the last accepted 0x42 current,
                                // not from this reply. When that value is zero, both the charge
                                // and discharge flags are false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // These two bits are inverted: ControlStates bit 0x20 or 0x10
                                // being clear means the LED alarm or the limit is enabled. Bit
                                // 0x01, the beep alarm, is read directly.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((packAlarm.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((packAlarm.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarm.packs[0].ControlStates & 0x01) == 0x01);
                                // The three texts are stored per pack, at index SelectPack - 1,
                                // and then copied to the Current* properties that the view shows.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarm.packs[0].ErrStates, packAlarm.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarm.packs[0].ProtectStates1, packAlarm.packs[0].ProtectStates2, packAlarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarm.packs[0].AlarmStates1, packAlarm.packs[0].AlarmStates2);
                                //当前包数据字符以包数量为准，否则上一包激活的号有数据，当前激活包没有数据
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus makes this a one-shot step. The first accepted
                                // 0x44 after it is set copies the inverted ControlStates bit 0x08
                                // into system config "0x99_0809", and later replies leave that
                                // config alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packAlarm.packs[0].ControlStates & 0x08) != 0x08;
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if ((BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true))
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception exp)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + exp);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        // The version is taken from the first 20 bytes as ASCII, with NULs and
                        // spaces removed. A payload shorter than 20 bytes makes GetString throw.
                        GlobalMaster.RestoreStatus();
                        string SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = SoftWareVersion;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. The first 20 characters form the
                        // BMS serial and any further ones form the pack serial. For example, with
                        // InfoLen 80 there are 40 characters, split 0–19 and 20–39.
                        int inf_len = _rpack.InfoLen / 2;
                        bool flag = false;
                        int pcLen = inf_len - 20;
                        string deviceSerial = string.Empty;
                        string boardSerial = string.Empty;
                        //bms序列
                        for (int i = 0; i < inf_len; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded again on every pass, and one
                                // character at position i is taken. The payload must therefore
                                // hold at least inf_len bytes, or Substring throws.
                                string bmBytesStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                deviceSerial += bmBytesStr;
                            }
                            else
                            {
                                // flag becomes true only when there are more than 20 characters.
                                // When InfoLen is 40 or less, PACKInfo is left unchanged and only
                                // BMSInfo is updated.
                                flag = true;
                                if (i - 20 < pcLen)
                                {
                                    string boardSerialStr = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    boardSerial += boardSerialStr;
                                }
                            }
                        }
                        deviceSerial = deviceSerial.Replace("\0", "").Replace(" ", "");
                        if (flag)
                        {
                            boardSerial = boardSerial.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = boardSerial;
                        }
                        BmsInstance.BMSInfo = deviceSerial;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records. Reading stops, and
                        // break leaves the switch before any parsing.
                        if (_rpack.Bytes.Length == 0)
                        {
                            //已读完
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // A record is laid out as follows. Six time bytes come first, then a
                            // cell count N and 2N bytes of cells, then a sensor count M and 2M
                            // bytes of temperatures. Next come current, total voltage, remaining
                            // capacity and full capacity as two bytes each, then five status bytes
                            // and an optional instruction byte.
                            byte[] data_recived = _rpack.Bytes;
                            SinglePackData packrecord = new SinglePackData();
                            packrecord.PackNo = 1;
                            int index = 0;
                            //20&yyMMdd&HHmmss
                            string time = string.Empty;
                            // The year is stored as an offset from 2000, and no field is
                            // zero-padded. For example, the bytes 24,3,5,9,7,1 give "2024-3-5
                            // 9:7:1". The 0xB1 branch pads with D2 instead.
                            time += (data_recived[index++] + 2000).ToString();
                            time += "-" + data_recived[index++].ToString();
                            time += "-" + data_recived[index++].ToString();
                            time += " " + data_recived[index++].ToString();
                            time += ":" + data_recived[index++].ToString();
                            time += ":" + data_recived[index++].ToString();
                            packrecord.DataTime = time;
                            // The index is one past the current BoardData count. The record itself
                            // is added later on the UI thread.
                            packrecord.Index = BmsInstance.BoardData.Count() + 1;

                            //单体
                            {
                                int SingleBatteryNum = data_recived[index++];
                                for (int j = 0; j < SingleBatteryNum; j++)
                                {
                                    // C# evaluates operands left to right, so the first index++
                                    // reads the high byte and the second reads the low byte. For
                                    // example, 0x0C 0xE4 gives 3300.
                                    packrecord.SingleBMSVoltages.Add((UInt16)((data_recived[index++] << 8) + data_recived[index++]));
                                }
                            }
                            //温度
                            {
                                int TemperatureNum = data_recived[index++];
                                for (int j = 0; j < TemperatureNum; j++)
                                {
                                    UInt16 value = (UInt16)((data_recived[index++] << 8) + data_recived[index++]);
                                    // The same offset is used as in live data: a raw 2980 gives
                                    // (2980 - 2730) / 10 = 25.0.
                                    double temperature = (value - 2730) * 1.0 / 10;
                                    packrecord.Temperatures.Add(temperature);
                                }
                            }

                            //电流
                            packrecord.Current = (Int16)((data_recived[index++] << 8) + data_recived[index++]) * 1.0 / 100;
                            packrecord.TotalVoltage = (UInt16)((data_recived[index++] << 8) + data_recived[index++]) * 1.0 / 1000;
                            // The capacities are raw words multiplied by 10. For example, 0x00
                            // 0x64 gives 1000.
                            packrecord.RemainingCapacity = (UInt16)((data_recived[index++] << 8) + data_recived[index++]) * 10;
                            packrecord.FullCapacity = (UInt16)((data_recived[index++] << 8) + data_recived[index++]) * 10;

                            //计算 SOC
                            double curSOC = Math.Round(packrecord.RemainingCapacity / packrecord.FullCapacity * 100, 0);
                            if (curSOC > 100) curSOC = 100;
                            if (curSOC < 0) curSOC = 0;
                            packrecord.SOC = curSOC;

                            //报错信息解析
                            byte ProtectStates1 = data_recived[index++];
                            byte ProtectStates2 = data_recived[index++];
                            byte ErrStates = data_recived[index++];
                            byte AlarmStates1 = data_recived[index++];
                            byte AlarmStates2 = data_recived[index++];
                            byte InstructionStates = 0;
                            // The instruction byte is read only when one more byte exists, so both
                            // older and newer record lengths parse. When it is absent, 0 is passed
                            // to GetProtectStr.
                            if (data_recived.Count() >= index + 1)
                                InstructionStates = data_recived[index++];

                            // Max and Min throw on an empty cell list. A record with N = 0
                            // therefore falls into the catch and stops the reading.
                            packrecord.SingleMaxVoltage = packrecord.SingleBMSVoltages.Max();
                            packrecord.SingleMinVoltage = packrecord.SingleBMSVoltages.Min();
                            packrecord.SingleVoltageDiff = packrecord.SingleMaxVoltage - packrecord.SingleMinVoltage;
                            // Records carry only one error byte, so 0 is passed as the second
                            // error byte.
                            packrecord.ErrMsg = GetFaultStr(ErrStates, 0);
                            packrecord.ProtectMsg = GetProtectStr(ProtectStates1, ProtectStates2, InstructionStates);
                            packrecord.WarnningMsg = GetAlarmStr(AlarmStates1, AlarmStates2);

                            // The column-generation message is sent while the flag is false and
                            // carries the cell and sensor counts, so the grid can build one column
                            // per value. The record add below is queued right after without
                            // waiting.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //生成数据列再显示数据
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(packrecord.SingleBMSVoltages.Count(), packrecord.Temperatures.Count()), "GenBoardColumn");
                                //这里面不等待了，直接开始异步
                            }

                            // Both the add and the scroll request go to the UI thread because
                            // BoardData is bound to the grid.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(packrecord);
                                //最后自动滚到视口埴位置
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception e)
                        {
                            //停止读取
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the reading, just as an empty one does.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] timearray = _rpack.Bytes;
                        string BMSTime = string.Empty;
                        string v1 = BMSTime;
                        // Same layout as the record time, year offset plus five bytes, but each
                        // field is zero-padded. For example, 24,3,5,9,7,1 gives "2024-03-05
                        // 09:07:01". The payload needs at least six bytes.
                        int year = timearray[0] + 2000;
                        BMSTime = v1 + year.ToString();
                        BMSTime += "-" + timearray[1].ToString("D2");
                        BMSTime += "-" + timearray[2].ToString("D2");
                        BMSTime += " " + timearray[3].ToString("D2");
                        BMSTime += ":" + timearray[4].ToString("D2");
                        BMSTime += ":" + timearray[5].ToString("D2");
                        BmsInstance.BMSTime = BMSTime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // In the parameter sequence, this branch and every step branch below treat
                        // a non-zero num as a device error. The error flag is pulsed for two
                        // seconds and ShowExecuting is cleared. The progress text is still
                        // advanced, so the sequence goes on.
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
                        // Step 1 of 15 is a write acknowledgement. There is no payload to parse,
                        // and the only change is the progress text.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";//"正在配置(1/15)";
                    }
                    break;
                case 0xD1:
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
                        // Step 1 read. The payload is parsed even when num reported an error.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";//"正在读取(1/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Parameter block layout: an enable byte, then a warning word, a
                        // protection word, a protection-recovery word, a delay byte and a
                        // warning-recovery word. Ten bytes are needed in total.
                        BmsInstance.FormCfg1[0].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        // Each word is divided by 1000 and formatted to three decimals. For
                        // example, 0x0E 0x10 gives 3600, shown as "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        byte delayValue = recived[index++];
                        // The delay byte is multiplied by 100 before it is stored as text. For
                        // example, 30 becomes "3000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delayValue * 100).ToString());
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                    }
                    break;
                case 0xD2:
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
                        // Step 2 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";//"正在配置(2/15)";
                    }
                    break;
                case 0xD3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";//"正在读取(2/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 2 read, with the same ten-byte layout as step 1, into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        byte delayValue = recived[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delayValue * 100).ToString());
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                    }
                    break;
                case 0xD4:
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
                        // Note the numbering: 0xD4/0xD5 report step 4 and fill FormCfg1[2], while
                        // 0xD6/0xD7 report step 3 and fill FormCfg1[3].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";//"正在配置(4/15)";
                    }
                    break;

                case 0xD5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";//"正在读取(4/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 4 read, with the same ten-byte layout, into FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        byte delayValue = recived[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delayValue * 100).ToString());
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                    }
                    break;
                case 0xD6:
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
                        // Step 3 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";//"正在配置(3/15)";
                    }
                    break;
                case 0xD7:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";//"正在读取(3/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 3 read, with the same ten-byte layout, into FormCfg1[3].
                        BmsInstance.FormCfg1[3].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                        byte delayValue = recived[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delayValue * 100).ToString());
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(value * 1.0 / 1000, 3).ToString("F3"));
                    }
                    break;
                case 0xD8:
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
                        // Step 5 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";//"正在配置(5/15)";
                    }
                    break;
                case 0xD9:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";//"正在读取(5/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 5 read. The layout is an enable byte, two words stored raw with no
                        // scaling, and a delay byte multiplied by 100. Six bytes are needed.
                        BmsInstance.BmsCfgs[0].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value);
                        byte delayValue = (byte)recived[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delayValue * 100);
                    }
                    break;
                case 0xDA:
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
                        // Step 6 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";//"正在配置(6/15)";
                    }
                    break;
                case 0xDB:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";//"正在读取(6/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 6 read into BmsCfgs[2]. The words are read as signed 16-bit values
                        // and stored as magnitudes. For example, 0xFF 0x9C is -100 and is stored
                        // as 100.
                        BmsInstance.BmsCfgs[2].IsEnable = recived[index++] != 0;
                        Int16 value = (Int16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value));
                        value = (Int16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value));
                        byte delayValue = (byte)recived[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delayValue * 100);
                    }
                    break;
                case 0xDC:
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
                        // Step 9 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";//"正在配置(9/15)";
                    }
                    break;
                case 0xDD:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";//"正在读取(9/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 9 read. Two six-byte threshold triples, each of warning, protection
                        // and recovery, follow one enable byte. The first triple fills FormCfg2[0]
                        // and the second fills FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        // The word is divided by 10, rounded, reduced by 273 and formatted to two
                        // decimals. For example, 3330 gives 333.0 - 273 = "60.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));

                        // There is only one enable byte, so FormCfg2[2] copies the enable state of
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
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
                        // Step 10 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";//"正在配置(10/15)";
                    }
                    break;
                case 0xDF:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";//"正在读取(10/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 10 read, with the same thirteen-byte layout as step 9, into
                        // FormCfg2[1] and FormCfg2[3]. The second entry shares the first one's
                        // enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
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
                        // Step 7 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";//"正在配置(7/15)";
                    }
                    break;
                case 0xE3:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";//"正在读取(7/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 7 read. There is no enable byte. A signed word is stored as its
                        // magnitude in BmsCfgs[2].Configs[3], and a delay byte multiplied by 25
                        // goes to Configs[4]. For example, 8 becomes 200.
                        Int16 value = (Int16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value));
                        byte delayValue = (byte)recived[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delayValue * 25);
                    }
                    break;
                case 0xE4:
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
                        // Step 11 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";//"正在配置(11/15)";
                    }
                    break;
                case 0xE5:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";//"正在读取(11/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 11 read. Only one byte is used, multiplied by 25, into
                        // BmsCfgs[2].Configs[5]. The index is not advanced because nothing else is
                        // read.
                        byte delayValue = recived[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(delayValue * 25);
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
                        // Step 13 write acknowledgement, on code 0xA8. The matching read arrives
                        // as 0xA0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";//"正在配置(13/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";//"正在读取(13/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 13 read. The first word is divided by 1000 into
                        // BmsCfgs[3].Configs[2], and the second is stored raw in Configs[3]. For
                        // example, 3450 becomes 3.45.
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value * 1.0 / 1000);
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value);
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
                        // Step 12 write acknowledgement, on code 0xB5. The matching read is 0xB6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";//"正在配置(12/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";//"正在读取(12/15)";
                                                                                                                      //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 12 read. It fills BmsCfgs[3].Configs[0] and [1] with the same
                        // word-divided-by-1000 and raw-word layout as step 13.
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((value * 1.0 / 1000));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value);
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
                        // Step 8 write acknowledgement, on code 0xAE. The matching read is 0xAF.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";//"正在配置(8/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";//"正在读取(8/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 8 read into BmsCfgs[1]. It uses the same two words as steps 12 and
                        // 13, plus a delay byte that, unlike the other steps, is stored without
                        // scaling.
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(value * 1.0 / 1000);
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value);
                        byte delayValue = (byte)recived[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(delayValue);
                    }
                    break;
                case 0xE0:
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
                        // Step 14 write acknowledgement.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";//"正在配置(14/15)";
                    }
                    break;
                case 0xE1:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";//"正在读取(14/15)";

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Step 14 read. It holds one seven-byte block, an enable byte plus three
                        // temperature words, in the step 9 format, into FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Step 15 closes the sequence, so ShowExecuting is cleared directly,
                        // whatever num says, and the progress text is emptied.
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
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read step. ShowExecuting is already cleared here, so the error
                        // task only pulses ShowErr.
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

                        //处理数据
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Note the order here: the first triple fills FormCfg2[6] and the second
                        // fills FormCfg2[5]. FormCfg2[5] inherits the enable flag of FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = recived[index++] != 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value * 1.0 / 10, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        // Three words, each multiplied by 10, are assigned through the SetValue
                        // property of SystemCfgs[5]. For example, 0x01 0xF4 is 500 and becomes
                        // 5000.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value * 10;
                        value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // A single raw word becomes SystemCfgs[3].Configs[0], and any further
                        // bytes are ignored.
                        UInt16 value = (UInt16)((recived[index++] << 8) + recived[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Only a three-byte payload is accepted: CAN protocol, RS485 protocol,
                        // then mode. Any other length sets all three to -1.
                        if (recived.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = recived[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = recived[index++];
                            BmsInstance.ProtocolSetting.Mode = recived[index++];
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
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // The layout is a CAN count, that many serial bytes, an RS485 count, and
                        // that many serial bytes. For example, [2,1,5,1,3] gives CAN serials 1 and
                        // 5 and RS485 serial 3. The entries are appended to the existing lists.
                        byte canCount = recived[index++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(recived[index++]));
                        }
                        byte rs485Count = recived[index++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(recived[index++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        byte count = recived[index++];
                        // The PACKCOMMAND bytes steer the decoding. Byte 0 equal to 0x00 selects
                        // ASCII names, byte 1 equal to 1 selects the RS485 list rather than CAN,
                        // and byte 2 must equal the returned count.
                        bool isAscii = (_rpack.PACKCOMMAND[0] == 0x00);
                        // When the count differs from PACKCOMMAND[2], the whole name list is
                        // ignored.
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> collection = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                // Each entry is a serial byte followed by a name that ends at a
                                // NUL byte or at the end of the payload.
                                byte serial = recived[index++];
                                string nameStr = "";
                                if (isAscii)
                                {
                                    while (index < recived.Length)
                                    {
                                        // ASCII names are built one character at a time. Reading
                                        // stops after the NUL, so index already points at the next
                                        // entry's serial byte.
                                        string chr = Encoding.ASCII.GetString(recived, index++, 1);
                                        if (chr == "\0")
                                        {
                                            break;
                                        }
                                        nameStr += chr;
                                    }
                                }
                                else
                                {
                                    // UTF8编码添加
                                    List<byte> byteList = new List<byte>();
                                    while (index < recived.Length)
                                    {
                                        byte bt = recived[index++];
                                        if (bt == 0)
                                        {
                                            break;
                                        }
                                        byteList.Add(bt);
                                    }
                                    // The bytes are turned into a hex string only to look at the
                                    // first digit. A first byte from 0xE0 to 0xEF is decoded as
                                    // UTF-8, and anything else, including an empty name, is
                                    // decoded as GB2312.
                                    string temp = BitConverter.ToString(byteList.ToArray()).Replace("-", "");
                                    if (temp.StartsWith("E"))
                                    {
                                        nameStr = Encoding.UTF8.GetString(byteList.ToArray());
                                    }
                                    else
                                    {
                                        nameStr = Encoding.GetEncoding("GB2312").GetString(byteList.ToArray());
                                    }
                                }
                                // Names are matched by serial, not by position. A serial that is
                                // not in the chosen list is skipped without error.
                                ProtocolItem protocol = collection.FirstOrDefault(n => n.ProtocolSerial == serial);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = nameStr;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] recived = _rpack.Bytes;
                        int index = 0;
                        // Only a two-byte payload is accepted: the CAN serial, then the RS485
                        // serial. Any other length sets both to -1.
                        if (recived.Length == 2)
                        {
                            // The settings store list positions, not serials. For example, with
                            // CAN serials [1, 5], serial 5 gives CanProtocol = 1. A serial that is
                            // not found leaves the previous value.
                            byte cp = (byte)recived[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cp)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rsp = recived[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsp)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 whichever branch runs, while the 0xEB branch uses
                            // -1 when its length check fails.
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
                case 0x7B:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] arr = _rpack.Bytes;
                        int index = 0;
                        // The first byte is read and skipped over. Five big-endian words follow,
                        // stored unscaled in SystemCfgs[8].Configs[0] to [4] in the order shown,
                        // so eleven bytes are needed.
                        byte SOP_model = arr[index++];

                        UInt16 SOP_SC = (UInt16)((arr[index++] << 8) + arr[index++]);
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = SOP_SC;
                        UInt16 SOP_SD = (UInt16)((arr[index++] << 8) + arr[index++]);
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = SOP_SD;
                        UInt16 basic_power = (UInt16)((arr[index++] << 8) + arr[index++]);
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = basic_power;
                        //恒流充电
                        UInt16 constant_charging_current = (UInt16)((arr[index++] << 8) + arr[index++]);
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = constant_charging_current;
                        //恒流放电
                        UInt16 constant_discharging_current = (UInt16)((arr[index++] << 8) + arr[index++]);
                        BmsInstance.SystemCfgs[8].Configs[4].SetValue = constant_discharging_current;
                    }
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x90, this branch resets the communication counter and sets
                        // Analysed, but it leaves TimeOutTimes alone and does not call
                        // RestoreStatus.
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
                            byte[] recived = _rpack.Bytes;
                            int index = 0;
                            // Byte 0 being 0 means "external", otherwise "internal". Byte 1 being
                            // 0 means "normal", otherwise "abnormal". The following word is shown
                            // as plain decimal text. For example, 0x01 0x2C shows "300".
                            BmsInstance.MCUFreqClockType = (recived[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = (recived[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 Time = (UInt16)((recived[index++] << 8) + recived[index++]);
                            BmsInstance.InternalMCUOperatingTime = Time.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xFF: //响应写保护
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num == 0 is examined. A non-zero num, a payload of 25
                        // bytes or fewer, or a first byte other than 0xE5 produces no flag at all.
                        if (_rpack.num == 0)//写成功
                        {
                            byte[] recived = _rpack.Bytes;
                            // Both conditions must hold before the 25-byte prefix is compared.
                            if (recived.Length > 25   //长度比对型号描述长，小于指定长度不用比较
                                && recived[0] == 0xE5)
                            {
                                // The first 25 payload bytes must match the fixed table exactly. A
                                // match pulses success and any difference pulses error. The 0xE5
                                // test above is the table's first byte, so a mismatched reply is
                                // rejected before Take and SequenceEqual run.
                                if (recived.Take(25).SequenceEqual(new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A }))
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
                        // For any other command code, only num is used: non-zero pulses ShowErr
                        // for two seconds, and zero pulses ShowSuccess for one second. The payload
                        // content is ignored.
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
