/*
 * Decodes one reply frame from the battery board, already split into a RecivePack, and writes the
 * results into the shared BmsInstance state that the monitoring and settings views read. A switch
 * on the command byte picks the decoder: live analog values, alarm bits, version strings, history
 * records, paired write/read replies of a fifteen-step threshold sequence, protocol lists, network
 * details and a generic acknowledgement. Most branches call GlobalMaster.RestoreStatus, while
 * 0x64, 0x66, 0x67 and 0x80 reset a TaskManager counter instead. Per-cell alarms from 0x44 apply
 * only after a 0x42 reply has built lists of matching length.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using Autofac;
using System.Threading.Tasks;
using System.Threading;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Model.Setting;
using LorlaTec.Model.Monitoring;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using log4net;
using log4net.Repository.Hierarchy;
using GalaSoft.MvvmLight.Messaging;
using Panuon.UI.Silver;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class TALREBEX_232_GALNETIX_V10 : RS232Protocal
    {
        /// <summary>
        /// Receives one parsed reply: cmd picks the branch, Bytes holds the payload and num the
        /// board's return status. In most branches a non-zero num counts as failure and a null
        /// Bytes makes the branch do nothing. 0x63 differs on both points, since it never looks at
        /// Bytes and treats only a num of 9 as a fault.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                case 0x63: //0x43读包应答
                    {
                        // Unlike the other branches, any status other than 9 counts as success
                        // here, and only a status of 9 shows the fault notice. Bytes is not
                        // checked, so this branch also runs when the payload is null.
                        if (_rpack.num != 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // The indicator is pulsed on a thread-pool task, so the one-second
                            // Thread.Sleep holds that task rather than the thread decoding
                            // replies. ShowSuccess stays true for about a second and then returns
                            // to false. The same pattern recurs throughout the method, with
                            // ShowErr or ShowUnSup held for two seconds.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // Notice is a UI element, so showing it is queued onto the dispatcher
                            // thread. CheckBeginInvokeOnUI runs the action at once when the caller
                            // is already on that thread.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Title and message are looked up by resource key rather than
                                // written into the code, and the icon marks the notice as an
                                // error.
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3d, MessageBoxIcon.Error);
                            });
                        }
                        break;
                    }
                case 0x00: //0x00产品主板型号
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Payloads shorter than 20 bytes are dropped without calling
                            // RestoreStatus. A payload that is long enough is decoded as ASCII in
                            // full, not just its first 20 bytes, and every NUL and space is
                            // stripped, so a padded name such as AB 12 followed by zeros becomes
                            // AB12.
                            if (_rpack.Bytes.Length >= 20)
                            {
                                GlobalMaster.RestoreStatus();
                                BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                            }
                        }
                        break;
                    }

                case 0x90: //0x50通用命令 包数
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The first payload byte is the pack count handed to InitPACKS, so the
                            // payload must hold at least one byte. RestoreStatus runs only after
                            // the packs are set up.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                        break;
                    }
                case 0x42: //0x42协议 模拟量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog decodes the payload using the board address and InfoLen.
                            // Only its first pack, packs[0], is used below.
                            PACKAnalog _analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                            // A null packs[0] means the payload could not be decoded. That case
                            // goes to the logging branch below and does not touch the monitoring
                            // data.
                            if (_analog != null && _analog.packs[0] != null)
                            {
                                // Every write below targets MonitoringData[SelectPack - 1], so
                                // SelectPack is one-based: pack 1 is slot 0. That slot must
                                // already exist.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                // The total voltage is divided by 1000, so a raw 52340 becomes
                                // 52.34.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = _analog.packs[0].PackAllVoltage / 1000d;
                                // The current is cast to double before the division by 100 so the
                                // fraction survives: 1234 becomes 12.34, and a negative raw value
                                // keeps its sign.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)(_analog.packs[0].PackCurrent) / 100;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = _analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = _analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = _analog.packs[0].Cycles;
                                // Remaining and full capacities, both for this pack and for all
                                // packs, are copied without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = _analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = _analog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same divisors of
                                // 1000 and 100 as the pack totals above.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = _analog.packs[0].IndependentVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = _analog.packs[0].IndependentCurrent / 100d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = _analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = _analog.packs[0].AllRemainingCapacity;

                                // The cell list is rebuilt only when the reply reports at least
                                // one cell. A count of zero leaves the previous list, and the max,
                                // min and difference values, untouched.
                                if (_analog.packs[0].BatteryNum > 0)
                                {
                                    // The rebuild is queued to the UI thread because it clears and
                                    // refills a collection that the views display. The statistics
                                    // after this block run straight away on the calling thread, so
                                    // they can change before the list does.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // When a list already exists, its alarm and balance flags
                                        // are copied out first so they can be carried over after
                                        // Clear. Those flags were written by earlier 0x44 replies.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> isbalance = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarm.Add(item.Alarm);
                                                isbalance.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Saved flags are reused only when the new cell count
                                            // fits within the saved count. With 16 new cells and
                                            // 16 saved, every flag is kept. With 16 new cells and
                                            // 15 saved, every cell is reset to alarm 0 and not
                                            // balanced. Cells are numbered from 1.
                                            for (int i = 0; i < _analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _analog.packs[0].SingleBatteryVoltages[i], _analog.packs[0].BatteryNum <= alarm.Count ? alarm[i] : 0, _analog.packs[0].BatteryNum <= isbalance.Count ? isbalance[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill: there are no saved flags, so the
                                            // two-argument constructor is used.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < _analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, _analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Max and min are taken over the whole SingleBatteryVoltages
                                    // array. They stay in raw units, unlike the pack total, which
                                    // is divided by 1000.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = _analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = _analog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, so on a tie the
                                    // lowest-numbered cell wins, and the +1 makes the index
                                    // one-based. For raw voltages {3300, 3310, 3310} the max index
                                    // is 2 and the min index is 1.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(_analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // Continuing the example, the difference is 3310 - 3300 = 10,
                                    // in the same raw units.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                                }
                                // Temperatures follow the same pattern of rebuilding on the UI
                                // thread, but carry no balance flags.
                                if (_analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // Saved temperature alarms are matched by position: entry
                                        // i keeps its old alarm whenever i is below the saved
                                        // count. This is looser than the cell list, which drops
                                        // all flags once the count grows.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> alarm = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarm.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                            {
                                                // The last two readings are labelled MOS and
                                                // environment, and the others get a numbered header.
                                                // With six readings, indexes 0 to 3 become header 1
                                                // to 4, index 4 is MOS and index 5 is environment.
                                                // With two readings or fewer, no numbered header
                                                // appears.
                                                if (i < _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Readings are offset by 2730, scaled by 0.1 and
                                                    // rounded to one decimal: a raw 2980 gives 25.0 and
                                                    // a raw 2700 gives -3.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarm.Count() ? alarm[i] : 0));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Same conversion as the numbered entries, with the
                                                    // MOS header and the alarm saved at this position.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarm.Count() ? alarm[i] : 0));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alarm.Count() ? alarm[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill: entries are created without an alarm
                                            // value, using the same labels and conversion as
                                            // above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < _analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == _analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((_analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData refers to the same slot object, so the
                                // queued UI updates above also reach it when they run later.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // Status is restored only on the successful path. The failure path
                                // below logs the frame and counts it instead.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Logging happens only when SysConfig.Log is enabled, but the
                                // TaskManager's errIndex is incremented for every undecodable 0x42
                                // reply either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                case 0x44: //0x44 读告警
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any exception while decoding or applying the alarm frame, such as an
                            // index outside a list, is caught below. It is handled like a failed
                            // decode: logged when logging is enabled and counted in errIndex.
                            try
                            {
                                // PACKAlarms takes the same address and InfoLen inputs as
                                // PACKAnalog, and again only packs[0] is used.
                                PACKAlarms _alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (_alarms != null && _alarms.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = _alarms.packs[0].PACKAllVoltage;
                                    // BalancedStatus2Array expands the two equalisation bytes into
                                    // an array of flags. Element i is then paired with cell i.
                                    bool[] Balanced = BalancedStatus2Array(new byte[] { _alarms.packs[0].EqualisationStates1, _alarms.packs[0].EqualisationStates2 });
                                    // Per-cell alarms are applied only when the cell list from the
                                    // latest 0x42 reply has exactly as many entries as the alarm
                                    // array. Before any 0x42 reply the list is empty, so this step
                                    // is skipped.
                                    if (_alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == _alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < _alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = _alarms.packs[0].SingleBatteryAlarms[i];
                                            // The balance flag written here is what the next 0x42
                                            // rebuild saves and carries over.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = Balanced[i];
                                        }
                                    }
                                    // Temperature alarms use the same count check against the list
                                    // built from 0x42. They are matched by position, including the
                                    // MOS and environment entries at the end.
                                    if (_alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == _alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < _alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = _alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Each state is one bit of a status byte. Bit 0x80 of
                                    // ProtectStates2 is full charge, and bits 0x01 and 0x02 of
                                    // ProtectStates3 drive BTStatus and WIFIStatus, so a
                                    // ProtectStates3 of 0x03 sets both.
                                    BmsInstance.PackStates.FullyCharge = (_alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (_alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (_alarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    // InstructionsStates carries switch states: 0x02 charge MOS,
                                    // 0x04 discharge MOS, 0x80 heater, 0x20 ACin and 0x01 Limit. A
                                    // value of 0x06 turns both MOS states on and leaves the rest
                                    // off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((_alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((_alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((_alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (_alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (_alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // Bit 0x40 of ControlStates enables the system lock. Bits 0x20
                                    // and 0x10 are read inverted below, so a set bit disables the
                                    // LED alarm or the limit. Bit 0x01 enables the beep alarm
                                    // directly.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((_alarms.packs[0].ControlStates & 0x40) == 0x40);
                                    // Charge and discharge direction come from the sign of
                                    // SelectCurrent stored by the last 0x42 reply, not from this
                                    // frame. A current of exactly zero leaves both false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((_alarms.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((_alarms.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((_alarms.packs[0].ControlStates & 0x01) == 0x01);
                                    // Fault, protection and warning texts are stored for each pack
                                    // slot and then mirrored into the Current properties shown for
                                    // the selected pack. Turning the bits into text is done by
                                    // GetFaultStr, GetProtectStr and GetAlarmStr.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(_alarms.packs[0].ErrStates, _alarms.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(_alarms.packs[0].ProtectStates1, _alarms.packs[0].ProtectStates2, _alarms.packs[0].InstructionsStates, _alarms.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(_alarms.packs[0].AlarmStates1, _alarms.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus acts as a one-shot latch. The first alarm
                                    // reply after it is set copies bit 0x08 of ControlStates,
                                    // inverted, into the system config 0x99_0809, then clears the
                                    // latch so later replies leave that setting alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((_alarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // A null packs[0] counts as a failed decode and increments
                                    // errIndex, as in the 0x42 branch.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                        LogHelper.WriteLog($"解析44命令失败,丢弃");
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception text is included in the log line, so the failing
                                // index or cast can be traced.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Exactly the first 20 bytes are read as ASCII, so the payload must
                            // hold at least 20. Padding NULs and spaces are stripped.
                            BmsInstance.SoftWareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20))?.Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                case 0xC6: //0xC6 pace
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them the software version. In a 30-byte payload, bytes 0 to 19 are
                            // software and 20 to 29 are hardware. The payload must hold at least
                            // 10 bytes.
                            int nameLength = _rpack.Bytes.Length - 10;
                            string SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, nameLength)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = SoftWareVersion;
                            string HardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, nameLength, 10)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = HardwareVersion;
                        }
                        break;
                    }
                case 0xC2: //0xC2电芯和BMS类型
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // InfoLen is halved to get the number of payload bytes the loop walks.
                            // The first 20 characters form the BMS text and any further ones the
                            // pack text. With an InfoLen of 80, len is 40, which gives 20
                            // characters to each.
                            int len = _rpack.InfoLen / 2;
                            bool hasPackInfo = false;
                            int packLen = len - 20;
                            string BMSInfoShow = string.Empty;
                            string PACKINFoShow = string.Empty;
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole payload is decoded as ASCII again on every pass,
                                    // and one character is taken at position i, so the payload
                                    // must be at least len bytes long.
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    BMSInfoShow += temp;
                                }
                                else
                                {
                                    // Reaching index 20 records that the reply carries pack
                                    // information after the BMS text.
                                    hasPackInfo = true;
                                    if ((i - 20) < packLen)
                                    {
                                        string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        PACKINFoShow += temp;
                                    }

                                }
                            }
                            BMSInfoShow = BMSInfoShow?.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when the payload ran past 20 bytes, so a
                            // 20-byte reply leaves the previous pack text in place. BMSInfo is
                            // updated on every reply.
                            if (hasPackInfo)
                            {
                                PACKINFoShow = PACKINFoShow?.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = PACKINFoShow;
                            }
                            BmsInstance.BMSInfo = BMSInfoShow;
                        }
                        break;
                    }
                case 0xA1: //读历史记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload ends the history download: IsReadBoardRecords is
                            // cleared, and return leaves AnalyseData entirely rather than just the
                            // switch.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                return;
                            }
                            try
                            {
                                // One record is read in sequence through tempTemps: six time
                                // bytes, a count-prefixed list of cell voltages, a count-prefixed
                                // list of temperatures, the current, the total voltage, two
                                // capacities, five status bytes and an optional instruction byte.
                                var tempBytes = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                // Every history record is tagged as pack 1, whichever pack is
                                // selected.
                                data.PackNo = 1;
                                int tempTemps = 0;

                                {
                                    string time = string.Empty;
                                    // The year byte is added to 2000 as an integer before being
                                    // appended as text. Unlike the 0xB1 clock reply, no field is
                                    // zero-padded, so a month byte of 3 appears as 3, not 03.
                                    time += tempBytes[tempTemps++] + 2000;
                                    time += "-";
                                    time += tempBytes[tempTemps++];
                                    time += "-";
                                    time += tempBytes[tempTemps++];
                                    time += " ";
                                    time += tempBytes[tempTemps++];
                                    time += ":";
                                    time += tempBytes[tempTemps++];
                                    time += ":";
                                    time += tempBytes[tempTemps++];
                                    data.DataTime = time;
                                }
                                // The row index is one more than the number of rows already in
                                // BoardData when this record is decoded, so rows are numbered from
                                // 1 in arrival order.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                {
                                    // A count byte is followed by that many big-endian 16-bit cell
                                    // voltages, kept in raw units: the bytes 0x0C 0xE4 give 3300.
                                    int num = tempBytes[tempTemps++];
                                    for (int i = 0; i < num; i++)
                                    {
                                        double BMSVol = (ushort)((tempBytes[tempTemps++] << 8) + tempBytes[tempTemps++]);
                                        data.SingleBMSVoltages.Add(BMSVol);
                                    }
                                }
                                {
                                    int num = tempBytes[tempTemps++];
                                    for (int i = 0; i < num; i++)
                                    {
                                        // Temperatures use the same 2730 offset and tenth scaling
                                        // as the 0x42 reply, but without rounding: the bytes 0x0B
                                        // 0xA4 (2980) give 25.0.
                                        double temp = ((ushort)((tempBytes[tempTemps++] << 8) + tempBytes[tempTemps++]) - 2730) / 10.0;
                                        data.Temperatures.Add(temp);
                                    }
                                }
                                // The current is cast to short, so it is signed: the bytes 0xFF
                                // 0x9C give -100, which divided by 100 is -1.0.
                                data.Current = (short)((tempBytes[tempTemps++] << 8) + tempBytes[tempTemps++]) / 100.0;
                                // The total voltage is unsigned and divided by 1000: the bytes
                                // 0xCC 0x74 (52340) give 52.34.
                                data.TotalVoltage = (ushort)((tempBytes[tempTemps++] << 8) + tempBytes[tempTemps++]) / 1000.0;
                                // Both capacities are multiplied by 10, so a raw 500 is stored as
                                // 5000.
                                data.RemainingCapacity = ((ushort)((tempBytes[tempTemps++] << 8) + tempBytes[tempTemps++])) * 10;
                                data.FullCapacity = ((ushort)((tempBytes[tempTemps++] << 8) + tempBytes[tempTemps++])) * 10;
                                // SOC is remaining capacity over full capacity as a percentage,
                                // rounded to a whole number and then clamped to the range 0 to
                                // 100.
                                double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                                if (soc > 100) soc = 100;
                                if (soc < 0) soc = 0;
                                data.SOC = soc;
                                // The five status bytes are read in this fixed order. The
                                // instruction byte after them is read only when the record still
                                // has a byte left, and is 0 otherwise.
                                byte protect1 = tempBytes[tempTemps++];
                                byte protect2 = tempBytes[tempTemps++];
                                byte ErrStates1 = tempBytes[tempTemps++];
                                byte alarmStates1 = tempBytes[tempTemps++];
                                byte alarmStates2 = tempBytes[tempTemps++];
                                byte instructionsStates = 0;
                                if (tempBytes.Count() >= tempTemps + 1)
                                {
                                    instructionsStates = tempBytes[tempTemps++];
                                }
                                // Max and min are taken over the decoded cell voltages. A record
                                // with zero cells makes Max throw, which the catch below turns
                                // into the end of the history download.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // A record holds one fault byte, so the second fault argument is
                                // 0. The fourth protection argument is null because records carry
                                // no third protection byte.
                                data.ErrMsg = GetFaultStr(ErrStates1, 0);
                                data.ProtectMsg = GetProtectStr(protect1, protect2, instructionsStates, null);
                                data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);
                                // The message that lays out the grid columns is sent only while
                                // isGenedSaveRecordsCloumn is false. It carries this record's cell
                                // and temperature counts so the columns match the data.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn"); //通知调用生成datagrid柱状图
                                }
                                // BoardData is changed on the UI thread. The scroll message is
                                // sent straight after the row is added so the grid shows the
                                // newest record.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send(new object(), "ScrollLast1"); //通知调用滚动到最后一行
                                });
                            }
                            catch (Exception)
                            {
                                // Any decode failure, such as a payload shorter than its count
                                // bytes promise, stops the history download instead of adding a
                                // partial row.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also stops the download.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var tempBytes = _rpack.Bytes;
                            string Time = string.Empty;
                            // The board clock is formatted with two-digit padding on every field
                            // after the year, so a month byte of 5 shows as 05. The payload must
                            // hold at least six bytes.
                            Time += tempBytes[0] + 2000;
                            Time += "-";
                            Time += tempBytes[1].ToString("D2");
                            Time += "-";
                            Time += tempBytes[2].ToString("D2");
                            Time += " ";
                            Time += tempBytes[3].ToString("D2");
                            Time += ":";
                            Time += tempBytes[4].ToString("D2");
                            Time += ":";
                            Time += tempBytes[5].ToString("D2");
                            BmsInstance.BMSTime = Time;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero status means the write was rejected: the executing
                            // indicator is hidden and ShowErr is pulsed for two seconds. The
                            // progress text below is updated either way, so the sequence display
                            // moves on even after a failure.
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
                            // The steps of this fifteen-step sequence do not follow command order;
                            // for example, 0xD4 reports step 4 and 0xD6 reports step 3. From 0xD0
                            // to 0xE5, even commands report Writing and odd ones report Reading
                            // for the same step.
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(1/15)";
                        }
                        break;
                    }
                case 0xD1:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(1/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Threshold read layout: one enable byte, where zero means disabled,
                            // then three big-endian 16-bit values for warning, protection and
                            // recovery, then one delay byte.
                            BmsInstance.FormCfg1[0].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            // Thresholds are divided by 1000 and shown with three decimals: the
                            // bytes 0x0E 0x10 (3600) become 3.600.
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                            var value4 = pack[index++];
                            // The delay byte is multiplied by 100, so 5 becomes 500.
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((value4 * 100).ToString());
                        }
                        break;
                    }
                case 0xD2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The failure handling here is the same as for 0xD0.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(2/15)";
                        }
                        break;
                    }
                case 0xD3:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(2/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same layout and scaling as 0xD1, written to FormCfg1[1] as step 2.
                            BmsInstance.FormCfg1[1].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                            var value4 = pack[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((value4 * 100).ToString());
                        }
                        break;
                    }
                case 0xD4:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(4/15)";
                        }
                        break;
                    }
                case 0xD5:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(4/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same layout and scaling as 0xD1, written to FormCfg1[2]. This reply
                            // reports step 4.
                            BmsInstance.FormCfg1[2].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                            var value4 = pack[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((value4 * 100).ToString());
                        }
                        break;
                    }
                case 0xD6:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(3/15)";
                        }
                        break;
                    }
                case 0xD7:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(3/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same layout and scaling as 0xD1, written to FormCfg1[3]. This reply
                            // reports step 3.
                            BmsInstance.FormCfg1[3].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(value / 1000.0, 3).ToString("F3"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(value2 / 1000.0, 3).ToString("F3"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(value3 / 1000.0, 3).ToString("F3"));
                            var value4 = pack[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((value4 * 100).ToString());
                        }
                        break;
                    }
                case 0xD8:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(5/15)";
                        }
                        break;
                    }
                case 0xD9:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(5/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // The enable byte is read as in 0xD1, but the two 16-bit values go to
                            // BmsCfgs[0] without scaling, and the last byte is multiplied by 100,
                            // so a raw 3 becomes 300.
                            BmsInstance.BmsCfgs[0].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(value);
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(value2);
                            var value3 = pack[index++];
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(value3 * 100);
                        }
                        break;
                    }
                case 0xDA:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(6/15)";
                        }
                        break;
                    }
                case 0xDB:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(6/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = pack[index++] == 0 ? false : true;
                            // Here the 16-bit values are read as signed and stored as their
                            // magnitude: the bytes 0xFF 0x38 give -200, which is stored as 200.
                            var value = (short)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs((double)value));
                            var value2 = (short)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs((double)value2));
                            var value3 = pack[index++];
                            // The delay byte uses the same factor of 100 as in 0xD9.
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(value3 * 100);
                        }
                        break;
                    }
                case 0xDC:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(9/15)";
                        }
                        break;
                    }
                case 0xDD:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(9/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Temperature threshold read: one enable byte shared by FormCfg2[0]
                            // and FormCfg2[2], then six 16-bit values. The first three go to
                            // FormCfg2[0] and the next three to FormCfg2[2].
                            BmsInstance.FormCfg2[0].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            // Values are divided by 10, reduced by 273 and shown with two
                            // decimals: a raw 3232 gives 323.2 - 273, shown as 50.20.
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                            // The second group takes the enable flag just read for the first,
                            // because the frame holds only one enable byte.
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            var value4 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                            var value5 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                            var value6 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xDE:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(10/15)";
                        }
                        break;
                    }
                case 0xDF:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(10/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same layout and conversion as 0xDD, filling FormCfg2[1] and then
                            // FormCfg2[3].
                            BmsInstance.FormCfg2[1].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                            // As in 0xDD, the second group shares the first group's enable byte.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var value4 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                            var value5 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                            var value6 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE2:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(7/15)";
                        }
                        break;
                    }
                case 0xE3:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(7/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // There is no enable byte here: a signed 16-bit value is stored as its
                            // magnitude, then one byte is multiplied by 25, so 4 becomes 100.
                            var value = (short)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs((double)value));
                            var value2 = pack[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(value2 * 25);
                        }
                        break;
                    }
                case 0xE4:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(11/15)";
                        }
                        break;
                    }
                case 0xE5:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(11/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Only the first byte is read, and it is multiplied by 25 like the
                            // last field of 0xE3.
                            byte value = pack[index];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(value * 25);
                        }
                        break;
                    }
                case 0xA8:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(13/15)";
                        }
                        break;
                    }
                case 0xA0:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(13/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Two 16-bit values for BmsCfgs[3] entries 2 and 3: the first is
                            // divided by 1000 and the second is stored raw.
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(value3 / 1000.0);
                            var value4 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(value4);
                        }
                        break;
                    }
                case 0xB5:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(12/15)";
                        }
                        break;
                    }
                case 0xB6:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(12/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same two-value layout as 0xA0, filling BmsCfgs[3] entries 0 and 1.
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(value / 1000.0);
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(value2);
                        }
                        break;
                    }
                case 0xAE:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(8/15)";
                        }
                        break;
                    }
                case 0xAF:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(8/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // The first value is divided by 1000 and the second is stored raw. The
                            // trailing byte is stored as is, unlike 0xD9 and 0xDB, which multiply
                            // it by 100.
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(value / 1000.0);
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(value2);
                            var value3 = pack[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(value3);
                        }
                        break;
                    }
                case 0xE0:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + $"(14/15)";
                        }
                        break;
                    }
                case 0xE1:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + $"(14/15)";
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // One enable byte and three temperature values for FormCfg2[4],
                            // converted as in 0xDD.
                            BmsInstance.FormCfg2[4].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // As the final step of the sequence, this reply hides the executing
                            // indicator whatever the status and clears the progress text.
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
                    }
                case 0xE7:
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
                            BmsInstance.ReadStatu = string.Empty;
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Temperature layout as in 0xDD, but the first group fills FormCfg2[6]
                            // and the second FormCfg2[5], which copies its enable flag from
                            // FormCfg2[6].
                            BmsInstance.FormCfg2[6].IsEnable = pack[index++] == 0 ? false : true;
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(value / 10.0, 2) - 273).ToString("F2"));
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(value2 / 10.0, 2) - 273).ToString("F2"));
                            var value3 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(value3 / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var value4 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(value4 / 10.0, 2) - 273).ToString("F2"));
                            var value5 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(value5 / 10.0, 2) - 273).ToString("F2"));
                            var value6 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(value6 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Three 16-bit values, each multiplied by 10, go into SystemCfgs[5]:
                            // the bytes 0x01 0xF4 (500) become 5000. On these entries SetValue is
                            // a property assignment, not the method call used on BmsCfgs.
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = value * 10;
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                            var value4 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = value4 * 10;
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
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // A single 16-bit value, stored without scaling.
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = value;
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
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Only a payload of exactly three bytes is accepted; it gives the CAN
                            // protocol, the RS485 protocol and the mode, in that order. Any other
                            // length sets all three to -1.
                            if (pack.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = pack[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = pack[index++];
                                BmsInstance.ProtocolSetting.Mode = pack[index++];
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
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Layout: a CAN count, that many CAN serial bytes, an RS485 count,
                            // then that many RS485 serial bytes. The bytes 02 05 07 01 09 give CAN
                            // serials 5 and 7 and RS485 serial 9.
                            byte CANNumber = pack[index++];//(协议数量 1byte)
                            BmsInstance.CANProtocolNumber = CANNumber;
                            for (int i = 0; i < CANNumber; i++)
                            {
                                // Items are appended to the existing lists, and nothing in this
                                // branch clears them first.
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(pack[index++]));
                            }
                            byte RS485Number = pack[index++];
                            BmsInstance.RS485ProtocolNumber = RS485Number;
                            for (int i = 0; i < RS485Number; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(pack[index++]));
                            }
                        }
                        break;
                    }
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            byte protocolnumber = pack[index++];
                            // Three PACKCOMMAND bytes steer decoding: [0] equal to zero selects
                            // plain ASCII names, [1] equal to 1 selects the RS485 list and any
                            // other value the CAN list, and [2] is the expected number of names.
                            bool isASCII = _rpack.PACKCOMMAND[0] == 0;
                            // The reply is ignored unless its count byte equals that expected
                            // number.
                            if (protocolnumber == _rpack.PACKCOMMAND[2])
                            {
                                var infolist = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < protocolnumber; i++)
                                {
                                    // Each entry is a serial byte followed by a name that ends at
                                    // a zero byte or at the end of the payload.
                                    byte protocolNumber = pack[index++];//协议序列 1byte
                                    var name = "";
                                    if (isASCII)
                                    {
                                        // In ASCII mode the name is built one character at a time
                                        // until a NUL is read. The NUL is consumed, so index lands
                                        // on the next serial byte.
                                        while (index < pack.Length)
                                        {
                                            var ascii = Encoding.ASCII.GetString(pack, index++, 1);
                                            if (ascii == "\0")
                                                break;
                                            name += ascii;
                                        }
                                    }
                                    else
                                    {
                                        List<byte> array = new List<byte>();
                                        while (index < pack.Length)
                                        {
                                            var ascii = pack[index++];
                                            if (ascii == 0x00)
                                                break;
                                            array.Add(ascii);
                                        }
                                        // Non-ASCII names are decoded as UTF-8 when the hex form
                                        // of the first byte starts with E, meaning a lead byte
                                        // from 0xE0 to 0xEF, and as GB2312 otherwise. An empty
                                        // name gives an empty hex string and goes to GB2312.
                                        if (BitConverter.ToString(array.ToArray()).Replace("-", "").StartsWith("E"))
                                        {
                                            name = Encoding.UTF8.GetString(array.ToArray());
                                        }
                                        else
                                        {
                                            name = Encoding.GetEncoding("GB2312").GetString(array.ToArray());
                                        }
                                    }
                                    // Names are matched to list items by ProtocolSerial, so a 0x60
                                    // reply must have filled the list first. Serials with no
                                    // matching item are dropped.
                                    var item = infolist.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (item != null)
                                        item.ProtocolName = name;
                                }
                            }
                        }
                        break;
                    }
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            int index = 0;
                            byte[] pack = _rpack.Bytes;
                            // Exactly two bytes are expected: the active CAN serial and the active
                            // RS485 serial. Each is converted to its position in the matching
                            // list. A serial missing from its list leaves that setting unchanged.
                            if (pack.Length == 2)
                            {
                                byte CANProtocol = pack[index++];//协议序列 1byte
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == CANProtocol)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte RS485Protocol = pack[index++];//协议序列 1byte
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485Protocol)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // Mode is set to -2 on both paths, unlike 0xEB, which reads the
                                // mode from the payload.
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
                case 0x64: //联网 MQTT服务器配置 IP地址和端口
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Instead of RestoreStatus, this branch clears the TaskManager
                            // communication entry for the pack selected in SerialConnectViewModel
                            // and sets Analysed. The 0x66, 0x67 and 0x80 branches do the same.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // A non-zero status is reported as an error without reading the
                            // payload.
                            if (_rpack.num == 0)
                            {
                                byte[] pack = _rpack.Bytes;
                                int index = 0;
                                // A first byte of 1 means data follows. Otherwise the same byte
                                // tells "not supported" (0) apart from an error (anything else).
                                if (pack[index++] == 1)
                                {
                                    byte state = pack[index++];//连接状态0x00 离线 0x01 配网 0x02 连接中 0x03 已在线 0x04 未绑定
                                    switch (state)
                                    {
                                        case 0x00:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                            break;
                                        case 0x01:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                            break;
                                        case 0x02:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                            break;
                                        case 0x03:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                            break;
                                        case 0x04:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                            break;
                                        default:
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                            break;
                                    }

                                    // After the state byte come six MAC bytes, length-prefixed
                                    // IMEN and union strings, a status byte, and length-prefixed
                                    // server address and port strings. index walks these fields in
                                    // that order.
                                    byte[] mac_byte = new byte[6];
                                    System.Array.Copy(_rpack.Bytes, index, mac_byte, 0, 6);
                                    // The MAC is shown as twelve hex digits, with the dashes that
                                    // BitConverter inserts removed, so the bytes 0A 1B 2C 3D 4E 5F
                                    // become 0A1B2C3D4E5F.
                                    var mac = BitConverter.ToString(mac_byte).Replace("-", "");
                                    BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                                    index += 6;
                                    byte imen_len = pack[index++];
                                    // Each length-prefixed field is read by taking its length
                                    // byte, decoding that many ASCII bytes, stripping NULs and
                                    // spaces, then advancing index past the field.
                                    var IMEN = Encoding.ASCII.GetString(_rpack.Bytes, index, imen_len).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = IMEN;
                                    index += imen_len;
                                    byte unionid_length = pack[index++];
                                    var union = Encoding.ASCII.GetString(_rpack.Bytes, index, unionid_length).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = union;
                                    index += unionid_length;
                                    byte mqttstatus = pack[index++];
                                    // The status byte is shown as its decimal number and is not
                                    // mapped to a resource string.
                                    BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = mqttstatus.ToString();
                                    byte serverip_length = pack[index++];
                                    var serverip = Encoding.ASCII.GetString(_rpack.Bytes, index, serverip_length).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = serverip;
                                    index += serverip_length;
                                    byte port_length = pack[index++];
                                    var port = Encoding.ASCII.GetString(_rpack.Bytes, index, port_length).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = port;
                                    // The success indicator is shown only once every field has
                                    // been stored.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    if (pack[0] == 0)//不支持
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowUnSup = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowUnSup = false;
                                        });
                                    }
                                    else//返回错误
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
                            else//命令执行失败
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
                    }
                case 0x66: //联网 MQTT服务器配置 用户名
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num == 0)
                            {
                                byte[] pack = _rpack.Bytes;
                                int index = 0;
                                if (pack[index++] == 1)
                                {
                                    // A length byte follows the flag, then the username in ASCII,
                                    // with NULs and spaces removed.
                                    byte len = pack[index++];
                                    var username = Encoding.ASCII.GetString(_rpack.Bytes, index, len).Replace("\0", "").Replace(" ", "");
                                    BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = username;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    if (pack[0] == 0)//不支持
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowUnSup = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowUnSup = false;
                                        });
                                    }
                                    else//返回错误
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
                            else//命令执行失败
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
                    }
                case 0x67:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num == 0)
                            {
                                byte[] pack = _rpack.Bytes;
                                // This reply keeps its status in pack[5], with meanings that
                                // differ from 0x64 and 0x66: 0 is success, 1 is not supported and
                                // anything else is an error. Bytes 3 and 4 form a big-endian
                                // sub-command that picks the handling below.
                                if (pack[5] == 0x00)
                                {
                                    switch (pack[3] << 8 | pack[4])
                                    {
                                        // Sub-command 0x0f03 carries no data, so a good status
                                        // only pulses the success indicator.
                                        case 0x0f03:
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        case 0x0f04:
                                            // pack[8] holds the signal value, and any positive
                                            // value is shown followed by dbm*(-1), so 65 gives 65
                                            // dbm*(-1). A zero shows the name resource plus the
                                            // error text instead, and pulses the error flag.
                                            if (pack[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = pack[8] + " dbm*(-1)";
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
                                        case 0x0f05:
                                            // Same handling as 0x0f04, but the result goes to
                                            // SystemCfgs[11].
                                            if (pack[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = pack[8] + " dbm*(-1)"; //WIFI信号强度
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr"); //WIFI
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        // Any other sub-command is reported as an error, even
                                        // though the status byte said success.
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
                                else
                                {
                                    if (pack[5] == 0x01)//不支持
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowUnSup = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowUnSup = false;
                                        });
                                    }
                                    else//返回错误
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
                            else//命令执行失败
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
                    }
                case 0x80: //离线 MCU信息查询
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            if (_rpack.num == 0)
                            {
                                byte[] pack = _rpack.Bytes;
                                int index = 0;
                                // Layout: a clock-type byte (zero is external), an MCU status byte
                                // (zero is normal), then a big-endian 16-bit operating time shown
                                // as a decimal string.
                                BmsInstance.MCUFreqClockType = pack[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                                BmsInstance.AbnormalStatusOfMCU = pack[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                                var val = (ushort)((pack[index++] << 8) + pack[index++]);
                                BmsInstance.InternalMCUOperatingTime = val.ToString();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else//命令执行失败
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
                    }
                case 0xF0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Two 16-bit values: the first is stored raw and the second is divided
                            // by 1000, so 3300 becomes 3.3.
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[13].Configs[0].SetValue = value;
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[13].Configs[1].SetValue = value2 / 1000.0;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xF2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same layout as 0xF0, stored in SystemCfgs[14].
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[14].Configs[0].SetValue = value;
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[14].Configs[1].SetValue = value2 / 1000.0;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xF4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] pack = _rpack.Bytes;
                            int index = 0;
                            // Same layout as 0xF0, stored in SystemCfgs[15].
                            var value = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[15].Configs[0].SetValue = value;
                            var value2 = (ushort)((pack[index++] << 8) + pack[index++]);
                            BmsInstance.SystemCfgs[15].Configs[1].SetValue = value2 / 1000.0;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xff:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.num == 0)
                            {
                                byte[] Bytes = _rpack.Bytes;
                                // Only a successful reply longer than 25 bytes whose first byte is
                                // 0xE5 is checked. Shorter replies, or replies that start with
                                // another byte, produce no indicator at all.
                                if (Bytes.Length > 25 && Bytes[0] == 0xE5)
                                {
                                    byte[] updateStartPro = new byte[] {
                                        0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5
                                        , 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                    };
                                    // The first 25 bytes are compared with the fixed sequence
                                    // above, which also starts with 0xE5. A match pulses success,
                                    // and a mismatch pulses the error flag.
                                    if (Bytes.Take(25).SequenceEqual(updateStartPro))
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
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Commands not listed above are treated as plain acknowledgements: a
                            // num of zero pulses success for one second, and any other value
                            // pulses the error flag for two seconds.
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
