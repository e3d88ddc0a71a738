/*
 * Turns each decoded RS-485 reply into application state, choosing the branch from the reply's
 * command tag. Monitoring replies give the pack count, per-pack analog readings and alarm or
 * status bits. Board replies give version strings, stored history records and the BMS clock.
 * Setting replies advance a fifteen-step write and read sequence whose progress is shown in
 * ReadStatu. Most branches call GlobalMaster.RestoreStatus, then decode big-endian fields with a
 * running index, so the read order must match the frame layout; UI-bound collections are rebuilt
 * through the dispatcher, and success or error flags are pulsed from thread-pool tasks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json.Linq;
using UnitsNet.Units;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// OT004_V1.0通讯协议
    /// </summary>
    public partial class OT004_SK_485_HS004_V10 : RS485Protocal
    {
        //解析485接收的数据
        public override void AnalyseData(RecivePack _rpack)
        {
            // The cmd tag on the received pack picks the branch. Most branches do nothing when
            // Bytes is null; the board-records branch instead clears IsReadBoardRecords and
            // returns. Parsing branches read fixed offsets without checking the payload length
            // first, so a frame shorter than its layout throws out of this method unless the
            // branch has its own try/catch (only the alarm and record branches do).
            switch (_rpack.cmd)
            {
                #region 通用

                //连接成功
                case CmdTag.CONNECT_SUCCESS:
                    // A version reply needs at least 20 bytes. Shorter or null payloads skip
                    // RestoreStatus and leave OldProtocol as it was.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)//判断版本号
                    {
                        GlobalMaster.RestoreStatus();
                        // Unlike READ_SOFT_VER, which decodes only the first 20 bytes, this
                        // decodes the whole payload as ASCII. It then removes every NUL and space
                        // anywhere in the text, not just at the ends, so "V1 .0\0\0" becomes
                        // "V1.0".
                        string ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = ver;
                    }
                    break;
                #endregion
                #region 监控
                // Reply to the pack-count query. Only byte 0 is used; any further bytes in the
                // payload are ignored.
                case CmdTag.READ_243_HH_BUS_BYTES_PACK_CYC_NUM://设备数量
                    if (_rpack.Bytes != null)
                    {
                        // A count of zero skips the whole block, so the existing pack list and the
                        // TaskManager counters stay as they were.
                        if (_rpack.Bytes[0] > 0)
                        {
                            // InitPACKS receives the count as a byte, so at most 255 packs can be
                            // set up from one reply.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // TaskManager's communication and TimeOutTimes arrays are indexed by
                            // the serial view model's SelectPack as it stands, while
                            // MonitoringData further down uses BmsInstance.SelectPack - 1. Both
                            // counters go back to zero and Analysed is set. The alarm branch ends
                            // its successful path with the same three steps.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        }
                    }
                    break;
                case CmdTag.READ_SINGLE_PACK_ANALOG:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog is built from the payload, a flag that is true when the first
                        // PACKCOMMAND byte is 0xff, the reply address and InfoLen. Only packs[0]
                        // is read, so one reply updates only the currently selected pack's slot.
                        var packdata = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        if (packdata != null && packdata.packs[0] != null)
                        {
                            //单体之和>总电压0.8倍 并且单体之和小于总电压1.2倍 ，赋值;否则丢弃，清理缓存
                            double cel_sum = 0;//单体之和
                            // The cell voltages are summed in their raw units, the same units as
                            // PackAllVoltage, so the two can be compared directly without scaling.
                            foreach (var item in packdata.packs[0].SingleBatteryVoltages)
                            {
                                cel_sum += item;
                            }
                            // Plausibility check: the cell sum must lie between 0.8 and 1.2 times
                            // the reported pack voltage. With a total of 52000 the bounds are
                            // 41600 and 62400, so 16 cells of 3250 (sum 52000) pass, while a frame
                            // with half of them read as 0 (sum 26000) is rejected. A rejected
                            // frame is logged when SysConfig.Log is on, adds one to errIndex, and
                            // returns before any displayed value changes.
                            if (cel_sum < packdata.packs[0].PackAllVoltage * 0.8 || cel_sum > packdata.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // errIndex is the shared failure counter. Each discarded analog or
                                // alarm frame in this method adds one to it.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Raw values are scaled for display: pack voltage is divided by 1000
                            // and current by 100, so 52000 becomes 52.0 and -1550 becomes -15.5.
                            // SOH, SOC, cycles and both capacities are copied unscaled. The slot
                            // is SelectPack - 1, so pack 1 maps to index 0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packdata.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packdata.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packdata.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packdata.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packdata.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packdata.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packdata.packs[0].PackFullyCapacity;

                            // Cell-related fields change only when the reply reports at least one
                            // cell. With a count of zero the previous cell list, extremes and
                            // difference stay as they were.
                            if (packdata.packs[0].BatteryNum > 0)
                            {
                                // The cell collection is bound to the UI, so the rebuild is queued
                                // on the dispatcher thread. The max and min values below are
                                // computed on the calling thread from packdata's array, not from
                                // this collection, so they do not wait for the rebuild to run.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Alarm and balance flags are set by the alarm reply, not
                                        // by this one. They are copied out before Clear so that
                                        // they can be put back on the new entries by position.
                                        ObservableCollection<PACKData.AlarmEnum> AlarmList = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balanceList = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            AlarmList.Add(item.Alarm);
                                            balanceList.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < packdata.packs[0].BatteryNum; i++)
                                        {
                                            // Saved flags are reused only when the old list had at
                                            // least as many entries as the new cell count;
                                            // otherwise every new cell starts with alarm 0 and
                                            // balance false. For example, 16 old entries and 16
                                            // new cells keep all flags, but 15 old entries and 16
                                            // new cells drop every flag. Cell numbers are 1-based.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packdata.packs[0].SingleBatteryVoltages[i], packdata.packs[0].BatteryNum <= AlarmList.Count ? AlarmList[i] : 0, packdata.packs[0].BatteryNum <= balanceList.Count ? balanceList[i] : false));
                                        }

                                    }
                                    else
                                    {
                                        // First fill, with an empty list: each cell gets only its
                                        // 1-based number and raw voltage. Alarm and balance state
                                        // are filled in later by the alarm reply.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();

                                        for (int i = 0; i < packdata.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, packdata.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Extremes come straight from the parsed array. The stored indices
                                // are 1-based, and Array.IndexOf returns the first match, so ties
                                // report the lowest-numbered cell: voltages 3300, 3350, 3350 give
                                // max 3350 at index 2 and min 3300 at index 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = packdata.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = packdata.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(packdata.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(packdata.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                // The spread is max minus min in raw units, so the example above
                                // gives 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperature entries are rebuilt only when the reply reports at least
                            // one probe; otherwise the previous list stays on display.
                            if (packdata.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Same carry-over as the cell list, but only alarms are kept,
                                    // because temperature entries have no balance flag.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> AlarmList = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            AlarmList.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < packdata.packs[0].TemperatureNum; i++)
                                        {
                                            // Labelling rule: the last two probes get the MOS and
                                            // ENV resource labels, and earlier ones are numbered.
                                            // With 6 probes, indices 0 to 3 become the
                                            // TemperatureHeader text plus 1 to 4, index 4 gets
                                            // MOSTemperatureHeader and index 5 gets
                                            // ENVTemperatureHeader. With a single probe, index 0
                                            // matches only the last test and gets the ENV label.
                                            if (i < packdata.packs[0].TemperatureNum - 2)
                                            {
                                                // A raw reading is converted by subtracting 2730,
                                                // multiplying by 0.1 and rounding to one decimal, so
                                                // 2980 becomes 25.0 and 2630 becomes -10.0. Unlike
                                                // the cell list, an alarm is carried over whenever
                                                // its index exists in the saved list, even if the
                                                // probe count has grown.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packdata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmList.Count() ? AlarmList[i] : 0));
                                            }
                                            else if (i == packdata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packdata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmList.Count() ? AlarmList[i] : 0));
                                            }
                                            else if (i == packdata.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packdata.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < AlarmList.Count() ? AlarmList[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill, with no previous entries: same labels and
                                        // conversion, with no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < packdata.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packdata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packdata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packdata.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packdata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == packdata.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packdata.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the slot that was just updated.
                            // The queued UI rebuilds of its cell and temperature lists may still
                            // be pending at this moment.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus runs only for an accepted analog frame. A frame that
                            // fails the voltage check returns earlier, and a null pack goes to the
                            // else branch, and neither path calls it.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parser produced no first pack. It is logged as a
                            // length error and counted in errIndex, and nothing on screen changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                case CmdTag.READ_SINGLE_PACK_ALARM://报警数据包
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm parse sits in a try/catch. A malformed frame, an index
                        // out of range or any other exception is logged when SysConfig.Log is on
                        // and counted in errIndex, instead of leaving this method.
                        try
                        {
                            // PACKAlarms gets the same constructor arguments as PACKAnalog above,
                            // and again only packs[0] is used.
                            var packdata = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                            if (packdata != null && packdata.packs[0] != null)
                            {
                                BmsInstance.VAlarm = packdata.packs[0].PACKAllVoltage;

                                //单体均衡
                                bool[] balanceState = BalancedStatus2Array(new byte[] { packdata.packs[0].EqualisationStates1, packdata.packs[0].EqualisationStates2 });
                                //单体报警
                                if (packdata.packs[0].SingleBatteryAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries).Count == packdata.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Cell alarms are applied only when the alarm count equals the
                                    // current cell list length, which the analog reply sets.
                                    // Before the first analog reply the list is empty and this
                                    // block is skipped. balanceState is read at the same index, so
                                    // it must hold at least as many entries as there are alarms.
                                    for (int ii = 0; ii < packdata.packs[0].SingleBatteryAlarms.Length; ii++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[ii].Alarm = packdata.packs[0].SingleBatteryAlarms[ii];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[ii].IsBalanced = balanceState[ii];
                                    }
                                }

                                //温度报警
                                if (packdata.packs[0].TemperatureAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures).Count == packdata.packs[0].TemperatureAlarms.Length)
                                {
                                    // Temperature alarms follow the same rule: they are applied
                                    // only when their count matches the temperature list built by
                                    // the analog reply.
                                    for (int ii = 0; ii < packdata.packs[0].TemperatureAlarms.Length; ii++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[ii].Alarm = packdata.packs[0].TemperatureAlarms[ii];
                                    }
                                }
                                //状态值
                                BmsInstance.PackStates.FullyCharge = (packdata.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // The bits of InstructionsStates drive the state flags: 0x02
                                // charge MOS, 0x04 discharge MOS, 0x80 heater, 0x20 ACin and 0x01
                                // Limit. A byte of 0x26 sets charge, discharge and ACin and clears
                                // the others. FullyCharge on the line above comes from bit 0x80 of
                                // ProtectStates2, not from this byte.
                                BmsInstance.PackStates.UpdateChargeMOSState((packdata.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packdata.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packdata.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packdata.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packdata.packs[0].InstructionsStates & 0x01) == 0x01;
                                // These two flags come from the sign of SelectCurrent stored by
                                // the latest analog reply, not from this frame. A current of
                                // exactly zero clears both, and a stale analog value gives stale
                                // flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // ControlStates uses mixed polarity: LED alarm and limit are
                                // enabled when bits 0x20 and 0x10 are clear, while beep is enabled
                                // when bit 0x01 is set. Example: 0x21 gives LED disabled, limit
                                // enabled and beep enabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((packdata.packs[0].ControlStates & 0x20) == 0);
                                BmsInstance.PackStates.UpdateLimitEnable((packdata.packs[0].ControlStates & 0x10) == 0);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packdata.packs[0].ControlStates & 0x01) == 0x01);

                                //安全状态
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packdata.packs[0].ErrStates);
                                // Text summaries are stored per pack at SelectPack - 1.
                                // GetProtectStr gets InstructionsStates as its third byte; this is
                                // the same argument position the record parser fills with its
                                // optional control byte.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packdata.packs[0].ProtectStates1, packdata.packs[0].ProtectStates2, packdata.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packdata.packs[0].AlarmStates1, packdata.packs[0].AlarmStates2);

                                // The Current* properties are copies of the selected pack's
                                // strings. They change only when an alarm reply for that pack
                                // parses successfully.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //第一次读取需要从下位机获取一次指示状态
                                if (DefaultStatus == true)
                                {
                                    // One-time setup: while DefaultStatus is true, bit 0x08 of
                                    // ControlStates sets system config 0x99_0809 with inverted
                                    // polarity (bit set gives false, bit clear gives true).
                                    // DefaultStatus is then cleared, so later alarm replies leave
                                    // that setting alone.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = (packdata.packs[0].ControlStates & 0x08) == 0x08 ? false : true;

                                    DefaultStatus = false;
                                }
                                // Same counter reset as the pack-count reply, run only after an
                                // alarm frame parsed without an exception.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // The parser produced no first pack. The frame is logged when
                                // SysConfig.Log is on and counted in errIndex, and the state flags
                                // keep their previous values.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #endregion
                #region 板数据
                case CmdTag.READ_SOFT_VER://读取版本
                    // Needs at least 20 bytes. Only the first 20 are decoded and all NUL and space
                    // characters are removed, so any bytes past the 20th are ignored.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)//判断版本号
                    {
                        GlobalMaster.RestoreStatus();
                        string ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver;
                    }
                    break;
                case CmdTag.READ_BMS_INFO_PACK_INFO://读取四合一模块信息
                    // At least 40 payload bytes are required, but the number of characters read
                    // comes from InfoLen / 2, not from Bytes.Length.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 40)
                    {
                        GlobalMaster.RestoreStatus();
                        // Characters 0 to 19 form the BMS info and characters from 20 up to len -
                        // 1 form the pack info. With InfoLen 80, len is 40 and each string gets 20
                        // characters. With InfoLen 40, len is 20, no pack text is read and
                        // PACKInfo keeps its previous value.
                        int len = _rpack.InfoLen / 2;
                        byte[] bmsbuf = new byte[20];
                        bool hasPack = false;//是否包含PACK信息
                        int packlen = len - 20;
                        byte[] packbuf = new byte[packlen];
                        string info = string.Empty;
                        string packinfo = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is taken at position i from the whole payload
                                // decoded as ASCII, so bytes above 0x7F come out as '?' under the
                                // ASCII decoder.
                                string b = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                info = info + b;
                            }
                            else
                            {
                                hasPack = true;
                                if ((i - 20) < packlen)
                                {
                                    string b = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packinfo = packinfo + b;
                                }
                            }
                        }
                        // NUL and space padding is removed from anywhere in the string before it
                        // is stored.
                        info = info.Replace("\0", "").Replace(" ", "");
                        // hasPack becomes true only when len is greater than 20. Otherwise
                        // PACKInfo is not overwritten, while BMSInfo below is always replaced.
                        if (hasPack)
                        {
                            packinfo = packinfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packinfo;
                        }

                        BmsInstance.BMSInfo = info;
                    }
                    break;
                case CmdTag.READ_RECORDS://读取板记录
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends the record read by clearing IsReadBoardRecords and
                        // returning. A null payload does the same through the else branch at the
                        // end of this case.
                        if (_rpack.Bytes.Length == 0) { BmsInstance.IsReadBoardRecords = false; return; }
                        try
                        {
                            byte[] cmdBytes = _rpack.Bytes;
                            SinglePackData item = new SinglePackData();
                            // Records are tagged with the BmsInstance selected pack number as it
                            // is when the reply arrives.
                            item.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string strTime = string.Empty;
                            // Timestamp: six bytes in the order year offset, month, day, hour,
                            // minute, second. The year byte is added to the int 2000 before
                            // concatenation, so the year is their sum. Fields are not zero-padded,
                            // unlike the RTC reply below, which pads with D2.
                            strTime += cmdBytes[index++] + 2000;
                            strTime += "-";
                            strTime += cmdBytes[index++];
                            strTime += "-";
                            strTime += cmdBytes[index++];
                            strTime += " ";
                            strTime += cmdBytes[index++];
                            strTime += ":";
                            strTime += cmdBytes[index++];
                            strTime += ":";
                            strTime += cmdBytes[index++];
                            item.DataTime = strTime;

                            // Index is the 1-based row number this record is expected to get. It
                            // is counted from BoardData on the calling thread, while the Add
                            // itself is queued on the UI thread.
                            item.Index = BmsInstance.BoardData.Count() + 1;

                            int len;

                            // Cell block: one count byte N followed by N big-endian 16-bit values,
                            // so a count of 16 uses 33 bytes. The running index is shared with
                            // every later field, so a wrong count shifts everything after it.
                            len = cmdBytes[index++];
                            for (int i = 0; i < len; i++)
                            {
                                // C# evaluates operands left to right, so the first index++ reads
                                // the high byte: 0x0C and 0xE4 give (12 << 8) + 228 = 3300.
                                item.SingleBMSVoltages.Add((ushort)((cmdBytes[index++] << 8) + cmdBytes[index++]));//mv
                            }

                            // Temperature block: a count byte, then big-endian 16-bit readings
                            // turned into 2730 off and divided by 10 without rounding, so 2980
                            // gives 25.0 and 2725 gives -0.5.
                            len = cmdBytes[index++];
                            for (int i = 0; i < len; i++)
                            {
                                double temp = (((ushort)((cmdBytes[index++] << 8) + cmdBytes[index++]) - 2730) / 10.0);
                                item.Temperatures.Add(temp);
                            }

                            // Current is signed: the combined value is cast to Int16, so 0xFF 0x9C
                            // reads as -100 and is stored as -1.0. Without the cast it would read
                            // 65436.
                            item.Current = ((Int16)((cmdBytes[index++] << 8) + cmdBytes[index++])) / 100.0;

                            // Total voltage is unsigned and divided by 1000, so 0xCB 0x20 (52000)
                            // becomes 52.0.
                            item.TotalVoltage = (ushort)((cmdBytes[index++] << 8) + cmdBytes[index++]) / 1000.0;

                            // Both capacities are raw 16-bit values multiplied by 10, so a raw
                            // 1000 is stored as 10000.
                            item.RemainingCapacity = (ushort)((cmdBytes[index++] << 8) + cmdBytes[index++]) * 10;

                            item.FullCapacity = (ushort)((cmdBytes[index++] << 8) + cmdBytes[index++]) * 10;

                            // SOC is computed here from the two capacities rather than read from
                            // the frame. It is rounded to a whole number and clamped to the range
                            // 0 to 100.
                            double soc = Math.Round(item.RemainingCapacity / item.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            item.SOC = soc;

                            // Five fixed status bytes follow, in this order: protection 1,
                            // protection 2, errors, warnings and BMS state.
                            byte _protect1 = (byte)cmdBytes[index++];
                            byte _protect2 = (byte)cmdBytes[index++];
                            byte _errors = (byte)cmdBytes[index++];
                            byte _warnings = (byte)cmdBytes[index++];
                            byte _bmsstate = (byte)cmdBytes[index++];
                            byte _bmsctrl = 0x00;
                            // A sixth control byte is optional. It is read only when at least one
                            // more byte remains; otherwise _bmsctrl stays 0x00 and the protection
                            // text is built as if every control bit were clear.
                            if (cmdBytes.Count() >= (index + 1))
                            {
                                _bmsctrl = (byte)cmdBytes[index++];
                            }
                            // Max and Min throw on an empty cell list. That case, like a frame
                            // shorter than its counts imply, ends in the catch below and stops the
                            // record read.
                            item.SingleMaxVoltage = item.SingleBMSVoltages.Max();
                            item.SingleMinVoltage = item.SingleBMSVoltages.Min();
                            item.SingleVoltageDiff = item.SingleMaxVoltage - item.SingleMinVoltage;

                            // The same three text helpers as the alarm reply turn the status bytes
                            // into fault, protection and warning strings.
                            item.ErrMsg = GetFaultStr(_errors);
                            item.ProtectMsg = GetProtectStr(_protect1, _protect2, _bmsctrl);
                            // GetAlarmStr receives the warning byte and the BMS state byte, the
                            // same positions the alarm reply fills with AlarmStates1 and
                            // AlarmStates2.
                            item.WarnningMsg = GetAlarmStr(_warnings, _bmsstate);

                            // While isGenedSaveRecordsCloumn is false, every record sends a
                            // GenBoardColumn request with its cell and temperature counts. This
                            // branch never sets the flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(item.SingleBMSVoltages.Count(), item.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the UI, so the record is added on the
                            // dispatcher thread, and ScrollLast1 is sent after it so the receiver
                            // sees the new row.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(item);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception ex)
                        {
                            // Any parsing exception stops the record read without logging and
                            // without adding to errIndex, unlike the monitoring branches.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else { BmsInstance.IsReadBoardRecords = false; return; }
                    break;
                case CmdTag.READ_BMS_RTC://读取BMS的RTC
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var cmdBytes = _rpack.Bytes;
                        string strTime = string.Empty;
                        // Clock reply: year byte plus 2000, then month, day, hour, minute and
                        // second, each padded to two digits with D2, so a month byte of 3 is shown
                        // as "03". Six bytes are read, with no length check.
                        strTime = cmdBytes[0] + 2000 + "";
                        strTime += "-";
                        strTime += cmdBytes[1].ToString("D2");
                        strTime += "-";
                        strTime += cmdBytes[2].ToString("D2");
                        strTime += " ";
                        strTime += cmdBytes[3].ToString("D2");
                        strTime += ":";
                        strTime += cmdBytes[4].ToString("D2");
                        strTime += ":";
                        strTime += cmdBytes[5].ToString("D2");
                        BmsInstance.BMSTime = strTime;

                        // ShowSuccess is set for one second from a thread-pool task, so this
                        // handler returns straight away. Error paths use the same pattern with
                        // ShowErr and two seconds.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion
                #region 设置
                // Settings replies form a fifteen-step sequence shown in ReadStatu. The step
                // number belongs to the command, not to the order of cases here: READ_PROTECT is
                // step 1, WRITE_PROTECT step 2, READ_PROTECT2 step 3 and READ_PROTECT1_1 step 4.
                case CmdTag.READ_PROTECT://写入保护参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num clears ShowExecuting and shows ShowErr for two seconds,
                        // but the progress label below is still updated. In these branches an
                        // error does not stop the sequence label from advancing.
                        if(_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // The write steps only acknowledge; no payload field is parsed for them.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing")+"(1/15)";
                    }
                    break;
                case CmdTag.READ_PROTECT1://读取保护参数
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
                        // READ_PROTECT1 carries one protection group: an enable byte, three
                        // big-endian 16-bit values for warning, protect and recovery, then one
                        // delay byte, 8 bytes in all.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Any non-zero byte enables the group; only 0 disables it.
                        BmsInstance.FormCfg1[0].IsEnable = cmdBytes[index++] != 0;

                        // Each value is divided by 1000 and formatted with three decimals: 0x0E
                        // 0x10 is 3600 and is shown as "3.600".
                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(_valuew / 1000.0, 3).ToString("F3"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(_valuep / 1000.0, 3).ToString("F3"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(_valuepr / 1000.0, 3).ToString("F3"));

                        byte _valuepd = (byte)cmdBytes[index++];
                        // The delay byte is multiplied by 100 before formatting, so 20 becomes
                        // "2000" and the largest possible byte, 255, becomes "25500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_valuepd * 100).ToString());
                    }
                    break;
                case CmdTag.WRITE_PROTECT://写入保护参数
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
                case CmdTag.WRITE_PROTECT1://读取保护参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Same 8-byte layout and scaling as READ_PROTECT1, stored in FormCfg1 slot
                        // 1.
                        BmsInstance.FormCfg1[1].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(_valuew / 1000.0, 3).ToString("F3"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(_valuep / 1000.0, 3).ToString("F3"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(_valuepr / 1000.0, 3).ToString("F3"));

                        byte _valuepd = (byte)cmdBytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_valuepd * 100).ToString());
                    }
                    break;
                case CmdTag.WRITE_PROTECT1_1://写入保护参数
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
                case CmdTag.READ_PROTECT1_1://读取保护参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Same 8-byte layout, stored in FormCfg1 slot 2, though the progress label
                        // reads step 4.
                        BmsInstance.FormCfg1[2].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(_valuew / 1000.0, 3).ToString("F3"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(_valuep / 1000.0, 3).ToString("F3"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(_valuepr / 1000.0, 3).ToString("F3"));

                        byte _valuepd = (byte)cmdBytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_valuepd * 100).ToString());
                    }
                    break;
                case CmdTag.WRITE_PROTECT2://写入保护参数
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
                case CmdTag.READ_PROTECT2://读取保护参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Same 8-byte layout, stored in FormCfg1 slot 3, with the progress label
                        // at step 3.
                        BmsInstance.FormCfg1[3].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(_valuew / 1000.0, 3).ToString("F3"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(_valuep / 1000.0, 3).ToString("F3"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(_valuepr / 1000.0, 3).ToString("F3"));

                        byte _valuepd = (byte)cmdBytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_valuepd * 100).ToString());
                    }
                    break;
                case CmdTag.READ_CONFIG://写入系统配置参数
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
                case CmdTag.READ_CONFIG_1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // BmsCfgs slot 0: an enable byte, two raw 16-bit values stored unscaled,
                        // then a byte multiplied by 100, so 5 becomes 500.
                        BmsInstance.BmsCfgs[0].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valueechgdlye = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(_valueechgdlye);

                        UInt16 _valuedechgdlye = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(_valuedechgdlye);

                        byte _valuedechgcurdlye = (byte)cmdBytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(_valuedechgcurdlye * 100);
                    }
                    break;
                case CmdTag.WRITE_CONFIG://写入系统配置参数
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
                case CmdTag.READ_CONFIG1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Enable flag for BmsCfgs slot 2. The next two 16-bit fields are read as
                        // signed and stored as their absolute value, so 0xFF 0x38 (-200) is stored
                        // as 200 and the sign is lost.
                        BmsInstance.BmsCfgs[2].IsEnable = cmdBytes[index++] != 0;

                        Int16 temp;
                        temp = (Int16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp));

                        temp = (Int16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp));

                        byte _temp = (byte)cmdBytes[index++];
                        // The trailing byte is scaled by 100, as in READ_CONFIG_1.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_temp * 100);
                    }
                    break;
                case CmdTag.WRITE_CONFIG1://写入系统配置参数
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
                        // Write acknowledgement for step 9; its reading counterpart is
                        // WRITE_CONFIG1_1 just below.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case CmdTag.WRITE_CONFIG1_1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // FormCfg2 temperature layout: an enable byte, then two sets of three
                        // big-endian 16-bit thresholds (warning, protect, recovery), 13 bytes in
                        // all.
                        BmsInstance.FormCfg2[0].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        // Each threshold is divided by 10, rounded to two decimals, has 273 taken
                        // off and is formatted with two decimals: 3230 becomes 323.0 - 273 =
                        // "50.00", and 2530 becomes "-20.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(_valuew / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(_valuep / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(_valuepr / 10.0, 2) - 273).ToString("F2"));

                        // One frame fills two FormCfg2 slots: slot 2 copies the enable flag read
                        // for slot 0, and its three values follow at once, with no enable byte of
                        // their own.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        UInt16 _valuew1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(_valuew1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(_valuep1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(_valuepr1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case CmdTag.WRITE_CONFIG1_2://写入系统配置参数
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
                case CmdTag.READ_CONFIG1_2://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Same 13-byte layout as WRITE_CONFIG1_1, for slots 1 and 3.
                        BmsInstance.FormCfg2[1].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(_valuew / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(_valuep / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(_valuepr / 10.0, 2) - 273).ToString("F2"));

                        // Slot 3 shares slot 1's enable flag, because the frame carries only one
                        // enable byte for the pair.
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        UInt16 _valuew1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(_valuew1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(_valuep1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(_valuepr1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case CmdTag.WRITE_CONFIG2://写入系统配置参数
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
                case CmdTag.READ_CONFIG1_1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        Int16 temp;
                        // This reply has no enable byte: one signed 16-bit field stored as its
                        // absolute value, then a byte scaled by 25, so 4 becomes 100.
                        temp = (Int16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));

                        byte _temp = (byte)cmdBytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_temp * 25);
                    }
                    break;
                case CmdTag.WRITE_CONFIG2_1://写入系统配置参数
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
                case CmdTag.READ_CONFIG2_1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // A single byte is read without advancing index, because nothing follows
                        // it. It is scaled by 25 into Configs[5], so 8 becomes 200.
                        byte _valuedechgcurwdlye = (byte)cmdBytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_valuedechgcurwdlye * 25);
                    }
                    break;
                case CmdTag.WRITE_CONFIG2_2://写入系统配置参数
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
                case CmdTag.READ_CONFIG2_2://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // The first field is divided by 1000 (1500 becomes 1.5); the second is
                        // stored unscaled. This reply has no enable byte.
                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(_valuep / 1000.0);

                        UInt16 _valuet = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(_valuet);
                    }
                    break;
                case CmdTag.WRITE_CONFIG2_3://写入系统配置参数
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
                case CmdTag.READ_CONFIG2_3://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Same two-field layout as READ_CONFIG2_2, filling Configs[0] and
                        // Configs[1] of BmsCfgs slot 3.
                        UInt16 _valueacdly = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(_valueacdly / 1000.0);

                        UInt16 _valuetemp = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(_valuetemp);
                    }
                    break;
                case CmdTag.READ_CONFIG2://写入系统配置参数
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
                case CmdTag.READ_CONFIG2_1_1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Balance settings: a 16-bit value divided by 1000 (3400 becomes 3.4), a
                        // 16-bit value stored raw, then a single byte stored raw.
                        UInt16 _valueblce = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(_valueblce / 1000.0);

                        UInt16 _valueblcdly = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(_valueblcdly);

                        byte _valueblton = (byte)cmdBytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(_valueblton);
                    }
                    break;
                case CmdTag.READ_CONFIG3://写入系统配置参数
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
                case CmdTag.READ_CONFIG3_1://读取系统配置参数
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
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Single-set FormCfg2 layout for slot 4: an enable byte and three
                        // temperature thresholds using the divide-by-10, minus-273 rule, 7 bytes
                        // in all.
                        BmsInstance.FormCfg2[4].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(_valuew / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(_valuep / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(_valuepr / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case CmdTag.WRITE_CONFIG3://写入系统配置参数
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last write acknowledgement: ShowExecuting is cleared whatever num says,
                        // and ReadStatu is emptied, which removes the progress label.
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
                    }
                    break;
                case CmdTag.READ_CONFIG3_1_1://底板充电限值&放电限值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Last read step: like the final write, it clears ShowExecuting and the
                        // progress label before it parses.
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
                        BmsInstance.ReadStatu = String.Empty;
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Two-set temperature layout again, but the first set goes to slot 6 and
                        // the second to slot 5.
                        BmsInstance.FormCfg2[6].IsEnable = cmdBytes[index++] != 0;

                        UInt16 _valuew = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(_valuew / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(_valuep / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(_valuepr / 10.0, 2) - 273).ToString("F2"));

                        // Slot 5 takes slot 6's enable flag; the frame has one enable byte for the
                        // pair.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        UInt16 _valuew1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(_valuew1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuep1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(_valuep1 / 10.0, 2) - 273).ToString("F2"));

                        UInt16 _valuepr1 = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(_valuepr1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case CmdTag.READ_PROTECTION_CURRENT://读取保护用电流数值值
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // SystemCfgs entries are filled by assigning their SetValue property,
                        // unlike BmsCfgs, which calls a SetValue method. This reply has no num
                        // check, so success is shown whenever the fields parse.
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Each of the three limits is a raw 16-bit value times 10, so 0x00 0x64
                        // (100) is stored as 1000.
                        UInt16 _valueelim = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = _valueelim * 10;

                        UInt16 _valuedlim = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = _valuedlim * 10;

                        UInt16 _valuedlimten = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = _valuedlimten * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case CmdTag.READ_PACK_CURRENT_LIMITING:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // The current-limiting value is stored unscaled, and success is shown
                        // without checking num.
                        UInt16 _valueultsctrllim = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = _valueultsctrllim;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case CmdTag.READ_SINGLE_PACK_CONFIG:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;
                        // Exactly three bytes are expected: CAN protocol, RS485 protocol and mode.
                        // Any other length sets all three to -1 instead of failing.
                        if (cmdBytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = cmdBytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = cmdBytes[index++];
                            BmsInstance.ProtocolSetting.Mode = cmdBytes[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case CmdTag.READ_SYSTEM_TOTAL_CAPACITY://获取总系统容量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] cmdBytes = _rpack.Bytes;
                        int index = 0;

                        // Total system capacity is a raw 16-bit value times 10, so 500 becomes
                        // 5000.
                        UInt16 _valueSystemTotalCapacity = (UInt16)((cmdBytes[index++] << 8) + cmdBytes[index++]);
                        BmsInstance.SystemCfgs[8].Configs[0].SetValue = _valueSystemTotalCapacity * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case CmdTag.WRITE_SYSTEM_TOTAL_CAPACITY://设置总系统容量
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a reply with num 0 is checked. A non-zero num sets neither flag in
                        // this branch, so that failure shows no error.
                        if (_rpack.num == 0)
                        {
                            byte[] cmdBytes = _rpack.Bytes;
                            // Success needs more than 25 bytes whose first 25 match the fixed byte
                            // table below; matching content sets ShowSuccess and any other content
                            // sets ShowErr. A reply of 25 bytes or fewer, or one that starts with
                            // a byte other than 0xe5, shows nothing.
                            if (cmdBytes.Length > 25 && cmdBytes[0] == 0xe5)
                            {
                                byte[] suc = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                if (cmdBytes.Take(25).SequenceEqual(suc))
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
                    }
                    break;
                #endregion
                default:
                    // Any reply tag without its own case only reports an outcome. A non-zero num
                    // shows ShowErr for two seconds and zero shows ShowSuccess for one second;
                    // RestoreStatus runs in both cases.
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

        }
    }
}
