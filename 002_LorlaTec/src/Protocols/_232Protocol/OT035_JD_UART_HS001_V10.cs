/*
 * Decodes one received response packet by its command code and writes the results into shared BMS
 * state, into system configuration entries and into collections shown on screen. Most branches
 * first parse a payload whose multi-byte fields are big-endian, then call
 * GlobalMaster.RestoreStatus, and many end by starting a task that raises ShowSuccess, ShowErr or
 * ShowUnSup for one or two seconds. Per-pack values are indexed by BmsInstance.SelectPack - 1, so
 * SelectPack must be at least 1 and inside MonitoringData. Some replies depend on earlier ones:
 * 0x44 applies alarms only to the cell and temperature lists that 0x42 built, 0x61 names entries
 * that 0x60 added, and 0x62 maps serials onto those same lists.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using GalaSoft.MvvmLight.Ioc;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT035_JD_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Entry point for each parsed reply. _rpack.cmd selects the branch, _rpack.Bytes holds the
        /// payload and _rpack.num carries a result code, where a nonzero value is treated as
        /// failure by most configuration branches. Only the 0x44 and 0xA1 branches catch
        /// exceptions. In every other branch a payload that is shorter than the fixed layout being
        /// read throws IndexOutOfRangeException or ArgumentOutOfRangeException out of this method,
        /// so callers must accept that.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // A null payload makes almost every case do nothing at all, not even RestoreStatus.
            // The 0x63 case is the one exception, because it reads only _rpack.num and never
            // touches Bytes.
            switch (_rpack.cmd)
            {
                // The result depends only on _rpack.num. A value of 9 shows an error notice, and
                // any other value, including 0, flashes the success indicator. RestoreStatus runs
                // in both paths, so a failure reply still releases the pending state.
                case 0x63://切换总失败
                    if(_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show creates UI elements, so it is queued onto the dispatcher.
                        // CheckBeginInvokeOnUI runs the call directly when this code is already on
                        // the UI thread and posts it otherwise. The value 3 is passed to
                        // Notice.Show together with the localized title and body strings.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The sleep runs inside the started task, so AnalyseData returns at once
                        // while ShowSuccess stays true for about one second and then drops back to
                        // false. Other branches use the same pattern with a two-second window for
                        // ShowErr and ShowUnSup.
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                // The protocol string is accepted only when at least 20 bytes arrived. The whole
                // buffer is then decoded as ASCII, not just the first 20 bytes, and every NUL and
                // space is removed. For example, the bytes of "AB 12" followed by NUL padding
                // become "AB12".
                case 0x00://协议
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Byte 0 of the payload is the pack count handed to InitPACKS. An empty but
                // non-null payload throws here before RestoreStatus can run.
                case 0x90://个数
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Live analog data arrives here. PACKAnalog parses the payload using the address
                // and InfoLen, and only packs[0] is read. Every result is written into the
                // MonitoringData entry of the currently selected pack, whatever address the packet
                // came from.
                case 0x42://包模拟量
                    if (_rpack.Bytes != null)
                    {
                        var pack = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A null first pack counts as a length error. The else branch below logs
                        // it when logging is enabled and increments TaskManager.errIndex, and
                        // RestoreStatus is not called on that path.
                        if (pack != null && pack.packs[0] != null)
                        {
                            //计算电池总电压
                            double sumOfBatteryVoltages = 0;
                            // The packet address is recorded before any field update, so code that
                            // reads CurrentAdr alongside the monitoring data sees the address that
                            // produced it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var voltage in pack.packs[0].SingleBatteryVoltages)
                            {
                                sumOfBatteryVoltages += voltage;
                            }
                            // Raw integers are scaled to display units. Total voltage is divided
                            // by 1000, so 52340 becomes 52.34. Current is divided by 100, so -1250
                            // becomes -12.5. SOH, SOC, cycle count and the capacities are copied
                            // without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pack.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pack.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pack.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pack.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pack.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pack.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pack.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same scaling as the pack
                            // values, divided by 1000 and by 100. The all-pack capacities below
                            // are also copied unchanged.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pack.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pack.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pack.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pack.packs[0].AllRemainingCapacity;
                            #region 单体电压
                            // Cell data is processed only when the pack reports at least one cell.
                            // With a count of 0, the previous cell list and the max, min and
                            // difference values stay exactly as they were.
                            if (pack.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt inside a dispatcher callback, while the
                                // scalar properties are set on the calling thread. The list
                                // therefore changes after this method has moved on. The callback
                                // captures pack and reads it later, so the freshly parsed object
                                // is the one used.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and balance flags are written into the existing cell
                                    // items by the 0x44 reply. Because the list is cleared and
                                    // recreated here, those flags are copied out first and put
                                    // back onto the new items. Without this step each 0x42 reply
                                    // would blank them until the next 0x44 arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        //暂存报警
                                        var oldalarm = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                        var oldstate = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldalarm.Add(item.Alarm);
                                            oldstate.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // not larger than the old list. If the count grew, for
                                            // example from 15 to 16 cells, every cell restarts
                                            // with alarm 0 and IsBalanced false. If it shrank,
                                            // each cell keeps the flag at its own index.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(pack.packs[0].BatteryNum <= oldalarm.Count ? oldalarm[i] : 0), pack.packs[0].BatteryNum <= oldstate.Count ? oldstate[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pack.packs[0].BatteryNum; i++)
                                        {
                                            // When no list existed yet, cells are created with the
                                            // two-argument constructor, which takes only the
                                            // 1-based number and the voltage.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, pack.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Maximum and minimum are taken over the whole
                                // SingleBatteryVoltages array. Array.IndexOf returns the first
                                // match, and adding 1 makes the index 1-based. For example,
                                // voltages {3300, 3350, 3310} give a maximum of 3350 at index 2, a
                                // minimum of 3300 at index 1 and a difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pack.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pack.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            #endregion
                            #region 温度数据
                            // Temperature data is processed only when at least one sensor is
                            // reported, so a count of 0 leaves the previous list unchanged. The
                            // rebuild follows the same UI-thread pattern as the cell list.
                            if (pack.packs[0].TemperatureNum > 0)//温度数据发生变化
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only the alarm flags need saving here, because temperature
                                    // items carry no balance state. Unlike the cell list, each
                                    // index keeps its previous alarm whenever that index existed
                                    // before, even if the sensor count changed.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var oldalarm = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldalarm.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are labelled as the MOS and
                                            // the environment sensors, and all earlier ones get a
                                            // numbered header starting at 1. With 6 readings the
                                            // labels are header1 to header4, then MOS, then ENV. A
                                            // raw value of 2980 converts to (2980 - 2730) / 10 =
                                            // 25.0, and 2630 converts to -10.0.
                                            if (i < pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[0].Temperatures[i] - 2730) / 10.0, 1), (PACKData.AlarmEnum)(i < oldalarm.Count() ? oldalarm[i] : 0)));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 2) { BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) / 10.0, 1), (PACKData.AlarmEnum)(i < oldalarm.Count() ? oldalarm[i] : 0))); }
                                            else if (i == pack.packs[0].TemperatureNum - 1) { BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) / 10.0, 1), (PACKData.AlarmEnum)(i < oldalarm.Count() ? oldalarm[i] : 0))); }
                                        }
                                    }
                                    else
                                    {
                                        // This first-fill branch uses the same labels and the same
                                        // conversion, but calls the constructor without an alarm
                                        // argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pack.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < pack.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pack.packs[0].Temperatures[i] - 2730) / 10.0, 1)));
                                            }
                                            else if (i == pack.packs[0].TemperatureNum - 2) { BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) / 10.0, 1))); }
                                            else if (i == pack.packs[0].TemperatureNum - 1) { BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pack.packs[0].Temperatures[i] - 2730) / 10.0, 1))); }
                                        }

                                    }
                                });
                              
                            }
                            #endregion
                            // CurrentMonitoringData is pointed at the selected pack's entry after
                            // its fields are set. The cell and temperature lists inside that entry
                            // may still be waiting in the dispatcher queue at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Logging happens only when SysConfig.Log is true. The error counter
                            // is incremented either way.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and status bits arrive here. The whole branch runs inside a try block, so
                // any parse or indexing failure is logged and counted in errIndex instead of
                // leaving this method.
                case 0x44://包告警
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms pack = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (pack == null || pack.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                            else
                            {
                                // The PACKAllVoltage value from the alarm pack is stored as it
                                // arrives, without scaling.
                                BmsInstance.VAlarm = pack.packs[0].PACKAllVoltage;
                                // The two balance bytes are expanded into a per-cell array. The
                                // loop below indexes that array with the cell index, so it must
                                // have at least as many entries as there are cell alarms. If it is
                                // shorter, the resulting exception is caught by this branch's
                                // catch block.
                                var balancedStatus = BalancedStatus2Array(new byte[] { pack.packs[0].EqualisationStates1, pack.packs[0].EqualisationStates2 });
                                //更新报警状态
                                //单体告警
                                if (pack.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pack.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Alarms are applied only when the alarm count equals the
                                    // number of cells already built by 0x42. If 0x44 arrives
                                    // first, or the cell count has changed, the cell alarms are
                                    // skipped for this packet and nothing is reported.
                                    for (int i = 0; i < pack.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pack.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedStatus[i];
                                    }
                                }
                                //温度数
                                if (pack.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pack.packs[0].TemperatureAlarms.Length)
                                {
                                    // Temperature alarms follow the same rule. They are written
                                    // only when their count matches the temperature list that 0x42
                                    // built, which includes the MOS and environment entries at the
                                    // end.
                                    for (int i = 0; i < pack.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pack.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                //系统状态
                                BmsInstance.PackStates.FullyCharge = (pack.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // Each status flag is a single bit test. For example,
                                // ProtectStates3 = 0x03 sets both BTStatus and WIFIStatus, and
                                // InstructionsStates = 0x06 turns on both the charge and the
                                // discharge MOS states.
                                BmsInstance.PackStates.BTStatus = (pack.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (pack.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((pack.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((pack.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((pack.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (pack.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (pack.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((pack.packs[0].ControlStates & 0x40) == 0x40);
                                // The charge and discharge flags come from SelectCurrent, which
                                // was stored by the last 0x42 reply, not from this packet. A
                                // current of exactly 0 makes both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // These two ControlStates bits are inverted, so a set bit disables
                                // the feature. ControlStates = 0x20 turns the LED alarm off while
                                // still allowing limiting, as long as bit 0x10 is clear. The beep
                                // bit 0x01 uses normal polarity.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(((pack.packs[0].ControlStates & 0x20) != 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(((pack.packs[0].ControlStates & 0x10) != 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((pack.packs[0].ControlStates & 0x01) == 0x01);
                                //故障信息
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pack.packs[0].ErrStates, pack.packs[0].ErrStates2);
                                // The protection text is built from four bytes here, while the
                                // 0xA1 record path passes only three. The per-pack arrays and the
                                // Current* copies are both updated, so the display follows the
                                // selected pack.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pack.packs[0].ProtectStates1, pack.packs[0].ProtectStates2, pack.packs[0].InstructionsStates, pack.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pack.packs[0].AlarmStates1, pack.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus gates a one-time copy. On the first 0x44 after the
                                // flag is set, ControlStates bit 0x08 is written inverted into
                                // config entry "0x99_0809", so a set bit stores false. Clearing
                                // the flag keeps later packets from overwriting that entry.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((pack.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception text is appended to the log message, but only when
                            // logging is on. The error counter is incremented either way, matching
                            // the length-error path of 0x42.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                // Exactly the first 20 bytes are decoded, whatever the payload length. A payload
                // shorter than 20 bytes throws ArgumentOutOfRangeException after RestoreStatus has
                // already run.
                case 0xC1://读取包软件版本回应
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.SoftWareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0xC6://读取BMS版本--扩展协议
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes hold the hardware version and everything before them
                        // holds the software version. A 30-byte payload splits into 20 and 10.
                        // With fewer than 10 bytes, len is negative and GetString throws.
                        int len = _rpack.Bytes.Length - 10;
                        //软件版本
                        BmsInstance.PACESoftWareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        //硬件版本
                        BmsInstance.HardwareVersion = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0xC2://读取BMS信息--扩展
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The length used is half of InfoLen. The first 20 bytes form BMSInfo and
                        // the remainder forms PACKInfo. For example, InfoLen 80 gives 40 bytes: 20
                        // and 20.
                        int textLength = _rpack.InfoLen / 2;
                        var bytesForString1 = new byte[20];
                        // isHasInfo becomes true only when textLength exceeds 20, that is when
                        // InfoLen is above 40.
                        var isHasInfo = false;
                        var bytesForString2Length = textLength - 20;
                        var bytesForString2 = new byte[Math.Max(bytesForString2Length, 0)];
                        //解析bms
                        string bmsInfo = string.Empty;
                        string packInfo = string.Empty;
                        // Characters are taken one index at a time. Indexes 0 to 19 go to bmsInfo
                        // and the rest go to packInfo. Substring throws if the decoded payload is
                        // shorter than textLength.
                        for (int i = 0; i < textLength; i++)
                        {
                            //前20位
                            if (i <= 19)
                            {
                                // The whole payload is decoded as ASCII again for every character,
                                // and one character is taken at i. Bytes must therefore cover at
                                // least textLength characters.
                                string asciiChar = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += asciiChar;
                            }
                            else
                            {
                                isHasInfo = true;
                                if ((i - 20) < bytesForString2Length)
                                {
                                    string asciiChar = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += asciiChar;
                                }
                            }
                        }
                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // When there is no second part, PACKInfo is left untouched and keeps
                        // whatever a previous reply set. For example, InfoLen 40 gives textLength
                        // 20, so only BMSInfo is replaced.
                        if (isHasInfo)
                        {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }
                        BmsInstance.BMSInfo = bmsInfo;
                    }
                    break;
                //A0 读取板子的某一天记录
                case 0xA1:
                    // One stored record arrives per reply. An empty payload marks the end and
                    // clears IsReadBoardRecords, and so do a null payload and any parse exception.
                    // The layout is 6 time bytes, a cell count n, 2n cell bytes, a temperature
                    // count m, 2m temperature bytes, four 16-bit values, five status bytes and an
                    // optional instruction byte.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                            else
                            {
                                var record = new LorlaTec.Model.SinglePackData();
                                // Every record built here is tagged as pack 1, independent of
                                // SelectPack or the packet address.
                                record.PackNo = 1;
                                int position = 0;
                                //添加日期
                                string finDateTime = "";
                                // The year byte is offset by 2000, and the month, day and time
                                // fields are appended without zero padding. A month of 3 therefore
                                // shows as "3", unlike the 0xB1 branch, which pads it to "03".
                                finDateTime += _rpack.Bytes[position++] + 2000;
                                finDateTime += "-";
                                finDateTime += _rpack.Bytes[position++];
                                finDateTime += "-";
                                finDateTime += _rpack.Bytes[position++];
                                //添加时间
                                finDateTime += " ";
                                finDateTime += _rpack.Bytes[position++];
                                finDateTime += ":";
                                finDateTime += _rpack.Bytes[position++];
                                finDateTime += ":";
                                finDateTime += _rpack.Bytes[position++];
                                record.DataTime = finDateTime;//时间
                                // The sequence number is 1-based and is read from BoardData's
                                // count on the calling thread, while the record is added to
                                // BoardData later on the UI thread.
                                record.Index = BmsInstance.BoardData.Count() + 1;//序号
                                                                             //单体电池个数
                                int numOfSingleBat = _rpack.Bytes[position++];
                                for (int i = 0; i < numOfSingleBat; i++)
                                {
                                    // Two bytes form one big-endian value, high byte first. 0x0C
                                    // followed by 0xE4 gives 3300, which is stored raw without
                                    // scaling.
                                    var cellVoltage = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                                    record.SingleBMSVoltages.Add(cellVoltage);
                                }
                                //温度个数
                                int temperatureCount = _rpack.Bytes[position++];
                                for (int i = 0; i < temperatureCount; i++)
                                {
                                    ushort rawTemperature = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                                    // Temperatures use the same offset as the live data. A raw
                                    // 2980 gives 25.0.
                                    var temperature = (rawTemperature - 2730) / 10.0;
                                    record.Temperatures.Add(temperature);
                                }
                                //电流
                                record.Current = (short)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]) / 100.0;
                                //电压 校准
                                record.TotalVoltage = ((ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++])) / 1000.0;
                                //剩余容量
                                record.RemainingCapacity = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]) * 10;
                                //总容量
                                record.FullCapacity = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]) * 10;
                                //SOC
                                var soc = Math.Round(record.RemainingCapacity / record.FullCapacity * 100, 0);
                                // After rounding to a whole number, SOC is clamped into the range
                                // 0 to 100.
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                record.SOC = soc;
                                var protect1 = _rpack.Bytes[position++];
                                var protect2 = _rpack.Bytes[position++];
                                var fault = _rpack.Bytes[position++];
                                var alarm1 = _rpack.Bytes[position++];
                                var alarm2 = _rpack.Bytes[position++];
                                byte instructionState = 0;
                                // The trailing instruction byte is optional. It is read only if at
                                // least one byte remains after the five status bytes, and
                                // otherwise 0 is passed to GetProtectStr.
                                if (_rpack.Bytes.Count() >= (position + 1))
                                {
                                    //o6
                                    instructionState = _rpack.Bytes[position++];
                                }
                                //计算最大最小值
                                record.SingleMaxVoltage = record.SingleBMSVoltages.Max();
                                // Max and Min throw on an empty cell list. A record with a cell
                                // count of 0 therefore lands in the catch block below and ends the
                                // record reading.
                                record.SingleMinVoltage = record.SingleBMSVoltages.Min();
                                //计算压差
                                record.SingleVoltageDiff = record.SingleMaxVoltage - record.SingleMinVoltage;
                                // A record carries a single fault byte, so 0 is supplied as the
                                // second fault byte.
                                record.ErrMsg = GetFaultStr(fault, 0);
                                record.ProtectMsg = GetProtectStr(protect1, protect2, instructionState);
                                record.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                                // A column-generation request goes out with the cell and
                                // temperature counts of this record whenever the flag is false.
                                // This branch never sets the flag itself.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                {
                                    //根据单体个数和温度个数动态生成温度列
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(record.SingleBMSVoltages.Count(), record.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added and the grid is told to scroll to the last
                                // row inside the same UI callback, so the scroll request follows
                                // the add.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(record);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });

                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure, such as a payload that ends early, stops the reading
                            // loop. The exception is not logged.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1://BMS时间
                    if (_rpack.Bytes != null)
                    {
                        // The payload must have at least 6 bytes: year offset by 2000, then month,
                        // day, hour, minute and second. The fields after the year are padded to
                        // two digits, so a month of 3 shows as "03".
                        GlobalMaster.RestoreStatus();
                        //添加日期
                        string finDateTime = "";
                        finDateTime += _rpack.Bytes[0] + 2000;
                        finDateTime += "-";
                        finDateTime += _rpack.Bytes[1].ToString("D2");
                        finDateTime += "-";
                        finDateTime += _rpack.Bytes[2].ToString("D2");
                        //添加时间
                        finDateTime += " ";
                        finDateTime += _rpack.Bytes[3].ToString("D2");
                        finDateTime += ":";
                        finDateTime += _rpack.Bytes[4].ToString("D2");
                        finDateTime += ":";
                        finDateTime += _rpack.Bytes[5].ToString("D2");
                        BmsInstance.BMSTime = finDateTime;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                #region MOS MODE setting
                // This region handles the configuration sequence. Even command codes are write
                // acknowledgements and odd codes are read replies that carry values. A nonzero num
                // clears ShowExecuting and flashes ShowErr inside the started task, but ReadStatu
                // is still advanced, and read replies are still parsed. The step numbers do not
                // follow code order; for example 0xD6 is step 3 and 0xD4 is step 4.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(()=> { 
                                BmsInstance.ShowExecuting = false;
                            BmsInstance.ShowErr = true;
                            System.Threading.Thread.Sleep(2000);
                            BmsInstance.ShowErr = false;}));
                        }
                     
                        // The step label is the localized "Writing" text followed by the step
                        // counter out of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout is 8 bytes: an enable byte, warning, protection and recovery
                        // as 16-bit values, and a delay byte. Thresholds are divided by 1000 and
                        // formatted with three decimals, so 3650 becomes "3.650". The delay is
                        // multiplied by 100, so 20 becomes "2000". FormCfg1[0] receives the
                        // values.
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[position++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100) + "");
                    }
                    break;
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout and scaling are the same as 0xD1, but the values go to
                        // FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[position++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100) + "");
                    }
                    break;
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout and scaling are the same as 0xD1, with FormCfg1[2] as the
                        // target.
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[position++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100) + "");
                    }
                    break;
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout and scaling are the same as 0xD1, with FormCfg1[3] as the
                        // target.
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protection / 1000.0, 3).ToString("F3"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        var delay = _rpack.Bytes[position++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100) + "");
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout is 6 bytes: an enable byte, two 16-bit values and a delay
                        // byte. The two current values are stored raw without scaling, and only
                        // the delay is multiplied by 100, so 5 becomes 500. They go to BmsCfgs[0].
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[position++] != 0;
                        ushort warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);//充电电流
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);//限流值
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                        byte delay = _rpack.Bytes[position++];//延时时间
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[position++] != 0;
                        // These values are read as signed 16-bit numbers and stored as their
                        // absolute value, so 0xFF 0x9C gives -100, which is stored as 100. They go
                        // to BmsCfgs[2], not BmsCfgs[1]; BmsCfgs[1] is filled by 0xAF.
                        short warning = (short)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);//放电电流
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        short protection = (short)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);//限流值
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                        byte delay = _rpack.Bytes[position++];//延时时间
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout is 13 bytes: one enable byte followed by two groups of
                        // warning, protection and recovery values. Each value is divided by 10,
                        // rounded, reduced by 273 and formatted with two decimals, so 3231 becomes
                        // 50.1, shown as "50.10". The first group goes to FormCfg2[0].
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        // One enable byte covers both groups, so FormCfg2[2] copies the enable
                        // state of FormCfg2[0]. Its three thresholds start at byte 7.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout is the same as 0xDD. The first group goes to FormCfg2[1], and
                        // the second group goes to FormCfg2[3], which shares the same enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The value is read as signed and stored as its absolute value in
                        // Configs[3]. The following byte is multiplied by 25, so 4 becomes 100,
                        // and is stored in Configs[4] of the same BmsCfgs[2] group.
                        short protection = (short)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);//充电电流-高温
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                        byte delay = _rpack.Bytes[position++];//放电高温降低恢复温度
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // Only byte 0 is read, and position is not advanced because nothing
                        // follows. The value is multiplied by 25, so 8 becomes 200.
                        byte shortCircuitDelay = _rpack.Bytes[position];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The rated capacity is divided by 1000, so 50000 becomes 50.0. The
                        // standby time that follows is stored raw. Both go to BmsCfgs[3].
                        ushort capacityOfRatedValue = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(capacityOfRatedValue / 1000.0);//额定容量
                        ushort standbyTime = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(standbyTime);//待机时间
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The coefficient is divided by 1000, so 950 becomes 0.95. The capacity
                        // that follows is stored raw.
                        ushort chargeCoefficient = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(chargeCoefficient / 1000.0);//充电系数
                        ushort capacityOfReal = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(capacityOfReal);//实际容量
                    }
                    break;
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // The layout is 5 bytes: a coefficient divided by 1000, a raw 16-bit rise
                        // value and a raw single-byte temperature, all stored in BmsCfgs[1].
                        ushort chargeCoefficient = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(chargeCoefficient / 1000.0);//充电系数
                        ushort rise = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(rise);//升温速度
                        byte temperature = _rpack.Bytes[position++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(temperature);//最高恒定容量温度
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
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
                        int position = 0;
                        // A single group of 7 bytes follows: an enable byte and three thresholds,
                        // converted the same way as in 0xDD and stored in FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        // In this branch ShowExecuting is cleared on the calling thread whatever
                        // num holds, and ReadStatu is emptied instead of receiving a step label.
                        GlobalMaster.RestoreStatus();
                     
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
                        GlobalMaster.RestoreStatus();
                   
                           // As in 0xE6, this branch clears ShowExecuting at once and empties
                           // ReadStatu. That is why the error task below only toggles ShowErr.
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
                        int position = 0;
                        //放电保护
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[position++] != 0;
                        var warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        var protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        var recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                        //充电保护
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        warning = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        protection = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protection / 10.0, 2) - 273).ToString("F2"));
                        recovery = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is three 16-bit values, each multiplied by 10 before being
                        // stored, so 25 becomes 250. The success flash runs whatever num holds.
                        int position = 0;
                        //读取电流
                        var chargeCurrent = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = chargeCurrent * 10;
                        var dischargeCurrent = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = dischargeCurrent * 10;
                        //读取温度
                        var temp = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp * 10;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                #endregion
                #region SOC/SOH
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A single 16-bit count is stored raw in SystemCfgs[3].
                        int position = 0;
                        //读取跳批数量
                        var count = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = count;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));

                    }
                    break;
                #endregion
                #region 221017
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int position = 0;
                        // Only a payload of exactly 3 bytes, holding the CAN, RS485 and mode
                        // values, is accepted. Any other length sets all three fields to -1.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[position++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[position++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[position++];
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
                        int position = 0;
                        // The layout is a count followed by that many CAN serial bytes, then a
                        // second count followed by that many RS485 serial bytes. The items are
                        // appended to whatever the lists already hold, because this code does not
                        // clear them.
                        var name1Count = _rpack.Bytes[position++];
                        BmsInstance.CANProtocolNumber = name1Count;
                        for (int i = 0; i < name1Count; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[position++]));
                        }
                        var name2Count = _rpack.Bytes[position++];
                        BmsInstance.RS485ProtocolNumber = name2Count;
                        for (int i = 0; i < name2Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[position++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int position = 0;
                        var name = string.Empty;
                        var nameCount = _rpack.Bytes[position++];
                        // Three PACKCOMMAND bytes steer the decoding. [0] = 0 selects ASCII names,
                        // [1] = 1 targets the RS485 list and any other value targets the CAN list,
                        // and [2] must equal the name count in the payload, otherwise the whole
                        // reply is ignored.
                        var isUseAscll = _rpack.PACKCOMMAND[0] == 0x00;
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            var cprotocol = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount; i++)
                            {
                                // Each entry is one serial byte followed by a name that ends at a
                                // NUL byte or at the end of the payload.
                                var protocolNumber = _rpack.Bytes[position++];
                                var protocolName = "";
                                if (isUseAscll)
                                {
                                    while (position < _rpack.Bytes.Length)
                                    {
                                        var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, position++, 1);
                                        if (character == "\0")
                                            break;
                                        protocolName += character;
                                    }
                                }
                                else
                                {
                                    var bytes = new List<byte>();
                                    while (position < _rpack.Bytes.Length)
                                    {
                                        var nameByte = _rpack.Bytes[position++];
                                        if (nameByte == 0x00)
                                            break;
                                        bytes.Add(nameByte);
                                    }
                                    // BitConverter yields uppercase hex, so the test is true when
                                    // the first name byte lies between 0xE0 and 0xEF. Such names
                                    // are decoded as UTF-8 and all others as GB2312. An empty name
                                    // produces an empty hex string, which takes the GB2312 path.
                                    var isE = BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E");
                                    if (isE)
                                        protocolName = System.Text.Encoding.UTF8.GetString(bytes.ToArray());
                                    else
                                        protocolName = System.Text.Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                                }
                                // Names are matched to existing items by serial. A serial that
                                // 0x60 did not add is dropped without notice.
                                var protocolItem = cprotocol.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int position = 0;
                        // The payload must be exactly 2 bytes, a CAN serial and an RS485 serial.
                        // Each serial is turned into its position in the matching list. If no item
                        // matches, the previous setting stays. Mode becomes -2 in both branches,
                        // distinct from the -1 that 0xEB uses.
                        if (_rpack.Bytes.Length == 2)//是否都为新适配
                        {
                            var canProtocol = _rpack.Bytes[position++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count; i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485Protocol = _rpack.Bytes[position++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count; i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485Protocol)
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
                #endregion

                #region 230616 新增
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // This group of replies does not call RestoreStatus. Instead it zeroes the
                        // communication counter for SerialConnectViewModel.SelectPack and sets
                        // Analysed. On failure (num not 0) nothing is parsed.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {

                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            int position = 0;
                            // The first byte decides the outcome: 0x01 means data follows, 0x00
                            // flashes the unsupported indicator, and any other value flashes the
                            // error indicator.
                            if (_rpack.Bytes[position++] == 0x01)
                            {
                                var cmdStatus = _rpack.Bytes[position++];
                                // The connection status byte maps to a localized text. Values
                                // above 0x04 show the literal text "Unknown".
                                switch (cmdStatus)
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
                                //mac地址
                                var macBytes = new byte[6];
                                // The six bytes after the status are formatted as 12 uppercase hex
                                // characters without separators.
                                System.Array.Copy(_rpack.Bytes, position, macBytes, 0, 6);
                                var macStr = BitConverter.ToString(macBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macStr;
                                position += 6;
                                //解析bms型号
                                var bmsTypeLen = _rpack.Bytes[position++];
                                // Each string field is a length byte followed by that many ASCII
                                // bytes, with NULs and spaces removed. position advances by the
                                // stated length, so a wrong length shifts every later field.
                                var bmsType = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, position, bmsTypeLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = bmsType;
                                position += bmsTypeLen;
                                //解析电芯厂商
                                var bmsTypeLen2 = _rpack.Bytes[position++];
                                var bmsType2 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, position, bmsTypeLen2).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = bmsType2;
                                position += bmsTypeLen2;
                                //解析信号强度
                                var signal = _rpack.Bytes[position++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = signal.ToString();
                                //解析ssid长度
                                var ssidLen = _rpack.Bytes[position++];
                                var ssid = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, position, ssidLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;
                                position += ssidLen;
                                //解析密码长度
                                var passwordCount = _rpack.Bytes[position++];
                                // The password is the last field, so position is not advanced
                                // after it. If a stated length runs past the end of the payload,
                                // GetString throws.
                                var password = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, position, passwordCount).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;
                                Task.Factory.StartNew(new Action(() => {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                            else if (_rpack.Bytes[position - 1] == 0x00)
                            {
                                Task.Factory.StartNew(new Action(() => {

                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {

                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            int position = 0;
                            // On status 0x01, a length-prefixed ASCII token follows and is stored
                            // in SystemCfgs[9]. The status handling matches 0x64.
                            if (_rpack.Bytes[position++] == 0x01)
                            {
                                //解析Token
                                var tokenLen = _rpack.Bytes[position++];
                                var token = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, position, tokenLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = token;
                                Task.Factory.StartNew(new Action(() => {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                }));
                            }
                            else if (_rpack.Bytes[position - 1] == 0x00)
                            {
                                Task.Factory.StartNew(new Action(() => {

                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case 0x67:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {

                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            // This reply uses fixed offsets: byte 5 is the result, bytes 3 and 4
                            // form a big-endian code, and byte 8 is the signal value. Unlike 0x64
                            // and 0x66, a result of 0x00 means success and 0x01 means unsupported.
                            if (_rpack.Bytes[5] == 0x00)
                            {
                                var code = (_rpack.Bytes[3] << 8) + _rpack.Bytes[4];
                                switch (code)
                                {
                                    //正确
                                    case 0x0F03:
                                        Task.Factory.StartNew(new Action(() => {

                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));
                                        break;
                                    //解析蓝牙信号
                                    case 0x0F04:
                                        {
                                            // A nonzero signal byte is shown as its value with the
                                            // " dbm*(-1)" suffix, so 65 is shown as "65 dbm*(-1)".
                                            // A zero value stores the localized name text with the
                                            // error text and flashes the error indicator.
                                            if (_rpack.Bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(new Action(() => {

                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                }));
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") +
                                                    ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(new Action(() => {

                                                    BmsInstance.ShowErr = true;
                                                    System.Threading.Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                }));
                                            }
                                        }
                                        break;
                                    //解析wifi信号
                                    case 0x0F05:
                                        {
                                            // The WiFi signal follows the same rule as Bluetooth,
                                            // but it is written to SystemCfgs[11] and uses the
                                            // SSID label when the value is 0.
                                            if (_rpack.Bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(new Action(() => {

                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                }));
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") +
                                                     ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(new Action(() => {

                                                    BmsInstance.ShowErr = true;
                                                    System.Threading.Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                }));
                                            }
                                        }
                                        break;
                                    // Any other code flashes the error indicator and leaves the
                                    // configuration unchanged.
                                    default:
                                        Task.Factory.StartNew(new Action(() => {

                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                        break;
                                }
                            }
                            else if (_rpack.Bytes[5] == 0x01)
                            {
                                Task.Factory.StartNew(new Action(() => {
                                    BmsInstance.ShowUnSup = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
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
                    break;
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() => {

                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        else
                        {
                            int position = 0;
                            // The layout is 4 bytes: a clock-source byte, an MCU-status byte and a
                            // 16-bit operating time. A 0 in either of the first two bytes selects
                            // the first text. The time is shown as a decimal string.
                            BmsInstance.MCUFreqClockType = _rpack.Bytes[position++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") :
                                ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[position++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") :
                                ResourceManager.Current.GetStringResourceByKey("abnormal");
                            var uintTime = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                            BmsInstance.InternalMCUOperatingTime = uintTime.ToString();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                    }
                    break;
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int position = 0;
                        //读取输出功率限制值
                        var outPower = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[13].Configs[0].SetValue = outPower;
                        //读取功率限制周期
                        var cycle = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[13].Configs[1].SetValue = cycle / 1000.0;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int position = 0;
                        //读取输入功率限制值
                        var outPower = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[14].Configs[0].SetValue = outPower;
                        //读取功率限制周期
                        var cycle = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[14].Configs[1].SetValue = cycle / 1000.0;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xF4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int position = 0;
                        //读取静态工作电流
                        var current = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[15].Configs[0].SetValue = current;
                        //读取待机最大时间
                        var cycle = (ushort)((_rpack.Bytes[position++] << 8) + _rpack.Bytes[position++]);
                        BmsInstance.SystemCfgs[15].Configs[1].SetValue = cycle / 1000.0;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A reply is judged only when num is 0, the payload is longer than 25
                        // bytes and byte 0 is 0xE5. Any other reply in this case just releases the
                        // pending status without showing anything.
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xe5)
                            {
                                var resetReplyPrefix = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                // The first 25 bytes are compared with the fixed prefix above. A
                                // match flashes success and anything else flashes the error
                                // indicator. The break that follows leaves the switch exactly as
                                // the outer one would.
                                if (_rpack.Bytes.Take(25).SequenceEqual(resetReplyPrefix))
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                else
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                break;
                            }
                        }
                    }
                    break;
                #endregion
                default:
                    // Commands without their own case fall back to the result code. A nonzero num
                    // flashes the error indicator and 0 flashes success. RestoreStatus runs in
                    // both paths, and a null payload does nothing at all.
                    if (_rpack.Bytes != null)
                    {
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
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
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
