/*
 * Decodes reply packets from a battery management board and writes the results into the shared
 * BmsInstance model and into TaskManager and GlobalMaster state. AnalyseData switches on the
 * command byte. Telemetry (0x42) and alarm (0x44) frames refresh the selected pack's live
 * readings. A run of write/read command pairs, labelled with step numbers out of 15, acknowledges
 * or returns parameter groups. Other commands carry version strings, the board clock, history
 * records and CAN/RS485 protocol lists. Most branches call GlobalMaster.RestoreStatus when a reply
 * arrives and report the outcome by pulsing ShowSuccess or ShowErr on a background task, while
 * cell, temperature and history collections are changed on the UI thread through the dispatcher.
 */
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
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlarmEnum = LorlaTec.Interface.PACKData.AlarmEnum;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT008_LS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 协议解析函数
        /// </summary>
        /// <param name="_rpack">协议包数据体</param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The caller has already split the packet into cmd, adr, num, InfoLen and Bytes. num
            // is read as a result code: in most reply branches zero counts as success and any
            // other value pulses ShowErr. Most branches ignore a packet whose Bytes is null. Live
            // data goes into MonitoringData at index SelectPack - 1, so SelectPack is treated as
            // 1-based: a SelectPack of 1 writes element 0.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // A num of 9 is the only value handled as failure in this branch. The status is
                // restored and a localized error notice is queued through the dispatcher, because
                // the notice is a UI element and this method can run off the UI thread. Every
                // other num falls through to the success flash.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        break;
                    }

                    GlobalMaster.RestoreStatus();
                    // The one-second flash runs on a pool task so that Thread.Sleep does not stall
                    // packet parsing. ShowSuccess is true for about a second and then returns to
                    // false. The same pattern, with two seconds for ShowErr, recurs in most
                    // branches below.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;

                // Payloads shorter than 20 bytes are dropped without calling RestoreStatus. The
                // whole payload, not only its first 20 bytes, is decoded as ASCII. Both NUL
                // padding and spaces are removed, so the stored OldProtocol text has no gaps.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string oldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.OldProtocol = oldProtocol;
                    }
                    break;

                // The first payload byte goes to InitPACKS. The TaskManager communication counter
                // for the pack chosen in the connection view is then reset to 0, and Analysed is
                // set. This branch does not call RestoreStatus.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The counter is indexed by SerialConnectViewModel.SelectPack as it
                        // stands, not by SelectPack - 1 as MonitoringData is.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                    }
                    break;

                case 0x42://数据数量25   遥测
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload for address adr using InfoLen. A null
                        // first pack is treated as a parse failure: the frame is dropped, errIndex
                        // is incremented and RestoreStatus is not called.
                        var analog = new PACKAnalog(_rpack.Bytes,_rpack.adr,_rpack.InfoLen);
                        if (analog == null || analog.packs[0]==null)
                        {
                            // Logging depends on SysConfig.Log, but errIndex is counted whether or
                            // not the message is written.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            break;
                        }

                        // This is a plausibility check. The cell voltages are summed and compared,
                        // in the same units, against the reported pack voltage, and the frame is
                        // rejected unless the sum lies within 80% to 120% of PackAllVoltage. For
                        // PackAllVoltage 52000 the band is 41600 to 62400, so sixteen cells of
                        // 3250 (sum 52000) pass.
                        var sum = 0.0;
                        // CurrentAdr is set before the voltage check, so a frame rejected by that
                        // check has still updated it.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (var item in analog.packs[0].SingleBatteryVoltages)
                        {
                            sum += item;
                        }

                        if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            break;
                        }

                        // Pack voltage is divided by 1000 and current by 100, so 52340 becomes
                        // 52.34 and -1550 becomes -15.5. SOH, SOC, cycles and both capacities are
                        // stored unscaled.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;

                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;


                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                        // The independent voltage and current use the same 1000 and 100 divisors
                        // as the pack values above.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                        //  数据数量
                        if (analog.packs[0].BatteryNum > 0)
                        {
                            // The cell list is an observable collection, so it is rebuilt inside a
                            // dispatcher callback. That callback can run after the max/min lines
                            // below, which read the parsed array directly and do not depend on it.
                            // The lambda captures analog, so it adds this frame's values even if
                            // it runs later.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // When cells already exist, each cell's Alarm and IsBalanced (set
                                // by 0x44 frames) are saved before Clear and re-applied by
                                // position. They are re-applied only if the new BatteryNum is not
                                // larger than the old count. For example, 16 old cells and 16 new
                                // keep their flags, but 20 new cells all start as Normal and not
                                // balanced.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {  
                                    var atemp= new System.Collections.ObjectModel.ObservableCollection<AlarmEnum>();
                                    var btemp = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        atemp.Add(item.Alarm);
                                        btemp.Add(item.IsBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        // Cells are numbered from 1, and the fifth constructor
                                        // argument is passed as false on this path.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= atemp.Count ? atemp[i] : AlarmEnum.Normal, analog.packs[0].BatteryNum <= btemp.Count ? btemp[i] : false, false));
                                    }
                                }
                                else
                                {
                                    // With no previous cells, the short constructor is used, so
                                    // alarm and balance state come from its defaults.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                }
                            });


                            // Max and min are taken over the whole SingleBatteryVoltages array.
                            // Array.IndexOf returns the first match, so on a tie the lowest cell
                            // wins, and 1 is added to give a 1-based cell number. For [3300, 3350,
                            // 3350] the max is 3350 at cell 2, the min is 3300 at cell 1, and the
                            // difference is 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }

                        // The temperature list is rebuilt on the UI thread like the cell list. The
                        // last two readings get the MOS and environment headers and the rest are
                        // numbered. With TemperatureNum 6, indices 0 to 3 become header 1 to 4,
                        // index 4 is MOS and index 5 is environment. With TemperatureNum 1 the
                        // only reading is labelled environment, and with 2 they are MOS and
                        // environment.
                        if (analog.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    // Unlike the cell list, saved alarms are re-applied to each
                                    // index that the old list reached, whether or not the sensor
                                    // count changed.
                                    var temp = new System.Collections.ObjectModel.ObservableCollection<AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        temp.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            // Each raw value has 2730 subtracted and is scaled by
                                            // 0.1, then rounded to one decimal. So 2980 gives 25.0
                                            // and 2630 gives -10.0.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : AlarmEnum.Normal));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : AlarmEnum.Normal));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : AlarmEnum.Normal));
                                        }
                                    }
                                }
                                else
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == analog.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                            
                        }

                        
                        // RestoreStatus is called only on this path, after a frame has passed both
                        // the parse check and the voltage check.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        
                        GlobalMaster.RestoreStatus();
                    }
                    break;

                case 0x44:// 数据数量13     告警
                    // PACKAlarms parses the payload. A null first pack, or any exception while the
                    // result is applied, counts as a failed frame and increments errIndex. The
                    // break inside the try leaves the switch directly.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms == null || alarms.packs[0]==null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;

                            // BalancedStatus2Array turns the two equalisation bytes into the temp
                            // array, which supplies IsBalanced for each cell by index.
                            var temp = BalancedStatus2Array(new byte[]
                            {
                            alarms.packs[0].EqualisationStates1,
                            alarms.packs[0].EqualisationStates2
                            });

                            // Per-cell alarms are applied only when the cell list already holds
                            // exactly as many entries as the alarm array, and that list is built
                            // by an earlier 0x42 frame. If the counts differ, the cell alarms and
                            // balance flags are skipped for this frame.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = temp[i];
                                }
                            }

                            // Temperature alarms follow the same rule: they are applied only when
                            // the count matches the list built from telemetry.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            // The status bits are read as follows. Bit 0x80 of ProtectStates2
                            // means fully charged. In InstructionsStates, 0x02 is the charge MOS,
                            // 0x04 the discharge MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit.
                            // For InstructionsStates 0x06, both MOS states are on and the other
                            // three flags are off.
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;

                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);

                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);

                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);

                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;

                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;

                            // Charge and discharge direction come from the current of the last
                            // accepted 0x42 frame, not from this frame. A positive current means
                            // charging, a negative one discharging, and zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;

                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // ControlStates bits 0x20 and 0x10 are inverted, so a set bit disables
                            // the LED alarm or the limit. Bit 0x01 is used as it is for the beep
                            // alarm.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));

                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));

                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                            // The fault, protection and warning texts are built from the status
                            // bytes and stored in the per-pack arrays at SelectPack - 1. They are
                            // then copied into the Current* properties.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = this.GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = this.GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = this.GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2, alarms.packs[0].ProtectStates3);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];


                            // DefaultStatus is a one-shot flag. The first alarm frame after it is
                            // set seeds system config 0x99_0809 from the inverted ControlStates
                            // bit 0x08, so a clear bit gives true. The flag is then cleared, and
                            // later frames leave that setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // When logging is enabled, the full exception text is appended to the
                            // message; errIndex is counted in every case.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                case 0xC1: // 命令0C1
                    // The first 20 payload bytes are decoded as ASCII with NULs and spaces
                    // removed, so this reply must carry at least 20 bytes.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var softVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.SoftWareVersion = softVersion;
                    }

                    break;

                case 0xC6: // 命令0C6
                    // The payload ends with a 10-byte hardware version, and everything before it
                    // is the software version. For a 30-byte payload len is 20, so bytes 0 to 19
                    // give PACESoftWareVersion and bytes 20 to 29 give HardwareVersion. The
                    // payload needs at least 10 bytes.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var len = _rpack.Bytes.Length - 10;
                        var sofVer = Encoding.ASCII.GetString(_rpack.Bytes, 0, len)?.Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = sofVer;
                        var hardVer = Encoding.ASCII.GetString(_rpack.Bytes, len, 10)?.Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.HardwareVersion = hardVer;
                    }

                    break;

                case 0xC2: // 命令0C2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to get the byte count. For example, an InfoLen of 80
                        // gives 40 bytes: the first 20 are BMS info and the remaining 20 are PACK
                        // info.
                        var index = _rpack.InfoLen / 2;
                        var INFO1 = new byte[20];
                        var isINFO2 = false;
                        var INFO2Len = index - 20;
                        var INFO2 = new byte[Math.Max(INFO2Len, 0)];
                        var info1Str = string.Empty;
                        var info2Str = string.Empty;
                        // Characters 0 to 19 form the BMS info and characters 20 to index - 1 form
                        // the PACK info. Each step decodes the whole payload as ASCII and takes
                        // one character, so the decoded text must be at least index characters
                        // long. With index 20 or less, isINFO2 stays false and PACKInfo keeps its
                        // old value, while BMSInfo is replaced.
                        for (var i = 0; i < index; i++)
                        {
                            if (i <= 19)
                            {
                                var status = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                info1Str += status;
                            }
                            else
                            {
                                isINFO2 = true;
                                if (i - 20 < INFO2Len)
                                {
                                    var status = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    info2Str += status;
                                }
                            }
                        }

                        // NUL padding and spaces are stripped from both strings, as in the other
                        // version replies.
                        info1Str = info1Str?.Replace("\0", "").Replace(" ", "");
                        if (isINFO2)
                        {
                            info2Str = info2Str?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = info2Str;
                        }

                        BmsInstance.BMSInfo = info1Str;
                    }

                    break;

                case 0xA1:
                    // An empty payload marks the end of the records and clears IsReadBoardRecords.
                    // Any exception while decoding also clears it, as does a null payload through
                    // the else branch. Each record here is numbered as pack 1.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        try
                        {
                            var records = _rpack.Bytes;
                            var record = new SinglePackData();
                            record.PackNo = 1;
                            var len = 0;
                            var dataTime = string.Empty;
                            // The first six bytes are year, month, day, hour, minute and second.
                            // The year byte is offset by 2000. The other fields are printed
                            // without padding, so a month byte of 3 appears as 3, unlike the
                            // zero-padded 0xB1 clock.
                            dataTime += records[len++] + 2000;
                            dataTime += "-";
                            dataTime += records[len++].ToString();
                            dataTime += "-";
                            dataTime += records[len++].ToString();
                            dataTime += " ";
                            dataTime += records[len++].ToString();
                            dataTime += ":";
                            dataTime += records[len++].ToString();
                            dataTime += ":";
                            dataTime += records[len++].ToString();
                            record.DataTime = dataTime;
                            // The record's Index is one more than the number of records already in
                            // BoardData when this frame is parsed.
                            record.Index = BmsInstance.BoardData.Count() + 1;
                            //读取BMS采样电池数
                            //  数据数量
                            var singleBMSVoltagesCount = records[len++];
                            for (var i = 0; i < singleBMSVoltagesCount; i++)
                            {
                                var singleBMSVoltage = (records[len++] << 8) + records[len++];
                                record.SingleBMSVoltages.Add(singleBMSVoltage);
                            }

                            //读取温度传感器数
                            //  数据数量
                            var temperatureCount = records[len++];
                            for (var k = 0; k < temperatureCount; k++)
                            {
                                var temperature = ((records[len++] << 8) + records[len++] - 2730) / 10.0;
                                record.Temperatures.Add(temperature);
                            }

                            // Current is cast to short, so values above 0x7FFF become negative
                            // before the division by 100: 0xFF 0x38 is read as -200 and gives
                            // -2.00. Total voltage is divided by 1000, and both capacities are
                            // multiplied by 10.
                            record.Current = (short)((records[len++] << 8) + records[len++]) / 100.0;
                            record.TotalVoltage = ((records[len++] << 8) + records[len++]) / 1000.0;
                            record.RemainingCapacity = ((records[len++] << 8) + records[len++]) * 10;
                            record.FullCapacity = ((records[len++] << 8) + records[len++]) * 10;
                            // SOC is the ratio of remaining to full capacity as a percentage,
                            // rounded to a whole number and clamped to the range 0 to 100.
                            var soc = Math.Round(record.RemainingCapacity / record.FullCapacity * 100, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            record.SOC = soc;

                            // Five status bytes follow, kept under the names shown. A sixth byte,
                            // isNew, is read only if the payload still holds one; otherwise it
                            // stays 0. These bytes feed GetFaultStr, GetProtectStr and GetAlarmStr
                            // in the combinations below.
                            var errMsg = records[len++];
                            var avgMsg = records[len++];
                            var chgMsg = records[len++];
                            var nuMsg = records[len++];
                            var xor = records[len++];
                            byte isNew = 0;
                            if (records.Count() >= len + 1)
                            {
                                isNew = records[len++];
                            }

                            // Max and Min throw on an empty list, so a record with zero cells ends
                            // in the catch block, which stops the reading.
                            record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                            record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                            record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
                            record.ErrMsg = GetFaultStr(errMsg, 0);
                            record.ProtectMsg = this.GetProtectStr(avgMsg, chgMsg, isNew);
                            record.WarnningMsg = this.GetAlarmStr(nuMsg, xor);

                            // Until isGenedSaveRecordsCloumn is set, each record sends its cell
                            // and sensor counts under the GenBoardColumn token. This method does
                            // not set that flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is appended on the UI thread, and the ScrollLast1 message
                            // is sent from the same callback after the add.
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
                        BootStrapper.Resolve<TaskManager>();
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;

                case 0xB1: //获取BMS时间
                    // The clock reply has six bytes. The year is offset by 2000 and the other
                    // fields are zero-padded to two digits, so 9 becomes 09. A successful read is
                    // followed by the one-second success flash.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var time = _rpack.Bytes;
                        var BMSTime = string.Empty;
                        BMSTime += time[0] + 2000;
                        BMSTime += "-";
                        BMSTime += time[1].ToString("D2");
                        BMSTime += "-";
                        BMSTime += time[2].ToString("D2");
                        BMSTime += " ";
                        BMSTime += time[3].ToString("D2");
                        BMSTime += ":";
                        BMSTime += time[4].ToString("D2");
                        BMSTime += ":";
                        BMSTime += time[5].ToString("D2");
                        BmsInstance.BMSTime = BMSTime;
                        #region 等1S提示信息闪烁
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        #endregion
                    }

                    break;

                // From here to 0xE7 the commands come as write/read pairs. Each sets ReadStatu to
                // a localized Writing or Reading text with a step label out of 15. A non-zero num
                // clears ShowExecuting and shows ShowErr for two seconds, and a write
                // acknowledgement does nothing more. The label follows the case, not the command
                // code: 0xD6/0xD7 carry 3/15 and 0xD4/0xD5 carry 4/15.
                case 0xD0:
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;

                case 0xD1:
                    // This reply fills FormCfg1[0] from eight bytes. First comes an enable byte,
                    // where any non-zero value means enabled. Then come big-endian 16-bit warning,
                    // protection and recovery values, divided by 1000 and shown with three
                    // decimals, and finally a delay byte multiplied by 100. A value of 3650
                    // becomes 3.650, and a delay byte of 20 becomes 2000.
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
                        // The payload is decoded even when num is non-zero, so the form is
                        // overwritten by whatever bytes came with that reply.
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(WarnningValue / 1000.0,3).ToString("F3"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math
                            .Round(ProtectValue / 1000.0,3).ToString("F3"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math
                            .Round(ProtectionRecoveryValue / 1000.0,3).ToString("F3"));
                        var ProtectionDelayValue = bytes[len++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((ProtectionDelayValue * 100).ToString());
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;

                case 0xD3:
                    // This reply uses the same eight-byte layout and scaling as 0xD1, written into
                    // FormCfg1[1].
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(WarnningValue / 1000.0,3).ToString("F3"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math
                            .Round(ProtectValue / 1000.0,3).ToString("F3"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math
                            .Round(ProtectionRecoveryValue / 1000.0,3).ToString("F3"));
                        var ProtectionDelayValue = bytes[len++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((ProtectionDelayValue * 100).ToString());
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;

                case 0xD5:
                    // This reply uses the same layout as 0xD1, written into FormCfg1[2], under the
                    // 4/15 label.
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(WarnningValue / 1000.0,3).ToString("F3"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math
                            .Round(ProtectValue / 1000.0,3).ToString("F3"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math
                            .Round(ProtectionRecoveryValue / 1000.0,3).ToString("F3"));
                        var ProtectionDelayValue = bytes[len++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((ProtectionDelayValue * 100).ToString());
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;

                case 0xD7:
                    // This reply uses the same layout as 0xD1, written into FormCfg1[3], under the
                    // 3/15 label.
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(WarnningValue / 1000.0,3).ToString("F3"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math
                            .Round(ProtectValue / 1000.0,3).ToString("F3"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math
                            .Round(ProtectionRecoveryValue / 1000.0,3).ToString("F3"));
                        var ProtectionDelayValue = bytes[len++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((ProtectionDelayValue * 100).ToString());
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;

                case 0xD9:
                    // This reply fills BmsCfgs[0] from seven bytes. An enable byte comes first,
                    // then two unsigned 16-bit values passed on unscaled, then a delay byte
                    // multiplied by 100, so 5 gives 500.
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[len++] != 0;
                        var value0 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(value0);
                        var value1 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(value1);
                        var value2 = bytes[len++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(value2 * 100);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;

                case 0xDB:
                    // This reply fills BmsCfgs[2]. Its two 16-bit values are read as signed and
                    // stored as magnitudes, so 0xFC 0x18 (-1000) is stored as 1000. The delay byte
                    // is multiplied by 100 as in 0xD9.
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[len++] != 0;
                        var value0 = (short)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(value0));
                        var value1 = (short)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(value1));
                        var value2 = bytes[len++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(value2 * 100);
                    }

                    break;

                case 0xDC:
                    // This write acknowledgement carries the 9/15 label.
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
                    // This reply fills two FormCfg2 entries, [0] and [2], from thirteen bytes, and
                    // both share one enable byte. Each 16-bit value is divided by 10, rounded to
                    // two places and reduced by 273. So 3230 becomes 50.00 and 2530 becomes
                    // -20.00.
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(WarnningValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(ProtectValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue / 10.0,2) - 273).ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies the one just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var WarnningValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(WarnningValue2 / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(ProtectValue2 / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue2 / 10.0,2) - 273).ToString("F2"));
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;

                case 0xDF:
                    // This reply uses the same thirteen-byte layout and temperature scaling as
                    // 0xDD, for FormCfg2[1] and its linked FormCfg2[3].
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
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(WarnningValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(ProtectValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue / 10.0,2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var WarnningValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(WarnningValue2 / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(ProtectValue2 / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue2 / 10.0,2) - 273).ToString("F2"));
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;

                case 0xE3:
                    // This reply carries three more values for the BmsCfgs[2] group that 0xDB
                    // fills. A signed 16-bit value is stored as its magnitude in Configs[3], and
                    // one byte times 25 goes into Configs[4], so 4 becomes 100.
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
                        var len = 0;
                        var value0 = (short)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(value0));
                        var value1 = bytes[len++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(value1 * 25);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;

                case 0xE5:
                    // A single byte times 25 goes into BmsCfgs[2].Configs[5]. len is not advanced
                    // because nothing else is read.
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
                        var len = 0;
                        var value0 = bytes[len];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(value0 * 25);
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
                    // This reply answers the 13/15 read. Configs[2] of BmsCfgs[3] gets the first
                    // 16-bit value divided by 1000, so 3200 gives 3.2. Configs[3] gets the second
                    // value unscaled.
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
                        var len = 0;
                        var value0 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(value0/1000.0);
                        var value1 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(value1);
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
                    // This reply fills Configs[0] and Configs[1] of BmsCfgs[3], with the same
                    // scaling as 0xA0.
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
                        var len = 0;
                        var value0 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((value0/1000.0));
                        var value1 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(value1);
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
                    // This reply fills BmsCfgs[1]. The first 16-bit value is divided by 1000 and
                    // the second is stored as it is. The third byte is also stored as it is,
                    // unlike the delay bytes of 0xD9 and 0xDB, which are multiplied by 100.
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
                        var len = 0;
                        var value0 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((value0 / 1000.0));
                        var value1 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(value1);
                        var value2 = bytes[len++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(value2);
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

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;

                case 0xE1:
                    // This reply fills a single entry, FormCfg2[4], from seven bytes with the 0xDD
                    // temperature scaling. No linked entry shares its enable flag.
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
                        var len = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(WarnningValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(ProtectValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue / 10.0,2) - 273).ToString("F2"));
                    }

                    break;

                case 0xE6:
                    // The final write acknowledgement clears ShowExecuting at once, whatever num
                    // is, and empties ReadStatu to end the progress text.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;

                case 0xE7:
                    // The final read reply fills FormCfg2[6] and its linked FormCfg2[5] with the
                    // thirteen-byte layout of 0xDD. ShowExecuting is cleared before the num check,
                    // so the error task does not touch it.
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

                        BmsInstance.ReadStatu = string.Empty;
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[len++] != 0;
                        var WarnningValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(WarnningValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(ProtectValue / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue / 10.0,2) - 273).ToString("F2"));
                        // Here FormCfg2[5] copies the enable flag of FormCfg2[6], the reverse of
                        // 0xDD and 0xDF, where the lower index supplies the flag.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var WarnningValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(WarnningValue2 / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ProtectValue2 / 10.0,2) - 273)
                            .ToString("F2"));
                        var ProtectionRecoveryValue2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math
                            .Round(ProtectionRecoveryValue2 / 10.0,2) - 273).ToString("F2"));
                    }

                    break;

                case 0xA6:
                    // Three big-endian 16-bit values are each multiplied by 10 and assigned to
                    // SetValue of SystemCfgs[5].Configs[0] to [2], so 500 becomes 5000. The
                    // success flash is shown without checking num.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        var value0 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value0 * 10;
                        var value1 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value1 * 10;
                        var value2 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value2 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }


                    break;

                case 0xED:
                    // One big-endian 16-bit value is assigned unscaled to
                    // SystemCfgs[3].Configs[0], followed by the success flash.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        var value0 = (ushort)((bytes[len++] << 8) + bytes[len++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value0;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;

                case 0xEB://EB
                    // A reply of exactly three bytes gives the CAN protocol, the RS485 protocol
                    // and the mode as raw byte values. Any other length sets all three to -1.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[len++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[len++];
                            BmsInstance.ProtocolSetting.Mode = bytes[len++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                case 0x60://60
                    // The layout is a CAN count, that many serial bytes, then an RS485 count and
                    // its serials. For example, [2, 5, 7, 1, 3] gives CAN serials 5 and 7 and
                    // RS485 serial 3. Entries are appended, and the lists are not cleared here.
                    // The counts are single bytes, so each list gains at most 255 entries per
                    // reply.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        var canNumber = bytes[len++];
                        BmsInstance.CANProtocolNumber = canNumber;
                        for (byte i = 0; i < canNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[len++]));
                        }
                        var rs485Number = bytes[len++];
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (byte j = 0; j < rs485Number; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[len++]));
                        }
                    }
                    break;
                case 0x61://61协议名称可读代码
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        var ProtocolNum = bytes[len++];
                        // PACKCOMMAND steers the decoding. Element 0 selects ASCII names when it
                        // is zero, element 1 picks the RS485 list when it is 1 and the CAN list
                        // otherwise, and element 2 must equal the entry count.
                        var isASCII = _rpack.PACKCOMMAND[0]==0;
                        // When the entry count in the payload differs from PACKCOMMAND[2], the
                        // reply is ignored after RestoreStatus.
                        if (ProtocolNum==_rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            // Each entry is a serial byte followed by a name that ends at a zero
                            // byte or at the end of the payload. In ASCII mode, [2, 5, 'A', 'B',
                            // 0, 7, 'C', 0] names serial 5 AB and serial 7 C.
                            for (int i = 0; i < ProtocolNum; i++)
                            {
                                var protocolNumber = bytes[len++];
                                string curName = "";
                                if (isASCII)
                                {
                                    while (len < bytes.Length)
                                    {
                                        string strTemp = System.Text.Encoding.ASCII.GetString(bytes, len++, 1);
                                        if (strTemp == "\0")
                                            break;
                                        curName += strTemp;
                                    }
                                }
                                else
                                {
                                    List<byte> charString = new List<byte>();
                                    while (len < bytes.Length)
                                    {
                                        byte charByte = bytes[len++];
                                        if (charByte == 0)
                                            break;
                                        charString.Add(charByte);
                                    }
                                    // The hex text starts with E exactly when the first byte is
                                    // 0xE0 to 0xEF, the lead bytes of three-byte UTF-8 sequences.
                                    // Such names are decoded as UTF-8, and all others, including
                                    // an empty name, as GB2312.
                                    if (BitConverter.ToString(charString.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        curName = System.Text.Encoding.UTF8.GetString(charString.ToArray());
                                    }
                                    else
                                    {
                                        curName = System.Text.Encoding.GetEncoding("GB2312").GetString(charString.ToArray());
                                    }
                                }
                                // A name goes to the first list entry whose serial matches.
                                // Serials not loaded by a 0x60 reply are skipped.
                                var item = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = curName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62://62
                    // A reply of exactly two bytes gives the active CAN and RS485 protocol
                    // serials. Each serial is converted to its position in its list, unlike 0xEB,
                    // which stores raw values: with CAN serials [5, 7], a byte of 7 gives
                    // CanProtocol 1. A serial not in the list leaves the previous setting
                    // unchanged. Mode is set to -2 on both paths, while 0xEB uses -1 on its
                    // length-mismatch path.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var len = 0;
                        if (bytes.Length == 2)
                        {
                            var CAN_Protocol = bytes[len++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CAN_Protocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var RS485_Protocol = bytes[len++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485_Protocol)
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

                case 0x6B:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        // The two bytes are combined big-endian, so 0x01 0xF4 gives 500.
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = (bytes[0]<<8| bytes[1]);
                    }
                    break;

                case 0x6d:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        // Only a first byte of exactly 1 gives true; 0 or any other value gives
                        // false.
                        BmsInstance.SystemCfgs[8].Configs[1].BValue = bytes[0] == 0x01;
                    }
                    break;

                case 0xFF:
                    // Only a reply with num 0 that is longer than 25 bytes and starts with 0xE5 is
                    // examined further. Every other reply is acknowledged by RestoreStatus alone.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                // The first 25 bytes must match this fixed sequence exactly to get
                                // the one-second success flash; any difference shows the
                                // two-second error flag instead.
                                byte[] successInfo = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(successInfo))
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
                                // The return ends AnalyseData here. Nothing follows the switch, so
                                // it has the same effect as a break.
                                return;
                            }
                        }
                    }
                    break;

                default:
                    // Commands without a case of their own are handled as plain acknowledgements.
                    // With a payload, num chooses between the two-second error flash and the
                    // one-second success flash. A null payload is ignored, and RestoreStatus is
                    // not called.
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
