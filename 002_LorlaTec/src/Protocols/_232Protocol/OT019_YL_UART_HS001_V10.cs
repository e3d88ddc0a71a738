/*
 * Decodes reply frames from the battery management unit into shared application state and
 * on-screen feedback. AnalyseData switches on the frame's command code, reads big-endian fields
 * from the payload with a running index, scales them and writes them to BmsInstance collections;
 * most branches first call GlobalMaster.RestoreStatus, and many pulse ShowSuccess, ShowErr or
 * ShowUnSup on a background task so the caller is not blocked. The live-data reply (0x42) and the
 * status reply (0x44) depend on each other: alarms are applied only when 0x42 has already built
 * cell and temperature lists of matching length. Parameter read and write replies also advance a
 * progress label of the form "(n/15)", and protocol names from 0x61 can only attach to serials
 * that an earlier 0x60 reply added.
 */
using Microsoft.CSharp.RuntimeBinder;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232串口通讯协议-OT019_YL_UART_HS001_V10
    /// </summary>
    public partial class OT019_YL_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one received pack per call and returns nothing; every effect is a write to
        /// BmsInstance, GlobalMaster, TaskManager or the UI. It reads the command code, the num
        /// status value and the payload bytes, and some branches also read adr, InfoLen or
        /// PACKCOMMAND. Nearly every branch skips all work when the payload is null. In the
        /// parameter branches a nonzero num is shown as an error while parsing continues, whereas
        /// 0x64, 0x66, 0x67 and 0x80 return as soon as num is nonzero.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Dispatch is by command code alone. A code with no case of its own falls to default,
            // which parses nothing and only pulses success or error depending on num.
            switch (_rpack.cmd)
            {
                case 0x63:
                    {
                        // A num of 9 is the only value this branch treats as a failure; it shows a
                        // fault notice and leaves the switch. Any other num shows the one-second
                        // success pulse.
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice.Show builds UI elements, so the call is marshalled through
                            // the MvvmLight dispatcher helper, which runs it at once when already
                            // on the UI thread and queues it otherwise.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                string msg = Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting");
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), msg, 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        // The success pulse used throughout: a thread-pool task sets ShowSuccess,
                        // sleeps one second and clears it. The task is never awaited, so
                        // AnalyseData returns while the flag is still set, and a second reply
                        // inside that second starts a second task that clears the flag on its own
                        // timer.
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        break;
                    }

                case 0x00:
                    {
                        // Payloads shorter than 20 bytes are dropped without calling
                        // RestoreStatus. A longer payload is decoded whole as ASCII, then NULs and
                        // spaces are stripped, so "AB 12\0\0" is stored as "AB12".
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;


                case 0x90://获取pack个数
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only the first payload byte is used, as the pack count. Unlike the
                            // other branches, RestoreStatus is called after the state update here
                            // rather than before it.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                case 0x42://获取模拟量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only packs[0] of the parsed result is read. Its values go into the
                            // MonitoringData slot of the pack the user selected; SelectPack is
                            // 1-based, so SelectPack 1 writes index 0.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                double sigleTotalVoltage = 0;
                                // Records which address this analog reply came from.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (double item in analog.packs[0].SingleBatteryVoltages)//计算单体的和，用于和总压对比
                                {
                                    sigleTotalVoltage += item;
                                }
                                // Raw totals are scaled here: the voltage is divided by 1000 and
                                // the current by 100, so 52800 becomes 52.8 and -1250 becomes
                                // -12.5. The sign of SelectCurrent is read again by the 0x44
                                // branch to set the charge and discharge flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;//组号对应 pack电压
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                // The remaining and full capacities are copied without scaling,
                                // unlike the history record in 0xA1, which multiplies its capacity
                                // fields by 10.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;//pack剩余容量
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;//pack总容量
                                // The independent voltage and current use the same divisors as the
                                // pack totals above: 1000 and 100.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                                // The cell list is rebuilt only when the frame reports cells. It
                                // is rebuilt on the UI thread, presumably because views bind to
                                // it, while the statistics after the lambda are computed on this
                                // thread at once from the same array, without waiting for the
                                // rebuild.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When cells already exist, each cell's Alarm and
                                        // IsBalanced values are saved by position before the list
                                        // is cleared, so that values set by the last 0x44 reply
                                        // survive the refresh of voltages.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)//采集数据的时候会从电池记录文件指定单体状态
                                        {
                                            System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum> alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                            System.Collections.ObjectModel.ObservableCollection<bool> balances = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                            foreach (Model.Monitoring.SingleBatteryVoltage item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarms.Add(item.Alarm);
                                                balances.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                            for (int singles = 0; singles < analog.packs[0].BatteryNum; singles++)
                                            {
                                                // Saved states are carried over only when the new
                                                // cell count is no larger than the saved one. With
                                                // 16 saved and 16 reported, each cell keeps its
                                                // state; with 15 saved and 16 reported, every cell
                                                // restarts with alarm 0 and not balanced. Cell
                                                // numbers start at 1.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(singles + 1, analog.packs[0].SingleBatteryVoltages[singles], analog.packs[0].BatteryNum <= alarms.Count ? alarms[singles] : 0, analog.packs[0].BatteryNum <= balances.Count ? balances[singles] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // First build: cells carry only their number and
                                            // voltage, and their alarm and balance states stay at
                                            // the constructor's defaults until a 0x44 reply fills
                                            // them.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int singles = 0; singles < analog.packs[0].BatteryNum; singles++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(singles + 1, analog.packs[0].SingleBatteryVoltages[singles]));
                                            }
                                        }

                                    });
                                   
                                    // Max and Min are taken straight from the raw voltage array,
                                    // so the difference is in the array's own units. Array.IndexOf
                                    // returns the first match: for voltages {3301, 3320, 3320} the
                                    // maximum 3320 is first found at index 1, so MaxSingleIndex is
                                    // 2, MinSingleIndex is 1 and VoltageDifference is 19.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }

                                // Raw temperatures are converted as (raw - 2730) * 0.1 and rounded
                                // to one decimal, so 2980 gives 25.0 and 2700 gives -3.0. The last
                                // two readings get the MOS and environment labels; the ones before
                                // them are numbered from 1.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    //Cell温度在前，中间MOS,最后是环境
                                    // The cell temperature is in the front, the middle MOS, and the last one is the environment
                                    GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Earlier alarms are reapplied position by position
                                        // whenever a saved entry exists at that index. This
                                        // differs from the cell branch, which carries states over
                                        // only when the whole count check passes.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum> alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (Model.Monitoring.TemperatureInfo item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                            for (var tem = 0; tem < analog.packs[0].TemperatureNum; tem++)
                                            {
                                                // Labelling by position: with TemperatureNum 6,
                                                // indices 0 to 3 become the numbered cell sensors 1
                                                // to 4, index 4 is MOS and index 5 is environment.
                                                // With TemperatureNum 1, index 0 matches only the
                                                // last test, so the single reading is labelled
                                                // environment; with 2, the readings are MOS and
                                                // environment.
                                                if (tem < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (tem + 1).ToString(), Math.Round((analog.packs[0].Temperatures[tem] - 2730) * 0.1, 1), tem < alarms.Count() ? alarms[tem] : 0));
                                                }
                                                else if (tem == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[tem] - 2730) * 0.1, 1), tem < alarms.Count() ? alarms[tem] : 0));
                                                }
                                                else if (tem == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[tem] - 2730) * 0.1, 1), tem < alarms.Count() ? alarms[tem] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First build of the temperature list: the same
                                            // labelling and conversion, but no alarm argument, so
                                            // each entry starts at the constructor's default
                                            // alarm.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (var tem = 0; tem < analog.packs[0].TemperatureNum; tem++)
                                            {
                                                if (tem < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (tem + 1).ToString(), Math.Round((analog.packs[0].Temperatures[tem] - 2730) * 0.1, 1)));
                                                }
                                                else if (tem == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[tem] - 2730) * 0.1, 1)));
                                                }
                                                else if (tem == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[tem] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }

                                    });
                                }
                                // CurrentMonitoringData points at the selected pack's entry, so
                                // views bound to it see the values written above. RestoreStatus
                                // runs only after parsing succeeded.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when the parser yields no first pack. The message is
                                // logged only when the Log setting is on, but TaskManager.errIndex
                                // is incremented in either case.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0x44://获取BMS状态量
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Parsing and applying run inside try, so a malformed status frame
                                // is logged and counted in errIndex in the same way as a frame
                                // that yields no first pack.
                                PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (packAlarms != null && packAlarms.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;//电压报警状态
                                    // The result is indexed by cell below, so it must have at
                                    // least as many entries as SingleBatteryAlarms.
                                    bool[] bools = BalancedStatus2Array(packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2);//均衡状态
                                    // Alarms and balance flags are applied only when the cell list
                                    // built by 0x42 has exactly as many entries as this frame
                                    // reports. Before any 0x42 reply, or while the UI rebuild
                                    // queued by 0x42 is still pending, the counts can differ and
                                    // the whole update is skipped.
                                    if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int singles = 0; singles < packAlarms.packs[0].SingleBatteryAlarms.Length; singles++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[singles].Alarm = packAlarms.packs[0].SingleBatteryAlarms[singles];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[singles].IsBalanced = bools[singles];
                                        }
                                    }

                                    // Same rule for temperatures: the alarms are written only when
                                    // the list built by 0x42 has the same length, with MOS and
                                    // environment included in that count.
                                    if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int tem = 0; tem < packAlarms.packs[0].TemperatureAlarms.Length; tem++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[tem].Alarm = packAlarms.packs[0].TemperatureAlarms[tem];
                                        }
                                    }

                                    // Bit tests: bit 7 of ProtectStates2 marks fully charged, and
                                    // bits 0 and 1 of ProtectStates3 give the BT and WIFI status.
                                    // For example, ProtectStates3 = 0x03 sets both to true.
                                    BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;

                                    // InstructionsStates bits: 0x02 charge MOS, 0x04 discharge
                                    // MOS, 0x80 heater, 0x20 ACin, 0x01 Limit. A value of 0x26
                                    // turns on charge MOS, discharge MOS and ACin, and leaves
                                    // heater and Limit off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                    // ControlStates bits: 0x40 system lock and 0x01 beep are read
                                    // directly, while 0x20 (LED alarm) and 0x10 (limit) are
                                    // inverted, so a set bit means disabled. A value of 0x31 gives
                                    // lock off, LED alarm off, limit off and beep on.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                    // These flags come from the current stored by the latest 0x42
                                    // reply, not from this frame. A current of exactly zero sets
                                    // both to false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);


                                    // Fault, protection and warning strings are stored per pack by
                                    // the 0-based selected index and then copied into the Current
                                    // properties that views read. Here ProtectStates3 is passed to
                                    // GetProtectStr; the history branch passes null in that
                                    // position.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // One-shot initialisation: the first status reply after
                                    // DefaultStatus is set copies ControlStates bit 3, inverted,
                                    // into system config "0x99_0809" and then clears the flag, so
                                    // later replies leave that setting alone. A set bit gives
                                    // BValue false.
                                    if (DefaultStatus)//读取完系统参数后加载
                                    {
                                        var defaultVibration = GlobalMaster.GetSystemConfig("0x99_0809");
                                        defaultVibration.BValue = (packAlarms.packs[0].ControlStates & 0x08) == 0x08 ? false : true;
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    // Counted in errIndex like a parse exception, even when
                                    // logging is off.
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception err)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + err);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                case 0xC1://是否支持44新状态量协议
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The first 20 payload bytes are read as ASCII with NULs and spaces
                            // removed; any bytes after them are ignored.
                            string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = str;
                        }
                    }
                    break;

                case 0xC6://获取是软件版本号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The payload is split so that the last 10 bytes are the hardware
                            // version and everything before them is the software version. A
                            // 30-byte payload gives bytes 0 to 19 for software and 20 to 29 for
                            // hardware.
                            int len = _rpack.Bytes.Length - 10;
                            string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = str;
                            string hstr = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hstr;
                        }
                    }
                    break;

                case 0xC2://读取版号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // head is half of InfoLen, and characters are taken from the
                            // ASCII-decoded payload. With InfoLen 80, head is 40: characters 0 to
                            // 19 form BMSInfo and characters 20 to 39 form PACKInfo. When head is
                            // 20 or less, isleft20 stays false and PACKInfo keeps its previous
                            // value.
                            int head = _rpack.InfoLen / 2;
                            bool isleft20 = false;
                            int _tail = head - 20;
                            string _h = string.Empty;
                            string _t = string.Empty;
                            for (int i = 0; i < head; i++)
                            {
                                if (i <= 19)
                                {
                                    string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    _h += (t);
                                }
                                else
                                {
                                    isleft20 = true;
                                    if (i - 20 < _tail)
                                    {
                                        string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        _t += (t);
                                    }
                                }
                            }
                            // Both strings are stripped of NULs and spaces before they are stored,
                            // so padded fields shrink to their visible characters.
                            _h = _h.Replace("\0", "").Replace(" ", "");
                            if (isleft20)
                            {
                                _t = _t.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = _t;
                            }
                            BmsInstance.BMSInfo = _h;
                        }
                    }
                    break;
                case 0xA1://获取历史记录
                    {
                        // A null payload, an empty payload and any parse exception each end
                        // history reading by clearing IsReadBoardRecords, which stops the loop
                        // that asks for further records.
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
                                byte[] ree = _rpack.Bytes;
                                SinglePackData packData = new SinglePackData();
                                packData.PackNo = 1;
                                int index = 0;
                                string str = string.Empty;
                                // Timestamp: the first byte plus 2000, then month, day, hour,
                                // minute and second appended without zero padding, so a minute
                                // byte of 7 shows as "7" rather than "07" (the 0xB1 branch pads to
                                // two digits).
                                str += (ree[index++] + 2000);
                                str += "-";
                                str += ree[index++];
                                str += "-";
                                str += ree[index++];
                                str += " ";
                                str += ree[index++];
                                str += ":";
                                str += ree[index++];
                                str += ":";
                                str += ree[index++];
                                packData.DataTime = str;
                                // The record's 1-based position is taken from the count at parse
                                // time. The record itself is added later on the UI thread.
                                packData.Index = BmsInstance.BoardData.Count() + 1;
                                // Count-prefixed array: one count byte, then that many big-endian
                                // ushorts; for example 0x0C 0xE4 is 3300. The same pattern follows
                                // for temperatures.
                                var BMSVlen = ree[index++];//BMS总数,目前是1
                                for (var bms = 0; bms < BMSVlen; bms++)
                                {
                                    var BV = (ushort)((ree[index++] << 8) + ree[index++]);//BMS电压
                                    packData.SingleBMSVoltages.Add(BV);
                                }

                                var tVlen = ree[index++];//温度个数
                                for (var t = 0; t < tVlen; t++)
                                {
                                    // The ushort minus 2730 is computed as an int, so readings
                                    // below the offset go negative: 2980 gives 25.0 and 2700 gives
                                    // -3.0.
                                    var T = (double)((ushort)((ree[index++] << 8) + ree[index++]) - 2730) / 10.0;//温度
                                    packData.Temperatures.Add(T);
                                }

                                // The current is read as a signed short and divided by 100: bytes
                                // 0xFB 0x1E give -1250, which becomes -12.5. The total voltage
                                // below is read unsigned and divided by 1000.
                                var EngergyV = (short)((ree[index++] << 8) + ree[index++]);//电流
                                packData.Current = (double)EngergyV / 100;
                                var EngergyMV = (ushort)((ree[index++] << 8) + ree[index++]);//总电压
                                packData.TotalVoltage = (double)EngergyMV / 1000;


                                // Both capacities are multiplied by 10 here: a raw 1000 is stored
                                // as 10000.
                                var SumEngerv = (ushort)((ree[index++] << 8) + ree[index++]);//剩余容量
                                packData.RemainingCapacity = SumEngerv * 10;
                                var SumEngerv1 = (ushort)((ree[index++] << 8) + ree[index++]);//总容量
                                packData.FullCapacity = SumEngerv1 * 10;
                                // The ratio is rounded to a whole percent and then clamped to 0
                                // through 100, so a remaining capacity that reads above the full
                                // capacity shows as 100.
                                double SocStart = Math.Round(packData.RemainingCapacity / packData.FullCapacity * 100, 0);

                                if (SocStart > 100)
                                {
                                    SocStart = 100;
                                }
                                if (SocStart < 0)
                                {
                                    SocStart = 0;
                                }
                                packData.SOC = SocStart;//SOC

                                // Five status bytes follow in a fixed order. They are later passed
                                // in pairs: the MOS byte and the final byte go to the fault text,
                                // the first two go to the protection text, and the CAN and CHK
                                // bytes go to the warning text.
                                var BMSV = ree[index++];//电压告警
                                var BMST = ree[index++];//电池告警
                                var BMSMOSTemp = ree[index++];//mos告警
                                var BMSCAN = ree[index++];//cann通讯状态
                                var BMSChk = ree[index++];//CHK状态
                                byte cmd = 0;
                                // The optional bytes depend on what remains. With one byte left,
                                // cmd stays 0 and that byte is the final fault byte. With two
                                // left, cmd takes the first and the fault byte is the second. With
                                // four left, cmd is read, the next two are skipped, and the fourth
                                // is the fault byte.
                                if (ree.Count() >= index + 2)
                                {
                                    cmd = ree[index++];//充电放电指令状态
                                }
                                if (ree.Count() >= index + 2)
                                {
                                    var BMSMax3 = ree[index++];//电池告警
                                    var BMSMin4 = ree[index++];//电池告警
                                }

                                var BMSEnd = ree[index++];//故障状态
                                // Max and Min need at least one voltage; with a BMS count of 0
                                // they throw, and the catch below ends history reading.
                                packData.SingleMaxVoltage = packData.SingleBMSVoltages.Max();
                                packData.SingleMinVoltage = packData.SingleBMSVoltages.Min();
                                packData.SingleVoltageDiff = packData.SingleMaxVoltage - packData.SingleMinVoltage;
                                packData.ErrMsg = GetFaultStr(BMSMOSTemp, BMSEnd);
                                packData.ProtectMsg = GetProtectStr(BMSV, BMST, cmd, null);
                                packData.WarnningMsg = GetAlarmStr(BMSCAN, BMSChk);

                                // Asks the view to build grid columns sized to this record's
                                // voltage and temperature counts. The flag is not set in this
                                // branch.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {

                                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new DynamicBMSTEM(packData.SingleBMSVoltages.Count(), packData.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added on the UI thread, which then sends
                                // "ScrollLast1" so the view can scroll to the new row.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(packData);//加入集合
                                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                    }
                    break;
                case 0xB1://读取bms系统时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Six bytes: year offset from 2000, then month, day, hour, minute and
                            // second, each zero-padded to two digits.
                            byte[] time = _rpack.Bytes;
                            string val = string.Empty;
                            val += (time[0] + 2000);
                            val += "-";
                            val += time[1].ToString("D2");
                            val += "-";
                            val += time[2].ToString("D2");
                            val += " ";
                            val += time[3].ToString("D2");
                            val += ":";
                            val += time[4].ToString("D2");
                            val += ":";
                            val += time[5].ToString("D2");
                            BmsInstance.BMSTime = val;
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                case 0xD0://写预警参数寄存器A000-A005
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Write acknowledgement: a nonzero num clears ShowExecuting and holds
                            // ShowErr for two seconds on a background task. The progress label is
                            // advanced either way.
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Progress labels follow a fixed sequence across the write replies: D0
                            // 1, D2 2, D6 3, D4 4, D8 5, DA 6, E2 7, AE 8, DC 9, DE 10, E4 11, B5
                            // 12, A8 13, E0 14, and E6 clears the label. The read replies use the
                            // same numbers with "Reading".
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;

                case 0xD1://读预警参数寄存器A000-A005
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            // Layout: an enable byte, three big-endian ushorts divided by 1000 and
                            // formatted to three decimals, then a delay byte multiplied by 100.
                            // Bytes 01 0E74 0ED8 0E10 0A give enabled, "3.700", "3.800", "3.600"
                            // and "1000".
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[0].IsEnable = res[index++] == 0x00 ? false : true;//单体过压告警 开关
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(V1 / 1000.0, 3).ToString("F3")));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(V2 / 1000.0, 3).ToString("F3")));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(V3 / 1000.0, 3).ToString("F3")));
                            var V4 = res[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((V4 * 100).ToString());
                        }
                    }
                    break;

                case 0xD2://写A006-A008寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;

                case 0xD3://读A006-A008寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            // Same layout as 0xD1, written into FormCfg1 entry 1.
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[1].IsEnable = res[index++] == 0x00 ? false : true;
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(V1 / 1000.0, 3).ToString("F3")));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(V2 / 1000.0, 3).ToString("F3")));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(V3 / 1000.0, 3).ToString("F3")));
                            var V4 = res[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((V4 * 100).ToString());
                        }
                    }
                    break;
                case 0xD4://写A00C-A00E寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;

                case 0xD5://读A00C-A00E寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            // Same layout as 0xD1, written into FormCfg1 entry 2.
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[2].IsEnable = res[index++] == 0x00 ? false : true;
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(V1 / 1000.0, 3).ToString("F3")));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(V2 / 1000.0, 3).ToString("F3")));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(V3 / 1000.0, 3).ToString("F3")));
                            var V4 = res[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((V4 * 100).ToString());
                        }
                    }
                    break;
                case 0xD6://写A010-A012寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                case 0xD7://读A010-A012寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            // Same layout as 0xD1, written into FormCfg1 entry 3.
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.FormCfg1[3].IsEnable = res[index++] == 0x00 ? false : true;
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(V1 / 1000.0, 3).ToString("F3")));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(V2 / 1000.0, 3).ToString("F3")));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(V3 / 1000.0, 3).ToString("F3")));
                            var V4 = res[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((V4 * 100).ToString());
                        }
                    }
                    break;
                case 0xD8://写A016-A018寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xD9://读A016-A018寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            // BmsCfgs entry 0 gets an enable byte, two ushorts stored unscaled,
                            // and a final byte multiplied by 100.
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = res[index++] == 0x00 ? false : true;//放电采样偏置值。。开关
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(V1);
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(V2);
                            var V4 = res[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(V4 * 100);
                        }
                    }
                    break;
                case 0xDA:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xDB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            // Here the two values are signed shorts and only their magnitudes are
                            // stored: bytes 0xFF 0x38 give -200, which is stored as 200. The last
                            // byte is multiplied by 100 as in 0xD9.
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = res[index++] == 0x00 ? false : true;//放电采样偏置值。。开关
                            var V1 = (short)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(V1));
                            var V2 = (short)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(V2));
                            var V4 = res[index++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(V4 * 100);
                        }
                    }
                    break;




                case 0xDC:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)//出现错误
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                case 0xDD:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)//出现错误
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // One enable byte covers FormCfg2 entries 0 and 2. Each temperature is
                            // divided by 10, rounded, has 273 subtracted and is formatted to two
                            // decimals: raw 3000 becomes "27.00".
                            BmsInstance.FormCfg2[0].IsEnable = res[index++] == 0x00 ? false : true;//BMS端加热控制退出环境温度开关
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(V1 / 10.0, 2) - 273).ToString("F2"));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(V2 / 10.0, 2) - 273).ToString("F2"));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(V3 / 10.0, 2) - 273).ToString("F2"));

                            // Entry 2 has no enable byte of its own and copies the flag of entry
                            // 0; its three values follow directly in the same payload.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var V4 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(V4 / 10.0, 2) - 273).ToString("F2"));
                            var V5 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(V5 / 10.0, 2) - 273).ToString("F2"));
                            var V6 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(V6 / 10.0, 2) - 273).ToString("F2"));

                        }
                    }
                    break;

                case 0xDE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                    }
                    break;

                case 0xDF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // Same layout as 0xDD for FormCfg2 entries 1 and 3, with entry 3
                            // sharing the enable flag of entry 1.
                            BmsInstance.FormCfg2[1].IsEnable = res[index++] == 0x00 ? false : true;//BMS端加热控制退出环境温度开关
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(V1 / 10.0, 2) - 273).ToString("F2"));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(V2 / 10.0, 2) - 273).ToString("F2"));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(V3 / 10.0, 2) - 273).ToString("F2"));

                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var V4 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(V4 / 10.0, 2) - 273).ToString("F2"));
                            var V5 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(V5 / 10.0, 2) - 273).ToString("F2"));
                            var V6 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(V6 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xE3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                           
                                // No enable byte here: a signed short stored as its magnitude,
                                // then a byte multiplied by 25 (4 becomes 100), both into BmsCfgs
                                // entry 2 after the three values filled by 0xDB.
                                byte[] res = _rpack.Bytes;
                                int index = 0;
                                var V4 = (short)((res[index++] << 8) + res[index++]);
                                BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(V4));
                                var V5 = res[index++];
                                BmsInstance.BmsCfgs[2].Configs[4].SetValue(V5 * 25);
                            
                        }
                    }
                    break;
                case 0xE4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                case 0xE5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // A single byte multiplied by 25 into BmsCfgs entry 2, slot 5.
                            byte V5 = res[index++];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(V5 * 25);
                        }
                    }
                    break;
                case 0xA8://写上报间隔
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                case 0xA0://读取上报间隔时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // The first ushort is divided by 1000 and the second is stored raw,
                            // into slots 2 and 3 of BmsCfgs entry 3. Slots 0 and 1 of that entry
                            // are filled by 0xB6.
                            var low = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(low / 1000.0);

                            var high = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(high);
                        }
                    }
                    break;
                case 0xB5://写均衡壶参数寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";

                        }
                    }
                    break;
                case 0xB6://写均衡壶参数寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // The same two-value layout as 0xA0, written into slots 0 and 1 of
                            // BmsCfgs entry 3.
                            var low = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(low / 1000.0);

                            var high = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(high);
                        }
                    }
                    break;
                case 0xAE://写均衡壶参数寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;

                case 0xAF://写均衡壶参数寄存器
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // BmsCfgs entry 1: a ushort divided by 1000, then a raw ushort, then a
                            // raw byte.
                            var vlow = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(vlow / 1000.0);

                            var vhigh = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(vhigh);

                            var show = res[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(show);
                        }
                    }
                    break;
                case 0xE0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            byte[] res = _rpack.Bytes;
                            int index = 0;

                            // FormCfg2 entry 4 has its own enable byte and three temperatures
                            // converted as in 0xDD.
                            BmsInstance.FormCfg2[4].IsEnable = res[index++] == 0x00 ? false : true;
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(V1 / 10.0, 2) - 273).ToString("F2"));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(V2 / 10.0, 2) - 273).ToString("F2"));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(V3 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // E6 is the last write step, so ShowExecuting is cleared even on
                            // success and the progress label is emptied.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowExecuting = false;
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // E7 is the last read step: ShowExecuting and the progress label are
                            // cleared before parsing, and any error pulse runs on its own.
                            BmsInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Empty;
                            byte[] res = _rpack.Bytes;
                            int index = 0;

                            BmsInstance.FormCfg2[6].IsEnable = res[index++] == 0x00 ? false : true;
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(V1 / 10.0, 2) - 273).ToString("F2"));
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(V2 / 10.0, 2) - 273).ToString("F2"));
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(V3 / 10.0, 2) - 273).ToString("F2"));

                            // Entry 5 shares the enable byte read for entry 6; its three
                            // temperatures follow entry 6's in the same payload.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;//在一起
                            var V4 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(V4 / 10.0, 2) - 273).ToString("F2"));
                            var V5 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(V5 / 10.0, 2) - 273).ToString("F2"));
                            var V6 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(V6 / 10.0, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xA6://功率道闸
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            var V1 = (ushort)((res[index++] << 8) + res[index++]);
                            // Three ushorts, each multiplied by 10, so raw 150 becomes 1500.
                            // SystemCfgs entries take SetValue as an assigned member here, while
                            // the BmsCfgs entries above call a SetValue method.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = V1 * 10;
                            var V2 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = V2 * 10;
                            var V3 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = V3 * 10;
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xEd://写system环境温度。。//环境温度
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            var v1 = (ushort)((res[index++] << 8) + res[index++]);
                            // The single ushort is stored without scaling.
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = v1;
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xEB://写打开通信协议
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // Only a payload of exactly three bytes is accepted, giving CAN
                            // protocol, RS485 protocol and mode in that order. Any other length
                            // sets all three to -1.
                            if (res.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = res[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = res[index++];
                                BmsInstance.ProtocolSetting.Mode = res[index++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                    }
                    break;
                case 0x60://写打开通信协议反馈
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // Two count-prefixed lists of serial bytes: 02 01 03 01 05 gives CAN
                            // serials 1 and 3 and RS485 serial 5. This branch only appends; it
                            // does not clear either list first.
                            var CANN = res[index++];//CAN协议数
                            BmsInstance.CANProtocolNumber = CANN;
                            for (int i = 0; i < CANN; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(res[index++]));//协议序列号
                            }
                            var RS485N = res[index++];//485协议数
                            BmsInstance.RS485ProtocolNumber = RS485N;
                            for (int i = 0; i < RS485N; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(res[index++]));//协议序列号
                            }
                        }
                    }
                    break;
                case 0x61://写模拟CAN和485协议版本号反馈
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            var number = res[index++];//协议总数
                            // The request header in PACKCOMMAND picks how names are decoded: byte
                            // 0 equal to 0 means ASCII names, and byte 1 equal to 1 selects the
                            // RS485 list, any other value the CAN list.
                            var isenglish = _rpack.PACKCOMMAND[0] == 0x00;
                            // The reply is used only when its protocol count equals the count
                            // carried in PACKCOMMAND byte 2; otherwise it is ignored after
                            // RestoreStatus.
                            if (number == _rpack.PACKCOMMAND[2])
                            {
                                System.Collections.ObjectModel.ObservableCollection<ProtocolItem> list = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < number; i++)
                                {
                                    // Each entry is a serial byte followed by a NUL-terminated
                                    // name. A name that runs to the end of the payload without a
                                    // NUL is still taken whole.
                                    var idnex = res[index++];//协议序列号
                                    string cname = "";
                                    if (isenglish)//com_485 英文
                                    {
                                        while (index < res.Length)
                                        {
                                            string cch = Encoding.ASCII.GetString(res, index++, 1);
                                            if (cch == "\0") break;
                                            cname += cch;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> cbyet = new List<byte>();
                                        while (index < res.Length)
                                        {
                                            byte ab = res[index++];
                                            if (ab == 0) break;
                                            cbyet.Add(ab);
                                        }
                                        // The hex string starts with "E" when the first name byte
                                        // is between 0xE0 and 0xEF; such names are decoded as
                                        // UTF-8 and all others as GB2312. An empty name fails the
                                        // test and decodes to an empty string.
                                        if (BitConverter.ToString(cbyet.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            cname = Encoding.UTF8.GetString(cbyet.ToArray());
                                        }
                                        else
                                        {
                                            cname = Encoding.GetEncoding("GB2312").GetString(cbyet.ToArray());
                                        }
                                    }
                                    // A serial with no item is skipped. The serials must
                                    // already be in the list from an earlier 0x60 reply for this
                                    // to be named.
                                    var re = list.FirstOrDefault(n => n.ProtocolSerial == idnex);
                                    if (re != null) re.ProtocolName = cname;
                                }
                            }
                        }
                    }
                    break;
                case 0x62://读当前模拟CAN和485协议版本号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // Exactly two bytes, a CAN serial and then an RS485 serial, are turned
                            // into list positions. With CAN serials [1, 3], a canid of 3 sets
                            // CanProtocol to 1. A serial not in its list leaves that setting
                            // unchanged.
                            if (res.Length == 2)
                            {
                                var canid = res[index++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canid)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                var rsid = res[index++];//485
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsid)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 in both outcomes of this reply, unlike 0xEB,
                                // which stores the mode byte or -1.
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                    }
                    break;
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // These replies reset the communication slot for the pack selected in
                            // SerialConnectViewModel and set TaskManager.Analysed instead of
                            // calling RestoreStatus.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0x00;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // The first byte selects the outcome: 1 carries data, 0 shows the
                            // unsupported pulse for two seconds, and any other value shows the
                            // error pulse.
                            var flag = res[index++];
                            if (flag == 0x01)
                            {
                                var res11 = res[index++];//连接状态
                                // Connection-state codes 0 to 4 map to resource strings; any other
                                // code is shown as the literal text "Unknown".
                                switch (res11)
                                {
                                    case 0x00:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;
                                    case 0x01:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                        break;
                                    case 0x02:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;
                                    case 0x03:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Online");
                                        break;
                                    case 0x04:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                byte[] macbytes = new byte[6];
                                // Six bytes are shown as uppercase hex without separators: 0A 1B
                                // 2C 3D 4E 5F gives "0A1B2C3D4E5F".
                                Array.Copy(_rpack.Bytes, index, macbytes, 0, 6);
                                string mac = BitConverter.ToString(macbytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                index += 6;
                                // After the six bytes come four length-prefixed ASCII strings,
                                // with one byte shown as a number between the second and the
                                // third. Each length byte moves index past its string, so every
                                // field's position depends on the lengths before it.
                                var len = res[index++];
                                var res21 = Encoding.ASCII.GetString(_rpack.Bytes, index, len).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = res21;
                                index += len;
                                var len1 = res[index++];
                                var res31 = Encoding.ASCII.GetString(_rpack.Bytes, index, len1).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = res31;
                                index += len1;
                                var res4 = res[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = res4.ToString();//信号强度
                                var len2 = res[index++];
                                var res51 = Encoding.ASCII.GetString(_rpack.Bytes, index, len2).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = res51;
                                index += len2;
                                var len3 = res[index++];
                                var res61 = Encoding.ASCII.GetString(_rpack.Bytes, index, len3).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = res61;
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (flag == 0x00)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x66:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0x00;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // Same flag rule as 0x64. The byte after the flag is used as the
                            // length of the ASCII string that follows, despite its inline label.
                            var flag = res[index++];
                            if (flag == 0x01)
                            {
                                var res11 = res[index++];//连接状态
                                var res21 = Encoding.ASCII.GetString(_rpack.Bytes, index, res11).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = res21;
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (flag == 0x00)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x67:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0x00;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] res = _rpack.Bytes;
                            // Byte 5 is the result: 0 reads a sub-command from bytes 3 and 4 as a
                            // big-endian number, 1 shows the unsupported pulse, and any other
                            // value shows the error pulse.
                            if (res[5] == 0x00)
                            {
                                switch ((res[3] << 8) + res[4]) //子命令类型
                                {
                                    case 0x0F03:
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        // A positive byte 8 is shown with a " dbm*(-1)" suffix, so
                                        // 65 is shown as "65 dbm*(-1)". A zero byte 8 shows the
                                        // resource error text and the error pulse; 0x0F05 applies
                                        // the same rule to SystemCfgs entry 11.
                                        if (res[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = res[8].ToString() + " dbm*(-1)";
                                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0x0F05:
                                        if (res[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = res[8].ToString() + " dbm*(-1)";
                                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("SSID") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                System.Threading.Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    default:
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (res[5] == 0x01)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                                });
                            }
                            else
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x80:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<LorlaTec.ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0x00;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num != 0)
                            {
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                            byte[] res = _rpack.Bytes;
                            int index = 0;
                            // Two flag bytes, where 0 selects the first resource text of each
                            // pair, then a big-endian ushort shown as a decimal string. This
                            // branch sets Analysed and does not call RestoreStatus.
                            BmsInstance.MCUFreqClockType = res[index++] == 0x00 ? Model.ResourceManager.Current.GetStringResourceByKey("external") : Model.ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = res[index++] == 0x00 ? Model.ResourceManager.Current.GetStringResourceByKey("normal") : Model.ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort a1 = (ushort)((res[index++] << 8) + res[index++]);
                            BmsInstance.InternalMCUOperatingTime = a1.ToString();
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] res = _rpack.Bytes;
                                // Feedback is given only when num is 0, the payload is longer than
                                // 25 bytes and it starts with 0xE5. Its first 25 bytes are then
                                // compared with the fixed header: a match pulses success and a
                                // mismatch pulses error. Any other payload produces no feedback.
                                if (res.Length > 25 && res[0] == 0xE5)
                                {
                                    byte[] headers = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    if (Enumerable.SequenceEqual(Enumerable.Take(res, 25), headers))
                                    {
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                }
                            }
                        }
                    }
                    break;
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Other codes are not parsed: num alone decides between the two-second
                            // error pulse and the one-second success pulse, and RestoreStatus runs
                            // in both cases.
                            if (_rpack.num != 0)
                            {
                                GlobalMaster.RestoreStatus();
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                GlobalMaster.RestoreStatus();
                                System.Threading.Tasks.Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
            }
        }
    }
}
