/*
 * Decodes reply packets from a battery management system received over RS485 and writes the
 * results into the shared BmsInstance model that the monitoring and settings views read.
 * AnalyseData switches on the reply's command byte. The 0x42 and 0x44 replies refresh the analog
 * values and the alarm and state flags of the selected pack, and 0xA1 replies append stored board
 * records. The parameter commands (0xD0 through 0xE7 plus 0xA0, 0xA8, 0xAE, 0xAF, 0xB5 and 0xB6)
 * acknowledge writes or decode reads into the configuration forms while advancing a "(n/15)"
 * progress text. Multi-byte fields are read high byte first through a running index, and a nonzero
 * num field is treated as a failed reply. The 0x44 handler pairs its alarm arrays with the cell
 * and temperature lists built by an earlier 0x42 reply, so 0x42 has to arrive first for per-cell
 * alarms to show.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.DMParameter;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class DM_PACE_RS485_V15_1 : RS485Protocal
    {
        /// <summary>
        /// Handles one received reply and returns nothing. All results go into BmsInstance,
        /// GlobalMaster settings and the TaskManager counters. A null Bytes payload makes most
        /// cases do nothing; 0xA1 instead stops board-record reading. Each case reads its fields at
        /// fixed offsets, and only the 0x44 and 0xA1 cases wrap their decoding in a try block. Most
        /// cases call GlobalMaster.RestoreStatus before decoding; 0x42 calls it only after its data
        /// passes its checks, and 0x90 and 0x44 do not call it at all.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Commands with no case of their own fall to default, which only flashes success or
            // error depending on num.
            switch (_rpack.cmd)
            {
                // The 0x00 reply carries a protocol identifier as ASCII text.
                case 0X00:
                    // Payloads of fewer than 20 bytes are ignored entirely, so neither
                    // RestoreStatus nor OldProtocol is touched.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded, then NUL characters and spaces are
                        // removed, so the bytes of "AB 12" followed by two zero bytes become
                        // "AB12".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // The 0x90 reply reports how many packs the BMS has; its first byte is that count.
                case 0X90:
                    if (_rpack.Bytes != null)
                    {
                        // A byte cannot be negative, so this check returns only when the count is
                        // zero. Returning skips the counter reset below, so TaskManager still sees
                        // this exchange as unanswered.
                        if (_rpack.Bytes[0] <= 0)
                        {
                            return;
                        }
                        // InitPACKS receives the reported pack count, and the monitoring
                        // collections indexed by SelectPack - 1 in the cases below are expected to
                        // follow that count.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The TaskManager arrays are indexed by SerialConnectViewModel.SelectPack
                        // as it stands, while MonitoringData below is indexed by
                        // BmsInstance.SelectPack - 1. Keep the two schemes apart when changing
                        // either one.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // The 0x42 reply carries the selected pack's analog data: total voltage, current,
                // capacities, SOC/SOH, cycles, cell voltages and temperatures.
                case 0X42:
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true when the first PACKCOMMAND byte is 0xFF, and
                        // the last argument passes BmsInstance.IsTN through. Only the first
                        // decoded pack, packs[0], is used below.
                        PACKAnalog data = PACKAnalog(_rpack.Bytes, (_rpack.PACKCOMMAND[0] == 0XFF), _rpack.adr, _rpack.InfoLen, true,BmsInstance.IsTN);
                        if (data != null && data.packs[0] != null)
                        {
                            //单体电压之和与总电压相差20%以上时，认为数据异常，丢弃该包数据并记录日志
                            double cellVoltageSum = 0;
                            // Sums the raw cell voltages so the consistency check below can
                            // compare them with the reported pack total in the same raw units.
                            foreach (double item in data.packs[0].SingleBatteryVoltages)
                            {
                                cellVoltageSum += item;
                            }
                            // Accepts the packet only when the cell sum lies within 80% to 120% of
                            // the pack total. For a total of 52000 the window is 41600 to 62400,
                            // so sixteen cells of 3300 (52800) pass, while a frame in which half
                            // the cells read zero (26400) is rejected.
                            if (cellVoltageSum < data.packs[0].PackAllVoltage * 0.8 || cellVoltageSum > data.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts rejected 0x42 and 0x44 packets. The break leaves
                                // the switch before any monitoring field is written and before
                                // RestoreStatus, so the screen keeps the previous values.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }

                            // The raw total is divided by 1000 and the raw current by 100, so
                            // 52800 becomes 52.8 and -1250 becomes -12.5. The sign of
                            // SelectCurrent later drives the charge and discharge flags in the
                            // 0x44 handler. The remaining fields are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].TNSOC = data.packs[0].TNSOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RealSOC = data.packs[0].RealSOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RealRemainCapacity = data.packs[0].RealRemainCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RealFullyCapacity = data.packs[0].RealFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].CaliSOC = data.packs[0].CaliSOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].CaliRemainCapacity = data.packs[0].CaliRemainCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].CaliFullyCapacity = data.packs[0].CaliFullyCapacity;

                            // With BatteryNum zero the cell list, the max/min values and the
                            // voltage difference all keep their previous contents.
                            if (data.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt through the dispatcher. Off the UI
                                // thread the lambda is only queued, so the max/min assignments
                                // after it can run before the list is rebuilt.
                                // BmsInstance.SelectPack is read when the lambda runs, not when it
                                // is queued.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a previous list exists, its per-cell alarm and balance
                                    // flags, which the 0x44 handler set, are saved before clearing
                                    // so they survive the rebuild.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> oldSingleBatteryAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> oldSingleBatterieBalanced = new ObservableCollection<bool>();
                                        foreach (SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldSingleBatteryAlarms.Add(item.Alarm);
                                            oldSingleBatterieBalanced.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1. The old flags are reused
                                            // only when the new BatteryNum is no larger than the
                                            // saved count; otherwise every cell restarts with
                                            // alarm 0 and not balanced. With 16 saved entries, a
                                            // 15-cell frame keeps the first 15 flags, while a
                                            // 20-cell frame resets all of them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), data.packs[0].SingleBatteryVoltages[i], (data.packs[0].BatteryNum <= oldSingleBatteryAlarms.Count) ? oldSingleBatteryAlarms[i] : 0, data.packs[0].BatteryNum <= oldSingleBatterieBalanced.Count ? oldSingleBatterieBalanced[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // No earlier list exists, so cells are created with the
                                        // constructor that leaves alarm and balance at their
                                        // defaults.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage((i + 1), data.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min scan the whole SingleBatteryVoltages array.
                                // Array.IndexOf returns the first match, so with duplicate
                                // extremes the lowest cell number wins, and +1 turns it into a
                                // 1-based cell number. For [3300, 3350, 3290], the max is 3350 at
                                // cell 2, the min is 3290 at cell 3, and the difference is 60.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                //压差=最高-最低
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures are rebuilt the same way. The last two sensors are
                            // always labelled MOS and environment, and the ones before them are
                            // numbered. With six readings, indexes 0 to 3 become header1 to
                            // header4, index 4 becomes MOS and index 5 becomes ENV. A single
                            // reading is labelled ENV only.
                            if (data.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Saved temperature alarms are reused per index whenever
                                        // that index existed before, even if the sensor count
                                        // changed. This differs from the cell list, which discards
                                        // all of its flags once the count grows.
                                        ObservableCollection<PACKData.AlarmEnum> temperaturesAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            temperaturesAlarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[0].TemperatureNum - 2)
                                            {
                                                // Each raw reading has 2730 subtracted, is scaled by
                                                // 0.1 and is rounded to one decimal. A raw 2980
                                                // gives 25.0 and a raw 2700 gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < temperaturesAlarms.Count()) ? temperaturesAlarms[i] : 0));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < temperaturesAlarms.Count()) ? temperaturesAlarms[i] : 0));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1), (i < temperaturesAlarms.Count()) ? temperaturesAlarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == data.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the same element that was just
                            // filled, so the views bound to it see the updates. Unlike 0x90 and
                            // 0x44, this branch does not reset the TaskManager communication or
                            // timeout counters.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the analog data could not be decoded into a first pack;
                            // the packet is counted in errIndex and nothing on screen changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The 0x44 reply carries alarm, protection, balance and state bitfields plus the
                // DM module status. All of its decoding is inside try so that any failure is
                // logged and counted in errIndex.
                case 0X44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Built with the same arguments as the analog decode, except that IsTN
                            // is not passed.
                            PACKAlarms data = new PACKAlarms(_rpack.Bytes, (_rpack.PACKCOMMAND[0] == 0XFF), _rpack.adr, _rpack.InfoLen, true);
                            if (data != null && data.packs[0] != null)
                            {
                                BmsInstance.VAlarm = data.packs[0].PACKAllVoltage;
                                // The current cell list size, built by the last 0x42 reply,
                                // chooses where balance flags come from. Sixteen cells or fewer
                                // use the two EqualisationStates bytes; larger packs use
                                // BalanceStatus_20S.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count <= 16)
                                {
                                    //16串及以下
                                    bool[] SigleBalanceStatus = BalancedStatus2Array(new byte[] { data.packs[0].EqualisationStates1, data.packs[0].EqualisationStates2 });
                                    // Alarms and balance flags are applied only when the alarm
                                    // array length equals the cell count exactly. If 0x42 has not
                                    // built the list yet (count 0), or the counts differ, the
                                    // cells are left untouched and no error is counted.
                                    if (data.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = SigleBalanceStatus[i];
                                        }
                                    }
                                }
                                else
                                {
                                    //16串以上
                                    var balance = data.packs[0].BalanceStatus_20S.ToArray();
                                    // Same exact-length rule as the smaller pack branch;
                                    // balance[i].Value supplies each cell's balance flag.
                                    if (data.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i].Value;
                                        }
                                    }
                                }

                                // Temperature alarms also need an exact count match with the list
                                // built by 0x42, otherwise they are skipped.
                                if (data.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < data.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                //主机充电满
                                BmsInstance.PackStates.FullyCharge = ((data.packs[0].ProtectStates2 & 0x80) == 0x80);
                                // InstructionsStates bits used here: 0x02 charge MOS, 0x04
                                // discharge MOS, 0x80 heater, 0x20 ACin and 0x01 limit. For a
                                // value of 0x06, both MOS flags are set and the other three flags
                                // are cleared.
                                BmsInstance.PackStates.UpdateChargeMOSState((data.packs[0].InstructionsStates & 0x2) == 0x2);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[0].InstructionsStates & 0x4) == 0x4);
                                BmsInstance.PackStates.UpdateHeaterEnable((data.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (data.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (data.packs[0].InstructionsStates & 0x1) == 0x1;
                                // Charge and discharge are taken from the sign of the current
                                // stored by the last 0x42 reply. A current of exactly zero clears
                                // both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                                BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);
                                // The LED alarm and limit bits are inverted (a cleared bit means
                                // enabled), while the beep bit is direct. A ControlStates of 0x21
                                // therefore gives LED disabled, limit enabled and beep enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((data.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((data.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[0].ControlStates & 0x1) == 0x1);
                                // Each pack slot keeps its own fault, protection and warning text.
                                // The protection text also takes InstructionsStates as its third
                                // byte, which the board-record decode fills with an optional sixth
                                // status byte instead.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[0].ProtectStates1, data.packs[0].ProtectStates2, data.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[0].AlarmStates1, data.packs[0].AlarmStates2);
                                // The Current* properties mirror the selected pack's slot so that
                                // the status views show that pack.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // Fire-extinguisher, voltage-difference charge and communication
                                // charge controls are shown only for packs of more than sixteen
                                // cells. Their enable bits come from ControlStates 0x40 (inverted)
                                // and from EqualisationStates1 0x02 and 0x01, the byte that
                                // smaller packs use for balance flags.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 16)
                                {
                                    //16串以上
                                    BmsInstance.PackStates.ShowFireEx = true;
                                    BmsInstance.PackStates.UpdateFireExEnable((data.packs[0].ControlStates & 0x40) != 0x40);
                                    BmsInstance.PackStates.ShowVolDiffCHG = true;
                                    BmsInstance.PackStates.UpdateVolDiffCHGEnable((data.packs[0].EqualisationStates1 & 0x02) == 0x02);
                                    BmsInstance.PackStates.ShowCommCHG = true;
                                    BmsInstance.PackStates.UpdateCommCHGEnable((data.packs[0].EqualisationStates1 & 0x01) == 0x01);
                                }
                                else
                                {
                                    //16及以下
                                    BmsInstance.PackStates.ShowFireEx = false;
                                    BmsInstance.PackStates.ShowVolDiffCHG = false;
                                    BmsInstance.PackStates.ShowCommCHG = false;
                                }

                                // Each DM module flag becomes a localized string through
                                // ResourceManager resource keys.
                                BmsInstance.DMParameter.GpsSignal = (data.packs[0].DMPara.HasGps_bit0) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.SimCard = (data.packs[0].DMPara.HasSim_bit1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.NetworkReg = (data.packs[0].DMPara.IsNetActived_bit2) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.Tcp = (data.packs[0].DMPara.IsTCPconnected_bit3) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ServerTimeOut = (data.packs[0].DMPara.IsResponseTimeOut_bit4) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                // The network text comes from NetFlag_bit6 only when a SIM is
                                // reported; otherwise it shows the resource "DM_None".
                                BmsInstance.DMParameter.NetWork = ((data.packs[0].DMPara.HasSim_bit1)) ? data.packs[0].DMPara.NetFlag_bit6 : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                BmsInstance.DMParameter.ModuleStatus = ((data.packs[0].DMPara.IsModelRestart_bit7)) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                BmsInstance.DMParameter.Signal = data.packs[0].DMPara.Signal.ToString();
                                // Bit 0x04 of GPS_Status2 selects the literal text "Debug" or
                                // "Normal", which, unlike the neighbouring fields, is not
                                // localized.
                                BmsInstance.DMParameter.TypeStr = ((data.packs[0].DMPara.GPS_Status2 & 0x04) == 0x04) ? "Debug" : "Normal";
                                // GPS_Status1 bits 0x01, 0x02 and 0x04 map to the GPS, SIM and
                                // module-switch yes/no texts.
                                BmsInstance.DMParameter.GpsStatus = ((data.packs[0].DMPara.GPS_Status1 & 0x01) == 0x01) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                BmsInstance.DMParameter.SimStatus = ((data.packs[0].DMPara.GPS_Status1 & 0x02) == 0x02) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                BmsInstance.DMParameter.ModuleSwitch = ((data.packs[0].DMPara.GPS_Status1 & 0x04) == 0x04) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                // The fail bit 0x02 is tested before the success bit 0x01, so a
                                // GPS_Status2 of 0x03 shows Fail, 0x01 shows Successful and 0x00
                                // shows None.
                                if ((data.packs[0].DMPara.GPS_Status2 & 0x02) == 0x02)
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_Fail");
                                }
                                else if ((data.packs[0].DMPara.GPS_Status2 & 0x01) == 0x01)
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_Successful");
                                }
                                else
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                }

                                // A signal equal to the threshold passes: with PassCondition 15, a
                                // signal of 15 gives PASS and 14 gives NG.
                                bool result = data.packs[0].DMPara.Signal >= BmsInstance.DMParameter.PassCondition ? true : false;
                                BmsInstance.DMParameter.Result = result ? "PASS" : "NG";

                                // DefaultStatus is a one-shot flag. The first successful 0x44
                                // after it is set copies the inverted 0x08 bit of ControlStates
                                // into the "0x99_0809" system config, and later replies leave that
                                // config alone until the flag is set again.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((data.packs[0].ControlStates & 0x8) == 0x8);
                                    DefaultStatus = false;
                                }

                                // Communication counters are reset only after a fully decoded
                                // 0x44. Rejected or failing packets leave them as they were and
                                // increment errIndex instead.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // Reached when the alarm decode produced no first pack.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception during the alarm decode or the mapping above ends up
                            // here. It is logged with its text when logging is enabled and counted
                            // like a rejected packet.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // The 0xC1 reply carries the firmware version as ASCII text.
                case 0XC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly the first 20 bytes are decoded, so the payload has to hold at
                        // least 20 bytes. NUL characters and spaces are then removed.
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                // The 0xC2 reply carries the BMS identifier in its first 20 characters and an
                // optional pack identifier after them.
                case 0XC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The character count is half of InfoLen. With InfoLen 80 the length is 40
                        // and packLength is 20, so characters 0 to 19 go to BMSInfo and 20 to 39
                        // go to PACKInfo.
                        int length = _rpack.InfoLen / 2;
                        byte[] bms = new byte[20];
                        bool hasPack = false;
                        int packLength = length - 20;
                        // Math.Max keeps the array size at zero or above when the reply holds
                        // fewer than 20 characters.
                        byte[] pack = new byte[Math.Max(packLength, 0)];
                        string BMSInfo = string.Empty;
                        string PACKInfo = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken at position i from an ASCII decode of
                                // the whole payload, so the payload has to hold at least the
                                // computed length in bytes.
                                string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfo += character;
                            }
                            else
                            {
                                hasPack = true;
                                if ((i - 20) < packLength)
                                {
                                    string character = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PACKInfo += character;
                                }
                            }
                        }
                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the reply ran past the 20 BMS characters.
                        // A 20-character reply leaves the previous PACKInfo in place, while
                        // BMSInfo is always overwritten.
                        if (hasPack)
                        {
                            PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PACKInfo;
                        }
                        BmsInstance.BMSInfo = BMSInfo;
                    }
                    break;
                // Each 0xA1 reply is one stored board record. An empty payload, a null payload or
                // a decode failure sets IsReadBoardRecords to false, which stops the record
                // reading.
                case 0XA1:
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
                            // The record is tagged with the selected pack and later appended to
                            // BoardData.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int i = 0;
                            string dateTimeString = string.Empty;
                            // Six bytes give year (offset by 2000), month, day, hour, minute and
                            // second. The fields are not zero-padded here, unlike the 0xB1 clock
                            // reply, so single-digit values appear as one digit.
                            dateTimeString += (_rpack.Bytes[i++] + 2000).ToString() + "-";
                            dateTimeString += _rpack.Bytes[i++].ToString() + "-";
                            dateTimeString += _rpack.Bytes[i++].ToString() + " ";
                            dateTimeString += _rpack.Bytes[i++].ToString() + ":";
                            dateTimeString += _rpack.Bytes[i++].ToString() + ":";
                            dateTimeString += _rpack.Bytes[i++].ToString();
                            data.DataTime = dateTimeString;
                            // The record number is one past the current BoardData count, taken
                            // before the queued Add below runs.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Cell voltages are length-prefixed: one count byte, then that many
                            // two-byte values. C# evaluates the operands left to right, so the
                            // high byte is read first; 0x0C, 0xE4 gives 3300.
                            int singleVolLen = _rpack.Bytes[i++];
                            for (int j = 0; j < singleVolLen; j++)
                            {
                                data.SingleBMSVoltages.Add((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            }

                            // Temperatures are also length-prefixed. Each two-byte raw value has
                            // 2730 subtracted and is divided by 10, so 0x0B, 0xBA (2490) gives
                            // -24.0 and 2980 gives 25.0.
                            int tempLen = _rpack.Bytes[i++];
                            for (int j = 0; j < tempLen; j++)
                            {
                                double temperature = (double)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++] - 2730) / 10;
                                data.Temperatures.Add(temperature);
                            }

                            // Current is cast to short so it can be negative: 0xFB, 0x1E is -1250,
                            // which becomes -12.5. Total voltage is unsigned over 1000, so 52800
                            // becomes 52.8. Each capacity is multiplied by 10, so a raw 1000
                            // becomes 10000.
                            data.Current = (double)((short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) / 100;
                            data.TotalVoltage = (double)((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++])) / 1000;
                            data.RemainingCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;
                            data.FullCapacity = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]) * 10;
                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number and then clamped to 0..100, so a computed 105 is stored
                            // as 100.
                            double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }

                            if (soc < 0)
                            {
                                soc = 0;
                            }

                            data.SOC = soc;
                            // Five status bytes follow in a fixed order: protection 1, protection
                            // 2, fault, alarm 1 and alarm 2.
                            byte protect1 = _rpack.Bytes[i++];
                            byte protect2 = _rpack.Bytes[i++];
                            byte fault = _rpack.Bytes[i++];    //错误
                            byte alarm1 = _rpack.Bytes[i++];
                            byte alarm2 = _rpack.Bytes[i++];

                            byte protect3 = 0;
                            //带fireex报警的产品，指令状态位字节长度为6
                            if (_rpack.Bytes.Count() >= i + 1)
                            {
                                protect3 = _rpack.Bytes[i++];
                            }

                            // Max and Min over an empty voltage list throw
                            // InvalidOperationException, which the catch below turns into the end
                            // of record reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(fault);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, protect3);
                            data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            // While the record grid's columns are not generated, each record sends
                            // the cell and temperature counts on the "GenBoardColumn" channel so
                            // the receiver can build matching columns. The flag is not changed in
                            // this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is added on the UI thread, and "ScrollLast1" is sent
                            // after the Add so the receiver scrolls once the new row exists.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<Object>(new object(), "ScrollLast1");
                            }));
                        }
                        catch (Exception ex)
                        {
                            // A payload shorter than its declared counts fails with an index error
                            // and lands here, which stops reading rather than adding a partial
                            // record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload ends record reading the same way an empty one does.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // The 0xB1 reply carries the BMS clock in six bytes.
                case 0XB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string bmsTime = string.Empty;
                        // The year byte is offset by 2000, and the other fields use "D2", so a
                        // value of 5 is shown as "05".
                        bmsTime += (_rpack.Bytes[0] + 2000).ToString() + "-";
                        bmsTime += _rpack.Bytes[1].ToString("D2") + "-";
                        bmsTime += _rpack.Bytes[2].ToString("D2") + " ";
                        bmsTime += _rpack.Bytes[3].ToString("D2") + ":";
                        bmsTime += _rpack.Bytes[4].ToString("D2") + ":";
                        bmsTime += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = bmsTime;
                        // The success flag is held for one second on a thread-pool task through
                        // Thread.Sleep, so this method does not wait for it.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #region 读取写数
                // The cases from here to 0xFF answer parameter commands. Write acknowledgements
                // only update the progress text, and read replies also decode values into the
                // forms. The step numbers follow the UI's read/write sequence, not the command
                // order: 0xD6/0xD7 are step 3 and 0xD4/0xD5 are step 4.
                case 0XD0:  //基本参数设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num marks a failed reply. ShowExecuting is cleared and the
                        // error flag is held for two seconds, but the progress text below is still
                        // advanced.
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

                // Layout: one enable byte (nonzero means enabled), three two-byte values for
                // warning, protection and recovery, then one delay byte.
                case 0XD1:  //基本参数读取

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
                        int i = 0;
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        // Each two-byte value is divided by 1000 and formatted with three
                        // decimals: 0x0E, 0x10 (3600) becomes "3.600".
                        UInt16 WarnValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(WarnValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(ProtectValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectRecovery = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(ProtectRecovery / 1000d, 3).ToString("F3"));
                        // The delay byte is multiplied by 100 before it is set, so a byte of 10
                        // becomes "1000". The same layout fills FormCfg1[1] for 0xD3, [2] for 0xD5
                        // and [3] for 0xD7.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue("" + _rpack.Bytes[i++] * 100);
                    }
                    break;

                case 0XD2:  //基本参数设置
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

                // Same layout and scaling as the 0xD1 read, stored in the second FormCfg1 entry.
                case 0XD3:  //基本参数读取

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
                        int i = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        UInt16 WarnValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(WarnValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(ProtectValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectRecovery = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(ProtectRecovery / 1000d, 3).ToString("F3"));
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue("" + _rpack.Bytes[i++] * 100);
                    }
                    break;
                case 0XD4:  //短路保护设置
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

                // Same layout and scaling as the 0xD1 read, stored in FormCfg1[2]; this is
                // progress step 4.
                case 0XD5:  //短路保护读取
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
                        int i = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        UInt16 WarnValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(WarnValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(ProtectValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectRecovery = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(ProtectRecovery / 1000d, 3).ToString("F3"));
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue("" + _rpack.Bytes[i++] * 100);
                    }
                    break;

                case 0XD6:  //ACin保护设置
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
                // Same layout and scaling as the 0xD1 read, stored in FormCfg1[3]; this is
                // progress step 3.
                case 0XD7:  //ACin保护读取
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
                        int i = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        UInt16 WarnValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(WarnValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(ProtectValue / 1000d, 3).ToString("F3"));
                        UInt16 ProtectRecovery = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(ProtectRecovery / 1000d, 3).ToString("F3"));
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue("" + _rpack.Bytes[i++] * 100);
                    }
                    break;
                case 0XD8:  //主机过压报警设置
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

                // Same byte layout as the 0xD1 read, but the warning and protection values are
                // passed to BmsCfgs[0] raw, without the division by 1000 or string formatting.
                // Only the delay byte is scaled by 100.
                case 0XD9:  //主机过压报警读取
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
                        int i = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        UInt16 WarnValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(WarnValue);
                        UInt16 ProtectValue = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(ProtectValue);
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(_rpack.Bytes[i++] * 100);
                    }
                    break;
                case 0XDA:  //主机过流保护设置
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

                // The thresholds are read as signed 16-bit values and stored as magnitudes: 0xFF,
                // 0x38 is -200 and is stored as 200. The delay byte is again multiplied by 100.
                case 0XDB:  //主机过流报警读取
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
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        short WarnValue = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(WarnValue));
                        short ProtectValue = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(ProtectValue));
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_rpack.Bytes[i++] * 100);
                    }
                    break;

                case 0XDC:  //过温保护设置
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
                // This reply holds two threshold groups, each with three two-byte values, after a
                // single enable byte. The second group's enable flag is copied from the first
                // because no separate enable byte is sent.
                case 0XDD:  //过温保护读取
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
                        int i = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        // Temperature thresholds are divided by 10, rounded to two decimals,
                        // reduced by 273 and shown with two decimals: 0x0C, 0xB2 (3250) gives
                        // "52.00".
                        uint WarnValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(WarnValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(ProtectValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(ProtectRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        uint WarnValue1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(WarnValue1 / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(ProtectValue1 / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(ProtectRecovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0XDE:  //过温保护设置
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
                // Same two-group layout as 0xDD, filling FormCfg2[1] and FormCfg2[3], where [3]
                // shares [1]'s enable flag.
                case 0XDF:  //过温保护读取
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
                        int i = 0;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        uint WarnValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(WarnValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(ProtectValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(ProtectRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        uint WarnValue1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(WarnValue1 / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(ProtectValue1 / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(ProtectRecovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0XE2:  //主机放电过流保护设置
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

                // This reply has no enable byte: a signed protection value stored as a magnitude,
                // then a delay byte multiplied by 25, so a byte of 8 becomes 200.
                case 0XE3:  //主机放电过流保护读取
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
                        int i = 0;
                        short ProtectValue = (short)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ProtectValue));
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_rpack.Bytes[i++] * 25);
                    }
                    break;

                case 0XE4:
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

                // The single payload byte is multiplied by 25 before it is stored in
                // BmsCfgs[2].Configs[5]; a byte of 4 gives 100.
                case 0XE5:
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
                        int i = 0;
                        byte BanlanceStartVoltageRemainRate = _rpack.Bytes[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(BanlanceStartVoltageRemainRate * 25);
                    }
                    break;

                case 0XA8:  //均衡启动设置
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

                // The first value is divided by 1000 before storing (3400 becomes 3.4), and the
                // second is stored raw, into BmsCfgs[3] entries 2 and 3.
                case 0XA0:  //均衡启动参数读取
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
                        int i = 0;
                        UInt16 BanlanceStartVoltage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(BanlanceStartVoltage / 1000.0);
                        UInt16 BanlanceStartDiffVoltage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(BanlanceStartDiffVoltage);
                    }
                    break;

                case 0XB5:  //均衡设置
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

                // Same two-value layout as 0xA0, filling BmsCfgs[3] entries 0 and 1.
                case 0XB6:  //均衡参数读取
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
                        int i = 0;
                        UInt16 BanlanceOpenThresholdvoltage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(BanlanceOpenThresholdvoltage / 1000.0);
                        UInt16 BanlanceOpenThresholdvoltagePC = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(BanlanceOpenThresholdvoltagePC);
                    }
                    break;

                case 0XAE:  //均衡平衡方式设置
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

                // Two values as in 0xB6, this time into BmsCfgs[1], followed by a mode byte stored
                // unchanged.
                case 0XAF:  //均衡平衡方式读取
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
                        int i = 0;
                        UInt16 BanlanceOpenThresholdvoltage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(BanlanceOpenThresholdvoltage / 1000.0);
                        UInt16 BanlanceOpenThresholdvoltagePC = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(BanlanceOpenThresholdvoltagePC);
                        byte Mode = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Mode);
                    }
                    break;

                case 0XE0:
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

                // Same enable byte and three-value temperature layout as one group of 0xDD,
                // filling FormCfg2[4]; this is step 14.
                case 0XE1:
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
                        int i = 0;
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        uint WarnValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(WarnValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(ProtectValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(ProtectRecovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // The temperature-rise pair is the last step of the sequence. ShowExecuting is
                // cleared whether or not num reports an error, and the progress text is emptied
                // instead of being advanced.
                case 0XE6://D0V15增加温升预警设置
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
                    }
                    break;

                // Two temperature groups as in 0xDD, but the first fills FormCfg2[6] and the
                // second fills FormCfg2[5], which copies its enable flag from [6].
                case 0XE7://D0V15增加温升预警读取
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
                        int i = 0;
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        uint WarnValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(WarnValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(ProtectValue / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(ProtectRecovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        uint WarnValue1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(WarnValue1 / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectValue1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ProtectValue1 / 10.0, 2) - 273).ToString("F2"));
                        uint ProtectRecovery1 = (uint)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(ProtectRecovery1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                // Three two-byte values are stored after multiplying each by 10, so a raw 5 is
                // stored as 50. This reply is not gated on num; it always ends with the success
                // flash.
                case 0XA6:  //日期时间读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        int i = 0;
                        UInt16 Year = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = Year * 10;
                        UInt16 Month = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = Month * 10;
                        UInt16 Day = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = Day * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                // One two-byte value is stored raw into SystemCfgs[3].Configs[0], followed by the
                // success flash.
                case 0XED:  //485特殊协议读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        UInt16 Special485Byte = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Special485Byte;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                case 0XEB:  //协议配置项读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // Exactly three bytes are expected: CAN protocol, RS485 protocol and mode.
                        // Any other length sets all three to -1 instead of keeping the old values.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[i++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[i++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                case 0XCD:  //厂家信息读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly 46 bytes are expected: a 40-byte ASCII model string followed by
                        // a 6-byte ASCII version. Only NUL characters are removed here, so the
                        // spaces that 0xC1 strips are kept.
                        if (_rpack.Bytes.Length == 46)
                        {
                            string batteryModelStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, 40).Replace("\0", "");
                            string softwareVersionNumberStr = Encoding.ASCII.GetString(_rpack.Bytes, 40, 6).Replace("\0", "");
                            // An empty model string leaves both config strings unchanged, yet the
                            // success flash still runs. Any other length flashes the error flag
                            // for one second.
                            if (!string.IsNullOrEmpty(batteryModelStr))
                            {
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = batteryModelStr;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = softwareVersionNumberStr;
                            }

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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                case 0XF5:  //荷电SOC读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A valid reply is exactly three bytes whose last byte is zero, which the
                        // code treats as a status byte. The first two bytes form the stored value.
                        if (_rpack.Bytes.Length == 3 && _rpack.Bytes[2] == 0)
                        {
                            int i = 0;
                            UInt16 Special485Byte = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.SystemCfgs[10].Configs[0].SetValue = Special485Byte;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0XF7:  //串联电池压差范围读取
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Seven bytes: three two-byte intervals in the order shown, then a status
                        // byte that must be zero.
                        if (_rpack.Bytes.Length == 7 && _rpack.Bytes[6] == 0)
                        {
                            int i = 0;
                            UInt16 sportInterval = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            UInt16 staticInterval = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            UInt16 idleInterval = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.SystemCfgs[9].Configs[0].SetValue = sportInterval;
                            BmsInstance.SystemCfgs[9].Configs[1].SetValue = staticInterval;
                            BmsInstance.SystemCfgs[9].Configs[2].SetValue = idleInterval;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                case 0XF9:  //SOC手动校准写入
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Same three-byte form as 0xF5: a two-byte value, then a zero status byte;
                        // the value goes to SystemCfgs[11].
                        if (_rpack.Bytes.Length == 3 && _rpack.Bytes[2] == 0)
                        {
                            int i = 0;
                            UInt16 mileage = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                            BmsInstance.SystemCfgs[11].Configs[0].SetValue = mileage;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0XFB:  //厂家信息设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Same 46-byte layout and handling as the 0xCD read, so a write
                        // acknowledgement also refreshes the displayed model and version.
                        if (_rpack.Bytes.Length == 46)
                        {
                            string batteryModelStr = Encoding.ASCII.GetString(_rpack.Bytes, 0, 40).Replace("\0", "");
                            string softwareVersionNumberStr = Encoding.ASCII.GetString(_rpack.Bytes, 40, 6).Replace("\0", "");
                            if (!string.IsNullOrEmpty(batteryModelStr))
                            {
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = batteryModelStr;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = softwareVersionNumberStr;
                            }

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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                case 0XFC:  //315RVDS
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a first byte of 1 is decoded. Ten ASCII bytes from offset 1 and 32
                        // from offset 11 follow, so at least 43 bytes are needed. Any other first
                        // byte produces no update and no flash.
                        if (_rpack.Bytes[0] == 1)
                        {
                            string RVDSstr = Encoding.ASCII.GetString(_rpack.Bytes, 1, 10).Replace("\0", "").Replace(" ", "");
                            string Otherstr = Encoding.ASCII.GetString(_rpack.Bytes, 11, 32).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[12].Configs[0].SetStrValue = RVDSstr;
                            BmsInstance.SystemCfgs[12].Configs[1].SetStrValue = Otherstr;
                        }
                    }
                    break;

                case 0XFF://清记录
                    // Unlike the other cases, this one acts only when num is nonzero; a 0xFF reply
                    // with num zero is ignored.
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // A first byte of 0xE5 selects the text-reply form. Any other first byte
                        // is read as two two-byte current limits.
                        if (_rpack.Bytes[i++] == 0xE5)
                        {
                            // A text reply of 25 bytes or fewer gives no feedback at all.
                            if (_rpack.Bytes.Length > 25)
                            {
                                byte[] resetReplyPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // The first 25 bytes are compared with the fixed prefix: a match
                                // flashes success for one second, and anything else flashes the
                                // error flag for two seconds.
                                if (_rpack.Bytes.Take(25).SequenceEqual(resetReplyPrefix))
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
                        else
                        {
                            // Exactly four bytes are expected, read from fixed offsets 0 to 3
                            // rather than the running index: charge current first, then discharge
                            // current.
                            if (_rpack.Bytes.Length == 4)
                            {
                                UInt16 chargeCurrent = (UInt16)((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]);
                                UInt16 dischargeCurrent = (UInt16)((_rpack.Bytes[2] << 8) + _rpack.Bytes[3]);
                                BmsInstance.SystemCfgs[13].Configs[0].SetValue = chargeCurrent;
                                BmsInstance.SystemCfgs[13].Configs[1].SetValue = dischargeCurrent;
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
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                #endregion

                // Unlisted commands only report the outcome: nonzero num holds the error flag for
                // two seconds, and zero holds the success flag for one second. Nothing is decoded.
                default:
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
