/*
 * Decodes reply frames from a battery management board on a serial link and writes the results
 * into the shared BmsInstance model that the monitoring and settings screens bind to. AnalyseData
 * picks a branch by the command byte; live data (0x42 analog values, 0x44 alarm and status bits)
 * goes into the entry of the selected pack at index SelectPack - 1. Good live frames reset the
 * TaskManager's per-pack counters, and rejected ones add to TaskManager.errIndex. Parameter
 * replies come in write-ack and read pairs that move a "k/15" progress text. Bound collections are
 * rebuilt through DispatcherHelper on the UI thread, and short success or error banners are set
 * from thread-pool tasks.
 */
using Autofac;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using log4net.Plugin;
using Newtonsoft.Json.Linq;
using Panuon.UI.Silver;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MessageBoxIcon = Panuon.UI.Silver.MessageBoxIcon;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class VALLETRO_485_HS002_V16 : RS485Protocal
    {
        /// <summary>
        /// Handles one received frame and returns nothing; every result lands in shared state
        /// (BmsInstance, TaskManager, GlobalMaster configs). _rpack.cmd selects the branch,
        /// _rpack.Bytes carries the payload and _rpack.num is read as a status, where zero means
        /// success in the write acks, the 0xFF case and the default branch. Almost every branch
        /// does nothing when Bytes is null. Multi-byte fields are read high byte first, because C#
        /// evaluates the two operands of (a &lt;&lt; 8) + b from left to right.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Command codes without their own case fall to default, which only shows a success or
            // error banner based on _rpack.num.
            switch (_rpack.cmd)
            {
                case 0x63:
                    // A num of 9 is the only value that shows the error notice. Any other num,
                    // zero included, shows the one-second success flag instead.
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it goes through CheckBeginInvokeOnUI,
                        // which runs the action at once on the UI thread or queues it there from
                        // any other thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(
                                GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flash runs on a thread-pool task: the flag is set, the task
                        // sleeps one second, then the flag is cleared. Because the flag is a plain
                        // shared property, an earlier flash that ends during a later one clears
                        // the flag early. The same pattern appears in many branches below.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        // Payloads shorter than 20 bytes are ignored. Longer ones are decoded in
                        // full, not just their first 20 bytes.
                        if(_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // All NUL characters and all spaces are removed, inner ones included.
                            // For example, the bytes of "AB 12\0\0" become "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is passed to InitPACKS. The rest of the payload
                        // is not read here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // TaskManager's communication table is indexed by
                        // SerialConnectViewModel.SelectPack, which is a different property from
                        // BmsInstance.SelectPack used for MonitoringData. Setting the entry to 0
                        // and Analysed to true marks the current poll as answered.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the payload using the frame's address and InfoLen.
                        // Only packs[0] is used below, so a frame is treated as describing the
                        // single selected pack.
                        var _adata = new Interface.PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (_adata != null && _adata.packs[0] != null)
                        {
                            // Plausibility check: the cell readings are summed and compared
                            // against the reported pack total before anything is stored.
                            double analog = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var i in _adata.packs[0].SingleBatteryVoltages)
                            {
                                analog += i / 1;
                            }
                            // A frame is accepted only if the cell sum lies within 80% to 120% of
                            // PackAllVoltage, both in the same raw units. Example: a total of
                            // 52000 gives a window of 41600 to 62400, so a cell sum of 51800
                            // passes and 30000 is discarded.
                            if (analog < _adata.packs[0].PackAllVoltage * 0.8 || analog > _adata.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压:" + _adata.packs[0].PackAllVoltage.ToString() + "单体电压:" + analog.ToString() + ",丢弃");
                                }
                                // The return leaves AnalyseData itself, not just the switch. For a
                                // discarded frame, none of the model fields below change and
                                // RestoreStatus is not called.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // Raw fields are scaled here: voltages divide by 1000 and currents by
                            // 100, so 53250 becomes 53.25 and 1500 becomes 15.00. SOH, SOC, cycle
                            // count and the capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _adata.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = _adata.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _adata.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _adata.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _adata.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _adata.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _adata.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _adata.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _adata.packs[0].IndependentCurrent / 100.0;
                            // Cell data and min/max statistics are updated only when the frame
                            // reports at least one cell. Otherwise the previous list and
                            // statistics stay as they were.
                            if (_adata.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is a bound ObservableCollection, so clearing and
                                // refilling it happens on the UI thread through the dispatcher.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Alarm and balance flags come from the separate 0x44
                                        // reply, so they are saved from the old entries before the
                                        // list is cleared. They are reused only when the new cell
                                        // count is no larger than the old one; otherwise every new
                                        // cell starts with alarm 0 and not balanced.
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> _alarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        ObservableCollection<bool> _balances = new ObservableCollection<bool>();
                                        foreach (var p in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _alarms.Add(p.Alarm);
                                            _balances.Add(p.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Cells are numbered from 1. With three readings, the list
                                        // becomes entries 1, 2 and 3, each built from
                                        // SingleBatteryVoltages[i].
                                        for (int i = 0; i < _adata.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _adata.packs[0].SingleBatteryVoltages[i], _adata.packs[0].BatteryNum <= _alarms.Count ? _alarms[i] : 0,_adata.packs[0].BatteryNum <= _balances.Count ? _balances[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // With an empty list there are no flags to keep, so cells
                                        // are built from voltage and number alone.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < _adata.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _adata.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // These statistics are set on the receiving thread straight from
                                // the new array, not from the collection. They can therefore
                                // update before the queued UI rebuild has run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _adata.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _adata.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first matching position, and +1 makes
                                // it 1-based. For [3300, 3312, 3298] the max is 3312 at cell 2,
                                // the min is 3298 at cell 3, and the difference is 14.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_adata.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_adata.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature entries are rebuilt on the UI thread like the cells. The
                            // last two readings get their own labels.
                            if (_adata.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum> _alarms = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                        foreach (var p in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _alarms.Add(p.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _adata.packs[0].TemperatureNum; i++)
                                        {
                                            // All readings except the last two are numbered cell
                                            // sensors. With TemperatureNum = 6, indexes 0 to 3
                                            // become headers 1 to 4, index 4 is the MOS reading
                                            // and index 5 is the environment reading. With
                                            // TemperatureNum = 1, index 0 falls in the
                                            // second-to-last branch and is labelled MOS.
                                            if (i < _adata.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value is offset by 2730 and scaled by 0.1,
                                                // then rounded to one decimal. For example, 2980
                                                // gives 25.0 and 2700 gives -3.0. The old alarm is
                                                // kept per index only where the previous list was
                                                // long enough.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_adata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _alarms.Count() ? _alarms[i] : 0));
                                            }
                                            else if (i == _adata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_adata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _alarms.Count() ? _alarms[i] : 0));
                                            }
                                            else if (i == _adata.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_adata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _alarms.Count() ? _alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When the list is empty, entries are created without
                                        // alarm values, using the same labels and conversion as
                                        // above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < _adata.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < _adata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_adata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == _adata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_adata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == _adata.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_adata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // After an accepted frame, the selected pack's entry is published as
                            // CurrentMonitoringData and GlobalMaster.RestoreStatus is called.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // This branch runs when the decoder produced no data for packs[0]. The
                            // frame is counted in errIndex and, when logging is enabled, noted in
                            // the log.
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The whole 0x44 decode is wrapped so that any exception from the decoder
                        // or from indexing is logged and counted in errIndex instead of leaving
                        // AnalyseData.
                        try
                        {
                            var _adata = new Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_adata != null && _adata.packs[0] != null)
                            {
                                BmsInstance.VAlarm = _adata.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are turned into one bool per cell by
                                // BalancedStatus2Array. These flags are stored next to the alarms
                                // below.
                                var bols = BalancedStatus2Array(new byte[] { _adata.packs[0].EqualisationStates1, _adata.packs[0].EqualisationStates2 });
                                // Per-cell alarms and balance flags are applied only when the 0x42
                                // reply has already built a cell list of the same length. Until
                                // then, or after a count change, this step is skipped for that
                                // frame.
                                if (_adata.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _adata.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < _adata.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _adata.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = bols[i];
                                    }
                                }
                                // The temperature alarms array must match the whole Temperatures
                                // list, including the MOS and environment entries, or none are
                                // applied.
                                if (_adata.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _adata.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < _adata.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _adata.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Single-bit flags: ProtectStates2 bit 7 means fully charged;
                                // InstructionsStates bit 1 is the charge MOS, bit 2 the discharge
                                // MOS, bit 7 the heater, bit 5 AC in and bit 0 limit; ErrStates2
                                // bit 6 is system lock. For example, InstructionsStates 0x06
                                // reports both MOS on and everything else off.
                                BmsInstance.PackStates.FullyCharge = (_adata.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((_adata.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((_adata.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.Heater = (_adata.packs[0].InstructionsStates & 0x80) == 0x80;
                                BmsInstance.PackStates.ACin = (_adata.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (_adata.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((_adata.packs[0].ErrStates2 & 0x40) == 0x40);
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last accepted 0x42 frame, not from this frame.
                                // Zero current sets both to false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                
                                // ControlStates bits 5 and 4 have inverted meaning: a cleared bit
                                // reports LED alarm or limiting as enabled. Bit 0 is not inverted
                                // and reports the beep alarm as enabled when set.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_adata.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((_adata.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((_adata.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are stored per pack, index
                                // SelectPack - 1, and then copied into the Current* properties
                                // that the view shows.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_adata.packs[0].ErrStates, _adata.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_adata.packs[0].ProtectStates1, _adata.packs[0].ProtectStates2, _adata.packs[0].ProtectStates3, _adata.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_adata.packs[0].AlarmStates1, _adata.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // This runs only on the first 0x44 after DefaultStatus becomes
                                // true. The expression reads as ((ControlStates & 0x08) == 0x08)
                                // == false, so config "0x99_0809" is set to true when bit 3 is
                                // clear. For example, ControlStates 0x00 gives true and 0x08 gives
                                // false.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (_adata.packs[0].ControlStates & 0x08) == 0x08 == false;
                                    DefaultStatus = false;
                                }
                                // A decoded alarm frame counts as a good poll: the communication
                                // entry and the timeout count for the connection's selected pack
                                // are reset, and Analysed is set.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // A decoder result with no packs[0] is logged, when logging is on,
                                // and counted like a bad analog frame.
                                if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception text is added to the log entry only when logging is
                            // enabled, but the error count rises either way.
                            if (BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + e);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case 0xc1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes hold the software version, so the payload
                        // must have at least 20 bytes or GetString throws. Bytes after the 20th
                        // are ignored.
                        string softwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                //硬件版本、协议名称
                case 0xc6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // is the other version text. A 30-byte payload splits into bytes 0 to 19
                        // and 20 to 29.
                        int splitIndex = _rpack.Bytes.Length - 10;
                        string paceVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, splitIndex).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceVersion;
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, splitIndex, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                //厂家信息
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. The first 20 characters form the
                        // board text and any characters after them form the pack text.
                        var infolength = _rpack.InfoLen / 2;
                        bool hasPackInfo = false;
                        int packInfoLength = infolength - 20;
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // The loop takes one ASCII character per position from the decoded
                        // payload. Index 0 to 19 go to bmsInfo, and any index from 20 on sets
                        // hasPackInfo.
                        for (int i = 0; i < infolength; i++)
                        {
                            if (i <= 19)
                            {
                                var ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += ch;
                                continue;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packInfoLength)
                                {
                                    var ch = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += ch;
                                }
                            }
                        }
                        // Character 0x06 is removed wherever it appears, then NULs and spaces are
                        // stripped as in the other text replies.
                        if (bmsInfo.IndexOf("\u0006") != -1)
                        {
                            bmsInfo = bmsInfo.Replace("\u0006", string.Empty);
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo changes only when the reply was longer than 20 characters. A
                        // 20-character reply leaves the previous pack text in place.
                        if (hasPackInfo)
                        {
                            if (packInfo.IndexOf("\u0006") != -1)
                            {
                                packInfo = packInfo.Replace("\u0006", string.Empty);
                            }
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                //读取记数
                case 0xa1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends history reading. The break inside the if leaves
                        // the whole switch.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            var data = _rpack.Bytes;
                            SinglePackData _data = new SinglePackData();
                            _data.PackNo = BmsInstance.SelectPack;
                            // _pos is one cursor over the payload. Every read moves it on, so each
                            // field must be read in layout order.
                            int _pos = 0;

                            string datatime = String.Empty;
                            // The year byte is added to 2000. Month, day, hour, minute and second
                            // are printed without zero padding, so a month byte of 3 prints as "3"
                            // (the 0xB1 reply pads it).
                            datatime += (data[_pos++] + 2000).ToString();
                            datatime += "-"; datatime += data[_pos++].ToString();
                            datatime += "-"; datatime += data[_pos++].ToString();
                            datatime += " "; datatime += data[_pos++].ToString();
                            datatime += ":"; datatime += data[_pos++].ToString();
                            datatime += ":"; datatime += data[_pos++].ToString();
                            _data.DataTime = datatime;

                            // The record number is the BoardData count at parse time plus one. The
                            // record itself is added to BoardData later, on the UI thread.
                            _data.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte is followed by that many 2-byte cell voltages, stored
                            // raw with no scaling.
                            var bmsold_NUM = data[_pos++];
                            {
                                for (int _bmsold = 0; _bmsold < bmsold_NUM; _bmsold++)
                                    _data.SingleBMSVoltages.Add(((data[_pos++] << 8) + data[_pos++]));
                            }
                            var temp_num = data[_pos++];
                            {
                                for (int _temps = 0; _temps < temp_num; _temps++)
                                {
                                    // Each temperature is (raw - 2730) / 10. For example, the
                                    // bytes 0x0B 0xA4 give 2980, which is 25.0.
                                    double value = (((data[_pos++] << 8) + data[_pos++]) - 2730.0) / 10;
                                    _data.Temperatures.Add(value);
                                }
                            }
                            // The 16-bit current is cast to Int16 before scaling, so it can be
                            // negative. The bytes 0xFC 0x18 give -1000, which is -10.00.
                            _data.Current = (Int16)((data[_pos++] << 8) + data[_pos++]) / 100.0;
                            _data.TotalVoltage = ((data[_pos++] << 8) + data[_pos++]) / 1000.0;
                            // Both capacities come as 2-byte counts multiplied by 10.
                            _data.RemainingCapacity = ((data[_pos++] << 8) + data[_pos++]) * 10;
                            _data.FullCapacity = ((data[_pos++] << 8) + data[_pos++]) * 10;
                            // The computed SOC percentage is rounded to a whole number and then
                            // held between 0 and 100.
                            var xiaoshu = Math.Round((_data.RemainingCapacity / _data.FullCapacity) * 100, 0);
                            //保护处理
                            if (xiaoshu > 100)
                            {
                                xiaoshu = 100;
                            }
                            if (xiaoshu < 0)
                            {
                                xiaoshu = 0;
                            }
                            _data.SOC = xiaoshu;
                            // Five status bytes always follow the capacities: protection 1,
                            // protection 2, fault 1, warning 1 and warning 2.
                            var protectState1 = data[_pos++];
                            var protectState2 = data[_pos++];
                            var faultState1 = data[_pos++];
                            var alarmState1 = data[_pos++];
                            var alarmState2 = data[_pos++];
                            byte protectState4 = 0x00;
                            // A later field is read only if at least one byte remains at the
                            // cursor. A missing byte stays 0x00, so shorter records still decode
                            // with empty flags.
                            if (data.Count() >= _pos + 1)
                            {
                                protectState4 = data[_pos++];
                            }
                            // Two bytes after protection 4 are skipped without being read or
                            // checked.
                            _pos++;
                            _pos++;
                            byte faultState2 = 0x00;
                            if (data.Count() >= _pos + 1)
                            {
                                faultState2 = data[_pos++];
                            }
                            byte protectState3 = 0x00;
                            if (data.Count() >= _pos + 1)
                            {
                                protectState3 = data[_pos++];
                            }
                            byte recordState1 = 0x00;
                            if (data.Count() >= _pos + 1)
                            {
                                recordState1 = data[_pos++];
                            }
                            byte recordState2 = 0x00;
                            if (data.Count() >= _pos + 1)
                            {
                                recordState2 = data[_pos++];
                            }
                            // Max and Min on an empty cell list throw an
                            // InvalidOperationException. That exception is caught below and stops
                            // the history read.
                            _data.SingleMaxVoltage = _data.SingleBMSVoltages.Max();
                            _data.SingleMinVoltage = _data.SingleBMSVoltages.Min();
                            _data.SingleVoltageDiff = _data.SingleMaxVoltage - _data.SingleMinVoltage;
                            _data.ErrMsg = GetFaultStr(faultState1, faultState2);
                            // The same text helpers as the live 0x44 reply are used, so a record's
                            // flags read the same way as live status. Protection 4 is passed in
                            // the position the live reply fills with InstructionsStates.
                            _data.ProtectMsg = GetProtectStr(protectState1, protectState2, protectState3, protectState4);
                            _data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                            _data.RecordReason = GetStatusStr(recordState1, recordState2);
                            // Until isGenedSaveRecordsCloumn is set, each record asks the view to
                            // build its grid columns for this record's cell and temperature
                            // counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<DynamicBMSTEM>
                                    (new DynamicBMSTEM(_data.SingleBMSVoltages.Count(), _data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the record is added on the UI
                            // thread and a "ScrollLast1" message follows to scroll to it.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(_data);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else { BmsInstance.IsReadBoardRecords = false; }
                    break;
                //读BMS版时间
                case 0xb1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;

                        String datatime = String.Empty;
                        // Unlike 0xA1, each field here is padded to two digits with "D2", so an
                        // hour byte of 9 prints as "09". The payload must hold at least 6 bytes.
                        datatime += (data[0] + 2000).ToString();
                        datatime += "-"; datatime += data[1].ToString("D2");
                        datatime += "-"; datatime += data[2].ToString("D2");
                        datatime += " "; datatime += data[3].ToString("D2");
                        datatime += ":"; datatime += data[4].ToString("D2");
                        datatime += ":"; datatime += data[5].ToString("D2");
                        BmsInstance.BMSTime = datatime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //写一级保护
                case
                0xD0:
                    if (_rpack.Bytes != null)
                    {
                        // Write acknowledgement: a nonzero num clears the executing flag and shows
                        // a two-second error banner. Either way, the progress text moves to the
                        // step for this write.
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
                        // Step numbers are not in command order. D0/D1 is 1, D2/D3 is 2, D6/D7 is
                        // 3, D4/D5 is 4, D8/D9 is 5, DA/DB is 6, E2/E3 is 7, AE/AF is 8, DC/DD is
                        // 9, DE/DF is 10, E4/E5 is 11, B5/B6 is 12, A8/A0 is 13 and E0/E1 is 14.
                        // E6/E7 clears the text.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case
                0xD1:
                    if (_rpack.Bytes != null)
                    {
                        // Read replies also show the error banner on a nonzero num, but the
                        // payload is still parsed afterwards.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // Layout: enable byte, then warning, protection and recovery values of 2
                        // bytes each, then a delay byte. For example, the bytes 0x0E 0x10 are
                        // 3600, shown as "3.600".
                        var data = _rpack.Bytes;
                        var pos = 0;
                        BmsInstance.FormCfg1[0].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(value11 / 1000.0, 3)).ToString("F3"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(value12 / 1000.0, 3)).ToString("F3"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(value13 / 1000.0, 3)).ToString("F3"));
                        var value14 = data[pos++];
                        // The delay byte is multiplied by 100, so a byte of 5 is shown as "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((value14 * 100).ToString());
                    }
                    break;
                //写二级保护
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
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
                        // Same 8-byte layout as 0xD1, written into FormCfg1[1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(value11 / 1000.0, 3)).ToString("F3"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(value12 / 1000.0, 3)).ToString("F3"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(value13 / 1000.0, 3).ToString("F3")));
                        var value14 = data[pos++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((value14 * 100).ToString());
                    }
                    break;
                //写三级保护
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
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
                        // Same 8-byte layout, written into FormCfg1[2] and labelled step 4 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(value11 / 1000.0, 3)).ToString("F3"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(value12 / 1000.0, 3)).ToString("F3"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(value13 / 1000.0, 3)).ToString("F3"));
                        var value14 = data[pos++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((value14 * 100).ToString());
                    }
                    break;
                //写逆变器保护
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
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
                        // Same 8-byte layout, written into FormCfg1[3] and labelled step 3 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(value11 / 1000.0, 3)).ToString("F3"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(value12 / 1000.0, 3)).ToString("F3"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(value13 / 1000.0, 3)).ToString("F3"));
                        var value14 = data[pos++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((value14 * 100).ToString());
                    }
                    break;
                //写一级预警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var data = _rpack.Bytes;
                        int pos = 0;
                        // Layout: enable byte, two 2-byte values stored raw without scaling, then
                        // a delay byte multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue((ushort)(value11));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue((ushort)(value12));
                        var value13 = data[pos++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value13 * 100);
                    }
                    break;
                //写二级预警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var data = _rpack.Bytes;
                        int pos = 0;
                        // This reply fills BmsCfgs[2], which also receives the E3 and E5 values
                        // later. BmsCfgs[1] is filled by 0xAF.
                        BmsInstance.BmsCfgs[2].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        // The 2-byte value is read as signed and its magnitude is kept. For
                        // example, 0xFF 0xEC becomes -20 and then 20. The value 0x8000 would make
                        // Math.Abs throw an OverflowException, which is not caught here.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs((Int16)(value11)));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs((Int16)(value12)));
                        var value13 = data[pos++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value13 * 100);
                    }
                    break;
                //写模块温度预警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // One enable byte covers two configs, FormCfg2[0] and FormCfg2[2]. Six
                        // 2-byte temperature values follow, three for each config.
                        BmsInstance.FormCfg2[0].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        // The value is divided by 10, rounded, and then 273 is subtracted. For
                        // example, 3002 gives 300.2 - 273 = 27.2, shown as "27.20".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value11 / 10.0, 2) - 273.0).ToString("F2"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value12 / 10.0, 2) - 273.0).ToString("F2"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value13 / 10.0, 2) - 273.0).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies the one just read.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var value21 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value21 / 10.0, 2) - 273.0).ToString("F2"));
                        var value22 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value22 / 10.0, 2) - 273.0).ToString("F2"));
                        var value23 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value23 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                //写二极管模块温度预警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // Same shared-enable layout as 0xDD, written into FormCfg2[1] and
                        // FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value11 / 10.0, 2) - 273.0).ToString("F2"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value12 / 10.0, 2) - 273.0).ToString("F2"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value13 / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var value21 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value21 / 10.0, 2) - 273.0).ToString("F2"));
                        var value22 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value22 / 10.0, 2) - 273.0).ToString("F2"));
                        var value23 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value23 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                //放电低温预警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var data = _rpack.Bytes;
                        int pos = 0;
                        // This reply has no enable byte: a signed 2-byte value is stored as its
                        // magnitude, then a single byte follows.
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs((Int16)(value11)));
                        var value12 = data[pos++];
                        // The byte is multiplied by 25, so 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value12 * 25);
                    }
                    break;
                //低温加热停止预警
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // Only the first payload byte is used; the cursor is not advanced. It is
                        // stored times 25 in BmsCfgs[2].Configs[5].
                        var value = data[pos];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
                    }
                    break;
                //写压差预警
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
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // A 2-byte value divided by 1000 (for example, 300 gives 0.3) goes to
                        // Configs[2], and a raw 2-byte value goes to Configs[3], both in
                        // BmsCfgs[3].
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value11 / 1000.0);
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value12);
                    }
                    break;
                //写静置电压预警、静置电压恢复预警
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
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // Same layout as 0xA0, but written into Configs[0] and Configs[1] of
                        // BmsCfgs[3].
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(value11 / 1000.0));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value12);
                    }
                    break;
                //写压差保护、压差限流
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
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // Layout: a 2-byte value divided by 1000, a raw 2-byte value, then two
                        // single raw bytes, filling BmsCfgs[1] Configs 0 to 3 in that order.
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(value11 / 1000.0));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value12);
                        var value13 = data[pos++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value13);
                        var value14 = data[pos++];
                        BmsInstance.BmsCfgs[1].Configs[3].SetValue(value14);
                    }
                    break;
                //写放电低温保护值、放电低温限流值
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // The layout is an enable byte plus three temperature values, converted by
                        // divide by 10 and subtract 273 as in 0xDD, for FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value11 / 10.0, 2) - 273.0).ToString("F2"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value12 / 10.0, 2) - 273.0).ToString("F2"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value13 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // E6 ends the write sequence: the executing flag is cleared at once
                        // whatever num is, and the progress text is emptied.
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
                        // E7 ends the read sequence in the same way. The later banner task only
                        // toggles the error flag.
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
                        var data = _rpack.Bytes;
                        var pos = 0;
                        // One enable byte again covers two configs, but the first three values go
                        // to FormCfg2[6] and the next three to FormCfg2[5].
                        BmsInstance.FormCfg2[6].IsEnable = data[pos++] != 0 ? true : false;
                        var value11 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value11 / 10.0, 2) - 273.0).ToString("F2"));
                        var value12 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value12 / 10.0, 2) - 273.0).ToString("F2"));
                        var value13 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value13 / 10.0, 2) - 273.0).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var value21 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value21 / 10.0, 2) - 273.0).ToString("F2"));
                        var value22 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value22 / 10.0, 2) - 273.0).ToString("F2"));
                        var value23 = (data[pos++] << 8) + data[pos++];
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value23 / 10.0, 2) - 273.0).ToString("F2"));
                    }
                    break;
                //读取限流
                case
                0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // Three 2-byte values, each multiplied by 10, go to SystemCfgs[5]. Here
                        // SetValue is assigned like a property, unlike the SetValue method calls
                        // on BmsCfgs entries.
                        var value11 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value11 * 10;
                        var value12 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value12 * 10;
                        var value13 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value13 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //写设备修改运行模式
                case
                0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // A single raw 2-byte value is stored in SystemCfgs[3].Configs[0], then
                        // the success banner is shown.
                        var value11 = ((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value11;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //读取风扇开关温度设定
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // Fields arrive in this order: two bytes, two 2-byte values times 10, a
                        // flag byte, a raw 2-byte value and a flag byte. They fill Configs 1, 2,
                        // 3, 4, 0, 5 and 6 of SystemCfgs[8]. Only 0x01 makes a flag true.
                        var value11 = rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[1].SetValue = value11;
                        var value22 = rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[2].SetValue = value22;
                        var value31 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[3].SetValue = value31 * 10;
                        var value32 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[4].SetValue = value32 * 10;
                        var value41 = rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[0].BValue = (value41 == 0x01 ? true : false);
                        var value51 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[5].SetValue = (value51);
                        var value6 = rdata[pos++];
                        BmsInstance.SystemCfgs[8].Configs[6].BValue = (value6 == 0x01 ? true : false);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //读取流量通讯
                case 0xF3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // Four bytes form one 32-bit value, high byte first. A first byte of 0x80
                        // or more gives a negative int because of the shift into the sign bit.
                        int value11 = ((rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SystemCfgs[9].Configs[0].SetValue = value11;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //读取漏电使能模块
                case 0xF5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // The layout is a flag byte (true only for 0x01) and two temperatures,
                        // each divided by 10, rounded and reduced by 273.
                        var value11 = rdata[pos++];
                        BmsInstance.SystemCfgs[10].Configs[0].BValue = (value11 == 0x01 ? true : false);
                        var value21 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[10].Configs[1].SetValue = (Math.Round(value21 / 10.0, 2) - 273.0);
                        var value31 = (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SystemCfgs[10].Configs[2].SetValue = (Math.Round(value31 / 10.0, 2) - 273.0);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //读取当前运行模式
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // Only a 3-byte reply sets the CAN protocol, the RS-485 protocol and the
                        // mode. Any other length sets all three to -1.
                        if (rdata.Length == 3)
                        {
                            var value11 = (rdata[pos++]);
                            BmsInstance.ProtocolSetting.CanProtocol = value11;
                            var value21 = (rdata[pos++]);
                            BmsInstance.ProtocolSetting.RS485Protocol = value21;
                            var value33 = (rdata[pos++]);
                            BmsInstance.ProtocolSetting.Mode = value33;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                //读取协议列表
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // The layout is a CAN count with that many serial bytes, then an RS-485
                        // count with its serials. Entries are appended and the lists are not
                        // cleared here, so a second 0x60 reply adds a second set.
                        var canCount = rdata[pos++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(rdata[pos++]));
                        }
                        var rs485Count = rdata[pos++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(rdata[pos++]));
                        }
                    }
                    break;
                //读取协议名称
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        var count = rdata[pos++];
                        // PACKCOMMAND holds the request's parameters: byte 0 is zero for plain
                        // ASCII names, byte 1 is 1 to choose the RS-485 list (otherwise CAN), and
                        // byte 2 is the expected entry count.
                        bool isAscii = _rpack.PACKCOMMAND[0] == 0;
                        // If the count in the reply differs from the requested count, the whole
                        // reply is ignored and no names change.
                        if (count == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < count; i++)
                            {
                                // Each entry is a serial byte followed by a name that ends at a
                                // zero byte or at the payload end.
                                byte protocolNumber = rdata[pos++];
                                string protocolName = "";
                                if (isAscii)
                                {
                                    while (pos < rdata.Length)
                                    {
                                        string ch = Encoding.ASCII.GetString(rdata, pos++, 1);
                                        if (ch == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += ch;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (pos < rdata.Length)
                                    {
                                        byte b = rdata[pos++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(b);
                                    }
                                    // The hex text starts with "E" exactly when the first name
                                    // byte lies in 0xE0 to 0xEF; those names decode as UTF-8 and
                                    // all others as GB2312. An empty name gives an empty hex text
                                    // and therefore an empty GB2312 result.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are matched to existing list items by serial. A serial not
                                // listed by an earlier 0x60 reply is skipped.
                                var item = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                //读取当前协议
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // A 2-byte reply carries the CAN serial then the RS-485 serial, and each
                        // is turned into its position in the matching list. If a serial is not
                        // found, that setting keeps its previous value.
                        if (rdata.Length == 2)
                        {
                            var canSerial = rdata[pos++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Serial = rdata[pos++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 here, for both reply lengths, which keeps this
                            // reply apart from 0xEB, where a bad length gives -1.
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
                //读取系统汇总数据
                case 0x43:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        var pos = 0;
                        // The module count comes first. The connection's pack count is rebuilt
                        // when packs have not been set up yet or when the count differs from
                        // PACKNum.
                        var moduleNum = rdata[pos++];
                        BmsInstance.SummaryData.ModuleNum = moduleNum;
                        if (BootStrapper.Resolve<TaskManager>().IsInitPack == false || BmsInstance.PACKNum != moduleNum)
                        {
                            BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                            BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(moduleNum);
                        }
                        // System voltage is stored as the raw unsigned 16-bit value, with no
                        // scaling.
                        var systemVoltage = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.SystemVoltage = systemVoltage;
                        // A 32-bit signed current, high byte first, divided by 100. For example,
                        // FF FF FC 18 gives -1000, which is -10.00.
                        var systemCurrent = (rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SummaryData.SystemCurrent = systemCurrent / 100.0;
                        var remainCapacity = (rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SummaryData.SystemRemainCapacity = remainCapacity * 10;
                        var fullyCapacity = (rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SummaryData.SystemFullyCapacity = fullyCapacity * 10;
                        var designCapacity = (rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SummaryData.SystemDesignCapacity = designCapacity * 10;
                        // Requested currents are signed 16-bit values divided by 10; 0xFF 0x9C
                        // gives -100, which is -10.0. Requested voltages are unsigned and
                        // multiplied by 100.
                        var chgCurrent = (Int16)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.RequestCHGCurrent = chgCurrent / 10.0;
                        var chgVoltage = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.RequestCHGVoltage = chgVoltage * 100;
                        var dsgCurrent = (Int16)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.RequestDSGCurrent = dsgCurrent / 10.0;
                        var dsgVoltage = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.RequestDSGVoltage = dsgVoltage * 100;
                        // C# evaluates arguments from left to right, so the first of the two bytes
                        // is passed as the first argument.
                        BmsInstance.SummaryData.InscByte = GetChargeCMDStr(rdata[pos++], rdata[pos++]);
                        BmsInstance.SummaryData.MAXSOC = rdata[pos++];
                        BmsInstance.SummaryData.MAXSOCAdr = rdata[pos++];
                        BmsInstance.SummaryData.MINSOC = rdata[pos++];
                        BmsInstance.SummaryData.MINSOCAdr = rdata[pos++];
                        BmsInstance.SummaryData.MAXSOH = rdata[pos++];
                        BmsInstance.SummaryData.MAXSOHAdr = rdata[pos++];
                        BmsInstance.SummaryData.MINSOH = rdata[pos++];
                        BmsInstance.SummaryData.MINSOHAdr = rdata[pos++];
                        // Each SOC, SOH and cycle extreme is followed by a 1-byte module address;
                        // cycle counts take 2 bytes.
                        BmsInstance.SummaryData.MAXCycles = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MAXCyclesAdr = rdata[pos++];
                        BmsInstance.SummaryData.MINCycles = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MINCyclesAdr = rdata[pos++];
                        // MOS and environment temperatures are divided by 10, rounded to one
                        // decimal and reduced by 273. For example, 2981 gives 298.1 - 273 = 25.1.
                        var maxMosTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MAXMOSTemp = Math.Round(maxMosTemp / 10.0, 1) - 273.0;
                        BmsInstance.SummaryData.MAXMOSTempAdr = rdata[pos++];
                        var minMosTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MINMOSTemp = Math.Round(minMosTemp / 10.0, 1) - 273.0;
                        BmsInstance.SummaryData.MINMOSTempAdr = rdata[pos++];
                        var maxEnvTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MAXENVTemp = Math.Round(maxEnvTemp / 10.0, 1) - 273.0;
                        BmsInstance.SummaryData.MAXENVTempAdr = rdata[pos++];
                        var minEnvTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MINENVTemp = Math.Round(minEnvTemp / 10.0, 1) - 273.0;
                        BmsInstance.SummaryData.MINENVTempAdr = rdata[pos++];
                        // The cell voltage extremes are raw 2-byte values, and unlike the module
                        // fields above they carry 2-byte addresses.
                        BmsInstance.SummaryData.MAXVoltage = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MAXVoltageAdr = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MINVoltage = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MINVoltageAdr = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        var maxCellTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MAXCellTemp = Math.Round(maxCellTemp / 10.0, 1) - 273.0;
                        BmsInstance.SummaryData.MAXCellTempAdr = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        var minCellTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.MINCellTemp = Math.Round(minCellTemp / 10.0, 1) - 273.0;
                        BmsInstance.SummaryData.MINCellTempAdr = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.AverageSOC = rdata[pos++];
                        BmsInstance.SummaryData.AverageSOH = rdata[pos++];
                        var averageCellTemp = (ushort)((rdata[pos++] << 8) + rdata[pos++]);
                        BmsInstance.SummaryData.AverageCellTemp = Math.Round(averageCellTemp / 10.0, 1) - 273.0;
                        // Four single bytes are turned into protection and warning texts by their
                        // own helpers.
                        BmsInstance.SummaryData.Protect1 = GetProtect1Str(rdata[pos++]);
                        BmsInstance.SummaryData.Protect2 = GetProtect2Str(rdata[pos++]);
                        BmsInstance.SummaryData.Warning1 = GetWarning1Str(rdata[pos++]);
                        BmsInstance.SummaryData.Warning2 = GetWarning2Str(rdata[pos++]);
                        // The current extremes are 32-bit signed values multiplied by 10, each
                        // followed by a 1-byte address.
                        var maxCurrent = (rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SummaryData.MAXCurrent = maxCurrent * 10;
                        BmsInstance.SummaryData.MAXCurrentAdr = rdata[pos++];
                        var minCurrent = (rdata[pos++] << 24) + (rdata[pos++] << 16) + (rdata[pos++] << 8) + rdata[pos++];
                        BmsInstance.SummaryData.MINCurrent = minCurrent * 10;
                        BmsInstance.SummaryData.MINCurrentAdr = rdata[pos++];
                        var faultNum = rdata[pos++];
                        BmsInstance.SummaryData.FaultModuleNum = faultNum;
                        string faultAdr = string.Empty;
                        // Each list is a count byte and that many address bytes, joined with
                        // commas. For example, a count of 3 with 2, 5 and 7 gives "2,5,7", and a
                        // count of 0 gives an empty string.
                        for (int i = 0; i < faultNum; i++)
                        {
                            faultAdr = faultAdr + rdata[pos++].ToString() + (i == faultNum - 1 ? "" : ",");
                        }
                        BmsInstance.SummaryData.FaultModuleAdr = faultAdr;
                        var chgProtectNum = rdata[pos++];
                        BmsInstance.SummaryData.CHGPModuleNum = chgProtectNum;
                        string chgProtectAdr = string.Empty;
                        for (int i = 0; i < chgProtectNum; i++)
                        {
                            chgProtectAdr = chgProtectAdr + rdata[pos++].ToString() + (i == chgProtectNum - 1 ? "" : ",");
                        }
                        BmsInstance.SummaryData.CHGPModuleAdr = chgProtectAdr;
                        var dsgProtectNum = rdata[pos++];
                        BmsInstance.SummaryData.DSGPModuleNum = dsgProtectNum;
                        string dsgProtectAdr = string.Empty;
                        for (int i = 0; i < dsgProtectNum; i++)
                        {
                            dsgProtectAdr = dsgProtectAdr + rdata[pos++].ToString() + (i == dsgProtectNum - 1 ? "" : ",");
                        }
                        BmsInstance.SummaryData.DSGPModuleAdr = dsgProtectAdr;
                    }
                    break;
                case 0xF7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rdata = _rpack.Bytes;
                        // The layout is a flag byte (true only for 0x01) and two signed 16-bit
                        // temperatures in the (raw - 2730) * 0.1 form.
                        BmsInstance.SystemCfgs[11].Configs[0].BValue = rdata[0] == 0x01;
                        // The | gives the same result as + here because the two shifted bytes do
                        // not overlap. For example, 0x0B 0xBA is 3002, which gives 27.2.
                        BmsInstance.SystemCfgs[11].Configs[1].SetValue = ((Int16)(rdata[1] << 8 | rdata[2]) - 2730) * 0.1;
                        BmsInstance.SystemCfgs[11].Configs[2].SetValue = ((Int16)(rdata[3] << 8 | rdata[4]) - 2730) * 0.1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A success or error banner is shown only when num is zero, the payload is
                        // longer than 25 bytes and its first byte is 0xE5. Any other reply gets no
                        // banner.
                        if (_rpack.num == 0)
                        {
                            var rdata = _rpack.Bytes;
                            if (rdata.Length > 25 && rdata[0] == 0xE5)
                            {
                                // The first 25 payload bytes are compared with this fixed table. A
                                // match shows success and any difference shows the error banner.
                                byte[] expectedHeader = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                if (rdata.Take(25).SequenceEqual(expectedHeader))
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
                        // For commands without their own case, only num is checked: nonzero shows
                        // the two-second error banner and zero shows the one-second success
                        // banner. The payload is not read.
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
