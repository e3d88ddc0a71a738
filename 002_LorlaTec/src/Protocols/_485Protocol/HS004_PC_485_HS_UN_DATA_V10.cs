/*
 * Decodes each received reply by its command byte and writes the results into the shared
 * BmsInstance model, TaskManager counters and UI-bound collections. The live-data reply (0x42)
 * rebuilds the selected pack's cell and temperature lists through the UI dispatcher. The status
 * reply (0x44) then overlays alarm and balance flags on those lists, so a 0x42 with matching
 * counts must come first. The settings replies from 0xD0 to 0xE7, plus 0xA0, 0xA8, 0xAE, 0xAF,
 * 0xB5 and 0xB6, form paired write acknowledgements and read-backs that advance a progress string
 * out of 15 steps. The protocol-list reply 0x60 must precede 0x61 and 0x62, which look entries up
 * in the lists it fills. Success and error flags are raised for one or two seconds on pool threads
 * so the receive path never sleeps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Abstract;

using System.Runtime;


using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class HS004_PC_485_HS_UN_DATA_V10 : RS485Protocal
    {

        /// <summary>
        /// 解析接收到的数据
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Dispatch is on the command byte alone. Every branch first checks Bytes for null, and
            // only 0xA1 acts on a null payload, where it ends board-record reading. In the
            // settings branches a nonzero num marks the device reply as failed and raises ShowErr,
            // but the rest of that branch still runs and still parses the payload.
            switch (_rpack.cmd)

            {
                // Command 0x00 carries text that is stored in BmsInstance.OldProtocol.
                case 0x00:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Replies shorter than 20 bytes are dropped before RestoreStatus runs,
                            // so a short reply leaves every piece of state as it was.
                            if (_rpack.Bytes.Length < 20) break;

                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII and every NUL and space is
                            // removed, including interior ones, so padded text such as "AB 12"
                            // followed by NULs is stored as "AB12".
                            string text = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length); ;
                            BmsInstance.OldProtocol = text.Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90://连接
                    {
                         if (_rpack.Bytes != null)
                        {
                            // Only null is checked, so the payload must hold at least one byte;
                            // that first byte is handed to InitPACKS.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // A decoded reply is recorded in TaskManager by zeroing the
                            // communication entry for the pack selected in SerialConnectViewModel
                            // and setting Analysed. The 0x44 branch does the same and additionally
                            // zeroes TimeOutTimes, while 0x42 does neither.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                        }

                        break;
                    }

                case 0x42://数据

                    {
                         if (_rpack.Bytes != null)
                        {
                            // PACKAnalog turns the payload into pack data using the sender address
                            // and InfoLen. A null result or a missing first pack sends control to
                            // the failure path in the else branch. Only packs[0] is used, and its
                            // values go into the slot for BmsInstance.SelectPack - 1, so
                            // SelectPack is 1-based wherever MonitoringData is indexed in this
                            // method.
                            var data = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            if (data != null && data.packs != null && data.packs[0] != null)
                            {
                                double cellVoltageSum = 0;
                                // CurrentAdr is updated only when parsing succeeded, so it always
                                // names the address of the last decoded live-data reply.
                                BmsInstance.CurrentAdr = _rpack.adr;   
                                foreach (var item in data.packs[0].SingleBatteryVoltages)
                                {
                                    cellVoltageSum += item;
                                }
                                            
                                // Raw values are scaled before storing: total and independent
                                // voltage are divided by 1000, and pack and independent current by
                                // 100. SOH, SOC, cycle count and both capacities are copied
                                // unchanged.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[0].PackAllVoltage / 1000;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[0].PackCurrent / 100;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[0].PackFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[0].IndependentVoltage / 1000;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[0].IndependentCurrent / 100;
                                

                                // When no cells are reported, the cell list and the max, min and
                                // difference statistics keep their values from the previous reply.
                                if (data.packs[0].BatteryNum > 0)
                                {
                                    // The collection is rebuilt through the UI dispatcher and the
                                    // call only posts the work. The rebuild may therefore run
                                    // after the statistics assigned further down, which are
                                    // computed from the packet array and not from the collection.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // Alarm and balance flags are copied out before Clear,
                                            // so a rebuild keeps what the last 0x44 reply wrote
                                            // onto the cells.
                                            var alarmCache = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                            var balancedCache = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                            foreach (var val in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarmCache.Add(val.Alarm);
                                                balancedCache.Add(val.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Old flags are carried over only when the old list
                                            // held at least as many cells as the new count. For
                                            // example, 16 old cells and 16 new keep every flag,
                                            // while 8 old and 16 new reset all 16 to
                                            // AlarmEnum.None and not balanced. Cells are numbered
                                            // from 1 by passing i + 1.
                                            for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                      new LorlaTec.Model.Monitoring.SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i],
                                                      data.packs[0].BatteryNum <= alarmCache.Count ? alarmCache[i] : LorlaTec.Interface.PACKData.AlarmEnum.None, data.packs[0].BatteryNum <= balancedCache.Count ? balancedCache[i] : false, false));

                                                    }
                                            
                                        }
                                        else
                                        {
                                            // An empty list has no flags to keep, so each cell is
                                            // created from just its number and voltage.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                            {

                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                      new LorlaTec.Model.Monitoring.SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });

                                    // Max and min come from the packet array, and Array.IndexOf
                                    // returns the first match, so ties resolve to the
                                    // lowest-numbered cell. For example, voltages {3300, 3350,
                                    // 3350} give MaxSingleIndex 2, MinSingleIndex 1 and a
                                    // VoltageDifference of 50.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = (Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1);
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = (Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1);
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // Temperatures are rebuilt the same way as cells. The last two raw
                                // readings are labelled MOS and ENV, and every earlier one gets
                                // the TemperatureHeader label plus its 1-based number. For
                                // example, TemperatureNum 6 yields numbered entries 1 to 4, then
                                // MOS, then ENV.
                                if (data.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var alarmCache = new ObservableCollection<LorlaTec.Interface.PACKData.AlarmEnum>();
                                            foreach (var val in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarmCache.Add(val.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                            {
                                                // Each raw value is converted as (raw - 2730) * 0.1
                                                // and rounded to one decimal, so 2980 gives 25.0 and
                                                // 2630 gives -10.0. Unlike cells, an alarm is
                                                // carried over by index whenever that index existed
                                                // in the old list, even if the old list was shorter
                                                // than the new one.
                                                if (i < data.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), (System.Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)),
                                                        (i < alarmCache.Count()) ? alarmCache[i] : LorlaTec.Interface.PACKData.AlarmEnum.None)
                                                        );
                                                }
                                                else if (i == data.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), (System.Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)),
                                                        (i < alarmCache.Count()) ? alarmCache[i] : LorlaTec.Interface.PACKData.AlarmEnum.None));
                                                }
                                                else if (i == data.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), (System.Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)),
                                                        (i < alarmCache.Count()) ? alarmCache[i] : LorlaTec.Interface.PACKData.AlarmEnum.None));
                                                }

                                            }
                                        }
                                        else
                                        {
                                            // With an empty list the entries are created without
                                            // alarms. With TemperatureNum 1, the only reading
                                            // meets i == TemperatureNum - 1 and gets the ENV
                                            // label. With 2, the readings are MOS then ENV and no
                                            // numbered entry appears.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < data.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), (System.Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)))
                                                        );
                                                }
                                                else if (i == data.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), (System.Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)))
                                                        );
                                                }
                                                else if (i == data.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                        new LorlaTec.Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), (System.Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)))
                                                        );
                                                }
                                            }
                                        }
                                    });
                                }

                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // only after all scalar fields are written. The list rebuilds
                                // posted above may still be pending at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();

                            }
                            else
                            {
                                // A failed 0x42 parse writes to the log only when SysConfig.Log is
                                // on. It increments TaskManager.errIndex in every case and changes
                                // no monitoring data.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }

                                //解析失败
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }

                        break;
                    }

                case 0x44://故障

                    {
                         if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Any exception thrown while constructing PACKAlarms or during the
                                // updates below is caught. It is handled like a null result: a
                                // conditional log entry and an errIndex increment.
                                var data = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                                if (data != null && data.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = data.packs[0].PACKAllVoltage;
                                    // Balance flags come from the two equalisation bytes, which
                                    // BalancedStatus2Array expands into an array indexed by cell
                                    // position.
                                    var balanced = BalancedStatus2Array(new byte[2] { data.packs[0].EqualisationStates1, data.packs[0].EqualisationStates2 });
                                    // Per-cell alarms and balance flags are applied only when the
                                    // cell list already has exactly as many entries as the alarm
                                    // array, which requires an earlier 0x42 with the same cell
                                    // count. A mismatch skips them without logging. The existing
                                    // list items are updated in place and not replaced.
                                    if (data.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                        }
                                    }
                                    // Temperature alarms follow the same exact-count rule against
                                    // the Temperatures list built by 0x42, and that list includes
                                    // its trailing MOS and ENV entries.
                                    if (data.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[0].TemperatureAlarms[i];
                                        }
                                    }

                                    // Status bits are tested with single-bit masks. ProtectStates2
                                    // bit 0x80 sets FullyCharge. In InstructionsStates, 0x01 is
                                    // limit, 0x02 charge MOS, 0x04 discharge MOS, 0x20 AC input
                                    // and 0x80 heater. For example, InstructionsStates 0x06 turns
                                    // both MOS states on and leaves limit, AC input and heater
                                    // off.
                                    BmsInstance.PackStates.FullyCharge = ((data.packs[0].ProtectStates2 & 0x80) == 0x80 ? true : false); //{ Part[6], 0X75 充电完成}
                                    BmsInstance.PackStates.UpdateChargeMOSState(((data.packs[0].InstructionsStates & 0x02) == 0x02) ? true : false); //{ Part[5], 0X75 指示灯_充电MOS}
                                    BmsInstance.PackStates.UpdateDisChargeMOSState(((data.packs[0].InstructionsStates & 0x04) == 0x04) ? true : false); //{ Part[6], 0X75 指示灯_放电MOS}
                                    BmsInstance.PackStates.UpdateHeaterEnable(((data.packs[0].InstructionsStates & 0x80) == 0x80) ? true : false);   //{ Part[6], 0X75 加热片}
                                    BmsInstance.PackStates.ACin = ((data.packs[0].InstructionsStates & 0x20) == 0x20) ? true : false;         //{ Part[6], 0X75 交流充电标志}
                                    BmsInstance.PackStates.Limit = ((data.packs[0].InstructionsStates & 0x01) == 0x01) ? true : false;    //{ Part[5], 0X75 限流状态}
                                    // The charge and discharge current flags use the sign of
                                    // SelectCurrent from the most recent 0x42 reply, not any bit
                                    // of this packet. A current of exactly zero sets neither flag.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false; //{ Part[5], 0X75 正常充电电流}
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;  //{ Part[6], 0X75 正常放电电流}
                                    // ControlStates bits 0x20 and 0x10 are inverted, so a clear
                                    // bit means enabled, while bit 0x01 is direct. For example,
                                    // ControlStates 0x21 gives LED alarm disabled, limit enabled
                                    // and beep enabled.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable((data.packs[0].ControlStates & 0x20) != 0x20 ? true : false);   //{ Part[8], 0X75 LED报警使能}
                                    BmsInstance.PackStates.UpdateLimitEnable((data.packs[0].ControlStates & 0x10) != 0x10 ? true : false);   //{ Part[8], 0X75 限流使能}
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[0].ControlStates & 0x01) == 0x01 ? true : false);    //{ Part[9], 0X75 蜂鸣器报警使能}

                                    // Fault, protection and warning texts are stored per pack at
                                    // SelectPack - 1 and then copied into the Current properties
                                    // for the selected pack.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[0].ErrStates, data.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[0].ProtectStates1, data.packs[0].ProtectStates2, data.packs[0].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[0].AlarmStates1, data.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus limits this to the first successful status
                                    // reply. The config entry becomes true when ControlStates bit
                                    // 0x08 is clear, and DefaultStatus is then lowered so later
                                    // replies leave the entry alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = (data.packs[0].ControlStates & 0x08) == 0x08 ? false : true;
                                        DefaultStatus = false;
                                    }
                                    // These TaskManager counters are reset only after a successful
                                    // parse. The else and catch paths leave them as they are and
                                    // increment errIndex instead.
                                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }

                                    //解析失败
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                                }
                                //解析失败
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                        }
                        break;
                    }
                case 0xC1://软件版本
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Exactly the first 20 bytes are decoded, so the payload must hold at
                            // least 20 bytes; anything after them is ignored.
                            var text = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20);
                            string softwareVersion = text.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = softwareVersion;
                        }
                        break;
                    }
                case 0xC6://软件、硬件版本
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware text and everything before them
                            // the software text. For example, a 32-byte payload splits into 22
                            // software bytes and 10 hardware bytes. The payload must hold at least
                            // 10 bytes.
                            int softwareVersionLength = _rpack.Bytes.Length - 10;
                            var softwareText = Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionLength);
                            string softwareVersion = softwareText.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = softwareVersion;

                            var hardwareText = Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionLength, 10);
                            string hardwareVersion = hardwareText.Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hardwareVersion;
                        }
                        break;
                    }
                case 0xC2://信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Half of InfoLen is taken as the byte count. The first 20 bytes are
                            // BMS information and the rest is PACK information.
                            int byteCount = _rpack.InfoLen / 2;
                            // hasPackInfo becomes true only when the loop reaches index 20. With
                            // InfoLen 40, only 20 bytes are read, so BMSInfo is replaced while
                            // PACKInfo keeps its previous value. With InfoLen 80, 40 bytes are
                            // read and both strings get 20 characters.
                            var hasPackInfo = false;
                            int packInfoLength = byteCount - 20;
                            var packBytes = new byte[Math.Max(packInfoLength, 0)];
                            var bmsInfo = string.Empty;
                            var packInfo = string.Empty;
                            for (int k = 0; k < byteCount; k++)
                            {
                                if (k <= 19)
                                {
                                    // The whole payload is decoded again for each index, and one
                                    // character is taken at position k. Bytes must therefore hold
                                    // at least byteCount bytes, because the count comes from
                                    // InfoLen and not from Bytes.Length; otherwise Substring
                                    // throws.
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                                    bmsInfo += character;
                                    continue;
                                }
                                hasPackInfo = true;
                                if (k - 20 < packInfoLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(k, 1);
                                    packInfo += character;
                                }

                            }
                            // NULs and spaces are stripped only after collection, so interior
                            // spaces are removed as well as padding.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                        break;
                    }
                case 0xA1://板记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the board records:
                            // IsReadBoardRecords is cleared and no record is added.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {

                                // The record is read sequentially from offset 0: six time bytes, a
                                // cell-count byte and two bytes per cell, a temperature-count byte
                                // and two bytes per sensor, then current (2 bytes), total voltage
                                // (4), remaining and full capacity (2 each), five status bytes and
                                // an optional instruction byte. A read past the end throws and is
                                // caught below, which also ends reading.
                                var record = new SinglePackData();
                                record.PackNo = BmsInstance.SelectPack;
                                int offset = 0;
                                string time = string.Empty;
                                // The year byte is an offset from 2000, and the other fields are
                                // written without zero padding, unlike the 0xB1 clock text, which
                                // pads each field to two digits.
                                time += (_rpack.Bytes[offset++] + 2000).ToString();
                                time += "-";
                                time += _rpack.Bytes[offset++].ToString();
                                time += "-";
                                time += _rpack.Bytes[offset++].ToString();
                                time += " ";
                                time += _rpack.Bytes[offset++].ToString();
                                time += ":";
                                time += _rpack.Bytes[offset++].ToString();
                                time += ":";
                                time += _rpack.Bytes[offset++].ToString();
                                record.DataTime = time;
                                // Index numbers records from 1 in arrival order, using the
                                // BoardData count at decode time.
                                record.Index = BmsInstance.BoardData.Count() + 1;
                                // The count bytes drive the loops, so the payload length must
                                // agree with them. A count larger than the remaining data makes
                                // the indexer throw, which the catch turns into the end of
                                // reading.
                                int cellCount = _rpack.Bytes[offset++];
                                for (int k = 0; k < cellCount; k++)
                                {
                                    // Each cell voltage is big-endian. Operands are evaluated left
                                    // to right, so the first offset++ reads the high byte; for
                                    // example, 0x0C 0xE4 gives 3300.
                                    record.SingleBMSVoltages.Add((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                                }

                                int temperatureCount = _rpack.Bytes[offset++];
                                for (int k = 0; k < temperatureCount; k++)
                                {
                                    // Temperatures use (raw - 2730) / 10, so 0x0B 0xA4, which is
                                    // 2980, gives 25.0.
                                    double temperature = ((ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / (double)10;
                                    record.Temperatures.Add(temperature);
                                }

                                // Current is read as a signed 16-bit value, so 0xFF 0x9C is -100
                                // and gives -1.00. Total voltage is four bytes big-endian divided
                                // by 1000, so 0x00 0x00 0xCE 0x40, which is 52800, gives 52.8.
                                record.Current = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / (double)100;
                                record.TotalVoltage = ((_rpack.Bytes[offset++] << 24) + (_rpack.Bytes[offset++] << 16) + (_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / (double)1000;
                                // Both capacities are multiplied by 10 after decoding, so a raw
                                // value of 1000 is stored as 10000.
                                record.RemainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                                record.FullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                                // SOC is remaining capacity over full capacity as a rounded
                                // percentage, clamped below so it always ends between 0 and 100.
                                var soc = Math.Round(record.RemainingCapacity / record.FullCapacity * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                record.SOC = soc;
                                byte protectStates1 = _rpack.Bytes[offset++];
                                byte protectStates2 = _rpack.Bytes[offset++];
                                byte faultStates = _rpack.Bytes[offset++];
                                byte alarmStates1 = _rpack.Bytes[offset++];
                                byte alarmStates2 = _rpack.Bytes[offset++];
                                byte instructionStates = 0;
                                // The instruction byte is read only when at least one more byte
                                // remains after the five status bytes. Otherwise 0 is passed to
                                // GetProtectStr.
                                if (_rpack.Bytes.Count() >= offset + 1)
                                {
                                    instructionStates = _rpack.Bytes[offset++];
                                }
                                // Max, min and difference come from this record's own cell list.
                                // For example, cells 3300, 3320 and 3280 give a max of 3320, a min
                                // of 3280 and a difference of 40.
                                record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                                record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                                record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
                                // A board record carries a single fault byte, so 0 is passed as
                                // the second fault byte.
                                record.ErrMsg = GetFaultStr(faultStates, 0);
                                record.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
                                record.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

                                // While isGenedSaveRecordsCloumn is false, a GenBoardColumn
                                // message carrying this record's cell and temperature counts is
                                // sent before the record is added.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added through the UI dispatcher. ScrollLast1 is
                                // sent from the same callback, so it always follows the Add.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(record);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });

                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            var manger = BootStrapper.Resolve<TaskManager>();
                            // A null payload also ends board-record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }

                case 0xB1://实时时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            string time = string.Empty;
                            // The year byte is added to 2000. Month, day, hour, minute and second
                            // are padded with D2, so bytes 9 and 5 print as 09 and 05.
                            time += (_rpack.Bytes[offset++] + 2000).ToString();
                            time += "-";
                            time += _rpack.Bytes[offset++].ToString("D2");
                            time += "-";
                            time += _rpack.Bytes[offset++].ToString("D2");
                            time += " ";
                            time += _rpack.Bytes[offset++].ToString("D2");
                            time += ":";
                            time += _rpack.Bytes[offset++].ToString("D2");
                            time += ":";
                            time += _rpack.Bytes[offset++].ToString("D2");
                            BmsInstance.BMSTime = time;

                            // ShowSuccess is raised for one second on a pool thread, so this
                            // method returns at once instead of sleeping on the receive path.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;

                                Thread.Sleep(1000);

                                BmsInstance.ShowSuccess = false;
                            });

                        }
                        break;
                    }
                // From here the settings replies come in pairs. The first of each pair
                // acknowledges a write and only advances ReadStatu to its step out of 15. The
                // second carries read-back values. On a nonzero num, every settings branch shows
                // the error flag for two seconds on a pool thread.
                case 0xD0://1 读模拟量工步 -变动增加开关
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    // The same pool thread clears ShowExecuting and raises
                                    // ShowErr, then lowers ShowErr after two seconds; the progress
                                    // text below is still set.
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                        break;
                    }
                case 0xD1://1 读模拟量工步 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            int offset = 0;

                            // Read-back layout: one enable byte, where nonzero means enabled;
                            // three big-endian 16-bit thresholds (warning, protect, recovery); and
                            // one delay byte. The payload needs at least 8 bytes.
                            BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            // Each threshold is divided by 1000, rounded to three places and
                            // formatted with F3, so 0x0E 0x10, which is 3600, becomes "3.600".
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(warning / (double)1000, 3)).ToString("F3"));
                            var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(protect / (double)1000, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(recovery / (double)1000, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[offset++];                                //保护延时
                            // The delay byte is multiplied by 100 as an int, so 5 becomes "500"
                            // and 255 becomes "25500".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                case 0xD2://2 读模拟量工步 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                        break;
                    }
                case 0xD3://2 读模拟量工步 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            int offset = 0;

                            // Same eight-byte layout and scaling as 0xD1, written into
                            // FormCfg1[1].
                            BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(warning / (double)1000, 3)).ToString("F3"));
                            var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(protect / (double)1000, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(recovery / (double)1000, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[offset++];                                //保护延时
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                case 0xD4://3 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                        break;
                    }
                case 0xD5://3 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            int offset = 0;

                            // Same eight-byte layout, written into FormCfg1[2].
                            BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(warning / (double)1000, 3)).ToString("F3"));
                            var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(protect / (double)1000, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(recovery / (double)1000, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[offset++];                                //保护延时
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                case 0xD6://4 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                        break;
                    }
                case 0xD7://4 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            int offset = 0;

                            // Same eight-byte layout, written into FormCfg1[3].
                            BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(warning / (double)1000, 3)).ToString("F3"));
                            var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(protect / (double)1000, 3)).ToString("F3"));
                            var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(recovery / (double)1000, 3)).ToString("F3"));
                            var delay = _rpack.Bytes[offset++];                                //保护延时
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                        }
                        break;
                    }
                case 0xD8://5 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";

                        }
                        break;
                    }
                case 0xD9://5 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            int offset = 0;

                            // Here both 16-bit values are passed to SetValue raw, with no
                            // division, and only the final byte is scaled, by 100. The payload
                            // needs 6 bytes: enable, two words and one byte.
                            BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充电限流值
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                            var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充电过流告警延时
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                            var delay = _rpack.Bytes[offset++];     //均衡开启电压差
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);

                        }
                        break;
                    }
                case 0xDA://6 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                        break;
                    }
                case 0xDB://6 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            int offset = 0;

                            // These 16-bit fields are cast to short, so a set high bit makes them
                            // negative, and Math.Abs keeps only the magnitude; for example, 0xFF
                            // 0x38 is -200 and is stored as 200. Math.Abs on a short throws
                            // OverflowException for 0x80 0x00 (-32768). The trailing byte is
                            // multiplied by 100.
                            BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充放电输入限流
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                            var protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保存数据之间时间
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                            var delay = _rpack.Bytes[offset++];     //延时10
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);

                        }
                        break;
                    }
                case 0xDC://读温度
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                        break;
                    }
                case 0xDD://读温度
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            int offset = 0;

                            // Temperature thresholds: each 16-bit value is divided by 10, rounded
                            // to two places and reduced by 273, then formatted with F2. For
                            // example, 0x0C 0x9E, which is 3230, becomes "50.00". The first three
                            // values fill FormCfg2[0] and the next three FormCfg2[2], which copies
                            // the single enable flag, so the payload needs 13 bytes.
                            BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警温度
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10d, 2) - 273).ToString("F2"));
                            var chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护温度
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10d, 2) - 273).ToString("F2"));
                            var chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除温度
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10d, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警温度
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10d, 2) - 273).ToString("F2"));
                            var dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护温度
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10d, 2) - 273).ToString("F2"));
                            var dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除温度
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xDE://读温度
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                        break;
                    }
                case 0xDF://读温度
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            int offset = 0;

                            // Same 13-byte layout as 0xDD. FormCfg2[1] takes the first three
                            // values and FormCfg2[3] the last three, and both share the one enable
                            // byte.
                            BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var chargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警温度
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10d, 2) - 273).ToString("F2"));
                            var chargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护温度
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10d, 2) - 273).ToString("F2"));
                            var chargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除温度
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10d, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var dischargeWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警温度
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10d, 2) - 273).ToString("F2"));
                            var dischargeProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护温度
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10d, 2) - 273).ToString("F2"));
                            var dischargeRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除温度
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE2://4 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                        break;
                    }
                case 0xE3://4 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            int offset = 0;

                            // This reply has no enable byte: a signed 16-bit value stored as its
                            // magnitude, then one byte multiplied by 25, so 4 becomes 100. The
                            // payload needs 3 bytes.
                            var protect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保存数据之间时间
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));
                            var delay2 = _rpack.Bytes[offset++];     //补偿时间
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay2 * 25);
                        }
                        break;
                    }
                case 0xE4://241 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                        break;
                    }
                case 0xE5://241 读模拟量工步 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            int offset = 0;

                            // Only one byte is read here, and offset is not advanced.
                            var shortCircuitDelay = _rpack.Bytes[offset];     //保存数据之间时间
                            // The single byte is scaled by 25, so 8 becomes 200.
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                        }
                        break;
                    }
                case 0xA8://1 读温度 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                        break;
                    }
                case 0xA0://1 读温度 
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            int offset = 0;

                            // The first 16-bit value is divided by 1000, so 0x0B 0xB8, which is
                            // 3000, becomes 3.0. The second is stored raw. The payload needs 4
                            // bytes and fills BmsCfgs[3] entries 2 and 3.
                            var sleepVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++])/1000d;     //保护温度
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage);
                            var sleepDelay = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //处理时间 CAN唤醒的时间关闭时间
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
                        }
                        break;
                    }
                case 0xB5://1 读温度 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                        break;
                    }
                case 0xB6://1 读温度 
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            int offset = 0;

                            // Same two-word layout as 0xA0, but it fills BmsCfgs[3] entries 0 and
                            // 1: the first value is divided by 1000 and the second is stored raw.
                            var balanceVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护温度
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / (double)1000);
                            var balanceVoltageDiff = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //处理时间
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
                        }
                        break;
                    }
                case 0xAE://1 读温度 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                        break;
                    }
                case 0xAF://1 读温度 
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            int offset = 0;

                            // Two 16-bit values, the first divided by 1000 and the second raw,
                            // then one raw byte, all into BmsCfgs[1]. The payload needs 5 bytes.
                            var cutOffVoltage = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护温度
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / (double)1000);
                            var cutOffCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //处理时间
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                            var lowWarning = _rpack.Bytes[offset++];                                //保护延时
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
                        }
                        break;
                    }
                case 0xE0://2 读温度 -变动增加开关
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                        break;
                    }
                // 0xD0 + 17 is 0xE1, the read-back paired with the 0xE0 write acknowledgement. It
                // uses a seven-byte temperature layout, an enable byte plus three scaled values,
                // written into FormCfg2[4].
                case 0xD0 + 17://2 读温度 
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            int offset = 0;

                            BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var warning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10d, 2) - 273).ToString("F2"));
                            var protect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10d, 2) - 273).ToString("F2"));
                            var recovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE6://2 读温度 -变动增加开关
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // 0xE6 and 0xE7 close the sequence. ShowExecuting is cleared
                            // immediately, whatever num is, and ReadStatu is emptied instead of
                            // being given a step number.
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
                            BmsInstance.ReadStatu = String.Empty;
                        }
                        break;
                    }
                case 0xE7://3 读温度 -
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = String.Empty;
                            int offset = 0;

                            // The 13-byte layout puts the first three values into FormCfg2[6] and
                            // the next three into FormCfg2[5]. FormCfg2[5] copies its enable flag
                            // from FormCfg2[6], so index 6 is filled before index 5.
                            BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;   //开关状态
                            var highWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10d, 2) - 273).ToString("F2"));
                            var highProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10d, 2) - 273).ToString("F2"));
                            var highRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10d, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var lowWarning = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //预警电压
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10d, 2) - 273).ToString("F2"));
                            var lowProtect = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //保护电压
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10d, 2) - 273).ToString("F2"));
                            var lowRecovery = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //解除电压
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            // Three big-endian 16-bit capacities are multiplied by 10 and assigned
                            // to the SetValue property of the SystemCfgs[5] entries; for example,
                            // 0x03 0xE8, which is 1000, is stored as 10000. A one-second success
                            // flag follows, whatever num is.
                            var remainingCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充电预警电压
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                            var fullCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充电保护电压
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                            var designCapacity = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充电保护解除电压
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;

                                Thread.Sleep(1000);

                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            // Only the first two bytes are read, as one raw 16-bit value for
                            // SystemCfgs[3], followed by the one-second success flag.
                            var startUpCurrent = (ushort)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);     //充电预警电压
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;

                                Thread.Sleep(1000);

                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            // Exactly three bytes give the CAN protocol, RS485 protocol and mode
                            // as raw byte values. Any other length sets all three to -1. This
                            // differs from 0x62, which stores list positions and sets Mode to -2.
                            if (_rpack.Bytes.Length == 3)
                            {
                                //协议类型读取
                                BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[offset++];
                                BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[offset++];
                                BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[offset++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }

                case 0x60://报文查询
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            // Layout: a CAN count, that many CAN serial bytes, an RS485 count,
                            // then that many RS485 serials. For example, 02 01 03 01 05 gives CAN
                            // serials 1 and 3 and RS485 serial 5. The counts must match the
                            // payload length. Entries are appended and the lists are not cleared
                            // here, so each 0x60 reply adds to what they already hold.
                            var canCount = _rpack.Bytes[offset++];
                            BmsInstance.CANProtocolNumber = canCount;
                            for (int k = 0; k < canCount; k++)
                            {
                                // Each ProtocolItem is created from its serial byte alone. 0x61
                                // later sets ProtocolName by matching on ProtocolSerial.
                                BmsInstance.CANProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(_rpack.Bytes[offset++]));
                            }
                            var rs485Count = _rpack.Bytes[offset++];
                            BmsInstance.RS485ProtocolNumber = rs485Count;
                            for (int k = 0; k < rs485Count; k++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new LorlaTec.Model.Setting.ProtocolItem(_rpack.Bytes[offset++]));
                            }
                        }
                        break;
                    }
                case 0x61://报文数量名称查询
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            var count = _rpack.Bytes[offset++];
                            // The first three PACKCOMMAND bytes decide the decoding. [0] == 0
                            // selects ASCII names. [1] == 1 selects the RS485 list, and any other
                            // value the CAN list. [2] is the expected count, and a reply whose
                            // count byte differs from it is ignored entirely.
                            var isAscii = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                            if (count == _rpack.PACKCOMMAND[2])
                            {
                                // protocolList refers to the existing list, so names are written
                                // onto the ProtocolItem objects already in it.
                                var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int k = 0; k < count; k++)
                                {
                                    // Each entry is a serial byte followed by a NUL-terminated
                                    // name. The name loop stops at the NUL or at the end of the
                                    // payload, and consuming the NUL leaves offset on the next
                                    // serial byte.
                                    var serial = _rpack.Bytes[offset++];
                                    var name = "";
                                    if (isAscii)
                                    {
                                        while (offset < _rpack.Bytes.Length)
                                        {
                                            string character = Encoding.ASCII.GetString(_rpack.Bytes, offset++, 1);
                                            if (character == "\0")
                                            {
                                                break;
                                            }
                                            name += character;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> nameBytes = new List<byte>();
                                        while (offset < _rpack.Bytes.Length)
                                        {
                                            byte character = _rpack.Bytes[offset++];
                                            if (character == 0)
                                            {
                                                break;
                                            };
                                            nameBytes.Add(character);
                                        }
                                        // Non-ASCII names are decoded as UTF-8 when the first byte
                                        // is in 0xE0 to 0xEF, because its hex text starts with E,
                                        // and as GB2312 otherwise. An empty name gives an empty
                                        // hex string, goes to GB2312 and decodes to an empty
                                        // string.
                                        if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            name = Encoding.UTF8.GetString(nameBytes.ToArray());
                                        }
                                        else
                                        {
                                            name = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                        }
                                    }
                                    // A serial with no entry is skipped, so the list must
                                    // already hold the serials read by command 0x60.
                                    var protocol = protocolList.FirstOrDefault(n => n.ProtocolSerial == serial);
                                    if (protocol != null)
                                    {
                                        protocol.ProtocolName = name;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case 0x62://报文类型查询
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int offset = 0;
                            // Exactly two bytes carry a CAN serial and an RS485 serial, which
                            // become positions in the lists filled by 0x60. For example, CAN
                            // serials {1, 3} and a byte of 3 give CanProtocol 1. A serial that is
                            // not found leaves the previous value.
                            if (_rpack.Bytes.Length == 2)
                            {
                                //协议类型读取
                                byte canSerial = _rpack.Bytes[offset++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canSerial)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte rs485Serial = _rpack.Bytes[offset++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Serial)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 on both paths of this branch, unlike 0xEB,
                                // which stores a mode byte or -1.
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
                    }
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                // Replies whose first byte is not 0xE5, or which are 25 bytes or
                                // shorter, show neither flag.
                                if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xE5)
                                {
                                    var successPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3a };

                                    // When the first 25 bytes equal successPrefix exactly, the
                                    // one-second success flag is shown. Any other reply that
                                    // starts with 0xE5 and is longer than 25 bytes gets the
                                    // two-second error flag. A nonzero num shows no flag at all in
                                    // this branch.
                                    if (_rpack.Bytes.Take(25).SequenceEqual(successPrefix))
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
                    }
                // Any other command is treated as a plain acknowledgement. A nonzero num shows the
                // two-second error flag and zero shows the one-second success flag, and
                // RestoreStatus runs in both cases. The payload is never read, though a null
                // payload still shows nothing.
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
