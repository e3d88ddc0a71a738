/*
 * Decodes one response packet from a battery management unit over the serial link and writes the
 * results into the shared BmsInstance state that the monitoring and settings views read. The
 * command byte selects a branch. Each branch checks that a payload exists, then reads fixed
 * offsets or big-endian 16-bit words, scales them, and stores them in monitoring data, pack
 * states, parameter forms, protocol lists or text fields. Most branches call
 * GlobalMaster.RestoreStatus once the reply is taken; a few reset TaskManager's communication
 * counter and set its Analysed flag instead. Replies that cannot be parsed raise
 * TaskManager.errIndex. Result feedback uses ShowSuccess, ShowErr and ShowUnSup flags that
 * background tasks raise and then clear after one or two seconds, and changes to bound collections
 * are queued on the UI dispatcher.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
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
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// PACE 232协议
    /// </summary>
    public partial class TALREBEX_232_BP_V29 : RS232Protocal
    {
        /// <summary>
        /// 解析BMS返回命令
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte picks exactly one branch. Commands with no case of their own go to
            // default, which only reports success or error from the status byte num.
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // An execution acknowledgement. A status of 0x09 is treated as a refusal and shows
                // a warning notice. Any other status counts as success and shows the success
                // indicator.
                case 0x63:
                    #region 执行返回
                    // Both paths call RestoreStatus. The refusal path shows its notice through
                    // CheckBeginInvokeOnUI, so the call works on whichever thread delivered the
                    // packet.
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                        // Returning here skips the success pulse below, so a refused command never
                        // shows success and a warning together.
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // The pulse runs on a pool thread, so the one-second sleep does not block
                    // packet handling. If two replies arrive within a second, the first task
                    // clears ShowSuccess while the second pulse is still running.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                #endregion
                // Protocol identification reply. Payloads shorter than 20 bytes are ignored and
                // RestoreStatus is not called. Otherwise the whole payload is decoded as ASCII and
                // every NUL and space is removed. For example, "AB 12" followed by NULs becomes
                // "AB12".
                case 0x00:
                    #region 获取协议
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                #endregion
                // The pack count is read from byte 0 only, so the payload must contain at least
                // one byte. InitPACKS runs before RestoreStatus.
                case 0x90:
                    #region 获取Pack个数
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                #endregion
                // Live analog data for the selected pack. Only packs[0] of the parsed frame is
                // used. Every value is written to MonitoringData[SelectPack - 1], so SelectPack
                // counts from 1: SelectPack 1 writes entry 0. SelectPack must lie between 1 and
                // the size of MonitoringData, because this branch has no try block.
                case 0x42:
                    #region 获取模拟数据
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog cAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // A frame whose first pack did not parse goes to the else branch. That
                        // branch logs only if logging is enabled, but always raises errIndex.
                        if (cAnalog != null && cAnalog.packs[0] != null)
                        {
                            double sum = 0;
                            // Records which pack address answered, so the rest of the program can
                            // tell where the current values came from.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double val in cAnalog.packs[0].SingleBatteryVoltages)
                            {
                                sum += val;
                            }
                            // Pack voltage is divided by 1000 and pack current by 100. For
                            // example, raw 52340 becomes 52.34 and raw -1250 becomes -12.5. The
                            // sign of SelectCurrent is read again by the 0x44 branch to set the
                            // charge and discharge current flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = cAnalog.packs[0].PackAllVoltage / 1000.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = cAnalog.packs[0].PackCurrent / 100.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = cAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = cAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = cAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = cAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = cAnalog.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack voltage and pack current above, 1000 and 100. Capacities, SOH,
                            // SOC and cycles are stored unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = cAnalog.packs[0].IndependentVoltage / 1000.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = cAnalog.packs[0].IndependentCurrent / 100.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = cAnalog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = cAnalog.packs[0].AllRemainingCapacity;
                            // The cell list is rebuilt and the cell statistics recomputed only
                            // when the frame reports at least one cell. With BatteryNum 0, the
                            // previous list and the previous max, min and difference values stay
                            // as they were.
                            if (cAnalog.packs[0].BatteryNum > 0)
                            {
                                // The rebuild is queued on the UI dispatcher with BeginInvoke, so
                                // it can finish after the max and min lines below have run. Those
                                // lines read cAnalog and not the collection, so this ordering does
                                // not affect them.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // (written by the 0x44 branch) are copied out before Clear.
                                    // They are then reapplied by position, so alarm state survives
                                    // each analog refresh.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < cAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are carried over only when the new cell
                                            // count is no larger than the saved count. For
                                            // example, 16 saved with 16 new keeps all flags, but
                                            // 16 saved with 20 new sets every cell to alarm 0 and
                                            // not balanced. Cells are numbered from 1.
                                            // SingleBatteryVoltages must hold at least BatteryNum
                                            // entries.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, cAnalog.packs[0].SingleBatteryVoltages[i], (PACKData.AlarmEnum)(cAnalog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : 0), cAnalog.packs[0].BatteryNum <= balances.Count ? balances[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, or a fill after the list was emptied. There
                                        // are no earlier flags, so cells are created from number
                                        // and voltage only.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < cAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, cAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min scan the whole SingleBatteryVoltages array, not only
                                // its first BatteryNum entries.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = cAnalog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = cAnalog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, and adding 1 gives a
                                // 1-based cell number. For example, voltages 3301, 3310, 3298 give
                                // a max at cell 2, a min at cell 3, and a difference of 12 in the
                                // array's own units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(cAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(cAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference uses the unscaled array values, unlike
                                // AllVoltage, which is divided by 1000.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage);
                            }

                            // Temperature sensors follow a fixed order. All sensors but the last
                            // two are numbered probes, the next-to-last gets the MOS header and
                            // the last gets the ENV header. For TemperatureNum 6, indices 0 to 3
                            // become probes 1 to 4, index 4 is MOS and index 5 is ENV.
                            if (cAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // As with the cells, existing alarms are saved and reapplied.
                                    // Here the check is made per index: an index below the old
                                    // count keeps its alarm and higher indices get 0. The cells
                                    // instead either keep all their flags or none.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < cAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < cAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Each reading is converted as (raw - 2730) * 0.1
                                                // and rounded to one decimal. For example, raw 2981
                                                // becomes 25.1 and raw 2730 becomes 0.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((cAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == cAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((cAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                            else if (i == cAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((cAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)(i < alarms.Count() ? alarms[i] : 0)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill with no earlier temperature alarms. Labels
                                        // and the conversion are the same as in the branch above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < cAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < cAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((cAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (i == cAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((cAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                            else if (i == cAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((cAnalog.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is set after all scalar fields are written.
                            // The queued cell and temperature rebuilds may still be pending on the
                            // dispatcher at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is reached only on the success path. A frame that
                            // fails to parse leaves the status unchanged and is counted in
                            // errIndex.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Log writes depend on the SysConfig.Log setting. The error counter
                            // below is raised whether or not logging is enabled.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            ++BootStrapper.Resolve<TaskManager>().errIndex;
                        }
                    }
                    break;
                #endregion
                // Alarm and status frame. The whole branch is wrapped in try/catch, so a short
                // payload or an index past a list ends up logged and counted in errIndex instead
                // of escaping AnalyseData.
                case 0x44:
                    #region 获取故障
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms cPACKAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // Same handling as an unparsed 0x42 frame. The break here leaves the
                            // switch from inside the try block.
                            if (cPACKAlarms == null || cPACKAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                ++BootStrapper.Resolve<TaskManager>().errIndex;
                                break;
                            }
                            BmsInstance.VAlarm = cPACKAlarms.packs[0].PACKAllVoltage;
                            // The two equalisation bytes are passed to BalancedStatus2Array,
                            // EqualisationStates1 first. The result is indexed per cell below, so
                            // it must hold at least as many entries as SingleBatteryAlarms.
                            bool[] IsBalanced = BalancedStatus2Array(new byte[] { cPACKAlarms.packs[0].EqualisationStates1, cPACKAlarms.packs[0].EqualisationStates2 });
                            // Per-cell alarms and balance flags are written only when the alarm
                            // count equals the cell count that the 0x42 branch built. A 0x44 frame
                            // that arrives before any 0x42 frame, or with a different count,
                            // leaves the cells untouched. These writes run on the calling thread,
                            // not the dispatcher.
                            if (cPACKAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == cPACKAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < cPACKAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = cPACKAlarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = IsBalanced[i];
                                }
                            }
                            // Temperature alarms use the same rule: they are written only when
                            // their count matches the temperature list.
                            if (cPACKAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == cPACKAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < cPACKAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = cPACKAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // ProtectStates2 bit 0x80 sets FullyCharge. ProtectStates3 bit 0x01
                            // sets BTStatus and bit 0x02 sets WIFIStatus. For example,
                            // ProtectStates3 = 0x03 sets both BTStatus and WIFIStatus.
                            BmsInstance.PackStates.FullyCharge = (cPACKAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            BmsInstance.PackStates.BTStatus = (cPACKAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (cPACKAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                            // InstructionsStates bits: 0x01 Limit, 0x02 charge MOS, 0x04 discharge
                            // MOS, 0x20 ACin, 0x80 heater. For example, 0x26 turns on charge MOS,
                            // discharge MOS and ACin, and leaves Limit and heater off.
                            BmsInstance.PackStates.UpdateChargeMOSState((cPACKAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((cPACKAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((cPACKAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (cPACKAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (cPACKAlarms.packs[0].InstructionsStates & 0x01) == 0x01;

                            // ControlStates bits: 0x40 is system lock and 0x01 is beep alarm, each
                            // enabled when the bit is set. Bits 0x20 (LED alarm) and 0x10 (limit)
                            // are inverted, meaning enabled when the bit is clear. For example,
                            // 0x21 gives LED alarm off, limit on, beep on and lock off.
                            BmsInstance.PackStates.UpdateSystemLockEnable((cPACKAlarms.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge current flags come from SelectCurrent
                            // stored by the last 0x42 frame, not from this frame. A current of
                            // exactly zero sets both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable((cPACKAlarms.packs[0].ControlStates & 0x20) != 0x20);
                            BmsInstance.PackStates.UpdateLimitEnable((cPACKAlarms.packs[0].ControlStates & 0x10) != 0x10);
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((cPACKAlarms.packs[0].ControlStates & 0x01) == 0x01);
                            // The fault, protection and warning texts are stored in per-pack
                            // arrays at SelectPack - 1, then copied to the Current properties the
                            // view shows. Unlike the history branch, protection here also receives
                            // ProtectStates3.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(cPACKAlarms.packs[0].ErrStates, cPACKAlarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(cPACKAlarms.packs[0].ProtectStates1, cPACKAlarms.packs[0].ProtectStates2, cPACKAlarms.packs[0].InstructionsStates, cPACKAlarms.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(cPACKAlarms.packs[0].AlarmStates1, cPACKAlarms.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // A one-shot copy. While DefaultStatus is set, the first successful
                            // frame stores the inverse of ControlStates bit 0x08 into system
                            // config "0x99_0809" and then clears the flag, so later frames leave
                            // that setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (cPACKAlarms.packs[0].ControlStates & 0x08) != 0x08;
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            // Includes the exception text in the log. The error counter is raised
                            // either way, exactly as in the parse-failure path.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            ++BootStrapper.Resolve<TaskManager>().errIndex;
                        }
                    }
                    break;
                #endregion
                // Firmware version. Exactly the first 20 bytes are decoded, so the payload must
                // hold at least 20 bytes. NULs and spaces are removed as in the protocol reply.
                case 0xC1:
                    #region 获取固件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = version;
                    }
                    break;
                #endregion
                // The last 10 bytes hold the hardware version and everything before them holds the
                // software version. For example, a 30-byte payload splits into bytes 0 to 19 and
                // 20 to 29. The payload must hold at least 10 bytes, or len becomes negative.
                case 0xC6:
                    #region Pack固件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int len = _rpack.Bytes.Length - 10;
                        string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, len).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = version;
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, len, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                #endregion
                // Information text. The number of characters taken is half of InfoLen. The first
                // 20 characters become BMSInfo and characters 20 to infolen - 1 become PACKInfo.
                // For example, InfoLen 80 gives infolen 40, split 20 and 20.
                case 0xC2:
                    #region 获取BMS信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int infolen = _rpack.InfoLen / 2;
                        byte[] firstArray = new byte[20];
                        // The flag is set once any index of 20 or more is visited, so PACKInfo is
                        // replaced only when infolen exceeds 20. Shorter replies keep the previous
                        // PACKInfo.
                        bool flag = false;
                        int sublen = infolen - 20;
                        byte[] secondArray = new byte[Math.Max(sublen, 0)];
                        string strFirst = string.Empty;
                        string strSecond = string.Empty;
                        for (int i = 0; i < infolen; i++)
                        {
                            if (i <= 19)
                            {
                                // The payload is decoded as ASCII and character i taken, so the
                                // payload must hold at least infolen bytes.
                                string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strFirst += str;
                            }
                            else
                            {
                                flag = true;
                                if (i - 20 < sublen)
                                {
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strSecond += str;
                                }
                            }
                        }
                        strFirst = strFirst.Replace("\0", "").Replace(" ", "");

                        if (flag)
                        {
                            strSecond = strSecond.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strSecond;
                        }
                        BmsInstance.BMSInfo = strFirst;
                    }
                    break;
                #endregion
                case 0xA1:
                    #region 获取历史记录
                    // One stored history record per reply; the caller repeats the request while
                    // IsReadBoardRecords stays true. A null payload, an empty payload or any parse
                    // exception sets the flag false and ends the reading.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //之前有返回值，现在不返回，结束循环
                        if (_rpack.Bytes.Length == 0)
                        {
                            // An empty payload returns before anything is parsed, after
                            // RestoreStatus has already run.
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            byte[] data = _rpack.Bytes;
                            // Record layout: six time bytes, a cell count n with n words, a sensor
                            // count m with m words, then four words (current, total voltage,
                            // remaining and full capacity), four status bytes, one byte read as
                            // checksum, and an optional equalisation byte. With n = 16 and m = 4
                            // that is 61 bytes, or 62 with the optional byte.
                            SinglePackData singlePackData = new SinglePackData();
                            singlePackData.PackNo = 1;
                            int index = 0;
                            string strTime = string.Empty;
                            // Byte 0 plus 2000 gives the year. The other five fields are appended
                            // as plain numbers without zero padding, unlike the time reply 0xB1.
                            strTime += ((int)data[index++] + 2000).ToString();
                            strTime += "-";
                            strTime += (data[index++]);
                            strTime += "-";
                            strTime += (data[index++]);
                            strTime += (" ");
                            strTime += (data[index++]);
                            strTime += (":");
                            strTime += (data[index++]);
                            strTime += (":");
                            strTime += (data[index++]);
                            singlePackData.DataTime = strTime;
                            // Row numbers start at 1 and follow the count of rows already in
                            // BoardData, so the first record of an empty grid gets Index 1.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                            int cmdLength = data[index++];
                            for (int i = 0; i < cmdLength; i++)
                            {
                                // Words are big-endian. C# evaluates the two index++ reads left to
                                // right, so the high byte comes first. For example, 0x0C, 0xE4
                                // gives 3300.
                                singlePackData.SingleBMSVoltages.Add(((data[index++] << 8) + data[index++]));
                            }
                            cmdLength = data[index++];
                            for (int i = 0; i < cmdLength; i++)
                            {
                                // Same offset as the live temperatures but divided by 10 without
                                // rounding. For example, 0x0B, 0xA4 = 2980 gives 25.0.
                                double temp = (((data[index++] << 8) + data[index++]) - 2730) / 10.0;
                                singlePackData.Temperatures.Add(temp);
                            }
                            // The current word is cast to short before scaling so values above
                            // 0x7FFF read as negative. For example, 0xFF, 0x38 gives -200, which
                            // is -2.0. Total voltage is divided by 1000, and both capacities are
                            // multiplied by 10.
                            singlePackData.Current = (short)((data[index++] << 8) + data[index++]) / 100.0;
                            singlePackData.TotalVoltage = ((data[index++] << 8) + data[index++]) / 1000.00;
                            singlePackData.RemainingCapacity = ((data[index++] << 8) + data[index++]) * 10;
                            singlePackData.FullCapacity = ((data[index++] << 8) + data[index++]) * 10;
                            // SOC is rounded to a whole number, and the two checks below clamp it
                            // into the range 0 to 100.
                            double soc = Math.Round(singlePackData.RemainingCapacity / singlePackData.FullCapacity * 100.0, 0);
                            if (soc > 100.0)
                            {
                                soc = 100.00;
                            }
                            if (soc < 0.0)
                            {
                                soc = 0;
                            }
                            singlePackData.SOC = soc;
                            // The four status bytes are read in fixed order. The byte stored in
                            // checksum is passed as the second argument of GetAlarmStr.
                            byte bms_protection_status = data[index++];
                            byte bms_status = data[index++];
                            byte bms_fault_status = data[index++];
                            byte bms_alarm_status = data[index++];
                            byte checksum = data[index++];
                            byte equSatus = 0;
                            // The equalisation byte is read only when the payload reaches that
                            // far. Otherwise 0 is passed to GetProtectStr, and the fourth argument
                            // is null because history records have no ProtectStates3.
                            if (data.Count() >= index + 1)
                            {
                                equSatus = data[index++];
                            }
                            // Max and Min throw on an empty voltage list. A record with cell count
                            // 0 therefore lands in the catch block and ends the reading.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            singlePackData.ErrMsg = GetFaultStr(bms_fault_status, 0);
                            singlePackData.ProtectMsg = GetProtectStr(bms_protection_status, bms_status, equSatus, null);
                            singlePackData.WarnningMsg = GetAlarmStr(bms_alarm_status, checksum);
                            // Sends the cell and temperature counts with the token GenBoardColumn
                            // so the record grid can build its columns. This method only reads
                            // isGenedSaveRecordsCloumn and never sets it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added on the UI dispatcher and the scroll message is sent
                            // after it in the same queued action, so the scroll happens after the
                            // new row exists.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(singlePackData);
                                //通知DataGrid滚动到最后一行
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
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                #endregion
                // Time reply. The payload must hold at least six bytes. Year is byte 0 plus 2000,
                // and the other fields are padded to two digits with D2, so byte 3 prints as "03".
                case 0xB1:
                    #region BMS时间校准
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        string strTime = string.Empty;
                        strTime += ((int)data[0] + 2000).ToString();
                        strTime += "-";
                        strTime += (data[1].ToString("D2"));
                        strTime += "-";
                        strTime += (data[2].ToString("D2"));
                        strTime += (" ");
                        strTime += (data[3].ToString("D2"));
                        strTime += (":");
                        strTime += (data[4].ToString("D2"));
                        strTime += (":");
                        strTime += (data[5].ToString("D2"));
                        BmsInstance.BMSTime = strTime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                // Acknowledgement of a parameter write. Each write acknowledgement (0xD0, D2, D4,
                // D6, D8, DA, DC, DE, E2, E4, A8, B5, AE, E0) only reports errors and advances the
                // "Writing (k/15)" progress text. The matching read reply with the same k fills
                // the form. The step numbers do not follow command order: 0xD6 is step 3 and 0xD4
                // is step 4.
                case 0xD0:
                    #region 设置参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero status clears ShowExecuting and raises ShowErr for two
                        // seconds. The progress text still advances below, so a failed step does
                        // not stop the sequence.
                        if (_rpack.num != 0x00)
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
                #endregion
                // Parameter read reply for FormCfg1[0]: one enable byte, three big-endian words
                // divided by 1000 and shown with three decimals, then a delay byte times 100. For
                // example, 0x0E, 0x74 = 3700 shows "3.700", and delay byte 20 shows "2000". The
                // payload needs at least 8 bytes.
                case 0xD1:
                    #region 获取单体过压保护参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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

                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Any non-zero byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));

                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

                        ushort temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));

                        byte temp4 = data[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((temp4 * 100).ToString());

                    }
                    break;
                #endregion
                case 0xD2:
                    #region 设置参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Same 8-byte layout and scaling as 0xD1, written to FormCfg1[1].
                case 0xD3:
                    #region 获取单体过压恢复参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));

                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

                        ushort temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));

                        byte temp4 = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((temp4 * 100).ToString());
                    }
                    break;
                #endregion
                case 0xD4:
                    #region 设置BMS数据状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Same 8-byte layout and scaling as 0xD1, written to FormCfg1[2].
                case 0xD5:
                    #region 获取单体过压保护解除参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));

                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

                        ushort temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));

                        byte temp4 = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((temp4 * 100).ToString());
                    }
                    break;
                #endregion
                case 0xD6:
                    #region 设置BMS事件状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Same 8-byte layout and scaling as 0xD1, written to FormCfg1[3].
                case 0xD7:
                    #region 获取单体欠压保护参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));

                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));

                        ushort temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp3 / 1000.0, 3).ToString("F3"));
                        byte temp4 = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((temp4 * 100).ToString());
                    }
                    break;
                #endregion
                case 0xD8:
                    #region 设置BMS内核参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Fills BmsCfgs[0]: an enable byte, two unscaled words and a delay byte times 100,
                // 5 bytes in all. For example, delay byte 5 gives 500.
                case 0xD9:
                    #region 获取单体欠压恢复参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp);

                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp2);

                        byte temp4 = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(temp4 * 100);
                    }
                    break;
                #endregion         
                case 0xDA:
                    #region 设置均衡参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Fills BmsCfgs[2], configs 0 to 2. The two words are read as signed shorts and
                // stored as magnitudes, so 0xFF, 0x9C (-100) is stored as 100. A raw word of
                // 0x8000 makes Math.Abs throw OverflowException, which this branch does not catch.
                case 0xDB:
                    #region 获取电池放电过流B参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
                        short temp = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));

                        short temp2 = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp2));

                        byte temp4 = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(temp4 * 100);
                    }
                    break;
                #endregion
                case 0xDC:
                    #region 获取硬件参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Fills two forms from one reply that shares one enable byte: FormCfg2[0] from the
                // first three words and FormCfg2[2] from the next three, 13 bytes in all. Each
                // word is divided by 10, rounded to two places, reduced by 273 and shown with two
                // decimals. For example, raw 3230 gives "50.00".
                case 0xDD:
                    #region 获取电池充电过流参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0;
                        ushort curr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((curr / 10.0), 2) - 273).ToString("F2"));
                        ushort curr2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((curr2 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((curr3 / 10.0), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort curr4 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((curr4 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr5 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((curr5 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr6 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((curr6 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                case 0xDE:
                    #region 设置LCD参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Same 13-byte layout and conversion as 0xDD, filling FormCfg2[1] and then
                // FormCfg2[3] with the shared enable byte.
                case 0xDF:
                    #region 获取电池充电温度参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0;
                        ushort curr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((curr / 10.0), 2) - 273).ToString("F2"));
                        ushort curr2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((curr2 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((curr3 / 10.0), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort curr4 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((curr4 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr5 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((curr5 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr6 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((curr6 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                case 0xE2:
                    #region 设置LED参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Fills BmsCfgs[2] configs 3 and 4, with no enable byte. The first word is read as
                // signed and stored as its magnitude, like 0xDB. The final byte is multiplied by
                // 25, so byte 8 gives 200.
                case 0xE3:
                    #region 获取电池放电过流A参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        short temp = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));

                        byte temp2 = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(temp2 * 25);
                    }
                    break;
                #endregion
                case 0xE4:
                    #region 设置智能风扇参数状态返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Reads one byte times 25 into BmsCfgs[2] config 5. For example, byte 4 gives 100.
                case 0xE5:
                    #region 获取电池放电过流时间参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        byte temp = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(temp * 25);
                    }
                    break;
                #endregion
                case 0xA8:
                    #region 设置AD校准返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Fills BmsCfgs[3] configs 2 and 3. The first word is divided by 1000 and the
                // second is stored as is, so 0x05, 0xDC = 1500 gives 1.5.
                case 0xA0:
                    #region 获取电流AD校准数据定标返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp / 1000.0);
                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp2);
                    }
                    break;
                #endregion
                case 0xB5:
                    #region 电压AD校准数据采集返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Same layout as 0xA0, filling BmsCfgs[3] configs 0 and 1.
                case 0xB6:
                    #region 电压AD校准数据定标返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)temp / 1000.0);
                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp2);
                    }
                    break;
                #endregion
                case 0xAE:
                    #region 电流AD校准数据采集返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Fills BmsCfgs[1]: a word divided by 1000, an unscaled word and one byte passed
                // as an int, 5 bytes in all.
                case 0xAF:
                    #region 电流AD校准数据定标返回
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)temp / 1000.0);
                        ushort temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp2);
                        byte temp3 = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue((int)temp3);
                    }
                    break;
                #endregion
                case 0xE0:
                    #region LCD退出校准模式
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                #endregion
                // Same conversion as 0xDD for FormCfg2[4] only: one enable byte and three words, 7
                // bytes.
                case 0xE1:
                    #region 获取LCD锁屏参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0x00)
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0;
                        ushort curr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((curr / 10.0), 2) - 273).ToString("F2"));
                        ushort curr2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((curr2 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((curr3 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                // The last acknowledgement of the sequence. It clears ShowExecuting on every
                // status, not only on error, and clears the progress text.
                case 0xE6:
                    #region LCD进入校准模式
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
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
                #endregion
                // The last read of the sequence. Like 0xE6 it clears ShowExecuting and the
                // progress text. It then fills FormCfg2[6] first and FormCfg2[5] second, in the
                // reverse of the index order the other paired replies use, sharing one enable byte
                // across 13 bytes.
                case 0xE7:
                    #region 获取PACE屏休眠参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0;
                        ushort curr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((curr / 10.0), 2) - 273).ToString("F2"));
                        ushort curr2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((curr2 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((curr3 / 10.0), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort curr4 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((curr4 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr5 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((curr5 / 10.0), 2) - 273).ToString("F2"));
                        ushort curr6 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((curr6 / 10.0), 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                // Fills SystemCfgs[5] configs 0 to 2 by assigning their SetValue property. Each
                // word is multiplied by 10, so 0x00, 0x32 = 50 gives 500. The payload needs 6
                // bytes. A success pulse follows.
                case 0xA6:
                    #region 获取电池过温保护参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        ushort curr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = curr * 10;
                        ushort curr2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = curr2 * 10;
                        ushort curr3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = curr3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                // Stores one unscaled word in SystemCfgs[3] config 0 and pulses success.
                case 0xED:
                    #region 获取RTC时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        ushort temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                // Port settings are accepted only from a payload of exactly three bytes, read in
                // the order CAN, RS485, mode. Any other length sets all three to -1.
                case 0xEB:
                    #region 获取串口协议端口号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = data[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
                            BmsInstance.ProtocolSetting.Mode = data[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                #endregion
                // Protocol lists: a CAN count followed by that many serial bytes, then an RS485
                // count followed by its serials. For example, 2, 5, 7, 1, 3 gives CAN serials 5
                // and 7 and RS485 serial 3. Items are appended to the existing lists, which this
                // branch does not clear.
                case 0x60:
                    #region 获取透传协议总数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        byte canNum = data[index++];
                        #region CAN总数
                        BmsInstance.CANProtocolNumber = canNum;
                        for (int i = 0; i < canNum; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                        #endregion
                        #region 485总数
                        byte rs485Num = data[index++];
                        BmsInstance.RS485ProtocolNumber = rs485Num;
                        for (int i = 0; i < rs485Num; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                        #endregion
                    }
                    break;
                #endregion
                // Protocol names for one list. PACKCOMMAND[1] equal to 0x01 selects the RS485
                // list; any other value selects the CAN list. The frame is used only when its
                // leading count equals PACKCOMMAND[2]. Each entry is a serial byte followed by
                // name bytes ending in a zero byte.
                case 0x61:
                    #region 透传协议名字列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        string name = string.Empty;
                        byte num = data[index++];
                        // When PACKCOMMAND[0] is 0x00, names are read one byte at a time as ASCII,
                        // and .NET's ASCII decoder turns bytes above 0x7F into "?". Any other
                        // value reads raw bytes and chooses the encoding below.
                        bool isgb2312 = _rpack.PACKCOMMAND[0] == 0x00;
                        if (num == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> protocolList = _rpack.PACKCOMMAND[1] == 0x01 ? (BmsInstance.RS485ProtocolList) : (BmsInstance.CANProtocolList);
                            for (int j = 0; j < num; j++)
                            {
                                byte protocolNumber = data[index++];
                                string protocolName = "";
                                if (isgb2312)
                                {
                                    while (index < data.Length)
                                    {
                                        string tmp = Encoding.ASCII.GetString(data, index++, 1);
                                        if (tmp == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += tmp;
                                    }
                                }
                                else
                                {
                                    List<byte> bytesList = new List<byte>();
                                    while (index < data.Length) //循环直到数组末尾
                                    {
                                        byte b = data[index++]; //逐个读取字节
                                        if (b == 0) //遇到终止符（0），停止读取
                                        {
                                            break;
                                        }

                                        bytesList.Add(b); //将非终止符的字节添加到列表中
                                    }

                                    // The hex string starts with "E" exactly when the first byte
                                    // is in 0xE0 to 0xEF. In that case the name is decoded as
                                    // UTF-8; otherwise, or for an empty name, GB2312 is used.
                                    if (BitConverter.ToString(bytesList.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(bytesList.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(bytesList.ToArray());
                                    }
                                }
                                // Names are matched by serial number, not by position. A serial
                                // missing from the list built by 0x60 is skipped without error.
                                var match = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (match != null)
                                {
                                    match.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                #endregion
                // Current passthrough ports: exactly two bytes, a CAN serial then an RS485 serial.
                // Each serial is turned into its position in the matching list, so with CAN
                // serials 5 and 7, serial 7 gives CanProtocol 1. A serial not in the list leaves
                // the old value. Mode is set to -2 in both branches.
                case 0x62:
                    #region 获取透传协议端口号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data.Length == 2)
                        {
                            byte canProtocolNumber = data[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocolNumber)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte rs485ProtocolNumber = data[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485ProtocolNumber)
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
                // Module connection details. Instead of RestoreStatus, this branch clears the
                // communication counter for the selected pack and sets Analysed. A non-zero status
                // shows an error and stops. Otherwise payload byte 0 decides: 0x01 means the data
                // follows, 0x00 means unsupported, and any other value is an error.
                case 0x64:
                    #region 获取WiFi BT SSID名字
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data[index++] == 0x01)
                        {
                            byte devStatus = data[index++];
                            // Device states 0 to 4 map to localized texts, and any other value
                            // shows "Unknown".
                            switch (devStatus)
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

                            // The six address bytes are printed as twelve uppercase hex digits
                            // with the dashes from BitConverter removed.
                            byte[] macBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, index, macBytes, 0, 6);
                            string macAddr = BitConverter.ToString(macBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddr;
                            index += 6;
                            // Strings after this point each start with a length byte followed by
                            // that many ASCII bytes, with NULs and spaces removed. The order is
                            // Wi-Fi name, Wi-Fi reason, one BT signal byte shown as a decimal
                            // number, BT name, BT reason.
                            byte wifiNameLens = data[index++];
                            string wifiName = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNameLens).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = wifiName;
                            index += wifiNameLens;
                            byte wifiReason = data[index++];
                            string wifiReasonStr = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiReason).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = wifiReasonStr;
                            index += wifiReason;
                            byte btRssi = data[index++];

                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = btRssi.ToString();

                            byte btNameLens = data[index++];
                            string btName = Encoding.ASCII.GetString(_rpack.Bytes, index, btNameLens).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = btName;
                            index += btNameLens;
                            byte btReasonLens = data[index++];
                            string btReason = Encoding.ASCII.GetString(_rpack.Bytes, index, btReasonLens).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = btReason;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (_rpack.Bytes[0] == 0x00)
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
                #endregion
                // Module version. It uses the same counter reset, status check and byte-0 decision
                // as 0x64. When supported, a length byte precedes the ASCII version stored in
                // SystemCfgs[9] config 0.
                case 0x66:
                    #region 获取各种模块版本号
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        if (data[index++] == 0x01)
                        {
                            byte wifiNameLens = data[index++];
                            string version = Encoding.ASCII.GetString(_rpack.Bytes, index, wifiNameLens).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = version;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (_rpack.Bytes[0] == 0x00)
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
                #endregion
                // Remote control result. Byte 5 is the outcome: 0 success, 1 unsupported, anything
                // else an error. On success, bytes 3 and 4 form a big-endian address that picks
                // the action. The payload needs at least 9 bytes for the signal branches.
                case 0x67:
                    #region 远程控制得WiFi和BT得RSSI和状态
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        byte[] data = _rpack.Bytes;
                        if (data[5] == 0x00)//success
                        {
                            int address = (data[3] << 8) + data[4];
                            switch (address)
                            {
                                case 0xF03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0xF04:
                                    // A positive byte 8 is shown as a signal value, so 65 becomes
                                    // "65 dbm*(-1)". A zero byte shows the localized error text
                                    // instead. 0xF04 writes to SystemCfgs[10] and 0xF05 writes to
                                    // SystemCfgs[11].
                                    if (data[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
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
                                case 0xF05:
                                    if (data[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = data[8].ToString() + " dbm*(-1)";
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
                                // On success, an address other than 0xF03, 0xF04 or 0xF05 is still
                                // reported as an error.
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
                        else if (data[5] == 0x01)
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
                #endregion
                // MCU state. It uses the same counter reset and status check as 0x64. Byte 0 equal
                // to 0 means the external clock and anything else internal. Byte 1 equal to 0
                // means normal and anything else abnormal. A big-endian word follows as a decimal
                // string, so 0x01, 0x2C gives "300".
                case 0x80:
                    #region 获取MCU参数
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0x00)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.MCUFreqClockType = data[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = data[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        ushort time = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.InternalMCUOperatingTime = time.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                // Upgrade status, handled only when status num is zero. Feedback is given only for
                // payloads longer than 25 bytes that begin with 0xE5. If their first 25 bytes
                // equal the fixed table below, success is shown; otherwise an error is shown.
                // Other payloads produce no indicator.
                case 0xFF:
                    #region 获取升级返回状态
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0x00)
                        {
                            byte[] r = _rpack.Bytes;
                            if (r.Length > 25 && r[0] == 0xE5)
                            {
                                byte[] failureArr = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Take(25) with SequenceEqual compares byte for byte, so all 25
                                // leading bytes must match in order.
                                if (r.Take(25).SequenceEqual(failureArr))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    return;
                                }
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                #endregion
                // Any other command: RestoreStatus runs and the status byte alone decides between
                // a one-second success pulse and a two-second error pulse. A null payload shows
                // nothing.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0x00)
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
