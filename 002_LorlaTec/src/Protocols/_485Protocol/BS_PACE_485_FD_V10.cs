/*
 * Decodes replies from a battery management system over RS-485 and turns each reply into updates
 * on the shared BmsInstance state, the TaskManager counters and the on-screen status flags.
 * AnalyseData switches on the reply's command byte and reads fixed-layout, big-endian payloads
 * with a running index. Live readings (0x42) and alarm bits (0x44) feed the selected pack's
 * MonitoringData, and collections bound to the UI are rebuilt through the dispatcher. Threshold
 * replies fill the FormCfg1, FormCfg2, BmsCfgs and SystemCfgs entries and advance a "(n/15)"
 * progress text. The 0x44 handler reads the current and list sizes left by the last 0x42, so the
 * two depend on the order in which replies arrive.
 */
using LorlaTec.Common;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.Model.Monitoring;
using LorlaTec.Interface;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;

namespace LorlaTec.Protocols._485Protocol
{
    /// <summary>
    /// BS-PACE-485-FD V1.0.0
    /// </summary>
    public partial class BS_PACE_485_FD_V10: Abstract.RS485Protocal
    {
        /// <summary>
        /// Handles one received packet and returns nothing; every result is written into shared
        /// state. Every case ignores a packet whose Bytes is null, except 0xA1, which takes null as
        /// the end of record reading. In most cases a nonzero _rpack.num is a device-side error and
        /// zero is success.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case handles the reply to the command with that code. Read replies and write
            // replies are separate cases, so a write acknowledgement only updates status flags
            // while the matching read parses the payload.
            switch (_rpack.cmd)
            {
                //读软件版本号
                case 0x00:
                    // A reply shorter than 20 bytes is dropped without touching any state.
                    if (_rpack.Bytes!=null&& _rpack.Bytes.Length>= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and NUL padding and spaces are
                        // removed. For example, "V1.0\0\0" becomes "V1.0".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;

                    #region 模拟量命令
                //设置BMS包数量 1B
                case 0x90:
                    // The first payload byte is the pack count.
                    if (_rpack.Bytes!=null)
                    {
                        // A count of zero is rejected before InitPACKS. The TaskManager counters
                        // below are then left alone, so the request still counts as unanswered.
                        if (_rpack.Bytes[0] <1)
                        {
                            return;
                        }
                        // Resizes the per-pack state to this count. The later cases index
                        // MonitoringData, MalfunctionState and similar arrays with SelectPack - 1,
                        // so this reply must arrive before any of them.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The TaskManager per-pack arrays are keyed by
                        // SerialConnectViewModel.SelectPack, not by BmsInstance.SelectPack.
                        // Zeroing the communication and timeout counts and setting Analysed marks
                        // the request as answered. The same three steps appear in the 0x44 case.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;

                //读模拟量 3B
                case 0x42:
                    if (_rpack.Bytes!=null)
                    {
                        // The third argument is true when the first PACKCOMMAND byte equals
                        // EPACK.SUMMARY. The address and InfoLen are passed through so the parser
                        // can size its fields.
                        var PackAnalog = this.PACKAnalog(true, _rpack.Bytes, _rpack.PACKCOMMAND[0] == (byte)Model.EPACK.SUMMARY, _rpack.adr, _rpack.InfoLen);

                        // A null result or a missing first pack goes to the else branch, which
                        // logs the reply and counts it as an error.
                        if (PackAnalog != null && PackAnalog.packs[0] != null)
                        {
                            //单体电压求和并判断
                            double temp_sum = 0;
                            // Adds up the individual cell voltages so they can be checked against
                            // the reported pack total.
                            foreach (var item in PackAnalog.packs[0].SingleBatteryVoltages)
                            {
                                temp_sum += item;
                            }
                            // The reply is kept only if the cell sum lies within 80% to 120% of
                            // PackAllVoltage. For example, with a pack total of 52000 the sum must
                            // be between 41600 and 62400. Outside that window the reply is
                            // discarded before any monitoring value changes.
                            if (temp_sum < 0.8 * PackAnalog.packs[0].PackAllVoltage || temp_sum > 1.2 * PackAnalog.packs[0].PackAllVoltage)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // errIndex counts discarded replies. Nothing in this method resets
                                // it.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;

                                return;
                            }

                            // SelectPack is 1-based, hence the - 1. The raw total is divided by
                            // 1000 and the current by 100, so 52000 becomes 52.0 and -1250 becomes
                            // -12.5. SOH, SOC, cycles and the capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = PackAnalog.packs[0].PackAllVoltage / 1000.00;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = PackAnalog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = PackAnalog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = PackAnalog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = PackAnalog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = PackAnalog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = PackAnalog.packs[0].PackFullyCapacity;

                            #region 单体电压部分
                            // With zero cells the cell list, the max/min values and their indices
                            // keep their previous contents.
                            if (PackAnalog.packs[0].BatteryNum> 0)
                            {
                                // SingleBatteries is bound to the UI, so it is rebuilt on the
                                // dispatcher thread. The max/min lines below run right away on the
                                // calling thread and do not wait for this rebuild.
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // If a list already exists, its alarm and balance flags are
                                    // captured first, because this reply carries only voltages and
                                    // those flags come from 0x44.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Snapshots are taken by position, so cell i of the new
                                        // list takes the flags of cell i of the old list.
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarms = new();
                                        ObservableCollection<bool> tempbalanceds = new();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            tempAlarms.Add(item.Alarm);
                                            tempbalanceds.Add(item.IsBalanced);
                                        }
                                        // The list is cleared and refilled rather than updated in
                                        // place. Any 0x44 reply applied in between is lost once
                                        // the list is rebuilt.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < PackAnalog.packs[0].BatteryNum; i++)
                                        {
                                            // Old flags are reused only when the new cell count is
                                            // no larger than the old list. For example, going from
                                            // 16 to 15 cells keeps the first 15 flags, while going
                                            // from 15 to 16 resets every cell to alarm 0 and not
                                            // balanced. The cell number shown is i + 1.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, PackAnalog.packs[0].SingleBatteryVoltages[i], PackAnalog.packs[0].BatteryNum <= tempAlarms.Count ? tempAlarms[i] : 0,PackAnalog.packs[0].BatteryNum <= tempbalanceds.Count ? tempbalanceds[i] : false,false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill, with no earlier flags to keep. The
                                        // constructor without alarm arguments is used.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < PackAnalog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, PackAnalog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                }));

                                // Max and Min use the raw array from this reply, not the UI list
                                // that is still being rebuilt.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = (PackAnalog.packs[0].SingleBatteryVoltages).Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = (PackAnalog.packs[0].SingleBatteryVoltages).Min();
                                // Array.IndexOf returns the first match, so ties go to the lowest
                                // cell. The + 1 makes the index 1-based. For example, [3300, 3350,
                                // 3350] gives MaxSingleIndex 2 and MinSingleIndex 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(PackAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(PackAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // Spread between the highest and lowest cell in raw units, e.g.
                                // 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            #endregion 单体电压部分

                            #region 温度显示
                            // With zero sensors the Temperatures collection keeps its old entries.
                            if (PackAnalog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                {
                                    // As with the cells, existing alarm values are captured by
                                    // position before the list is rebuilt. Here each sensor keeps
                                    // its old alarm as long as its index exists in the snapshot,
                                    // so the whole list is not reset when it grows.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarms = new();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tempAlarms.Add(item.Alarm);
                                        }
                                        // Cleared and refilled on the UI thread. Alarm values
                                        // applied by 0x44 stay only as far as the snapshot above
                                        // carries them.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < PackAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two sensors are always the MOS and ambient
                                            // readings, and all earlier ones are numbered cell
                                            // probes. With TemperatureNum 6 the labels are
                                            // header+1 to header+4, then MOS, then ENV. With
                                            // TemperatureNum 1 the single sensor is labelled ENV.
                                            if (i < PackAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw values are in tenths with an offset of 2730,
                                                // rounded to one decimal. For example, 2980 becomes
                                                // 25.0 and 2630 becomes -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((PackAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1),i < tempAlarms.Count() ? tempAlarms[i] : 0));
                                            }
                                            else if (i == PackAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Second-to-last sensor, labelled with the MOS
                                                // header resource and no index number.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PackAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tempAlarms.Count() ? tempAlarms[i] : 0));
                                            }
                                            else if (i == PackAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                // Last sensor, labelled with the ambient header
                                                // resource.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PackAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < tempAlarms.Count() ? tempAlarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Initial fill when no earlier temperatures exist. The
                                        // alarm argument is left out.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < PackAnalog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < PackAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                // Same offset and label rules as the branch above,
                                                // without alarm carry-over.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((PackAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == PackAnalog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((PackAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == PackAnalog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((PackAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                }));
                            }

                            #endregion 温度显示
                            // Points CurrentMonitoringData at the same per-pack object, so later
                            // writes to that element are visible through both references.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // In this case RestoreStatus runs only after a reply has passed both
                            // checks.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parser returned no usable first pack.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            // A rejected 0x42 reply does not reset the TaskManager per-pack
                            // counters.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;

                //读告警量 3B
                case 0x44:
                    if (_rpack.Bytes!=null)
                    {
                        // Any exception from decoding or from indexing the per-pack arrays is
                        // caught below, logged and counted in errIndex.
                        try
                        {
                            // Built from the same summary flag, address and InfoLen inputs as the
                            // 0x42 parser.
                            PACKAlarms PackAlarms = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == (byte)Model.EPACK.SUMMARY, _rpack.adr, _rpack.InfoLen);

                            // Stops the case at the break, leaving all alarm state and TaskManager
                            // counters unchanged.
                            if (PackAlarms == null || PackAlarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex ++;
                                break;
                            }

                            // Pack-level voltage alarm, copied unchanged.
                            BmsInstance.VAlarm = PackAlarms.packs[0].PACKAllVoltage;

                            //均衡状态
                            bool[] balanced = BalancedStatus2Array(new byte[] { PackAlarms.packs[0].EqualisationStates1, PackAlarms.packs[0].EqualisationStates2 });

                            // Cell alarms are applied only when their count equals the size of the
                            // list built by the last 0x42 reply. If that rebuild is still queued
                            // on the dispatcher, or the sizes differ, the per-cell alarms are
                            // skipped for this reply.
                            if (PackAlarms.packs[0].SingleBatteryAlarms != null
                            && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == PackAlarms.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < PackAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = PackAlarms.packs[0].SingleBatteryAlarms[i];
                                    // balanced comes from the two equalisation bytes and is
                                    // indexed by cell position. It must have at least as many
                                    // entries as there are cell alarms.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }

                            // Same size match against the Temperatures list, which includes the
                            // MOS and ambient entries.
                            if (PackAlarms.packs[0].TemperatureAlarms != null
                                && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == PackAlarms.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < PackAlarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    // Alarms are matched by position, so the MOS and ambient
                                    // entries take the last two alarm values.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = PackAlarms.packs[0].TemperatureAlarms[i];
                                }
                            }

                            //是否充满电
                            BmsInstance.PackStates.FullyCharge = (PackAlarms.packs[0].ProtectStates2 & (1 << 7)) == (1 << 7);

                            //充放电MOS状态
                            BmsInstance.PackStates.UpdateChargeMOSState((PackAlarms.packs[0].InstructionsStates & (1 << 1)) == (1 << 1));
                            // InstructionsStates bits: bit 1 is charge MOS (line above), bit 2 is
                            // discharge MOS, bit 7 is heater enable. For example, a value of 0x86
                            // sets charge MOS, discharge MOS and heater.
                            BmsInstance.PackStates.UpdateDisChargeMOSState((PackAlarms.packs[0].InstructionsStates & (1 << 2)) == (1 << 2));
                            // Bit 5 of the same byte is AC input and bit 0 is power limiting, read
                            // in the next statements.
                            BmsInstance.PackStates.UpdateHeaterEnable((PackAlarms.packs[0].InstructionsStates & (1 << 7)) == (1 << 7));

                            //交流电检测
                            BmsInstance.PackStates.ACin = (PackAlarms.packs[0].InstructionsStates & (1 << 5)) == (1 << 5);

                            //限功率（0-未限制 1-已限制）
                            BmsInstance.PackStates.Limit = (PackAlarms.packs[0].InstructionsStates & 0x01) == 1;

                            //电流方向
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            // Direction comes from SelectCurrent as stored by the most recent 0x42
                            // reply, not from this packet. A current of exactly zero clears both
                            // flags.
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack-1].SelectCurrent < 0;


                            //LED报警反转
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((PackAlarms.packs[0].ControlStates & (1 << 5)) == (1 << 5)));

                            //限功率
                            BmsInstance.PackStates.UpdateLimitEnable(!((PackAlarms.packs[0].ControlStates & (1 << 4)) == (1 << 4)));

                            //蜂鸣器
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((PackAlarms.packs[0].ControlStates & (1 << 0)) == (1 << 0));

                            //状态显示
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(PackAlarms.packs[0].ErrStates);
                            // Protection text is built from both protection bytes plus the
                            // instruction byte. The 0xA1 record decoder calls the same formatter
                            // with its own three bytes in this order.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(PackAlarms.packs[0].ProtectStates1, PackAlarms.packs[0].ProtectStates2, PackAlarms.packs[0].InstructionsStates);
                            // Alarm text comes from the two alarm bytes. Fault text (line above)
                            // comes from the error byte alone.
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(PackAlarms.packs[0].AlarmStates1, PackAlarms.packs[0].AlarmStates2);

                            // The Current* copies hold what is shown for the selected pack, while
                            // the arrays keep one entry per pack.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus is a one-shot switch. The first 0x44 reply after it is
                            // set copies ControlStates bit 3, inverted, into the 0x99_0809 setting
                            // and then clears it, so later replies leave that setting alone.
                            if (DefaultStatus)
                            {
                                // Bit 3 set means the setting is false, and bit 3 clear means it
                                // is true.
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((PackAlarms.packs[0].ControlStates & (1 << 3)) == (1 << 3));
                                DefaultStatus = false;//令功率默认设置
                            }
                            // Reached only after a full decode, so a reply that throws or has no
                            // pack data leaves the communication and timeout counters as they
                            // were.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        catch (Exception err)
                        {
                            // The exception text is appended to the log line.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + err);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex ++;
                        }
                    }
                    break;
                #endregion 模拟量命令



                //读产品信息
                case 0xC1:
                    // Product information: only the first 20 bytes are used, even if the payload
                    // is longer, and NULs and spaces are stripped.
                    if (_rpack.Bytes!=null&& _rpack.Bytes.Length>= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }

                    break;

                //读PACK和BMS信息
                case 0xC2:
                    // Needs at least 40 bytes: 20 for BMS information and the rest for PACK
                    // information.
                    if (_rpack.Bytes!=null&& _rpack.Bytes.Length>= 40)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to get the byte count. For example, InfoLen 80 gives
                        // len 40, which splits into 20 BMS bytes and 20 PACK bytes.
                        int len = _rpack.InfoLen / 2;
                        bool haspackinfo = false;
                        // Bytes after the first 20 belong to the PACK string. With len 40 that is
                        // 20 bytes.
                        int packinfolen = len - 20;
                        byte[] pw = new byte[packinfolen];
                        string str = string.Empty;
                        //BMS信息1：前20字节
                        string BMSInfo = string.Empty;
                        //PACK信息2：20字节之后至结束

                        for (int i = 0; i < len; i++)
                        {
                            // Positions 0 to 19 build BMSInfo one character at a time.
                            if (i <= 19)
                            {
                                // Each iteration decodes the whole buffer as ASCII and takes the
                                // character at i, so len must not exceed Bytes.Length or Substring
                                // throws.
                                string b = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfo += b;
                            }
                            else
                            {
                                // Set only when len is above 20, which tells the code below that a
                                // PACK string exists.
                                haspackinfo = true;
                                if ((i - 20) < packinfolen)
                                {
                                    string w = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    str += w;
                                }
                            }
                        }
                        // NUL padding and spaces are removed from both parts before storing.
                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is overwritten only when this reply had more than 20 bytes,
                        // while BMSInfo is overwritten every time.
                        if (haspackinfo)
                        {
                            str = str.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = str;
                        }
                        BmsInstance.BMSInfo = BMSInfo;
                    }

                    break;

                #region 记录型命令

                //读取电池板记录信息
                case 0xA1:
                    // Each 0xA1 reply carries one stored record, and record reading continues
                    // until IsReadBoardRecords is cleared.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records. Reading stops
                        // without adding a row.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        // A record shorter than its declared counts makes an index run past the
                        // array. The catch below then ends record reading.
                        try
                        {
                            var SingleInfo = _rpack.Bytes;
                            // Each record is tagged with the currently selected pack number.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = BmsInstance.SelectPack;
                            int index = 0;
                            string str = string.Empty;
                            //年月日时分秒
                            str += SingleInfo[index++] + 2000;
                            str += "-";
                            str += SingleInfo[index++];
                            str += "-";
                            str += SingleInfo[index++];
                            str += " ";
                            str += SingleInfo[index++];
                            str += ":";
                            str += SingleInfo[index++];
                            str += ":";
                            str += SingleInfo[index++];
                            // Six date bytes are stored as year offset from 2000, month, day,
                            // hour, minute and second. They are not zero-padded, so month byte 3
                            // appears as "-3-", unlike the 0xB1 time, which pads to "03".
                            data.DataTime = str;
                            // Running 1-based row number taken from the number of rows already in
                            // BoardData.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            #region 单体电压解析
                            // A count byte comes first, followed by that many two-byte cell
                            // voltages.
                            byte v = SingleInfo[index++];
                            for (int i = 0; i < v; i++)
                            {
                                // High byte first. For example, 0x0C then 0xE4 gives 3300.
                                data.SingleBMSVoltages.Add((UInt16)((SingleInfo[index++] << 8) + SingleInfo[index++]));
                            }
                            #endregion
                            #region 温度解析
                            // A count byte comes first, followed by that many two-byte
                            // temperatures.
                            byte t = SingleInfo[index++];
                            for (int i = 0; i < t; i++)
                            {
                                // Same 2730 offset in tenths as the live readings. For example,
                                // 0x0B then 0xBA is 3002, which becomes 27.2.
                                double temp = (int)((UInt16)((SingleInfo[index++] << 8) + SingleInfo[index++]) - 2730) / 10.00;
                                data.Temperatures.Add(temp);
                            }
                            #endregion

                            // Current is signed, so discharge can be negative. For example, 0xFF
                            // then 0x9C is -100, which becomes -1.00.
                            data.Current = ((short)((SingleInfo[index++] << 8) + SingleInfo[index++])) / 100.00;



                            // Pack total divided by 1000. For example, 52000 becomes 52.0.
                            data.TotalVoltage = ((UInt16)((SingleInfo[index++] << 8) + SingleInfo[index++])) / 1000.00;

                            // Both capacities are stored in units of 10. For example, 500 becomes
                            // 5000.
                            data.RemainingCapacity = ((UInt16)((SingleInfo[index++] << 8) + SingleInfo[index++])) * 10.0;
                            data.FullCapacity = ((UInt16)((SingleInfo[index++] << 8) + SingleInfo[index++])) * 10.0;

                            // SOC is computed from the capacities rather than read from the
                            // record. For example, remaining 5000 and full 10000 give 50. A full
                            // capacity of zero with nonzero remaining gives infinity, which the
                            // clamp turns into 100.
                            double temp_soc = Math.Round(data.RemainingCapacity/ data.FullCapacity*100.0, 0);
                            // Clamped to 0 to 100 because remaining capacity can exceed full
                            // capacity.
                            if (temp_soc> 100)
                            {
                                temp_soc = 100;
                            }
                            if (temp_soc < 0)
                            {
                                temp_soc = 0;
                            }
                            data.SOC = temp_soc;

                            // Five status bytes follow in this fixed order: protect 1, protect 2,
                            // fault, alarm 1, and a second alarm byte.
                            byte fp = SingleInfo[index++];
                            byte ap = SingleInfo[index++];
                            byte fa = SingleInfo[index++];
                            byte aa = SingleInfo[index++];
                            byte rs = SingleInfo[index++];
                            byte bms = 0;

                            // The trailing byte is optional. When the record ends before it, the
                            // third protection input is 0.
                            if (SingleInfo.Count() >= index + 1)
                            {
                                bms = SingleInfo[index++];
                            }

                            // A record with zero cells makes Max throw, which the catch turns into
                            // the end of reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            // Same formatters as the live 0x44 alarms, so stored and live rows
                            // show the same texts.
                            data.ErrMsg = GetFaultStr(fa);
                            data.ProtectMsg = GetProtectStr(fp, ap, bms);
                            data.WarnningMsg = GetAlarmStr(aa, rs);

                            // Asks the view to build columns sized to this record's cell and
                            // temperature counts. This method never sets isGenedSaveRecordsCloumn,
                            // so the message is sent for every record while that flag stays false.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound to the UI, so the row is added on the dispatcher
                            // thread, followed by a request to scroll to the last row.
                            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");

                            }));
                        }
                        catch (Exception)
                        {
                            // Any decode failure stops further record reading rather than skipping
                            // to the next record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload ends record reading the same way an empty one does.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;

                #endregion 记录型命令

                #region 设置命令

                //读BMS时间
                case 0xB1:
                    // Six bytes give year offset from 2000, month, day, hour, minute and second.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        var date = _rpack.Bytes;
                        string str = string.Empty;
                        // Each field after the year is padded to two digits. For example, byte 5
                        // becomes "05".
                        str += date[0] + 2000;
                        str += "-";
                        str += date[1].ToString("D2");
                        str += "-";
                        str += date[2].ToString("D2");
                        str += " ";
                        str += date[3].ToString("D2");
                        str += ":";
                        str += date[4].ToString("D2");
                        str += ":";
                        str += date[5].ToString("D2");
                        BmsInstance.BMSTime = str;
                        // Shows the success flag for one second on a background task, so this
                        // method returns without waiting.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;

                #region 电池板保护参数设置
                //写电池板OV E0
                case 0xD0:
                    // Write acknowledgement, step 1 of the threshold sequence. A nonzero num hides
                    // the executing indicator and shows the error flag for two seconds. The
                    // progress text still advances.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // num is the device's result code, and zero means the write was accepted.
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
                        // Step numbers follow the sequence order, not the command codes: D0/D1 is
                        // 1, D2/D3 is 2, D6/D7 is 3, D4/D5 is 4, D8/D9 is 5, DA/DB is 6, E2/E3 is
                        // 7, AE/AF is 8, DC/DD is 9, DE/DF is 10, E4/E5 is 11, B5/B6 is 12, A8/A0
                        // is 13 and E0/E1 is 14.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                //读电池板OV E1
                case 0xD1:
                    // Cell over-voltage read, 8 bytes: an enable byte, warning, protect and
                    // recovery as 16-bit values, then a delay byte.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is parsed even when num reports an error, so a failed read
                        // still overwrites the form with whatever bytes came back.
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
                        var BmsCellOverVoltageBytes = _rpack.Bytes;
                        int i = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = BmsCellOverVoltageBytes[i++] != 0x00;
                        var OVStatu1 = (UInt16)((BmsCellOverVoltageBytes[i++] << 8) + BmsCellOverVoltageBytes[i++]);
                        // Divided by 1000 and formatted with three decimals. For example, 3650
                        // becomes "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(OVStatu1 / 1000.00, 3).ToString("F3"));
                        var OVStatu6 = (UInt16)((BmsCellOverVoltageBytes[i++] << 8) + BmsCellOverVoltageBytes[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(OVStatu6 / 1000.00, 3).ToString("F3"));
                        var OVStatu9 = (UInt16)((BmsCellOverVoltageBytes[i++] << 8) + BmsCellOverVoltageBytes[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(OVStatu9 / 1000.00, 3).ToString("F3"));
                        var OVStatu12 = BmsCellOverVoltageBytes[i++];
                        // The delay byte counts steps of 100. For example, 20 becomes "2000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((OVStatu12 * 100).ToString());
                    }
                    break;

                //写电池板UV E2
                case 0xD2:
                    // Cell under-voltage write acknowledgement, step 2.
                    if (_rpack.Bytes!=null)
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
                //读电池板UV E3
                case 0xD3:
                    // Cell under-voltage read. Same 8-byte layout and scaling as 0xD1, stored in
                    // FormCfg1[1].
                    if (_rpack.Bytes!=null)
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
                        // Progress text is set before parsing, so it advances even if the payload
                        // is short and indexing throws.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var BmsCellUnderVoltageBytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[1].IsEnable = BmsCellUnderVoltageBytes[i++] != 0x00;
                        var UVStatu1 = (UInt16)((BmsCellUnderVoltageBytes[i++] << 8) + BmsCellUnderVoltageBytes[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(UVStatu1 / 1000.00, 3).ToString("F3"));
                        var UVStatu6 = (UInt16)((BmsCellUnderVoltageBytes[i++] << 8) + BmsCellUnderVoltageBytes[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(UVStatu6 / 1000.00, 3).ToString("F3"));
                        var UVStatu9 = (UInt16)((BmsCellUnderVoltageBytes[i++] << 8) + BmsCellUnderVoltageBytes[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(UVStatu9 / 1000.00, 3).ToString("F3"));
                        var UVStatu12 = BmsCellUnderVoltageBytes[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((UVStatu12 * 100).ToString());
                    }
                    break;

                //写电池板Frame Voltage E4
                case 0xD4:
                    // Frame voltage write acknowledgement, step 4.
                    if (_rpack.Bytes!=null)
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
                //读电池板Frame Voltage E5
                case 0xD5:
                    // Frame voltage read. Same 8-byte layout as 0xD1, stored in FormCfg1[2].
                    if (_rpack.Bytes!=null)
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
                        var BmsFrameVoltageBytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[2].IsEnable = BmsFrameVoltageBytes[i++] != 0x00;
                        var AVStatu1 = (UInt16)((BmsFrameVoltageBytes[i++] << 8) + BmsFrameVoltageBytes[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(AVStatu1 / 1000.00, 3).ToString("F3"));
                        var AVStatu4 = (UInt16)((BmsFrameVoltageBytes[i++] << 8) + BmsFrameVoltageBytes[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(AVStatu4 / 1000.00, 3).ToString("F3"));
                        var AVStatu7 = (UInt16)((BmsFrameVoltageBytes[i++] << 8) + BmsFrameVoltageBytes[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(AVStatu7 / 1000.00, 3).ToString("F3"));
                        var AVStatu10 = BmsFrameVoltageBytes[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((AVStatu10 * 100).ToString());
                    }
                    break;

                //写电池板Pack Voltage E6
                case 0xD6:
                    // Pack voltage write acknowledgement, step 3.
                    if (_rpack.Bytes!=null)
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
                //读电池板 Pack Voltage E7 
                case 0xD7:
                    // Pack voltage read. Same 8-byte layout as 0xD1, stored in FormCfg1[3].
                    if (_rpack.Bytes!=null)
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
                        var BmsPackVoltageBytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg1[3].IsEnable = BmsPackVoltageBytes[i++] != 0x00;
                        var PVStatu1 = (UInt16)((BmsPackVoltageBytes[i++] << 8) + BmsPackVoltageBytes[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(PVStatu1 / 1000.00, 3).ToString("F3"));
                        var PVStatu4 = (UInt16)((BmsPackVoltageBytes[i++] << 8) + BmsPackVoltageBytes[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(PVStatu4 / 1000.00, 3).ToString("F3"));
                        var PVStatu7 = (UInt16)((BmsPackVoltageBytes[i++] << 8) + BmsPackVoltageBytes[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(PVStatu7 / 1000.00, 3).ToString("F3"));
                        var PVtatu10 = BmsPackVoltageBytes[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((PVtatu10 * 100).ToString());
                    }
                    break;

                //写 OCD E8
                case 0xD8:
                    // OCD write acknowledgement, step 5.
                    if (_rpack.Bytes!=null)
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
                //读 OCD E9
                case 0xD9:
                    // OCD read, 6 bytes: an enable byte, two unscaled 16-bit thresholds and a
                    // delay byte.
                    if (_rpack.Bytes!=null)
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
                        var BmsOCDBytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = BmsOCDBytes[i++] != 0x00;
                        var OCDStatu1 = (UInt16)((BmsOCDBytes[i++] << 8) + BmsOCDBytes[i++]);
                        // Stored as the raw number with no division, unlike the voltage forms.
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(OCDStatu1);
                        var OCDStatu4 = (UInt16)((BmsOCDBytes[i++] << 8) + BmsOCDBytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(OCDStatu4);
                        var OCDStatu7 = BmsOCDBytes[i++];
                        // Delay byte counted in steps of 100. For example, 5 becomes 500.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(OCDStatu7 * 100);
                    }
                    break;

                //写 SCD EA
                case 0xDA:
                    // SCD write acknowledgement, step 6.
                    if (_rpack.Bytes!=null)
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
                //读 SCD EB 
                case 0xDB:
                    // SCD read. Same layout as 0xD9, but the two thresholds are signed.
                    if (_rpack.Bytes!=null)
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
                        var BmsSCDbytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = BmsSCDbytes[i++] != 0x00;
                        // Read as a signed 16-bit value and stored as its magnitude. For example,
                        // 0xFE then 0x0C is -500, which is stored as 500.
                        var SCD1 = (Int16)((BmsSCDbytes[i++] << 8) + BmsSCDbytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(SCD1));
                        var SCD7 = (Int16)((BmsSCDbytes[i++] << 8) + BmsSCDbytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(SCD7));
                        var SCD13 = BmsSCDbytes[i++];
                        // Delay byte counted in steps of 100.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(SCD13 * 100);
                    }
                    break;

                //写温度 UOT
                case 0xDC:
                    // Cell temperature write acknowledgement, step 9.
                    if (_rpack.Bytes!=null)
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
                //读温度 UOT
                case 0xDD:
                    // Cell temperature read, 13 bytes: one enable byte followed by six 16-bit
                    // values. FormCfg2[0] and FormCfg2[2] share that enable byte.
                    if (_rpack.Bytes!=null)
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
                        var BmsUOTBytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[0].IsEnable = BmsUOTBytes[i++] != 0x00;
                        var UOTStatu = (UInt16)((BmsUOTBytes[i++] << 8) + BmsUOTBytes[i++]);
                        // Raw tenths divided by 10, minus 273, with two decimals. For example,
                        // 3230 becomes 50.00 and 2480 becomes -25.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(UOTStatu / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu13 = (UInt16)((BmsUOTBytes[i++] << 8) + BmsUOTBytes[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(UOTStatu13 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu16 = (UInt16)((BmsUOTBytes[i++] << 8) + BmsUOTBytes[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(UOTStatu16 / 10.00, 2) - 273.00).ToString("F2"));
                        // The second entry has no enable byte of its own and mirrors the first.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var UOTStatu22 = (UInt16)((BmsUOTBytes[i++] << 8) + BmsUOTBytes[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(UOTStatu22 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu29 = (UInt16)((BmsUOTBytes[i++] << 8) + BmsUOTBytes[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(UOTStatu29 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu32 = (UInt16)((BmsUOTBytes[i++] << 8) + BmsUOTBytes[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(UOTStatu32 / 10.00, 2) - 273.00).ToString("F2"));
                    }
                    break;

                //写 UOT恢复参数 EE
                case 0xDE:
                    // Write acknowledgement for the second temperature group, step 10.
                    if (_rpack.Bytes!=null)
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
                //读 UOT恢复参数 EF
                case 0xDF:
                    // Same 13-byte layout as 0xDD, filling FormCfg2[1] and FormCfg2[3], where [3]
                    // shares the enable byte of [1].
                    if (_rpack.Bytes!=null)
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
                        var BmsUOTbytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[1].IsEnable = BmsUOTbytes[i++] != 0x00;
                        var UOTStatu1 = (UInt16)((BmsUOTbytes[i++] << 8) + BmsUOTbytes[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(UOTStatu1 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu7 = (UInt16)((BmsUOTbytes[i++] << 8) + BmsUOTbytes[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(UOTStatu7 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu10 = (UInt16)((BmsUOTbytes[i++] << 8) + BmsUOTbytes[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(UOTStatu10 / 10.00, 2) - 273.00).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var UOTStatu16 = (UInt16)((BmsUOTbytes[i++] << 8) + BmsUOTbytes[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(UOTStatu16 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu19 = (UInt16)((BmsUOTbytes[i++] << 8) + BmsUOTbytes[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(UOTStatu19 / 10.00, 2) - 273.00).ToString("F2"));
                        var UOTStatu22 = (UInt16)((BmsUOTbytes[i++] << 8) + BmsUOTbytes[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(UOTStatu22 / 10.00, 2) - 273.00).ToString("F2"));
                    }
                    break;

                //写 UOST Charge E2
                case 0xE2:
                    // Write acknowledgement for further SCD parameters, step 7.
                    if (_rpack.Bytes!=null)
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
                //读 UOST Charge E3
                case 0xE3:
                    // Read with no enable byte, 3 bytes: a signed threshold stored as its
                    // magnitude in BmsCfgs[2].Configs[3], then a delay byte.
                    if (_rpack.Bytes!=null)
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
                        var BmsSCDbytes = _rpack.Bytes;
                        int i = 0;
                        var SCDtatu1 = (Int16)((BmsSCDbytes[i++] << 8) + BmsSCDbytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(SCDtatu1));
                        var SCDStatu7 = BmsSCDbytes[i++];
                        // This delay counts steps of 25, not 100. For example, 8 becomes 200.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(SCDStatu7 * 25);
                    }
                    break;

                //写 SCD恢复延迟 E4
                case 0xE4:
                    // SCD recovery delay write acknowledgement, step 11.
                    if (_rpack.Bytes!=null)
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
                //读 SCD恢复延迟 E5
                case 0xE5:
                    // One byte, counted in steps of 25, stored in BmsCfgs[2].Configs[5]. For
                    // example, 4 becomes 100.
                    if (_rpack.Bytes!=null)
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
                        var BmsSCDbytes = _rpack.Bytes;
                        int i = 0;
                        var SCDtatu1 = BmsSCDbytes[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(SCDtatu1 * 25);
                    }
                    break;

                //写 Cell差异故障 A8
                case 0xA8:
                    // Cell difference write acknowledgement, step 13.
                    if (_rpack.Bytes!=null)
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
                //读 Cell差异故障 A0
                case 0xA0:
                    // Cell difference read, 4 bytes: the first value is divided by 1000 and stored
                    // in BmsCfgs[3].Configs[2], the second is stored raw in Configs[3].
                    if (_rpack.Bytes!=null)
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
                        var BmsCellErrbytes = _rpack.Bytes;
                        int i = 0;
                        var Cellstatu1 = (UInt16)((BmsCellErrbytes[i++] << 8) + BmsCellErrbytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(Cellstatu1 / 1000.00);
                        var Cellstatu7 = (UInt16)((BmsCellErrbytes[i++] << 8) + BmsCellErrbytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(Cellstatu7);
                    }
                    break;

                //写 带载/ 满充自检电压 B5
                case 0xB5:
                    // Self-check voltage write acknowledgement, step 12.
                    if (_rpack.Bytes!=null)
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
                //读 带载/ 满充自检电压 B6
                case 0xB6:
                    // Self-check read, 6 bytes, filling Configs 0, 1 and 4 of BmsCfgs[3]. Configs
                    // 2 and 3 of the same group come from the 0xA0 reply.
                    if (_rpack.Bytes!=null)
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
                        var BmsTestbytes = _rpack.Bytes;
                        int i = 0;
                        var testStatu1 = (UInt16)((BmsTestbytes[i++] << 8) + BmsTestbytes[i++]);
                        // Divided by 1000. For example, 3200 becomes 3.2.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)(testStatu1 / 1000.00));
                        var testStatu7 = (UInt16)((BmsTestbytes[i++] << 8) + BmsTestbytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(testStatu7);
                        var testStatu13 = (UInt16)((BmsTestbytes[i++] << 8) + BmsTestbytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[4].SetValue(testStatu13);
                    }
                    break;

                //电流变送器校准  Ae
                case 0xAE:
                    // Current sensor calibration write acknowledgement, step 8.
                    if (_rpack.Bytes!=null)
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
                //电流变送器校准 Af
                case 0xAF:
                    // Calibration read, 5 bytes: a value divided by 1000, a raw 16-bit value and a
                    // raw byte, stored in BmsCfgs[1].
                    if (_rpack.Bytes!=null)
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
                        var infobytes = _rpack.Bytes;
                        int i = 0;
                        var infoStatu1 = (UInt16)((infobytes[i++] << 8) + infobytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)(infoStatu1 / 1000.00));
                        var infoStatu7 = (UInt16)((infobytes[i++] << 8) + infobytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(infoStatu7);
                        var infoStatu13 = infobytes[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(infoStatu13);
                    }
                    break;

                //写环境温度UOT
                case 0xE0:
                    // Ambient temperature write acknowledgement, step 14.
                    if (_rpack.Bytes!=null)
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
                //读环境温度UOT
                case 0xE1:
                    // Ambient temperature read, 7 bytes: an enable byte and three temperatures,
                    // with the same raw/10 - 273 conversion, stored in FormCfg2[4].
                    if (_rpack.Bytes!=null)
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
                        var BmsEnv_UOTbytes = _rpack.Bytes;
                        int i = 0;
                        BmsInstance.FormCfg2[4].IsEnable = BmsEnv_UOTbytes[i++] != 0x00;
                        var Env_UOTStatu1 = (UInt16)((BmsEnv_UOTbytes[i++] << 8) + BmsEnv_UOTbytes[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(Env_UOTStatu1 / 10.00, 2) - 273.00).ToString("F2"));
                        var Env_UOTdd7 = (UInt16)((BmsEnv_UOTbytes[i++] << 8) + BmsEnv_UOTbytes[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(Env_UOTdd7 / 10.00, 2) - 273.00).ToString("F2"));
                        var Env_UOTdd10 = (UInt16)((BmsEnv_UOTbytes[i++] << 8) + BmsEnv_UOTbytes[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(Env_UOTdd10 / 10.00, 2) - 273.00).ToString("F2"));
                    }
                    break;

                //写内部温度UOT
                case 0xE6:
                    // Last write of the sequence. It hides the executing indicator whatever num
                    // says and clears the progress text instead of numbering it.
                    if (_rpack.Bytes!=null)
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
                //读内部温度UOT
                case 0xE7:
                    // Internal temperature read, 13 bytes. FormCfg2[6] is filled first and
                    // FormCfg2[5] shares its enable byte. This ends a read sequence, so the
                    // indicator and the progress text are cleared.
                    if (_rpack.Bytes!=null)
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
                        var BmsInternalUOTbytes = _rpack.Bytes;
                        int i = 0;

                        BmsInstance.FormCfg2[6].IsEnable = BmsInternalUOTbytes[i++] != 0x00;
                        var Internal_UOTStatu1 = (UInt16)((BmsInternalUOTbytes[i++] << 8) + BmsInternalUOTbytes[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(Internal_UOTStatu1 / 10.00, 2) - 273.00).ToString("F2"));
                        var Internal_UOTStatu7 = (UInt16)((BmsInternalUOTbytes[i++] << 8) + BmsInternalUOTbytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(Internal_UOTStatu7 / 10.00, 2) - 273.00).ToString("F2"));
                        var Internal_UOTStatu10 = (UInt16)((BmsInternalUOTbytes[i++] << 8) + BmsInternalUOTbytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(Internal_UOTStatu10 / 10.00, 2) - 273.00).ToString("F2"));


                        // FormCfg2[5] has no enable byte of its own in the payload and copies
                        // FormCfg2[6].
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var Internal_UOTStatu16 = (UInt16)((BmsInternalUOTbytes[i++] << 8) + BmsInternalUOTbytes[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(Internal_UOTStatu16 / 10.00, 2) - 273.00).ToString("F2"));
                        var Internal_UOTStatu19 = (UInt16)((BmsInternalUOTbytes[i++] << 8) + BmsInternalUOTbytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(Internal_UOTStatu19 / 10.00, 2) - 273.00).ToString("F2"));
                        var Internal_UOTStatu22 = (UInt16)((BmsInternalUOTbytes[i++] << 8) + BmsInternalUOTbytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(Internal_UOTStatu22 / 10.00, 2) - 273.00).ToString("F2"));
                    }
                    break;
                #endregion 电池板保护参数设置

                #region 系统设置参数
                //G6
                case 0xA6:
                    // Three 16-bit values, each multiplied by 10, assigned to SystemCfgs[5]. For
                    // example, 12 becomes 120. Unlike the threshold reads, there is no num check,
                    // and success is always shown.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int i = 0;
                        var value1 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = value1 * 10;
                        var value2 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = value2 * 10;
                        var value3 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = value3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //EC
                case 0xED:
                    // One 16-bit value assigned unscaled to SystemCfgs[3].Configs[0], followed by
                    // the one-second success flag.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int i = 0;
                        var value1 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = value1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //EB
                case 0xEB:
                    // Protocol settings reply, with no flags shown.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int i = 0;
                        // Exactly three bytes are expected: CAN protocol, RS-485 protocol and
                        // mode. Any other length sets all three to -1.
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[i++];
                            BmsInstance.ProtocolSetting.Mode = bytes[i++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                //E8 写
                case 0xE8:
                    // Write acknowledgement for the recovery block. Like 0xE6, it ends a sequence
                    // by hiding the executing indicator and clearing the progress text.
                    if (_rpack.Bytes!=null)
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
                //E9 读
                case 0xE9:
                    // Recovery block read, 34 bytes as seventeen 16-bit values in a fixed order,
                    // spread across the voltage, current and temperature forms.
                    if (_rpack.Bytes!=null)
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
                        int i = 0;
                        var recovery1 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        // Values 1 to 4 go to FormCfg1 in the order OV, frame, UV, pack, each
                        // divided by 1000. Only the UV value uses F3, so the others drop trailing
                        // zeros. For example, 3.6 appears as "3.6" and not "3.600".
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(recovery1 / 1000.00, 3).ToString());
                        var recovery2 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(recovery2 / 1000.00, 3).ToString());
                        var recovery3 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(recovery3 / 1000.00, 3).ToString("F3"));
                        var recovery4 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(recovery4 / 1000.00, 3).ToString());
                        var recovery5 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        // Raw value for the OCD group's fourth entry.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(recovery5);
                        // Signed value stored as its magnitude in the SCD group's seventh entry,
                        // as in 0xDB.
                        var recovery6 = (Int16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(Math.Abs(recovery6));


                        var recovery7 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        // Values 7 to 13 use the raw/10 - 273 conversion and go to FormCfg2 in the
                        // order 4, 0, 2, 1, 3, 5, 6. Without a format string they print with as
                        // many decimals as they have.
                        BmsInstance.FormCfg2[4].SetWarnningRecoveryValue((Math.Round(recovery7 / 10.00, 2) - 273.00).ToString());
                        var recovery8 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg2[0].SetWarnningRecoveryValue((Math.Round(recovery8 / 10.00, 2) - 273.00).ToString());
                        var recovery9 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningRecoveryValue((Math.Round(recovery9 / 10.00, 2) - 273.00).ToString());
                        var recovery10 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningRecoveryValue((Math.Round(recovery10 / 10.00, 2) - 273.00).ToString());
                        var recovery11 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningRecoveryValue((Math.Round(recovery11 / 10.00, 2) - 273.00).ToString());
                        var recovery12 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningRecoveryValue((Math.Round(recovery12 / 10.00, 2) - 273.00).ToString());
                        var recovery13 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningRecoveryValue((Math.Round(recovery13 / 10.00, 2) - 273.00).ToString());
                        var recovery14 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        // Values 14 to 17 are stored unscaled in BmsCfgs[4].
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(recovery14);
                        var recovery15 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(recovery15);
                        var recovery16 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.BmsCfgs[4].Configs[2].SetValue(recovery16);
                        var recovery17 = (UInt16)((bytes[i++] << 8) + bytes[i++]);
                        BmsInstance.BmsCfgs[4].Configs[3].SetValue(recovery17);
                    }
                    break;

                //保存配置
                case 0xFF:
                    // Save-configuration reply.
                    if (_rpack.Bytes!=null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Only a zero result code is examined further. A nonzero code gives
                        // neither the success flag nor the error flag.
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            // The payload must be longer than 25 bytes and start with 0xE5 before
                            // the comparison runs. Otherwise nothing is shown.
                            if (bytes.Length > 25 && bytes[0] == 0xE5 )
                            {
                                // Fixed 25-byte sequence that the start of a successful save reply
                                // is compared with.
                                byte[] expected = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Compares the first 25 bytes in order. Any difference shows the
                                // error flag instead of success.
                                if (bytes.Take(25).SequenceEqual(expected))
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
                #endregion 系统设置参数

                #endregion 设置命令

                // Any other command code is treated as a plain acknowledgement.
                default:
                    if (_rpack.Bytes!=null)
                    {
                        // A nonzero result code shows the error flag for two seconds, and zero
                        // shows the success flag for one second. In both branches RestoreStatus
                        // runs first.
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
