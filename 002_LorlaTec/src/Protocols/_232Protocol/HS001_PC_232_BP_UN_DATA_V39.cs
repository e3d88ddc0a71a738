/*
 * Turns each decoded reply from the battery board on the serial link into updates of shared model
 * state. AnalyseData switches on the reply's command byte, reads the payload in Bytes as mostly
 * big-endian fields, scales them, and writes them into BmsInstance: live monitoring values, alarm
 * and protection texts, configuration forms, module and network details, and stored board records.
 * Most branches then call GlobalMaster.RestoreStatus and raise a success, error or unsupported
 * flag for one or two seconds on a background task. The module and pass-through branches instead
 * reset the TaskManager counters for the selected pack themselves. Collections bound to the UI are
 * rebuilt through the dispatcher, and the helpers ByteAt and ReadAscii give reads that stay inside
 * the payload buffer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Service;
using LorlaTec.Model;
using LorlaTec.Common;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Abstract;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// HS001_PC_232_BP_UN_DATA_V39 	UN(2021.07.20) 防爆版
    /// </summary>
    public partial class HS001_PC_232_BP_UN_DATA_V39 : RS232Protocal
    {
        /// <summary>
        /// Variants built on this protocol (OT029_XH_UART_HS001_V10) hand over the BMS they serve; BmsInstance resolves that same instance.
        /// </summary>
        public HS001_PC_232_BP_UN_DATA_V39(BMS bms)
        {
        }

        /// <summary>
        /// 分析数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte chooses the branch. The payload in Bytes holds only the data
            // fields, so every offset below counts from zero at the first data byte. num is tested
            // as a reply status: the branches that check it treat zero as success and anything
            // else as an error, except 0x63, which gives 9 its own meaning.
            byte _cmd = _rpack.cmd;
            // Each case stands alone and ends in break. A break inside a nested if leaves the
            // whole switch, which is how the failure paths skip the rest of their case.
            switch (_cmd)
            {
                case 0x63: //远程开关机
                    // A status of 9 clears the selected pack's communication counter and time-out
                    // count and marks the reply as analysed, instead of calling RestoreStatus. It
                    // then shows a three-second warning notice on the UI thread. Bytes is never
                    // read on this path, so a null payload still reaches it.
                    if (_rpack.num == 9) //未拨号
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                        });
                    }
                    else
                    {
                        // Any other status counts as done. The success flag is raised on a
                        // thread-pool task, so the one-second Thread.Sleep that holds it up never
                        // blocks the thread parsing replies. Errors use the same pattern with two
                        // seconds.
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x00://协议
                    // The protocol name needs at least 20 bytes. A shorter or null payload is
                    // ignored and leaves OldProtocol as it was.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole buffer is decoded as ASCII, and then every NUL and space is
                        // removed, so padding anywhere in the name disappears, not only at its
                        // end.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte goes to InitPACKS. Nothing checks the
                        // length, so an empty payload throws here.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42://模拟量
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog decodes the analog block for the address in the reply. A null
                        // result, or one with no first pack, is counted as a parse error in the
                        // else branch below. Only packs[0] is used. Every value goes into slot
                        // SelectPack - 1, so SelectPack is one-based here.
                        PACKAnalog analog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0]!=null)
                        {

                            double sum = 0;
                            // CurrentAdr is set before the voltage check. It therefore follows the
                            // latest reply even when that frame is dropped a few steps later.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double d in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += d;
                            }
                            // Plausibility check before anything is stored: the cell voltages must
                            // add up to between 80% and 120% of the reported pack voltage, in the
                            // same raw units. Sixteen cells of 3300 sum to 52800. With a pack
                            // value of 52800 the window is 42240 to 63360, so the frame passes. A
                            // sum of 40000 would fail: it is logged when logging is enabled,
                            // counted in errIndex and dropped.
                            if (sum < (analog.packs[0].PackAllVoltage * 0.8) || sum > (analog.packs[0].PackAllVoltage * 1.2))
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<Model.TaskManager>().errIndex++;
                                // This break leaves the switch. A rejected frame changes no
                                // monitoring value and does not reach RestoreStatus.
                                break;
                            }

                            // Raw values are scaled as they are stored: voltages by 1/1000 and
                            // currents by 1/100. A pack value of 52800 becomes 52.8, and a current
                            // of 1250 becomes 12.5. SOH, SOC, cycle count and the capacity fields
                            // are stored as received.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scales as the pack
                            // values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            
                            // Cell rows are rebuilt only when the frame reports at least one cell.
                            // With a count of zero, the old rows and the maximum, minimum and
                            // difference figures all stay as they were.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is bound to the UI, so clearing and refilling it
                                // is queued to the dispatcher. The statistics after this block run
                                // on the calling thread and can be stored before the queued
                                // rebuild has run.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When rows already exist, their alarm and balancing flags are
                                    // saved first. Only 0x44 replies set those flags, so without
                                    // this step every 0x42 refresh would wipe them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        //先把旧值处理一下;
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage singleBatteryVoltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(singleBatteryVoltage.Alarm);
                                            balanced.Add(singleBatteryVoltage.IsBalanced);
                                        }
                                        // The list is cleared only after the old flags have been
                                        // copied out. Moving the Clear before the copy would lose
                                        // every saved flag.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Old flags are reused only when the new cell count is no
                                        // larger than the saved count, which keeps index i inside
                                        // the saved lists. If the count grows, for example from 16
                                        // to 20 cells, every row starts with alarm 0 and no
                                        // balancing until the next 0x44 reply. Rows are numbered
                                        // from 1.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0, analog.packs[0].BatteryNum <= balanced.Count ? balanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // With no previous rows, each cell is added with just its
                                        // number and voltage, and the row's own defaults apply for
                                        // alarm and balancing.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min scan the whole SingleBatteryVoltages array.
                                // Array.IndexOf returns the first cell holding that value, plus
                                // one to give a one-based cell number. For voltages 3310, 3290,
                                // 3310 the maximum is cell 1, the minimum is cell 2 and the
                                // difference is 20, still in raw units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference is taken from the two values just stored, so it
                                // always matches the maximum and minimum shown for this frame.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature rows follow the same pattern as the cells, again rebuilt
                            // through the dispatcher. The last two readings always get the MOS and
                            // environment labels, and the rest are numbered sensors.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing temperature alarms are saved by position and reused
                                    // for each index that existed before. The cells, by contrast,
                                    // reuse all of their flags or none.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        //先把旧值处理一下;
                                        ObservableCollection<PACKData.AlarmEnum> p1 = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo temperatureInfo in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            p1.Add(temperatureInfo.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Labels depend on position. With six readings,
                                            // indices 0 to 3 become sensors 1 to 4, index 4 is the
                                            // MOS reading and index 5 the environment reading. A
                                            // single reading gets only the environment label. Each
                                            // raw value is tenths of a kelvin with an offset of
                                            // 2730, so 2981 becomes (2981 - 2730) × 0.1 = 25.1,
                                            // rounded to one decimal.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") }{i + 1}", Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < p1.Count() ? p1[i] : 0));
                                            }                                            
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < p1.Count() ? p1[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < p1.Count() ? p1[i] : 0));
                                            }

                                        }
                                    }
                                    else
                                    {

                                        // Without earlier rows, the same labelling and conversion
                                        // apply, and the rows are created without an alarm
                                        // argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") }{i + 1}", Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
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

                            // The selected pack's data object becomes the current one. It is the
                            // same object that the queued dispatcher work fills, so its rows
                            // update after this assignment.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus runs only on this success path. The failure paths only
                            // log and count the error.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // A null decode result or a missing first pack lands here. It is
                            // counted in errIndex and logged only when the system configuration
                            // enables logging.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<Model.TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The alarm block is decoded for the reply's address. The surrounding
                            // try means an exception while decoding or applying the block is
                            // logged and counted instead of leaving AnalyseData.
                            PACKAlarms _PACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (_PACKAlarms == null || _PACKAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<Model.TaskManager>().errIndex++;
                                break;
                            }

                            // The pack voltage alarm is stored on BmsInstance directly, not per
                            // pack slot.
                            BmsInstance.VAlarm = _PACKAlarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are expanded by BalancedStatus2Array into
                            // a bool array. That array is indexed in step with the cell alarms
                            // below.
                            bool[] balancestate = BalancedStatus2Array(new byte[] { _PACKAlarms.packs[0].EqualisationStates1, _PACKAlarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balancing are applied only when the row count
                            // from the last 0x42 rebuild matches the number of alarms. Otherwise
                            // they are skipped without any log. Because 0x42 rebuilds its rows
                            // through the dispatcher, a 0x44 handled before that rebuild runs
                            // compares against the old row count.
                            if (_PACKAlarms.packs[0].SingleBatteryAlarms!=null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _PACKAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < _PACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    // Alarm and balancing flags are written onto the existing row
                                    // objects, not added as new rows. The next 0x42 rebuild can
                                    // therefore carry them over.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _PACKAlarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancestate[i];
                                }

                            }
                            // Temperature alarms follow the same rule: they are written only when
                            // the row count matches exactly.
                            if (_PACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _PACKAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < _PACKAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _PACKAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            //状态
                            //串池满充 
                            BmsInstance.PackStates.FullyCharge = (_PACKAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;

                            //其他功能
                            BmsInstance.PackStates.BTStatus = (_PACKAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;//低功耗，模块蓝牙
                            // WIFIStatus reads bit 0x02 of the same ProtectStates3 byte whose bit
                            // 0x01 sets BTStatus just above. The two bits are independent, so 0x03
                            // sets both.
                            BmsInstance.PackStates.WIFIStatus = (_PACKAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;//模块WIFI

                            //指令状态
                            BmsInstance.PackStates.UpdateChargeMOSState((_PACKAlarms.packs[0].InstructionsStates & 0x02) == 0x02);//充电MOS
                            // The discharge MOS flag reads bit 0x04 of InstructionsStates, next to
                            // bit 0x02 for the charge MOS above. A value of 0x06 reports both
                            // switches on.
                            BmsInstance.PackStates.UpdateDisChargeMOSState((_PACKAlarms.packs[0].InstructionsStates & 0x04) == 0x04);//放电MOS
                            // Bit 0x80 of the same byte is the heater. InstructionsStates also
                            // supplies AC input (0x20) and limiting (0x01) below, and the whole
                            // byte is passed to GetProtectStr.
                            BmsInstance.PackStates.UpdateHeaterEnable((_PACKAlarms.packs[0].InstructionsStates & 0x80) == 0x80);//加热
                            //交流充电 
                            BmsInstance.PackStates.ACin = (_PACKAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            //查询状态  1-开启限流 0-关闭限流
                            BmsInstance.PackStates.Limit = (_PACKAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                            //系统锁定
                            BmsInstance.PackStates.UpdateSystemLockEnable((_PACKAlarms.packs[0].ControlStates & 0x40) == 0x40);


                            //正充充电状态
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            //正充放电状态
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            //LED灯报警
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((_PACKAlarms.packs[0].ControlStates & 0x20) != 0x20);

                            //限流功能
                            BmsInstance.PackStates.UpdateLimitEnable((_PACKAlarms.packs[0].ControlStates & 0x10) != 0x10);

                            //蜂鸣器报警
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((_PACKAlarms.packs[0].ControlStates & 0x01) == 0x01);

                            // ControlStates is read with mixed polarity above. Bits 0x40 (lock)
                            // and 0x01 (buzzer) mean enabled when set, while 0x20 (LED alarm) and
                            // 0x10 (limiting) mean enabled when clear. So 0x21 gives buzzer on,
                            // LED alarm off, limiting on and no lock. The charge and discharge
                            // direction flags come from the sign of the current stored by the last
                            // 0x42, and a current of exactly zero clears both.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_PACKAlarms.packs[0].ErrStates, _PACKAlarms.packs[0].ErrStates2);

                            // GetProtectStr receives four bytes here, including InstructionsStates
                            // and ProtectStates3. The 0xA1 record path passes it only three.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_PACKAlarms.packs[0].ProtectStates1, _PACKAlarms.packs[0].ProtectStates2, _PACKAlarms.packs[0].InstructionsStates, _PACKAlarms.packs[0].ProtectStates3);

                            // Warnings come from the two alarm-state bytes. All three texts are
                            // kept per pack at SelectPack - 1 and then copied into the Current
                            // properties just below.
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_PACKAlarms.packs[0].AlarmStates1, _PACKAlarms.packs[0].AlarmStates2);

                            // The Current properties are assigned only after all three per-pack
                            // texts are in place, so they never mix values from two different
                            // replies.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus lets a system configuration entry be seeded from
                            // ControlStates bit 0x08 only once, with inverted polarity: a clear
                            // bit means true. The first successful 0x44 writes the entry and
                            // clears the flag, so later replies leave that entry alone.
                            if (DefaultStatus)
                            {
                                //系统配置
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (_PACKAlarms.packs[0].ControlStates & 0x08) != 0x08;

                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                           
                        }
                        catch (Exception ex)
                        {
                            // A decode or indexing error lands here. It is logged when logging is
                            // enabled and counted in errIndex, and RestoreStatus is skipped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<Model.TaskManager>().errIndex++;
                            break;
                        }
                    }
                    break;
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The software version is at most the first 20 bytes, read as ASCII with
                        // NUL and space removed. An empty payload gives an empty version, because
                        // ReadAscii returns an empty string rather than throwing.
                        string str = ReadAscii(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last ten bytes hold the hardware version, and all bytes before them
                        // hold the second software version. With 30 bytes, bytes 0 to 19 are
                        // software and 20 to 29 hardware. With fewer than ten bytes the software
                        // part is empty and the hardware part is whatever bytes exist.
                        int moduleSoftLen = Math.Max(_rpack.Bytes.Length - 10, 0);
                        string paceSoftwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, moduleSoftLen).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceSoftwareVersion;

                        string hardwareVersion = ReadAscii(_rpack.Bytes, moduleSoftLen, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The first two payload bytes are skipped. The usable length is (InfoLen -
                        // 4) / 2, capped at the bytes available and never below zero. For InfoLen
                        // 84 that gives 40 bytes: the first 20 characters form the master barcode
                        // and the next 20 the pack barcode.
                        byte[] bytes = _rpack.Bytes.Skip(2).ToArray();
                        int len = Math.Max(0, Math.Min((_rpack.InfoLen - 4) / 2, bytes.Length));
                        byte[] batchaShortCode2 = new byte[20];
                        bool isPackCode = false;
                        int packCodeLen = Math.Max(len - 20, 0);
                        byte[] packShortCode2 = new byte[packCodeLen];
                        string MasterBarCode = string.Empty;
                        string PackBarCode = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // ASCII decoding yields exactly one character per byte, so
                                // character i of the decoded string is byte i of the skipped
                                // buffer.
                                string s = Encoding.ASCII.GetString(bytes).Substring(i, 1);
                                MasterBarCode += s;
                            }
                            else
                            {
                                isPackCode = true;
                                // packCodeLen is len - 20, so every index past 19 within len is
                                // kept for the pack barcode.
                                if (i - 20 < packCodeLen)
                                {
                                    string s = Encoding.ASCII.GetString(bytes).Substring(i, 1);
                                    PackBarCode += s;
                                }
                            }
                        }

                        MasterBarCode = MasterBarCode.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the length runs past 20 bytes. A shorter
                        // reply updates BMSInfo alone and leaves the pack barcode as before.
                        if (isPackCode)
                        {
                            PackBarCode = PackBarCode.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PackBarCode;
                        }
                        BmsInstance.BMSInfo = MasterBarCode;
                    }
                    break;
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty record ends a board-record read by clearing IsReadBoardRecords.
                        // A null payload does the same through the outer else, and so does any
                        // exception while parsing, such as a record cut short.
                        if(_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            byte[] _RPack = _rpack.Bytes;
                            SinglePackData singlePackData = new SinglePackData();
                            singlePackData.PackNo = 1;
                            int _RPackIndex = 0;
                            string str = string.Empty;
                            // Bytes 0 to 5 are the year as an offset from 2000, then month, day,
                            // hour, minute and second. They are joined without zero padding,
                            // unlike in 0xB1, so a minute of 7 shows as 7, not 07.
                            str += (_RPack[_RPackIndex++] + 2000).ToString();
                            str += "-";
                            str += (_RPack[_RPackIndex++]).ToString();
                            str += "-";
                            str += (_RPack[_RPackIndex++]).ToString();
                            str += " ";
                            str += (_RPack[_RPackIndex++]).ToString();
                            str += ":";
                            str += (_RPack[_RPackIndex++]).ToString();
                            str += ":";
                            str += (_RPack[_RPackIndex++]).ToString();
                            singlePackData.DataTime = str;

                            // The row number is the count of stored records plus one at parse
                            // time. The add itself is queued to the UI thread below.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;

                            // Cell voltages follow as a count byte, then two big-endian bytes per
                            // cell, stored raw without scaling. A count of 3 uses the next 6
                            // bytes.
                            int countByte = _RPack[_RPackIndex++];
                            for (int i = 0; i < countByte; i++)
                            {
                                singlePackData.SingleBMSVoltages.Add((double)((_RPack[_RPackIndex++] << 8) + _RPack[_RPackIndex++]));
                            }

                            // Temperatures use the same count-plus-pairs layout and are converted
                            // from tenths of a kelvin with an offset of 2730. For example, 0x0B
                            // 0xA5 is 2981 and becomes 25.1.
                            countByte = _RPack[_RPackIndex++];
                            for (int i = 0; i < countByte; i++)
                            {
                                double Tab = ((_RPack[_RPackIndex++] << 8) + _RPack[_RPackIndex++] - 2730) / 10.0;
                                singlePackData.Temperatures.Add(Tab);
                            }


                            // The current is four big-endian bytes shifted into an int, so a set
                            // top bit makes it negative. FF FF FC 18 is -1000, which becomes
                            // -10.00 after dividing by 100. Total voltage is two bytes divided by
                            // 1000, and both capacities are two bytes multiplied by 10.
                            singlePackData.Current = ((_RPack[_RPackIndex++] << 24) + (_RPack[_RPackIndex++] << 16) + (_RPack[_RPackIndex++] << 8) + _RPack[_RPackIndex++]) / 100.0;
                            singlePackData.TotalVoltage = (double)((_RPack[_RPackIndex++] << 8) + _RPack[_RPackIndex++]) / 1000.0;
                            singlePackData.RemainingCapacity = ((_RPack[_RPackIndex++] << 8) + _RPack[_RPackIndex++]) * 10;
                            singlePackData.FullCapacity = ((_RPack[_RPackIndex++] << 8) + _RPack[_RPackIndex++]) * 10;

                            // SOC is computed from the two capacities rather than read from the
                            // record. It is rounded to a whole percent and clamped to 0–100, so
                            // 1500 of 2000 gives 75. A full capacity of zero yields Infinity,
                            // which clamps to 100, or NaN when the remainder is also zero, which
                            // neither clamp changes.
                            double soctemp = Math.Round((double)singlePackData.RemainingCapacity / (double)singlePackData.FullCapacity * 100, 0);
                            if (soctemp > 100)
                                soctemp = 100;
                            if (soctemp < 0)
                                soctemp = 0;

                            singlePackData.SOC = soctemp;

                            // Five state bytes are required. A record that ends before them
                            // throws, and the catch stops the read.
                            byte state1 = _RPack[_RPackIndex++];
                            byte state2 = _RPack[_RPackIndex++];
                            byte state3 = _RPack[_RPackIndex++];
                            byte state4 = _RPack[_RPackIndex++];
                            byte state5 = _RPack[_RPackIndex++];
                            byte state6 = 0;
                            // From here on each byte is optional. Count() >= index + 1 checks that
                            // a byte exists at index, and a missing one stays 0.
                            if (_RPack.Count() >= _RPackIndex + 1)
                            {
                                state6 = _RPack[_RPackIndex++];
                            }

                            // Two bytes after state6 are passed over without being read. If the
                            // record has already ended, the checks below simply leave the
                            // remaining states at 0.
                            _RPackIndex += 2;
                            byte state7 = 0;
                            if (_RPack.Count() >= _RPackIndex + 1)
                            {
                                state7 = _RPack[_RPackIndex++];
                            }

                            byte state8 = 0;
                            if (_RPack.Count() >= _RPackIndex + 1)
                            {
                                state8 = _RPack[_RPackIndex++];
                            }

                            byte state9 = 0;
                            if (_RPack.Count() >= _RPackIndex + 1)
                            {
                                state9 = _RPack[_RPackIndex++];
                            }

                            byte state10 = 0;
                            if (_RPack.Count() >= _RPackIndex + 1)
                            {
                                state10 = _RPack[_RPackIndex++];
                            }


                            // Max and Min throw on an empty voltage list. A record with a cell
                            // count of zero therefore ends in the catch and clears
                            // IsReadBoardRecords.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            // The record texts reuse the live decoders with a different byte
                            // mapping: state5 to state7 for faults, state1, state2 and state6 for
                            // protection, state3 and state4 for warnings, and state9 with state10
                            // for the record reason.
                            singlePackData.ErrMsg = GetFaultStr(state5, state6, state7);
                            singlePackData.ProtectMsg = GetProtectStr(state1, state2, state6);
                            singlePackData.WarnningMsg = GetAlarmStr(state3, state4);
                            singlePackData.RecordReason = GetStatusStr(state9, state10);

                            // While isGenedSaveRecordsCloumn is false, every record asks for grid
                            // columns sized to its own cell and temperature counts. Nothing in
                            // this method sets that flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // Adding to BoardData and sending the scroll message run inside the
                            // same queued call, with the add first.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(singlePackData);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception )
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The BMS clock reply is six bytes: the year as an offset from 2000,
                            // then month, day, hour, minute and second. A shorter payload throws
                            // on these reads.
                            byte year = _rpack.Bytes[0];
                            byte month = _rpack.Bytes[1];
                            byte day = _rpack.Bytes[2];
                            byte hour = _rpack.Bytes[3];
                            byte minute = _rpack.Bytes[4];
                            byte second = _rpack.Bytes[5];
                            // Each field except the year is padded to two digits with D2, so hour
                            // 9 and minute 5 read 09:05.
                            string str = (year + 2000).ToString() + "-" + month.ToString("D2") + "-" + day.ToString("D2") + " " + hour.ToString("D2") + ":" + minute.ToString("D2") + ":" + second.ToString("D2");
                            BmsInstance.BMSTime = str;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }

                // Write acknowledgements like this one only report status. A non-zero num clears
                // the executing flag and shows the error flag for two seconds. ReadStatu shows the
                // step within the fifteen-step sequence. Step numbers are fixed per command and do
                // not follow the command codes: D0 is step 1, D2 step 2, D6 step 3 and D4 step 4.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Threshold read reply: an enable byte, then warning, protection and recovery
                // thresholds as unsigned big-endian words divided by 1000 and shown with three
                // decimals, then a delay byte multiplied by 100. For example, 0x0E 0x10 is 3600
                // and shows as 3.600, and a delay byte of 20 shows as 2000. Parsing continues even
                // after num reports an error.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[bytesIndex++] != 0;
                        // The cast to ushort keeps the word in 0 to 65535, so a high first byte
                        // cannot produce a negative threshold.
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(w / 1000.0, 3)).ToString("F3"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(v / 1000.0, 3)).ToString("F3"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(x / 1000.0, 3)).ToString("F3"));
                        byte u = bytes[bytesIndex++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((u * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                // 0xD3 has the same layout as 0xD1 and fills the second entry of FormCfg1, as step
                // 2.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(w / 1000.0, 3)).ToString("F3"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(v / 1000.0, 3)).ToString("F3"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(x / 1000.0, 3)).ToString("F3"));
                        byte u = bytes[bytesIndex++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((u * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                // 0xD5 has the same layout and fills the third entry of FormCfg1. Its step number
                // is 4, while 0xD7 below is step 3.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(w / 1000.0, 3)).ToString("F3"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(v / 1000.0, 3)).ToString("F3"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(x / 1000.0, 3)).ToString("F3"));
                        byte u = bytes[bytesIndex++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((u * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                // 0xD7 has the same layout and fills the fourth entry of FormCfg1.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(w / 1000.0, 3)).ToString("F3"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(v / 1000.0, 3)).ToString("F3"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(x / 1000.0, 3)).ToString("F3"));
                        byte u = bytes[bytesIndex++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((u * 100).ToString());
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                // 0xD9 is step 5: an enable byte, then two unsigned words stored raw in the first
                // two configs of BmsCfgs[0], then a delay byte multiplied by 100 in the third.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(w);
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(v);
                        byte u = bytes[bytesIndex++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(u * 100);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                // 0xDB reads both thresholds as signed 16-bit words and stores their magnitude, so
                // FF 38 is -200 and is stored as 200. The values go into BmsCfgs[2].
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[bytesIndex++] != 0;
                        short w = (short)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(w));
                        short v = (short)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(v));
                        byte u = bytes[bytesIndex++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(u * 100);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                // 0xDD carries two threshold sets in one reply. Each word is tenths of a kelvin:
                // it is divided by 10, rounded to two places and reduced by 273, so 2981 becomes
                // 25.10. The first three words fill FormCfg2[0], and the next three fill
                // FormCfg2[2].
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(w / 10.0, 2) - 273)).ToString("F2"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(v / 10.0, 2)) - 273).ToString("F2"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(x / 10.0, 2)) - 273).ToString("F2"));

                        // Entry 2 has no enable byte of its own in this reply, so it takes the
                        // enable state just read for entry 0.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        int y = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(y / 10.0, 2)) - 273).ToString("F2"));
                        int z = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(z / 10.0, 2)) - 273).ToString("F2"));
                        int t = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(t / 10.0, 2)) - 273).ToString("F2"));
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                // 0xDF has the same layout as 0xDD. It fills FormCfg2[1] and FormCfg2[3], and
                // entry 3 takes entry 1's enable state.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(w / 10.0, 2) - 273)).ToString("F2"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(v / 10.0, 2)) - 273).ToString("F2"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(x / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        int y = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(y / 10.0, 2)) - 273).ToString("F2"));
                        int z = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(z / 10.0, 2)) - 273).ToString("F2"));
                        int t = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(t / 10.0, 2)) - 273).ToString("F2"));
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                // 0xE3 has no enable byte. A signed word stored as its magnitude and a byte
                // multiplied by 25 fill configs 3 and 4 of BmsCfgs[2]. The same pair of fields
                // then fills configs 3 and 4 of BmsCfgs[0]. A byte of 8 is stored as 200.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        short w = (short)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(w));
                        byte v = bytes[bytesIndex++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(v * 25);

                        short x = (short)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(x));
                        byte u = bytes[bytesIndex++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue(u * 25);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                // 0xE5 holds one byte at offset 0, multiplied by 25 into config 5 of BmsCfgs[2].
                // An empty payload throws here.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        byte v = bytes[bytesIndex];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(v * 25);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                // 0xA0 is the read reply for step 13: an unsigned word divided by 1000 into config
                // 2 of BmsCfgs[3], and a raw word into config 3.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(w / 1000.0);
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(v);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                // 0xB6 is step 12 and fills configs 0 and 1 of BmsCfgs[3] in the same way.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(w / 1000.0);
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(v);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                // 0xAF is step 8: an unsigned word divided by 1000, a raw word and a raw byte fill
                // configs 0 to 2 of BmsCfgs[1].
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(w / 1000.0);
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(v);
                        byte u = bytes[bytesIndex++];
                        // Unlike the delay bytes in 0xD1 to 0xDB, this last byte is stored without
                        // multiplying by 100.
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(u);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                // 0xE1 is step 14: one enable byte and three temperature words for FormCfg2[4],
                // converted as in 0xDD.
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(w / 10.0, 2) - 273)).ToString("F2"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(v / 10.0, 2)) - 273).ToString("F2"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(x / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // 0xE6 closes the write sequence. ShowExecuting is cleared at once and ReadStatu
                // is emptied, so no step stays on display.
                case 0xE6:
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
                // 0xE7 closes the read sequence and fills two entries in reverse order. The enable
                // byte and the first three words go to FormCfg2[6], and the next three words go to
                // FormCfg2[5].
                case 0xE7:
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
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[bytesIndex++] != 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(w / 10.0, 2) - 273)).ToString("F2"));
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(v / 10.0, 2)) - 273).ToString("F2"));
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(x / 10.0, 2)) - 273).ToString("F2"));

                        // Entry 5 takes the enable state read for entry 6. This is the reverse of
                        // the 0xDD and 0xDF pairs, where the lower entry supplies it.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        int y = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(y / 10.0, 2)) - 273).ToString("F2"));
                        int z = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(z / 10.0, 2)) - 273).ToString("F2"));
                        int t = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(t / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                //通讯
                case 0xA6:
                    // The three unsigned words are stored in units of ten, so a word of 30 becomes
                    // 300. The values are assigned through a SetValue property, and the success
                    // flag follows without any status check.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);//组通信时限
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = w * 10;
                        int v = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);//锁机时限
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = v * 10;
                        int x = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);//过充时限
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = x * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED://恢复设置
                    // One unsigned word is stored as received in the first config of
                    // SystemCfgs[3], followed by the one-second success flag.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        int w = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);//从机限压解锁时间
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = w;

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
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        // The protocol setting is taken only from a reply of exactly three bytes:
                        // CAN protocol, RS485 protocol and mode. Any other length sets all three
                        // to -1, a value that no byte can produce.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[bytesIndex++];//CANBUS参考协议
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[bytesIndex++];//数字通讯参考协议
                            BmsInstance.ProtocolSetting.Mode = bytes[bytesIndex++];//0：RS485模式  1：CAN模式
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;//CANBUS参考协议
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;//数字通讯参考协议
                            BmsInstance.ProtocolSetting.Mode = -1;//0：RS485模式  1：CAN模式

                        }
                    }
                    break;
                case 0x60://轮询获取协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;

                        // Layout: a CAN count and that many CAN protocol serials, then an RS485
                        // count and its serials. ByteAt turns a missing count byte into 0, and
                        // both loops stop at the end of the buffer, so a short reply adds fewer
                        // items instead of throwing. For 02 05 07 01 03, the CAN list gains
                        // serials 5 and 7 and the RS485 list gains 3.
                        byte CANProtocolNumber = ByteAt(bytes, bytesIndex++);

                        BmsInstance.CANProtocolNumber = CANProtocolNumber;
                        for (int i = 0; i < CANProtocolNumber && bytesIndex < bytes.Length; i++)
                        {
                            // New items are appended to the lists as they stand; this branch does
                            // not clear them.
                            BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(bytes[bytesIndex++]));
                        }
                        byte RS485ProtocolNumber = ByteAt(bytes, bytesIndex++);
                        BmsInstance.RS485ProtocolNumber = RS485ProtocolNumber;
                        for (int i = 0; i < RS485ProtocolNumber && bytesIndex < bytes.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(bytes[bytesIndex++]));
                        }
                    }
                    break;
                case 0x61://轮询获取文案
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;

                        // The request that produced this reply is in PACKCOMMAND. Byte 0 picks the
                        // language, where 0 means plain ASCII names. Byte 1 picks the list: 1 for
                        // RS485, anything else CAN. Byte 2 is the count that was asked for, and a
                        // reply whose count byte differs from it is ignored.
                        byte Number = bytes[bytesIndex++];
                        bool isEn = _rpack.PACKCOMMAND[0] == 0;
                        if (Number == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<Model.Setting.ProtocolItem> PL = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < Number && bytesIndex < bytes.Length; i++)
                            {
                                // Each entry is a protocol serial byte followed by a name that
                                // ends in a zero byte. The zero is consumed, so the next entry
                                // starts right after it. A name that runs to the end of the buffer
                                // ends there.
                                byte index = bytes[bytesIndex++];
                                string content = "";
                                if (isEn)
                                {
                                    while (bytesIndex < bytes.Length)
                                    {
                                        // In ASCII mode each byte is decoded on its own and
                                        // appended until the terminating zero.
                                        string item = System.Text.Encoding.ASCII.GetString(bytes, bytesIndex++, 1);
                                        if (item == "\0")
                                            break;
                                        content += item;
                                    }
                                }
                                else
                                {
                                    List<byte> ListByte = new List<byte>();
                                    while (bytesIndex < bytes.Length)
                                    {
                                        byte b = bytes[bytesIndex++];
                                        if (b == 0)
                                            break;
                                        ListByte.Add(b);
                                    }
                                    // Non-ASCII names are sorted by their first byte. A high
                                    // nibble of E (0xE0 to 0xEF, the lead byte of a three-byte
                                    // UTF-8 sequence) selects UTF-8, and anything else selects
                                    // GB2312. An empty name gives an empty hex string and goes to
                                    // GB2312, which decodes it to an empty string.
                                    if (BitConverter.ToString(ListByte.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        content = Encoding.UTF8.GetString(ListByte.ToArray());
                                    }
                                    else
                                    {
                                        content = Encoding.GetEncoding("GB2312").GetString(ListByte.ToArray());
                                    }
                                }
                                // Names are matched to existing items by serial, so 0x60 must have
                                // filled the list first. A serial with no matching item is
                                // skipped.
                                var protocol = PL.Where(n => n.ProtocolSerial == index).FirstOrDefault();
                                if (protocol != null)
                                    protocol.ProtocolName = content;
                            }
                        }

                    }
                    break;
                case 0x62://轮询获取设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        // Only a two-byte reply is used. The CAN and RS485 serials are turned into
                        // positions in the lists filled by 0x60, and the position is what gets
                        // stored. With CAN serials 5 and 7, a CAN byte of 7 gives CanProtocol 1. A
                        // serial that is not in the list leaves the previous value.
                        if (bytes.Length == 2)
                        {
                            byte CAN_ID = bytes[bytesIndex++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CAN_ID)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte RS485_ID = bytes[bytesIndex++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485_ID)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 on both paths, unlike 0xEB, which reads the mode
                            // from the reply or sets -1.
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;//CANBUS参考协议
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;//数字通讯参考协议
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                //4G模块参数
                case 0x64:
                    if (_rpack.Bytes != null)
                    {

                        // Module replies do not call RestoreStatus. They clear the selected pack's
                        // communication counter and mark the reply analysed directly. A non-zero
                        // num shows the error flag and stops before the payload is read.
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
                            break;
                        }
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        // The first byte tells whether the module answered (1). Otherwise 0 means
                        // unsupported and anything else means
                        // error.
                        int usFlag = ByteAt(bytes, bytesIndex++);
                        // On success the second byte is a connection state code from 0 to 4,
                        // mapped to a localised text; any other code shows the fixed word Unknown.
                        // After it come a six-byte MAC, a length-prefixed network name and
                        // password, a single signal byte, and length-prefixed identity and licence
                        // strings.
                        if (usFlag == 1)
                        {
                            byte usLen = ByteAt(bytes, bytesIndex++);

                            switch (usLen)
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

                            // The MAC stays all zeros when fewer than six bytes remain and then
                            // shows as twelve zeros. The index still moves past six bytes, and the
                            // helpers then read nothing beyond the end.
                            byte[] macAddress = new byte[6];//MAC地址
                            if (bytesIndex + 6 <= bytes.Length)
                            {
                                Array.Copy(_rpack.Bytes, bytesIndex, macAddress, 0, 6);
                            }
                            string macInfo = BitConverter.ToString(macAddress).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macInfo;
                            bytesIndex += 6;

                            // Each string is a length byte followed by that many ASCII bytes.
                            // ReadAscii clamps to the buffer while the index moves by the declared
                            // length, so a truncated field leaves the later fields empty. For a
                            // name length of 4, the password length byte is read four bytes after
                            // the name starts.
                            byte wifiLen = ByteAt(bytes, bytesIndex++);
                            string wifiInfo = ReadAscii(_rpack.Bytes, bytesIndex, wifiLen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiInfo;
                            bytesIndex += wifiLen;

                            byte PWDLen = ByteAt(bytes, bytesIndex++);
                            string PWDInfo = ReadAscii(_rpack.Bytes, bytesIndex, PWDLen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = PWDInfo;
                            bytesIndex += PWDLen;

                            // This byte is the signal value itself, shown as a number, and no
                            // string follows it.
                            byte RSSILen = ByteAt(bytes, bytesIndex++);
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = RSSILen.ToString();

                            byte identityLen = ByteAt(bytes, bytesIndex++);
                            string identityInfo = ReadAscii(_rpack.Bytes, bytesIndex, identityLen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = identityInfo;
                            bytesIndex += identityLen;

                            // The licence string is the last field, so the index is not advanced
                            // past it.
                            byte licenseLen = ByteAt(bytes, bytesIndex++);
                            string licenseLenInfo = ReadAscii(_rpack.Bytes, bytesIndex, licenseLen).Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = licenseLenInfo;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            // The unsupported and error flags stay up for two seconds, twice as
                            // long as the success flag.
                            if (usFlag == 0)
                            {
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
                case 0x66://ICCID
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
                            break;
                        }
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        // ICCID reply: a support flag with the same meaning as in 0x64, then a
                        // length byte and that many ASCII characters, with NUL and space removed.
                        int usFlag = ByteAt(bytes, bytesIndex++);
                        if (usFlag == 1)
                        {
                            byte usLen = ByteAt(bytes, bytesIndex++);

                            string ICCIDInfo = ReadAscii(_rpack.Bytes, bytesIndex, usLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ICCIDInfo;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (usFlag == 0)
                            {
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
                case 0x67://信号强度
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
                            break;
                        }
                        byte[] bytes = _rpack.Bytes;
                        // Here the status is at offset 5, and a two-byte sub-command is at offsets
                        // 3 and 4. A status of 0 is success, 1 is unsupported, and anything else
                        // is an error. The payload is indexed directly, so a reply shorter than
                        // six bytes throws.
                        if (bytes[5] == 0)
                        {
                            int value = bytes[3] << 8 | bytes[4];
                            // 0x0F03 is a bare acknowledgement. 0x0F04 and 0x0F05 carry a signal
                            // byte at offset 8, shown with a suffix marking it as a negative dBm
                            // value; a byte of 65 gives 65 dbm*(-1). A byte of 0 counts as a
                            // failed reading and shows an error text instead.
                            switch (value)
                            {
                                case 0x0F03://指令响应成功
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04://蓝牙信号信号
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0F05://WIFI信号
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8].ToString() + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else
                        {
                            if (bytes[5] == 1)
                            {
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
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Pass-through replies also set IsPassThrough and clear the time-out
                            // count of the selected pack.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] bytes = _rpack.Bytes;
                            // Layout: a two-byte data ID at offsets 2–3, a result code at offset 4
                            // where 0 means success, a two-byte payload length at offsets 5–6, and
                            // the payload from offset 7.
                            byte DataLenVaule = bytes[4];
                            string info = "";

                            int Upgra = (bytes[5] << 8) | (bytes[6] << 0);
                            int DataID = (bytes[2] << 8) | (bytes[3] << 0); //ID地址
                            switch (DataID)
                            {
                                // Each status byte from offset 7 to 18 is compared with 1, and any
                                // other value maps to the negative text. Offset 13 is not read.
                                case 0x0500:
                                    BmsInstance.DMParameter.GpsSignal = bytes[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = bytes[8].ToString();
                                    BmsInstance.DMParameter.SimCard = bytes[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = bytes[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = bytes[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = bytes[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = bytes[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = bytes[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");

                                    BmsInstance.DMParameter.GpsStatus = bytes[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = bytes[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = bytes[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;

                                case 0x0502:
                                    // Address replies hold a 40-byte host field and a 6-byte port
                                    // field, joined with a colon. A reply that ends early gives
                                    // empty parts rather than throwing.
                                    string host = (ReadAscii(bytes, 7, 40) ?? "");
                                    string port = (ReadAscii(bytes, 47, 6) ?? "");
                                    BmsInstance.DMParameter.ReadIp = host + ":" + port;
                                    break;

                                case 0x0503://读取可用卫星数量
                                    // Counts are a single big-endian word, so 00 0C gives 12.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (bytes[7] << 8) | bytes[8];
                                    break;

                                case 0x0505:
                                    BmsInstance.DMParameter.ReadMileage = (bytes[7] << 8) | bytes[8];
                                    break;

                                case 0x0506:
                                    // String replies use the payload length from offsets 5–6, so
                                    // the text ends where the device says it ends, clamped to the
                                    // buffer.
                                    BmsInstance.DMParameter.ReadICCID = ReadAscii(bytes, 7, Upgra) ?? "";
                                    break;

                                case 0x0507://读取查询GPS服务器域名信息
                                    BmsInstance.DMParameter.ReadGpsService = ReadAscii(bytes, 7, Upgra) ?? "";
                                    break;

                                case 0x0509://读取模块配置信息
                                    BmsInstance.DMParameter.ReadConfigInfo = ReadAscii(bytes, 7, Upgra) ?? "";
                                    break;

                                case 0x050B://读取存储时间值
                                    BmsInstance.DMParameter.ReadLoggingTime = bytes[7];
                                    break;

                                case 0x050C://读取透传bin命令
                                    BmsInstance.DMParameter.ReadCommandData = ReadAscii(bytes, 7, Upgra) ?? "";
                                    break;

                                case 0x050F://读取查询指定的IP
                                    string otherHost = (ReadAscii(bytes, 7, 40) ?? "");
                                    string otherPort = (ReadAscii(bytes, 47, 6) ?? "");
                                    BmsInstance.DMParameter.ReadOtherIp = otherHost + ":" + otherPort;
                                    break;

                                case 0x0511://读取读取数据上报频率
                                    // Two big-endian 32-bit values: the overall rate at offsets
                                    // 7–10 and the per-cell rate at offsets 11–14. For example, 00
                                    // 00 00 3C gives 60.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (bytes[7] << 24) + (bytes[8] << 16) + (bytes[9] << 8) + (bytes[10]);
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (bytes[11] << 24) + (bytes[12] << 16) + (bytes[13] << 8) + (bytes[14]);
                                    break;

                                case 0x0513://查询ＡＰＮ
                                    BmsInstance.DMParameter.ReadAPN = ReadAscii(bytes, 7, Upgra) ?? "";
                                    break;

                                case 0x0580://读取透传蓝牙bin命令
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = ReadAscii(bytes, 7, Upgra) ?? "";
                                    break;

                                case 0x0581://读取升级蓝牙
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadAscii(bytes, 7, Upgra) ?? "";
                                    // For the firmware upgrade reply, the result code is also
                                    // turned into a detail text, and codes above 5 leave that text
                                    // empty. Only this ID fills info, so failures for other IDs
                                    // show the generic failure notice alone.
                                    switch (DataLenVaule)
                                    {
                                        case 0:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 1:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 2:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 3:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 4:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 5:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;

                                default:
                                    break;
                            }

                            // The result code at offset 4 decides which notice appears for every
                            // ID, including IDs the switch does not handle. ShowExecuting is
                            // cleared afterwards in both cases.
                            if (DataLenVaule == 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, Panuon.UI.Silver.MessageBoxIcon.Warning);
                                });
                            }

                            BmsInstance.ShowExecuting = false;
                        }

                    }
                    catch (Exception)
                    {

                        // The exception is passed on unchanged to the caller of AnalyseData.
                        throw;
                    }
                    break;
                case 0x69:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] bytes = _rpack.Bytes;
                            // Wireless module replies: byte 0 is the command code, and the data
                            // starts at offset 3. Take stops at the end of the buffer, so info is
                            // never longer than what was received.
                            byte CommandCode = bytes[0];
                            int Length = bytes[1] | bytes[2];
                            byte[] info = bytes.Skip(3).Take(Length).ToArray();
                            string str = null;
                            switch (CommandCode)
                            {
                                // These codes only confirm that a setting was applied, so nothing
                                // is stored.
                                case 0x01://通过透传，告知BMS重启无线模块 指令细节没有归纳
                                case 0x06://BMS回复设置串口转BLE的优先通讯方式指令状态
                                case 0x08://BMS回复设置串口转4G通讯方式的指令状态
                                    break;
                                case 0x02://查询BMS的无线模块的AutoDownload_PID
                                    BmsInstance.DMParameter.XcReadDid = Encoding.ASCII.GetString(info).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x03://查询BMS的无线模块连通外网与否的状态，看是否需要使用自己手机热点通讯
                                    // info[0] is the network state code, 0 to 5. An unknown code
                                    // stores null.
                                    switch (info[0])
                                    {
                                        case 0x00:
                                            str = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                            break;
                                        case 0x01:
                                            str = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                            break;
                                        case 0x02:
                                            str = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                            break;
                                        case 0x03:
                                            str = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                            break;
                                        case 0x04:
                                            str = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                            break;
                                        case 0x05:
                                            str = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                            break;
                                        default:
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadNetWorkStatus = str;

                                    // The MAC comes as a length at info[1] followed by that many
                                    // hex characters. These are paired with colons, so A1B2C3
                                    // becomes A1:B2:C3, and an odd last character is dropped.
                                    string hex = Encoding.ASCII.GetString(info.Skip(2).Take(ByteAt(info, 1)).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    string d = string.Join(":", Enumerable.Range(0, hex.Length / 2)
                                    .Select(i => hex.Substring(i * 2, 2)));
                                    BmsInstance.DMParameter.XcReadMac = d;

                                    // The serial number's length sits right after the MAC text, at
                                    // info[2 + macLength], with its text after that. For a
                                    // 12-character MAC, the length is info[14] and the text starts
                                    // at info[15].
                                    BmsInstance.DMParameter.XcReadDistributionNetworkSn = Encoding.ASCII.GetString(info.Skip(3 + ByteAt(info, 1)).Take(ByteAt(info, 2 + ByteAt(info, 1))).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x04://BMS查询无线模块的软件版本号时的通知消息
                                    BmsInstance.DMParameter.XcSoftwareVersion = Encoding.ASCII.GetString(info).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x05://BMS查询手机进入配网模式时的无线模块Wifi账户/密码
                                    // The SSID length is info[0], with the name after it. The
                                    // password length follows the name at info[1 + ssidLength],
                                    // and its text starts one byte later. For a 4-character SSID,
                                    // the password length is info[5] and its text starts at
                                    // info[6].
                                    BmsInstance.DMParameter.XcReadSsid = Encoding.ASCII.GetString(info.Skip(1).Take(ByteAt(info, 0)).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.DMParameter.XcReadPassword = Encoding.ASCII.GetString(info.Skip(1 + ByteAt(info, 0) + 1).Take(ByteAt(info, 1 + ByteAt(info, 0))).ToArray()).Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x07://BMS查询license
                                    BmsInstance.DMParameter.XcReadLicense = Encoding.ASCII.GetString(info).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x30:
                                    // The production-test state is the third info byte. Codes
                                    // outside 1 to 7 store null. The text goes into the same
                                    // XcReadRssi field that command 0x31 fills.
                                    switch (info[2])
                                    {
                                        case 0x01:
                                            str = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                            break;
                                        case 0x02:
                                            str = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                            break;
                                        case 0x03:
                                            str = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                            break;
                                        case 0x04:
                                            str = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                            break;
                                        case 0x05:
                                            str = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                            break;
                                        case 0x06:
                                            str = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                            break;
                                        case 0x07:
                                            str = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                            break;
                                        default:
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadRssi = str;
                                    break;
                                case 0x31:
                                    // The signal is a big-endian 32-bit value. On little-endian
                                    // machines the whole info array is reversed before ToInt32
                                    // reads its first four bytes, so 00 00 00 2A gives 42. Fewer
                                    // than four bytes throws, and the catch passes the exception
                                    // on.
                                    if (BitConverter.IsLittleEndian)
                                        Array.Reverse(info);
                                    int rssi = BitConverter.ToInt32(info, 0);
                                    BmsInstance.DMParameter.XcReadRssi = rssi.ToString();
                                    break;
                                default:
                                    break;
                            }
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;

                        // MCU details: a clock source byte (0 is external, anything else internal)
                        // and a fault byte (0 is normal).
                        BmsInstance.MCUFreqClockType = bytes[bytesIndex++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = bytes[bytesIndex++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        // The operating time is one big-endian word, shown as a plain number
                        // without scaling.
                        int information = (ushort)((bytes[bytesIndex++] << 8) + bytes[bytesIndex++]);
                        BmsInstance.InternalMCUOperatingTime = information.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xff:
                    // Only a reply with a non-zero status is examined. With status 0 this branch
                    // does nothing, not even RestoreStatus.
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int bytesIndex = 0;
                        // If the first byte is 0xE5 and the reply is longer than 25 bytes, its
                        // first 25 bytes are compared with a fixed header: a match shows success
                        // and a mismatch shows an error. A reply starting with 0xE5 that has 25
                        // bytes or fewer shows nothing. Any other first byte shows an error.
                        if (bytes[bytesIndex++] == 0xE5)
                        {
                            if (bytes.Length > 25)
                            {
                                byte[] headerbytes = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (bytes.Take(25).SequenceEqual(headerbytes))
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
                    }
                    break;
                default:
                    // Commands without a branch of their own are treated as plain
                    // acknowledgements. Status 0 shows success for one second, and anything else
                    // shows the error flag for two.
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
            return;
        }

        /// <summary>
        /// Reads one byte without throwing: an index outside the array yields 0. Length and count
        /// fields of a short reply therefore read as empty instead of failing. The array itself
        /// must not be null.
        /// </summary>
        private static byte ByteAt(byte[] bytes, int index)
        {
            return index >= 0 && index < bytes.Length ? bytes[index] : (byte)0;
        }

        /// <summary>
        /// Decodes up to count bytes from index as ASCII, clamped to the end of the array. A
        /// negative index, a count of zero or less, or an index at or past the end returns an empty
        /// string. Callers can therefore add a declared length to their index and keep reading. For
        /// a 10-byte array, index 8 with count 6 decodes 2 bytes.
        /// </summary>
        private static string ReadAscii(byte[] bytes, int index, int count)
        {
            if (index < 0 || count <= 0 || index >= bytes.Length)
                return string.Empty;
            return Encoding.ASCII.GetString(bytes, index, Math.Min(count, bytes.Length - index));
        }
    }
}
