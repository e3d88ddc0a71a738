/*
 * Decodes response frames from a battery management system over the RS232 link and writes the
 * results into the shared BmsInstance model, which the monitoring and settings views read.
 * AnalyseData switches on the frame's command byte. Most branches first zero the TaskManager
 * communication and timeout counters for the selected pack and set its Analysed flag, then read
 * the payload big-endian with a running index. The 0x42 real-time analog frame builds the cell and
 * temperature lists, and the 0x44 status frame applies alarm flags only when those lists already
 * have matching counts. Parameter responses advance a "(n/15)" progress label, UI collections
 * change through the dispatcher, and success and error flags are pulsed on background tasks.
 */
using System;
using System.Linq;
using System.Text;
using LorlaTec.Abstract;
using LorlaTec.Model;
using LorlaTec.Interface;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Model.Monitoring;
using Panuon.UI.Silver;
using GalaSoft.MvvmLight.Messaging;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.Common;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// TALREBEX_232_BP_V16协议类
    /// </summary>
    public partial class TALREBEX_232_BP_V16 : RS232Protocal
    {
       /// <summary>
       /// 协议解析
       /// </summary>
       /// <param name="_rpack"></param>
        public override void AnalyseData(RecivePack _rpack)
        {

            // Each case checks _rpack.Bytes for null before reading it, so a frame with no payload
            // changes nothing in its case. The repeated three-line reset (communication = 0,
            // Analysed = true, TimeOutTimes = 0) is indexed by SerialConnectViewModel.SelectPack.
            // The monitoring arrays below are indexed by BmsInstance.SelectPack - 1, so those two
            // selections are expected to point at the same pack.
            switch (_rpack.cmd)
            {
                case 0x00: //上位机发送协议头：AA BB CC DD EE FF 00 11
                    // Payloads shorter than 20 bytes are dropped with no state change. Unlike most
                    // cases, this one never resets the TaskManager counters, even when the text is
                    // stored.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        // RestoreStatus runs before the text is stored. The same call also follows
                        // a decoded 0x44 frame, any non-null 0xFF frame and a failed default
                        // response.
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, and every NUL and space is
                        // removed. For example, "AB 1\0\0" becomes "AB1". Encoding.ASCII turns
                        // bytes above 0x7F into '?', so the result can only hold 7-bit characters.
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = str;
                    }
                    break;
                // InitPACKS is given only the first payload byte; any further bytes are ignored.
                // The counters are reset after InitPACKS returns.
                case 0x90: //初始化pack数
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // Zeroing the communication and timeout counters and setting Analysed
                        // marks the selected pack's exchange as answered in TaskManager.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42: //解析实时模拟量信息
                    if (_rpack.Bytes != null)
                    {
                        // The second constructor argument is true only when the first PACKCOMMAND
                        // byte is 0xFF. The frame address and info length are passed through. Of
                        // the parsed packs, only element 0 (packindex) is read below.
                        PACKAnalog pACKAnalog = new(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);

                        int packindex = 0;
                        // If parsing yields no first pack, the else branch at the end logs (when
                        // SysConfig.Log is on), increments errIndex and returns. In that case no
                        // monitoring field, address or counter is touched.
                        if (pACKAnalog != null && pACKAnalog.packs != null && pACKAnalog.packs.Length > packindex && pACKAnalog.packs[packindex] != null)
                        {
                            //读值正常,存储Packindex
                            BmsInstance.CurrentAdr = _rpack.adr; //以防重复上电发送0x17获取的是地址是0，so再更新一次

                            //验证单体和总量
                            double sumVol = 0.0;
                            // The cell values are added in the same units the frame uses, so the
                            // sum can be compared directly with PackAllVoltage, which has not been
                            // scaled yet.
                            foreach (var singlevol in pACKAnalog.packs[packindex].SingleBatteryVoltages)
                            {
                                sumVol += singlevol;
                            }

                            // The sum must lie within 80% to 120% of the reported total. With
                            // PackAllVoltage 52000, sums from 41600 to 62400 pass. Cells summing
                            // to 40000 cause the frame to be discarded: errIndex rises, nothing is
                            // stored and the counters are not reset, so the exchange is not marked
                            // as analysed.
                            if (sumVol < pACKAnalog.packs[packindex].PackAllVoltage * 0.8 || sumVol > pACKAnalog.packs[packindex].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Total voltage is divided by 1000 and current by 100; for example,
                            // 52000 gives 52.0 and -1250 gives -12.5. The sign of SelectCurrent is
                            // read later by the 0x44 branch to set the charge and discharge flags.
                            // SOH, SOC, cycles and both capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[packindex].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[packindex].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[packindex].PackFullyCapacity;

                            // With BatteryNum 0, the cell list, max/min values, indices and
                            // difference all keep their values from the previous accepted frame.
                            if (pACKAnalog.packs[packindex].BatteryNum > 0)
                            {
                                // SingleBatteries is changed only through the UI dispatcher.
                                // CheckBeginInvokeOnUI runs the lambda at once when already on the
                                // UI thread, and otherwise queues it. So the statistics lines
                                // after this block can finish before the list is rebuilt.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Alarm and IsBalanced are written by the 0x44 branch, not by
                                    // this frame. Their current values are copied out before Clear
                                    // so that each 0x42 poll can carry them into the rebuilt list.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balanceds = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balanceds.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the saved list has at
                                        // least BatteryNum entries. For example, 16 saved entries
                                        // and 16 cells keep every flag, but 15 saved entries and
                                        // 16 cells give Normal and false to all 16 cells. Cells
                                        // are numbered from 1. The voltage and count inside the
                                        // constructor are read from packs[0], which is the same
                                        // element as packindex.
                                        for (int i = 0; i < pACKAnalog.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1, pACKAnalog.packs[0].SingleBatteryVoltages[i], pACKAnalog.packs[0].BatteryNum <= alarms.Count ? alarms[i] : PACKData.AlarmEnum.Normal, pACKAnalog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill there are no earlier flags, so each
                                        // cell gets only its 1-based number and voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < pACKAnalog.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // These statistics are computed on the calling thread straight
                                // from the parsed array, not from the collection, so they do not
                                // wait for the dispatcher.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[packindex].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first cell holding the extreme value,
                                // shifted to 1-based. With voltages {3300, 3350, 3350},
                                // MaxSingleIndex is 2, MinSingleIndex is 1 and VoltageDifference
                                // is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // With TemperatureNum 0, the temperature list keeps the entries built
                            // by the previous frame.
                            if (pACKAnalog.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The temperature alarms come from 0x44 and are carried over
                                    // by position. Unlike the cell list, the test is made per
                                    // index (i < alarms.Count): 5 saved alarms and 6 readings keep
                                    // the first five and give Normal to the sixth.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pACKAnalog.packs[packindex].TemperatureNum; i++)
                                        {
                                            // The last two readings are labelled with the
                                            // MOSTemperatureHeader and ENVTemperatureHeader
                                            // resources, and the ones before them with
                                            // TemperatureHeader plus a 1-based number. With
                                            // TemperatureNum 6, indices 0 to 3 become header1 to
                                            // header4, index 4 is MOS and index 5 is ENV. With
                                            // TemperatureNum 1, the only reading is labelled ENV.
                                            if (i < pACKAnalog.packs[packindex].TemperatureNum - 2)
                                            {
                                                // A reading is converted as (raw - 2730) * 0.1 and
                                                // rounded to one decimal. For example, 2980 gives
                                                // 25.0 and 2600 gives -13.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}",
                                                    Math.Round((float)(pACKAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == pACKAnalog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((float)(pACKAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (i == pACKAnalog.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                     Math.Round((float)(pACKAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1), i < alarms.Count() ? alarms[i] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This first-fill path uses the same labels and the same
                                        // (raw - 2730) * 0.1 conversion, rounded to one decimal,
                                        // but creates entries without any alarm value.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < pACKAnalog.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < pACKAnalog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo($"{ResourceManager.Current.GetStringResourceByKey("TemperatureHeader")}{i + 1}", Math.Round((double)(pACKAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pACKAnalog.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == pACKAnalog.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((double)(pACKAnalog.packs[packindex].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's entry once
                            // the scalar fields are set; the queued collection rebuilds may still
                            // be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // The counters are reset only after a frame has passed both the length
                            // guard and the voltage-sum check.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                // This branch is reached when the constructor produced no first
                                // pack, for example when the info length does not match the
                                // payload. The frame is dropped in the same way as a failed
                                // voltage check.
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                case 0x44: //解析实时状态信息
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // The first flag is passed as false for every 0x44 frame, unlike 0x42,
                            // where it follows the first PACKCOMMAND byte.
                            PACKAlarms pACKAlarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                            int packindex = 0;
                            // A missing first pack logs, increments errIndex and returns before
                            // RestoreStatus. An exception anywhere later in the try goes to the
                            // catch, which also logs and increments errIndex, but fields already
                            // assigned before the throw keep their new values. No path in this
                            // case resets the TaskManager counters.
                            if (pACKAlarms == null || pACKAlarms.packs[packindex] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++; ;
                                return;
                            }
                            // The reported address is stored as soon as the frame has decoded,
                            // before any state below is applied.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            //总量
                            BmsInstance.VAlarm = pACKAlarms.packs[packindex].PACKAllVoltage;

                            //单体报警信息
                            var balanced = BalancedStatus2Array(new byte[] { pACKAlarms.packs[packindex].EqualisationStates1, pACKAlarms.packs[packindex].EqualisationStates2 });
                            // Cell alarms and balance flags are written only when the list built
                            // by 0x42 has exactly as many entries as this frame reports. If the
                            // counts differ, for example before the first accepted 0x42, the flags
                            // are skipped; they reach the list only when a later 0x44 has matching
                            // counts. balanced[i] is read at the same index as the cell.
                            if (pACKAlarms.packs[packindex].SingleBatteryAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == pACKAlarms.packs[packindex].SingleBatteryAlarms.Length))
                            {
                                for (int i = 0; i < pACKAlarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = pACKAlarms.packs[packindex].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }

                            //温度报警信息
                            if (pACKAlarms.packs[packindex].TemperatureAlarms != null && (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == pACKAlarms.packs[packindex].TemperatureAlarms.Length))
                            {
                                // Temperature alarms follow the same rule: they are applied only
                                // when the count matches the entries from 0x42, including the MOS
                                // and ENV entries at the end.
                                for (int i = 0; i < pACKAlarms.packs[packindex].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = pACKAlarms.packs[packindex].TemperatureAlarms[i];
                                }
                            }




                            //状态判断
                            BmsInstance.PackStates.FullyCharge = (pACKAlarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                            // InstructionsStates bits map as follows: 0x02 is charge MOS, 0x04 is
                            // discharge MOS, 0x80 is heater enable, 0x20 is ACin and 0x01 is
                            // Limit. FullyCharge comes from bit 0x80 of ProtectStates2. For
                            // example, InstructionsStates 0x26 sets charge MOS, discharge MOS and
                            // ACin, and clears heater and Limit.
                            BmsInstance.PackStates.UpdateChargeMOSState((pACKAlarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((pACKAlarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((pACKAlarms.packs[packindex].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (pACKAlarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (pACKAlarms.packs[packindex].InstructionsStates & 0x01) == 0x01;

                            // These two flags come from the sign of SelectCurrent stored by the
                            // last accepted 0x42 frame, not from this frame. A current of exactly
                            // zero clears both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            // The LED (0x20) and limit (0x10) bits of ControlStates are inverted,
                            // so a set bit means disabled, while the beep bit 0x01 is read
                            // directly. For example, ControlStates 0x21 gives LED disabled, limit
                            // enabled and beep enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((pACKAlarms.packs[packindex].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((pACKAlarms.packs[packindex].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((pACKAlarms.packs[packindex].ControlStates & 0x01) == 0x01);

                            // GetFaultStr, GetProtectStr and GetAlarmStr turn the state bytes into
                            // text; the 0xA1 history branch reuses them on its record bytes. Each
                            // result is stored per pack and then copied into the Current fields
                            // that show the selected pack. GetProtectStr also receives
                            // InstructionsStates as its third byte.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(pACKAlarms.packs[packindex].ErrStates);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(pACKAlarms.packs[packindex].ProtectStates1, pACKAlarms.packs[packindex].ProtectStates2, pACKAlarms.packs[packindex].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(pACKAlarms.packs[packindex].AlarmStates1, pACKAlarms.packs[packindex].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus works as a one-shot switch. While it is set, the next
                            // decoded 0x44 copies the inverted 0x08 bit of ControlStates into the
                            // "0x99_0809" config value and then clears the flag, so later frames
                            // leave that setting alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = (pACKAlarms.packs[0].ControlStates & 0x08) != 0x08;
                                DefaultStatus = false;
                            }

                            //状态归0
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception e)
                        {
                            // This handler covers exceptions from the constructor and from any
                            // indexing above, for example balanced being shorter than the cell
                            // list. The frame counts as an error, and RestoreStatus is skipped.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1: // 读软件版本号
                    // Only a payload of exactly 20 bytes is accepted. Any other length leaves the
                    // version, the address and the TaskManager counters unchanged.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The version text is stripped of NULs and spaces in the same way as the
                        // 0x00 header, so padding with 0x00 or 0x20 does not show.
                        string str = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                        BmsInstance.CurrentAdr = _rpack.adr;//以防重复上电发送0x17获取的是地址是0
                    }
                    break;
                case 0xC2: // 明文报文
                    if (_rpack.Bytes != null)
                    {
                        // The address is stored before the payload is decoded, so it is updated
                        // even when the text turns out empty.
                        BmsInstance.CurrentAdr = _rpack.adr;//以防重复上电发送0x17获取的是地址是0

                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The loop runs InfoLen / 2 times. The first 20 characters build BMSNo,
                        // and any further characters build PackNo. For example, InfoLen 80 gives
                        // 40 characters: 0 to 19 for BMSNo and 20 to 39 for PackNo. Each character
                        // is taken at position i from an ASCII decode of the whole payload.
                        int infoLen2 = _rpack.InfoLen / 2;
                        bool isHasPackInfo = false;
                        int packInfoLen = infoLen2 - 20;
                        string BMSNo = string.Empty;
                        string PackNo = string.Empty;
                        for (int i = 0; i < infoLen2; i++)
                        {
                            if (0 <= i && i <= 19)//解析序列号 
                            {
                                var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSNo += temp;
                            }
                            else//解析序列号
                            {
                                isHasPackInfo = true;
                                if (i - 20 < packInfoLen)
                                {
                                    var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PackNo += temp;
                                }
                            }
                        }
                        //去除字符串中占位符以及空格
                        BMSNo = BMSNo.Replace("\0", "").Replace(" ", "");
                        // When InfoLen / 2 is 20 or less, no pack part exists. In that case
                        // PACKInfo keeps its earlier value, while BMSInfo is still overwritten.
                        if (isHasPackInfo)
                        {
                            PackNo = PackNo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PackNo;
                        }
                        BmsInstance.BMSInfo = BMSNo;
                    }
                    break;
                case 0xA1: // 历史数据
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The counters are reset before this check. An empty payload then marks
                        // the end of the history read: IsReadBoardRecords is cleared and no record
                        // is added.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        // A record is laid out as six date/time bytes, a counted list of cell
                        // values and a counted list of temperatures. These are followed by four
                        // 2-byte fields (current, total voltage, remaining and full capacity),
                        // five status bytes and an optional sixth status byte.
                        try
                        {
                            // 解析数据
                            var byteArr = _rpack.Bytes;

                            SinglePackData data = new();
                            data.PackNo = 1;
                            int index = 0;
                            string temp = string.Empty;
                            int no;
                            // The year byte is added to 2000, and the month, day, hour, minute and
                            // second are written without zero padding. This differs from the 0xB1
                            // clock, which formats each part with D2.
                            temp += (byteArr[index++] + 2000).ToString();
                            temp += "-";
                            temp += byteArr[index++].ToString();
                            temp += "-";
                            temp += byteArr[index++].ToString();
                            temp += " ";
                            temp += byteArr[index++].ToString();
                            temp += ":";
                            temp += byteArr[index++].ToString();
                            temp += ":";
                            temp += byteArr[index++].ToString();
                            data.DataTime = temp;
                            // The record number is one more than the BoardData count at parse
                            // time. The record itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count + 1;
                            {
                                // The first byte gives the cell count, then each cell uses two
                                // bytes. C# evaluates the operands from left to right, so the
                                // first byte read is the high byte; for example, 0x0C then 0xE4
                                // gives 3300.
                                no = byteArr[index++];
                                for (int i = 0; i < no; i++)
                                {
                                    data.SingleBMSVoltages.Add((ushort)((byteArr[index++] << 8) + byteArr[index++]));
                                }
                            }
                            {
                                no = byteArr[index++];
                                for (int i = 0; i < no; i++)
                                {
                                    // Temperatures are converted with (raw - 2730) / 10.0 and not
                                    // rounded, unlike the 0x42 display. For example, 2980 gives
                                    // 25.0.
                                    var val = (((ushort)((byteArr[index++] << 8) + byteArr[index++]) - 2730) / 10.0);
                                    data.Temperatures.Add(val);
                                }
                            }

                            // Current is read as a signed short divided by 100: 0xFB 0x1E is
                            // -1250, which gives -12.5. Total voltage is unsigned and divided by
                            // 1000. Both capacities are multiplied by 10.
                            data.Current = (short)((byteArr[index++] << 8) + byteArr[index++]) / 100.0;
                            data.TotalVoltage = (ushort)((byteArr[index++] << 8) + byteArr[index++]) / 1000.0;
                            data.RemainingCapacity = ((ushort)((byteArr[index++] << 8) + byteArr[index++])) * 10;
                            data.FullCapacity = ((ushort)((byteArr[index++] << 8) + byteArr[index++])) * 10;

                            // SOC is remaining capacity over full capacity times 100, rounded and
                            // then clamped to the range 0 to 100, so a ratio above 1 is stored as
                            // 100.
                            var soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;

                            // In the status bytes, bytes 1 and 2 go to the protection text, byte 3
                            // to the fault text, and bytes 4 and 5 to the alarm text.
                            byte byteArr_1 = byteArr[index++];
                            byte byteArr_2 = byteArr[index++];
                            byte byteArr_3 = byteArr[index++];
                            byte byteArr_4 = byteArr[index++];
                            byte byteArr_5 = byteArr[index++];

                            byte byteArr_6 = 0;
                            // The sixth byte is read only when at least one unread byte remains.
                            // Otherwise it stays 0, so shorter records still decode. It takes the
                            // place that InstructionsStates has in the 0x44 protection text.
                            if (byteArr.Count() >= index + 1)//兼容处理
                            {
                                byteArr_6 = byteArr[index++];//报警
                            }

                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            data.ErrMsg = GetFaultStr(byteArr_3);
                            data.ProtectMsg = GetProtectStr(byteArr_1, byteArr_2, byteArr_6);
                            data.WarnningMsg = GetAlarmStr(byteArr_4, byteArr_5);

                            // The column-generation message carries this record's cell and
                            // temperature counts. It is sent for each record until
                            // isGenedSaveRecordsCloumn has been set.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The record is added on the UI thread, and only then is ScrollLast1
                            // sent, so any listener finds the new row already present.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // An exception while decoding, such as a record shorter than its
                            // counts claim, ends the history read. Because the exception happens
                            // before the add is queued, the partial record is not stored.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends the history read, but here the counters are not
                        // reset.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                case 0xB1: //读系统时钟
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The six clock bytes are read as the year (added to 2000) followed by
                        // five fields formatted with D2, so 9 becomes "09". No length check is
                        // made before indexing arr[5].
                        var arr = _rpack.Bytes;
                        string temp = string.Empty;
                        //液晶屏显示时间，先年月日时分秒
                        temp += (arr[0] + 2000).ToString();
                        temp += "-";
                        temp += arr[1].ToString("D2");
                        temp += "-";
                        temp += arr[2].ToString("D2");
                        temp += " ";
                        temp += arr[3].ToString("D2");
                        temp += ":";
                        temp += arr[4].ToString("D2");
                        temp += ":";
                        temp += arr[5].ToString("D2");


                        BmsInstance.BMSTime = temp;
                        // The success flag is set on a pool thread, held for one second by
                        // blocking that thread, and then cleared.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0: //全写响应
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The counters are reset before this check, so a rejected write still
                        // counts as answered. A nonzero num stops the executing indicator and
                        // shows the error flag for two seconds, but the progress label is advanced
                        // either way.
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
                        // The progress label joins the "Writing" resource with "(1/15)". Write
                        // acknowledgements use "Writing" and read responses use "Reading". Step
                        // numbers are set per case and do not follow the command-code order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/" + "15" + ")";
                    }
                    break;
                case 0xD1: //全读响应
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // FormCfg1 reads use one enable byte (nonzero means enabled), three 2-byte
                        // values divided by 1000 and rounded to three decimals, then a delay byte
                        // multiplied by 100. For example, bytes 01 0E 42 0E 74 0D 48 0A give
                        // enabled, warning "3.65", protect "3.7", recovery "3.400" and delay
                        // "1000". Only the recovery value uses F3, so only it keeps trailing
                        // zeros.
                        BmsInstance.FormCfg1[0].IsEnable = arr[num++] == 0 ? false : true;
                        ushort min = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round((double)min / (double)1000, 3).ToString());
                        ushort pro = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round((double)pro / (double)1000, 3).ToString());
                        ushort prorec = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round((double)prorec / (double)1000, 3).ToString("F3"));
                        byte protime = arr[num++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue(((int)(protime) * 100).ToString());
                    }
                    break;
                //一级过压保护
                case 0xD2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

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
                        // Step 2 of the write sequence. The same num check and error pulse apply
                        // as in step 1.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/" + "15" + ")";
                    }
                    break;
                case 0xD3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // This response has the same layout as 0xD1 but fills FormCfg1[1]: enable
                        // byte, warning, protect and recovery divided by 1000, then the delay
                        // multiplied by 100.
                        BmsInstance.FormCfg1[1].IsEnable = arr[num++] == 0 ? false : true;

                        ushort min2 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round((double)min2 / (double)1000, 3).ToString());
                        ushort pro2 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round((double)pro2 / (double)1000, 3).ToString());
                        ushort prorec2 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round((double)prorec2 / (double)1000, 3).ToString("F3"));
                        byte protime2 = arr[num++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue(((int)(protime2) * 100).ToString());
                    }
                    break;
                //一级欠压保护
                case 0xD4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // This acknowledgement shows step 4, while 0xD6 shows step 3, so the label
                        // order differs from the command order.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/" + "15" + ")";
                    }
                    break;
                case 0xD5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // This response fills FormCfg1[2] with the same layout as 0xD1 and is
                        // labelled reading step 4.
                        BmsInstance.FormCfg1[2].IsEnable = arr[num++] == 0 ? false : true;
                        ushort min3 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round((double)min3 / (double)1000, 3).ToString());
                        ushort pro3 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round((double)pro3 / (double)1000, 3).ToString());
                        ushort prorec3 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round((double)prorec3 / (double)1000, 3).ToString("F3"));
                        byte protime3 = arr[num++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue(((int)(protime3) * 100).ToString());
                    }
                    break;
                //二级过压保护
                case 0xD6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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

                        // Write acknowledgement labelled as step 3 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/" + "15" + ")";
                    }
                    break;
                case 0xD7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // This response fills FormCfg1[3] with the same layout as 0xD1 and is
                        // labelled reading step 3.
                        BmsInstance.FormCfg1[3].IsEnable = arr[num++] == 0 ? false : true;
                        ushort min4 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round((double)min4 / (double)1000, 3).ToString());
                        ushort pro4 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round((double)pro4 / (double)1000, 3).ToString());
                        ushort prorec4 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round((double)prorec4 / (double)1000, 3).ToString("F3"));
                        byte protime4 = arr[num++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue(((int)(protime4) * 100).ToString());
                    }
                    break;
                case 0xD8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement for step 5; the counters are reset before the num
                        // check.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/" + "15" + ")";
                    }
                    break;
                case 0xD9:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // BmsCfgs[0] gets one enable byte, two unsigned 2-byte values passed to
                        // SetValue without scaling, then a delay byte multiplied by 100. For
                        // example, a delay of 0x14 becomes 2000.
                        BmsInstance.BmsCfgs[0].IsEnable = arr[num++] == 0 ? false : true;

                        ushort min5 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(min5);
                        ushort pro5 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(pro5);
                        byte protime5 = arr[num++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(((int)(protime5) * 100));
                    }
                    break;
                case 0xDA:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement for step 6 of 15.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/" + "15" + ")";
                    }
                    break;
                case 0xDB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // The two values here are read as signed shorts and stored as absolute
                        // values. For example, 0xFF38 is -200 and is stored as 200. The delay byte
                        // is multiplied by 100, and the results fill Configs 0 to 2 of BmsCfgs[2].
                        BmsInstance.BmsCfgs[2].IsEnable = arr[num++] == 0 ? false : true;

                        short min6 = (short)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(min6));
                        short pro6 = (short)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(pro6));
                        byte protime6 = arr[num++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(((int)(protime6) * 100));
                    }
                    break;
                //充电低温
                case 0xDC:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 9.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/" + "15" + ")";
                    }
                    break;
                case 0xDD:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // The first triple fills FormCfg2[0]: each value is divided by 10, rounded
                        // to two decimals, and then 273 is subtracted. For example, 2980 gives 25,
                        // shown as "25.00" for warning and recovery (F2) and as "25" for protect.
                        // This response has no delay byte.
                        BmsInstance.FormCfg2[0].IsEnable = arr[num++] == 0 ? false : true;

                        ushort min7 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)min7 / 10.0, 2) - 273).ToString("F2"));

                        ushort pro7 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)pro7 / 10.0, 2) - 273).ToString());
                        ushort prorec7 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)prorec7 / 10.0, 2) - 273).ToString("F2"));

                        // 共用电池充电温度
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        ushort min7_1 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)min7_1 / 10.0, 2) - 273).ToString("F2"));

                        ushort pro7_1 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)pro7_1 / 10.0, 2) - 273).ToString());
                        ushort prorec7_1 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)prorec7_1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                //充电正常温度
                case 0xDE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 10.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/" + "15" + ")";
                    }
                    break;
                case 0xDF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // Same layout as 0xDD: the first temperature triple fills FormCfg2[1], and
                        // a second triple follows for another entry.
                        BmsInstance.FormCfg2[1].IsEnable = arr[num++] == 0 ? false : true;

                        ushort min8 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)min8 / 10.0, 2) - 273).ToString("F2"));
                        ushort pro8 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)pro8 / 10.0, 2) - 273).ToString());
                        ushort prorec8 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)prorec8 / 10.0, 2) - 273).ToString("F2"));

                        // 共用电池充电温度
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort min8_1 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)min8_1 / 10.0, 2) - 273).ToString("F2"));
                        ushort pro8_1 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)pro8_1 / 10.0, 2) - 273).ToString());
                        ushort prorec8_1 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)prorec8_1 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case 0xE2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 7.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/" + "15" + ")";
                    }
                    break;
                case 0xE3:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // Configs 3 and 4 of BmsCfgs[2] get the absolute value of a signed short
                        // and a time byte multiplied by 25. For example, a byte of 8 becomes 200.
                        // No enable byte is read first.
                        short temp = (short)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));
                        byte time = arr[num++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((time) * 25);
                    }
                    break;
                case 0xE4:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 11.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/" + "15" + ")";
                    }
                    break;
                case 0xE5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // Only the first byte is read; it is multiplied by 25 and stored in
                        // Configs[5] of BmsCfgs[2]. Any further bytes are ignored.
                        byte time = arr[num];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((time) * 25);
                    }
                    break;
                case 0xA8:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // The write for step 13 is acknowledged as 0xA8, while the matching read
                        // arrives as 0xA0.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/" + "15" + ")";
                    }
                    break;
                case 0xA0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // The first value is divided by 1000.0 into a double, so 0x0BB8 (3000)
                        // becomes 3.0. The second is passed raw. They fill Configs 2 and 3 of
                        // BmsCfgs[3].
                        ushort min10 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(min10 / 1000.0);
                        ushort pro10 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(pro10);
                    }
                    break;
                case 0xB5:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 12.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/" + "15" + ")";
                    }
                    break;
                case 0xB6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // Configs 0 and 1 of BmsCfgs[3] get the first value divided by 1000.0 and
                        // the second unscaled, which is the same layout as 0xA0.
                        ushort min11 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(min11 / 1000.0);
                        ushort pro11 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(pro11);
                    }
                    break;
                //二级放电过流保护
                case 0xAE:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 8.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/" + "15" + ")";
                    }
                    break;
                case 0xAF:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // BmsCfgs[1] gets the first value divided by 1000, the second raw and the
                        // time byte unscaled. This differs from 0xD9 and 0xDB, which multiply
                        // their delay byte by 100.
                        ushort min12 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(min12 / 1000.0);
                        ushort pro12 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(pro12);
                        byte time = arr[num++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(time);
                    }
                    break;
                case 0xE0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        // Write acknowledgement labelled step 14.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/" + "15" + ")";
                    }
                    break;
                case 0xE1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/" + "15" + ")";
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // This response fills only FormCfg2[4]: an enable byte and one temperature
                        // triple converted by dividing by 10 and subtracting 273.
                        BmsInstance.FormCfg2[4].IsEnable = arr[num++] == 0 ? false : true;

                        ushort min15 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)min15 / 10.0, 2) - 273).ToString("F2"));
                        ushort pro15 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)pro15 / 10.0, 2) - 273).ToString());
                        ushort prorec15 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)prorec15 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Final write step: ShowExecuting is cleared at once whatever num is,
                        // while earlier steps clear it only on error. Clearing ReadStatu then
                        // removes the progress label.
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
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Final read step: it ends the progress display in the same way as 0xE6
                        // before it decodes the two temperature triples.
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
                        var arr = _rpack.Bytes;
                        int num = 0;
                        // FormCfg2[6] is filled first from the enable byte and the first triple.
                        // FormCfg2[5] then copies that enable flag and takes the second triple,
                        // which is the reverse of the index order used by 0xDD and 0xDF.
                        BmsInstance.FormCfg2[6].IsEnable = arr[num++] == 0 ? false : true;

                        ushort min13 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)min13 / 10.0, 2) - 273).ToString("F2"));
                        ushort pro13 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)pro13 / 10.0, 2) - 273).ToString());
                        ushort prorec13 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)prorec13 / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort min14 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)min14 / 10.0, 2) - 273).ToString("F2"));
                        ushort pro14 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)pro14 / 10.0, 2) - 273).ToString());
                        ushort prorec14 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)prorec14 / 10.0, 2) - 273).ToString("F2"));


                    }
                    break;
                //读取系统配置
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // This response does not check num. Three unsigned values are multiplied
                        // by 10 and assigned to the SetValue property of Configs 0 to 2 in
                        // SystemCfgs[5]; for example, 0x01F4 (500) becomes 5000. Success is then
                        // shown for one second.
                        var arr = _rpack.Bytes;
                        int num = 0;
                        ushort min16 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = min16 * 10;
                        ushort pro16 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = pro16 * 10;
                        ushort prorec16 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = prorec16 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        // One unsigned 2-byte value is stored unscaled as the address setting in
                        // SystemCfgs[3]. Success is shown without checking num.
                        var arr = _rpack.Bytes;
                        int num = 0;

                        //地址设置
                        ushort min16 = (ushort)((arr[num++] << 8) + arr[num++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = min16;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                        var arr = _rpack.Bytes;
                        int num = 0;

                        //CAN RS485协议设置
                        if (arr.Length == 3)
                        {
                            var ACode = arr[num++];
                            var BCode = arr[num++];

                            BmsInstance.ProtocolSetting.Mode = arr[num++];

                            // CanProtocol becomes the list position whose Code equals ACode. If no
                            // entry matches, the previous selection stays; if codes repeat, the
                            // last match wins.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == ACode)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }

                            // RS485Protocol is chosen the same way from BCode: the last matching
                            // position wins, and with no match the previous value is kept.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == BCode)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {

                            // Any length other than 3 sets all three settings to -1, which clears
                            // the selection in every field.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;

                            BmsInstance.ProtocolSetting.RS485Protocol = -1;

                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        // RestoreStatus runs for every non-null 0xFF payload, whatever num holds.
                        // This case never resets the TaskManager counters.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var arr = _rpack.Bytes;

                            // Feedback is given only when num is 0, the payload is longer than 25
                            // bytes and its first byte is 229. Payloads that fail any of these
                            // tests show neither success nor error.
                            if (arr.Length > 25 && arr[0] == 229)//兼容处理：229,164,141,228,189,141,229,175,132,229,173,152,229,153,168,231,154,132,229,128,188,230,152,175
                            {
                                // A payload whose first 25 bytes match this fixed table shows
                                // success for one second; any other byte sequence shows the error
                                // flag for two seconds.
                                byte[] CheckArr = { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                if (arr.Take(25).SequenceEqual(CheckArr))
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
                default: //通用响应帧解析：收到成功响应显示OK,失败显示NG
                    {
                        // Responses with command codes not listed above fall here. A nonzero num
                        // restores status and shows the error for two seconds without touching the
                        // counters. A zero num resets the counters and shows success for one
                        // second.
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
                                // Only a successful generic response marks the pack's exchange as
                                // answered; a failed one leaves the timeout counters running.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0; //归0
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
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
