/*
 * Decodes one parsed serial reply from a battery management board and writes its contents into the
 * shared BmsInstance state, the GlobalMaster configuration and the TaskManager counters that the
 * monitoring and settings views read. AnalyseData switches on the reply's command byte. Live
 * readings (0x42 analog values, 0x44 alarm and status bits) update the selected pack's
 * MonitoringData entry, and 0x44 attaches its per-cell and per-sensor alarms only when 0x42 has
 * already built matching lists. The 0xD0–0xE7 and 0xA0–0xB6 groups are paired write
 * acknowledgements and read replies for a fifteen-step parameter transfer, shown through
 * ReadStatu. Most other cases handle single queries, board records, compensation values and a
 * generic success or error reply.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json.Linq;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT050_GJ_UART_HS001_V11 : RS232Protocal
    {
        /// <summary>
        /// 解析数据
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Each case reads its payload from _rpack.Bytes, and almost every case does nothing
            // when Bytes is null. Multi-byte fields in every case are big-endian: the first byte
            // read is shifted left by 8. C# evaluates operands left to right, so the high byte is
            // always the one read first.
            switch (_rpack.cmd)
            {
                // Reply to the legacy query: the payload is an ASCII text block that is stored as
                // is, without any field parsing.
                case 0x00://老协议
                    {
                        // Payloads shorter than 20 bytes are ignored, and in that case
                        // RestoreStatus is not called either.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded, not only the first 20 bytes, and every
                            // NUL and space is removed. For example, a padded block "ABC 12\0\0"
                            // is stored as "ABC12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        // Returning here has the same effect as a break, because no code follows
                        // the switch.
                        return;
                    }
                case 0x90: //协议版本
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The first payload byte is passed to InitPACKS. Any further bytes are
                            // ignored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The communication and timeout counters are indexed by the pack
                            // selected in SerialConnectViewModel, not by BmsInstance.SelectPack.
                            // Clearing both counters and setting Analysed marks the link to that
                            // pack as answering again.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        break;
                    }
                // Analog data reply. It refreshes voltages, current, capacity, SOC/SOH, cycle
                // count, cell voltages and temperatures for the pack at BmsInstance.SelectPack.
                // SelectPack is 1-based, which is why every index below is SelectPack - 1.
                case 0x42: //模拟数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The second argument is true only when the first PACKCOMMAND byte is
                            // 0xFF. The address and info length from the reply are passed through
                            // to PACKAnalog.
                            PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                            // The index is fixed at 0, so only the first pack contained in the
                            // reply is applied.
                            int packindex = 0;
                            // If the reply did not yield a first pack, nothing is applied and the
                            // error branch below runs.
                            if (analog != null && analog.packs != null && analog.packs.Length > packindex && analog.packs[packindex] != null)
                            {
                                BmsInstance.CurrentAdr = _rpack.adr;
                                double totalbat = 0;
                                // Sums every cell voltage. The next check uses this sum to reject
                                // replies whose cell values do not agree with the reported pack
                                // voltage.
                                foreach (double v in analog.packs[packindex].SingleBatteryVoltages)
                                {
                                    totalbat += v;
                                }
                                // The cell sum must lie within 80–120 % of PackAllVoltage. For
                                // example, a PackAllVoltage of 52000 accepts sums from 41600 to
                                // 62400. A sum outside that range rejects the whole frame, raises
                                // errIndex and returns before any field is written.
                                if ((totalbat < analog.packs[packindex].PackAllVoltage * 0.8 || totalbat > analog.packs[packindex].PackAllVoltage * 1.2))
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    return;
                                }
                                // Raw units are scaled here. A pack voltage of 52000 becomes 52.0,
                                // and a current of -1500 becomes -15.0. The sign of SelectCurrent
                                // is later read by the 0x44 case to set the charge and discharge
                                // flags.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[packindex].PackAllVoltage / 1000d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[packindex].PackCurrent / 100d;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[packindex].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[packindex].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[packindex].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[packindex].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[packindex].PackFullyCapacity;
                                // Cell data is only touched when the reply reports at least one
                                // cell. Otherwise the previous cell list and min/max values stay
                                // unchanged.
                                if (analog.packs[packindex].BatteryNum > 0)
                                {
                                    // The observable collection is rebuilt on the UI dispatcher
                                    // because it is bound to the view. CheckBeginInvokeOnUI can
                                    // queue the work, so this rebuild may finish after the min/max
                                    // fields below are set.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // An existing list means earlier 0x44 replies may have set
                                        // per-cell alarms and balance flags. These are copied out
                                        // before clearing so they survive the rebuild.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> source = new ObservableCollection<PACKData.AlarmEnum>();
                                            ObservableCollection<bool> balanced = new ObservableCollection<bool>();
                                            foreach (SingleBatteryVoltage bat in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                source.Add(bat.Alarm);
                                                balanced.Add(bat.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // The saved alarm and balance values are reused only
                                            // when there are at least as many saved entries as new
                                            // cells. For example, 16 saved and 16 new entries keep
                                            // their flags, but 15 saved and 16 new entries reset
                                            // every cell to alarm 0 and not balanced.
                                            for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                    (PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= source.Count ? source[i] : 0),
                                                    analog.packs[0].BatteryNum <= balanced.Count ? balanced[i] : false, false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill for this pack: cells are created with
                                            // only their 1-based number and voltage, using the
                                            // constructor's defaults for the rest.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[packindex].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[packindex].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // Min and max are taken straight from the reply's array on
                                    // this thread, so they do not wait for the dispatcher rebuild
                                    // above.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[packindex].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first matching position, so when
                                    // several cells share the extreme voltage the lowest-numbered
                                    // one is reported. The +1 makes the result 1-based, matching
                                    // the cell numbers in the list.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    // Computed from the two values just stored. For example, a max
                                    // of 3350 and a min of 3310 give 40, in the same raw units as
                                    // the cell voltages.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                if (analog.packs[packindex].TemperatureNum > 0)
                                {
                                    // The temperature list is rebuilt on the UI thread in the same
                                    // way as the cell list.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        // As with cells, alarm values from earlier 0x44 replies
                                        // are kept by position. Here the value is reused for each
                                        // index below the saved count, even when the new list is
                                        // longer.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> source = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (TemperatureInfo info in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                source.Add(info.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < analog.packs[packindex].TemperatureNum; j++)
                                            {
                                                // The last two sensors are always the MOS and
                                                // environment readings, and the others are numbered
                                                // from 1. With TemperatureNum 6, indexes 0–3 become
                                                // header+"1" to header+"4", index 4 the MOS entry
                                                // and index 5 the environment entry. With
                                                // TemperatureNum 1, only the environment entry is
                                                // created.
                                                if (j < analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    // Raw values have 2730 subtracted and are multiplied
                                                    // by 0.1, then rounded to one decimal. For example,
                                                    // 2980 gives 25.0 and 2630 gives -10.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString()
                                                        , Math.Round((analog.packs[packindex].Temperatures[j] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(j < source.Count() ? source[j] : 0)));
                                                }
                                                else if (j == analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")
                                                        , Math.Round((analog.packs[packindex].Temperatures[j] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(j < source.Count() ? source[j] : 0)));
                                                }
                                                else if (j == analog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[packindex].Temperatures[j] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(j < source.Count() ? source[j] : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill for this pack's temperatures: same
                                            // labelling and conversion as above, without alarm
                                            // values.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int j = 0; j < analog.packs[packindex].TemperatureNum; j++)
                                            {
                                                if (j < analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString()
                                                        , Math.Round((analog.packs[packindex].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                                else if (j == analog.packs[packindex].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader")
                                                        , Math.Round((analog.packs[packindex].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                                else if (j == analog.packs[packindex].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analog.packs[packindex].Temperatures[j] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }

                                // CurrentMonitoringData is pointed at the entry just updated, so
                                // views bound to the current pack see the new values.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                // In this case RestoreStatus runs only after a reply has been
                                // accepted. Both rejection paths skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAnalog produced no first pack. The frame is
                                // dropped, an optional log line is written and errIndex is raised.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                break;
                            }
                        }
                        break;
                    }
                // Alarm and status reply. It maps per-cell and per-sensor alarms, balance flags
                // and status bits onto the selected pack and PackStates. Any exception in decoding
                // or mapping is caught below and counted as a failed frame.
                case 0x44://告警信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // Unlike 0x42, the second argument is always false here, whatever
                                // PACKCOMMAND holds.
                                PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, false, _rpack.adr, _rpack.InfoLen);
                                int packindex = 0;
                                if (alarms != null && alarms.packs[packindex] != null)
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    // The pack-level voltage alarm is stored globally in VAlarm
                                    // rather than on the pack's MonitoringData entry.
                                    BmsInstance.VAlarm = alarms.packs[packindex].PACKAllVoltage;

                                    // The two equalisation bytes are expanded into one bool per
                                    // cell position. The result is read by cell index in the loop
                                    // below.
                                    bool[] vblist = BalancedStatus2Array(new byte[] { alarms.packs[packindex].EqualisationStates1, alarms.packs[packindex].EqualisationStates2 });
                                    // Per-cell alarms are written only when 0x42 has already built
                                    // a list with exactly as many cells as this reply has alarms.
                                    // Otherwise per-cell alarms are skipped for this frame, and
                                    // the rest of the status is still applied.
                                    if (alarms.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[packindex].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[packindex].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = vblist[i];
                                        }
                                    }
                                    // Same count rule for temperature alarms. A mismatch skips the
                                    // whole loop, and no partial update is made.
                                    if (alarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[packindex].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[packindex].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[packindex].TemperatureAlarms[i];
                                        }
                                    }

                                    // Bit masks used here: ProtectStates2 bit 0x80 means fully
                                    // charged. InstructionsStates bit 0x02 is the charge MOS, 0x04
                                    // the discharge MOS and 0x80 the heater enable.
                                    BmsInstance.PackStates.FullyCharge = (alarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[packindex].InstructionsStates & 0x80) == 0x80);

                                    //电池包命令
                                    BmsInstance.PackStates.ACin = (alarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                    // InstructionsStates bit 0x20 sets ACin and bit 0x01 sets
                                    // Limit.
                                    BmsInstance.PackStates.Limit = (alarms.packs[packindex].InstructionsStates & 0x01) == 0x01;

                                    // These flags come from the current stored by the last 0x42
                                    // reply, not from this frame. Positive current means charging
                                    // and negative current means discharging. With zero current,
                                    // both flags are false.
                                    BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                                    BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);

                                    // The LED and limit enables are inverted: ControlStates bit
                                    // 0x20 or 0x10 being clear means enabled. The beep enable at
                                    // bit 0x01 is not inverted.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(((alarms.packs[packindex].ControlStates & 0x20) == 0x20) == false);
                                    BmsInstance.PackStates.UpdateLimitEnable(((alarms.packs[packindex].ControlStates & 0x10) == 0x10) == false);
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packindex].ControlStates & 0x01) == 0x01);

                                    // Fault, protection and warning texts are kept per pack and
                                    // then copied into the Current* fields for the selected pack.
                                    // GetProtectStr also receives InstructionsStates as its third
                                    // argument.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[packindex].ErrStates);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[packindex].ProtectStates1, alarms.packs[packindex].ProtectStates2, alarms.packs[packindex].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[packindex].AlarmStates1, alarms.packs[packindex].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // A one-shot step. The first accepted 0x44 reply while
                                    // DefaultStatus is set copies the inverted ControlStates bit
                                    // 0x08 into the "0x99_0809" system config, then clears the
                                    // flag so later replies cannot overwrite a user change.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = ((alarms.packs[0].ControlStates & 0x08) == 0x08) == false;
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // A parse that yielded no first pack is dropped and counted in
                                    // errIndex. Here RestoreStatus is not called.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception inside the mapping lands here, including an index
                                // past the end of a short alarm array. The frame is dropped,
                                // logged when logging is on, and counted like any other failure.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                // Software version reply: only a payload of exactly 20 bytes is accepted. Any
                // other length leaves the version unchanged and skips RestoreStatus.
                case 0xC1: //软件版本
                    {
                        if (_rpack.Bytes != null && _rpack.Bytes.Length == 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // Decoded as ASCII, then every NUL and space is removed.
                            string version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = version;
                            BmsInstance.CurrentAdr = _rpack.adr;
                        }
                        break;
                    }
                case 0xC2: //pack信息
                    {
                        // Reply carrying a BMS text and an optional pack text, split by character
                        // position.
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            // The loop length is half of InfoLen, not the payload length. For
                            // example, an InfoLen of 80 gives 40 characters: indexes 0–19 form the
                            // BMS text and indexes 20–39 the pack text. An InfoLen of 40 gives
                            // only the BMS part.
                            int len = _rpack.InfoLen / 2;
                            byte[] bmsbt = new byte[20];
                            bool containspackinfo = false;
                            int packnum = len - 20;
                            byte[] packbt = new byte[Math.Max(packnum, 0)];
                            string bms = string.Empty;
                            string pack = string.Empty;
                            // Each iteration decodes the whole payload again and takes one
                            // character at position i. The decoded string must therefore be at
                            // least len characters long, or Substring throws.
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bms += str;
                                }
                                else
                                {
                                    containspackinfo = true;
                                    // With packnum = len - 20, this test holds for every index
                                    // past 19, so every character after the first 20 goes to the
                                    // pack text.
                                    if (i - 20 < packnum)
                                    {
                                        string str = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        pack += str;
                                    }
                                }
                            }
                            bms = bms.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is replaced only when the reply went past 20 characters. A
                            // short reply leaves the previous pack text in place, while BMSInfo is
                            // always overwritten.
                            if (containspackinfo)
                            {
                                pack = pack.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = pack;
                            }

                            BmsInstance.BMSInfo = bms;
                        }
                        break;
                    }
                // Onboard record reply. Each reply carries one stored record that is appended to
                // BoardData. An empty payload, a null payload or any decoding exception ends the
                // read by clearing IsReadBoardRecords.
                case 0xA1: //读板载记录
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A zero-length payload is the end marker. Reading stops without
                            // adding a row.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                var bt = _rpack.Bytes;
                                SinglePackData da = new SinglePackData();
                                // PackNo is always 1 for board records.
                                da.PackNo = 1;
                                int index = 0;
                                string dateTime = string.Empty;
                                // The six date and time bytes are year offset, month, day, hour,
                                // minute and second. The year byte is added to 2000. Unlike the
                                // 0xB1 case, the other fields are not zero-padded, so single-digit
                                // values show as one digit.
                                dateTime += (bt[index++] + 2000);
                                dateTime += "-";
                                dateTime += bt[index++];
                                dateTime += "-";
                                dateTime += bt[index++];
                                dateTime += " ";
                                dateTime += bt[index++];
                                dateTime += ":";
                                dateTime += bt[index++];
                                dateTime += ":";
                                dateTime += bt[index++];
                                da.DataTime = dateTime;
                                // The row is numbered one past the number of rows in BoardData at
                                // parse time.
                                da.Index = BmsInstance.BoardData.Count() + 1;
                                {
                                    // A count byte precedes the cell voltages, and each voltage is
                                    // two big-endian bytes. For example, a count of 2 followed by
                                    // 0C E4 0C F8 gives the voltages 3300 and 3320.
                                    int num = bt[index++];
                                    for (int i = 0; i < num; i++)
                                    {
                                        da.SingleBMSVoltages.Add((ushort)((bt[index++] << 8) + bt[index++]));
                                    }
                                }
                                {
                                    // A count byte precedes the temperatures. Each two-byte value
                                    // has 2730 subtracted and is divided by 10, so 0x0B 0xA4
                                    // (2980) gives 25.0.
                                    int co = bt[index++];
                                    for (int i = 0; i < co; i++)
                                    {
                                        double val = (((ushort)((bt[index++] << 8) + bt[index++])) - 2730) / 10d;
                                        da.Temperatures.Add(val);
                                    }
                                }
                                // Current is read as a signed 16-bit value, so FF 38 becomes -200
                                // and then -2.0 after dividing by 100. The total voltage, which
                                // follows, is unsigned and divided by 1000.
                                da.Current = ((short)((bt[index++] << 8) + bt[index++])) / 100d;
                                da.TotalVoltage = ((ushort)((bt[index++] << 8) + bt[index++])) / 1000d;
                                // Both capacities are unsigned 16-bit values multiplied by 10. For
                                // example, 0x03 0xE8 (1000) becomes 10000.
                                da.RemainingCapacity = ((ushort)((bt[index++] << 8) + bt[index++])) * 10;
                                da.FullCapacity = ((ushort)((bt[index++] << 8) + bt[index++])) * 10;
                                // The SOC is derived from the two capacities, rounded to a whole
                                // number and clamped to 0–100.
                                double soc = Math.Round(((da.RemainingCapacity) / da.FullCapacity * 100d), 0);
                                if (soc > 100) { soc = 100; }
                                if (soc < 0) { soc = 0; }
                                da.SOC = soc;
                                // Five status bytes always follow the capacities, in this order.
                                byte pro = bt[index++];
                                byte alarm = bt[index++];
                                byte err = bt[index++];
                                byte ins = bt[index++];
                                byte vol = bt[index++];
                                byte cur = 0;
                                // A sixth status byte is optional. It is read only when the
                                // payload is long enough, and otherwise stays 0.
                                if (bt.Count() >= index + 1)
                                {
                                    cur = bt[index++];
                                }
                                // A record with zero cells makes Max throw. The catch below then
                                // treats it as the end of reading.
                                da.SingleMaxVoltage = da.SingleBMSVoltages.Max();
                                da.SingleMinVoltage = da.SingleBMSVoltages.Min();
                                da.SingleVoltageDiff = da.SingleMaxVoltage - da.SingleMinVoltage;
                                da.ErrMsg = GetFaultStr(err);
                                // The status bytes are passed to the text helpers in the order
                                // shown, and the optional byte is the third argument to
                                // GetProtectStr.
                                da.ProtectMsg = GetProtectStr(pro, alarm, cur);
                                da.WarnningMsg = GetAlarmStr(ins, vol);
                                // While isGenedSaveRecordsCloumn is false, each record asks the
                                // view to build its columns from this record's cell and
                                // temperature counts. The flag is not changed in this method.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(da.SingleBMSVoltages.Count(), da.Temperatures.Count()), "GenBoardColumn");
                                }
                                // BoardData is bound to the UI, so the row is added on the
                                // dispatcher. The scroll message is sent right after, keeping the
                                // newest row in view.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(da);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception while decoding, such as reading past the end of a
                                // short payload, discards the record and ends the read.
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                        }
                        else
                        {
                            // A null payload also ends the read.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        break;
                    }
                // Board time reply: the first six bytes form the year offset, month, day, hour,
                // minute and second.
                case 0xB1://获取板载时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] bts = _rpack.Bytes;
                            string bmstime = string.Empty;
                            // The year is the first byte plus 2000. Each remaining field is padded
                            // to two digits with D2, so a minute value of 7 shows as "07".
                            bmstime += (bts[0] + 2000);
                            bmstime += "-";
                            bmstime += bts[1].ToString("D2");
                            bmstime += "-";
                            bmstime += bts[2].ToString("D2");
                            bmstime += " ";
                            bmstime += bts[3].ToString("D2");
                            bmstime += ":";
                            bmstime += bts[4].ToString("D2");
                            bmstime += ":";
                            bmstime += bts[5].ToString("D2");
                            BmsInstance.BMSTime = bmstime;
                            // The success flag is shown for about one second. A pool thread does
                            // the sleep so the receive path returns at once.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                #region 保护参数
                // Acknowledgement of parameter write step 1 of 15. A non-zero num means the board
                // reported a failure: the executing indicator is cleared and the error flag is
                // shown for about two seconds. The progress label is updated either way.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The same num check and two-second error flash repeat in each
                            // write/read step case below.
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
                    }
                // Read step 1 of 15 fills FormCfg1[0] from one enable byte, three 16-bit values
                // divided by 1000 and a delay byte. The fields are still parsed when num reports
                // an error.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            // Any non-zero byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = bt[ix++] != 0;
                            // For example, bytes 0E 10 give 3600, and 3600/1000 with three
                            // decimals is shown as "3.6".
                            ushort cutoffall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(cutoffall / 1000d, 3).ToString());

                            ushort allcoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(allcoverall / 1000d, 3).ToString());

                            ushort allcoverrecoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            // Only the recovery value is formatted with F3, so 3600 is shown as
                            // "3.600" while the warning and protect values drop trailing zeros.
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(allcoverrecoverall / 1000d, 3).ToString("F3"));

                            byte alldelayall = bt[ix++];
                            // The delay byte is in units of 100, so 20 becomes "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((alldelayall * 100).ToString());
                        }
                        break;
                    }
                // Acknowledgement of write step 2 of 15.
                case 0xD2:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                        break;
                    }
                // Read step 2 of 15 uses the same layout as 0xD1 but fills FormCfg1[1].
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.FormCfg1[1].IsEnable = bt[ix++] != 0;
                            ushort cutoffall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(cutoffall / 1000d, 3).ToString());

                            ushort allcoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(allcoverall / 1000d, 3).ToString());

                            ushort allcoverrecoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(allcoverrecoverall / 1000d, 3).ToString("F3"));

                            byte alldelayall = bt[ix++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((alldelayall * 100).ToString());
                        }
                        break;
                    }
                // The 0xD4 acknowledgement is labelled step 4, while 0xD6 below is labelled step
                // 3. The progress numbers follow the strings, not the opcode order.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                        break;
                    }
                // Read step 4 of 15: same layout as 0xD1, filling FormCfg1[2].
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.FormCfg1[2].IsEnable = bt[ix++] != 0;
                            ushort cutoffall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(cutoffall / 1000d, 3).ToString());

                            ushort allcoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(allcoverall / 1000d, 3).ToString());

                            ushort allcoverrecoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(allcoverrecoverall / 1000d, 3).ToString("F3"));

                            byte alldelayall = bt[ix++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((alldelayall * 100).ToString());
                        }
                        break;
                    }
                // Acknowledgement of write step 3 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                        break;
                    }
                // Read step 3 of 15: same layout as 0xD1, filling FormCfg1[3].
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.FormCfg1[3].IsEnable = bt[ix++] != 0;
                            ushort cutoffall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(cutoffall / 1000d, 3).ToString());

                            ushort allcoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(allcoverall / 1000d, 3).ToString());

                            ushort allcoverrecoverall = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(allcoverrecoverall / 1000d, 3).ToString("F3"));

                            byte alldelayall = bt[ix++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((alldelayall * 100).ToString());
                        }
                        break;
                    }
                // Acknowledgement of write step 5 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                        break;
                    }
                // Read step 5 of 15 fills BmsCfgs[0]. The two 16-bit values are stored raw,
                // without the /1000 scaling used for FormCfg1.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.BmsCfgs[0].IsEnable = bt[ix++] != 0;
                            ushort shortcircuit = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(shortcircuit);

                            ushort shortcircuitrecover = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(shortcircuitrecover);

                            byte delay = bt[ix++];
                            // The delay byte is again in units of 100, so 5 becomes 500.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
                        }
                        break;
                    }
                // Acknowledgement of write step 6 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                        break;
                    }
                // Read step 6 of 15 fills BmsCfgs[2]. Its two values are signed 16-bit and stored
                // as absolute values.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.BmsCfgs[2].IsEnable = bt[ix++] != 0;
                            // For example, FF 38 is -200 as a short and is stored as 200. A raw
                            // value of 0x8000 is -32768, which Math.Abs cannot represent for a
                            // short and throws on.
                            short discurrent = (short)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(discurrent));

                            short disrecurrent = (short)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(disrecurrent));

                            byte delay = bt[ix++];
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                        }
                        break;
                    }
                // Acknowledgement of write step 9 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                        break;
                    }
                // Read step 9 of 15 carries one enable byte and two groups of three temperatures.
                // The first group fills FormCfg2[0] and the second fills FormCfg2[2], which copies
                // the same enable state.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.FormCfg2[0].IsEnable = bt[ix++] != 0;
                            ushort temwarn = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            // Each temperature is divided by 10 and then 273 is subtracted. For
                            // example, 3230 gives 50, shown as "50.00" with F2. The protect value
                            // uses no format, so it shows "50".
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temwarn / 10d, 2) - 273).ToString("F2"));

                            ushort temprot = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temprot / 10d, 2) - 273).ToString());

                            ushort temrec = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temrec / 10d, 2) - 273).ToString("F2"));
                            // FormCfg2[2] has no enable byte of its own in this reply, so it takes
                            // the one just read for FormCfg2[0].
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            ushort temwarn2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temwarn2 / 10d, 2) - 273).ToString("F2"));

                            ushort temprot2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temprot2 / 10d, 2) - 273).ToString());

                            ushort temrec2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temrec2/ 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Acknowledgement of write step 10 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                        }
                        break;
                    }
                // Read step 10 of 15 mirrors 0xDD, filling FormCfg2[1] and then FormCfg2[3], which
                // shares its enable state.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.FormCfg2[1].IsEnable = bt[ix++] != 0;
                            ushort temwarn = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temwarn / 10d, 2) - 273).ToString("F2"));

                            ushort temprot = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temprot / 10d, 2) - 273).ToString());

                            ushort temrec = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temrec / 10d, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            ushort temwarn2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temwarn2 / 10d, 2) - 273).ToString("F2"));

                            ushort temprot2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temprot2 / 10d, 2) - 273).ToString());

                            ushort temrec2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temrec2 / 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Acknowledgement of write step 7 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                        break;
                    }
                // Read step 7 of 15 has no enable byte. It adds two more entries to BmsCfgs[2]
                // after those filled by 0xDB.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            // A signed 16-bit value stored as its absolute value, as in 0xDB.
                            short disretime = (short)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(disretime));

                            // This byte is in units of 25, so 4 becomes 100.
                            byte chargefaultrec = bt[ix++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(chargefaultrec * 25);
                        }
                        break;
                    }
                // Acknowledgement of write step 11 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                        break;
                    }
                // Read step 11 of 15: one byte at offset 0, in units of 25, stored in
                // BmsCfgs[2].Configs[5].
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            byte allcharfault = bt[ix];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(allcharfault * 25);
                        }
                        break;
                    }
                // Acknowledgement of write step 13 of 15. The matching read reply uses the
                // separate code 0xA0.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                        break;
                    }
                // Read step 13 of 15 fills the third and fourth entries of BmsCfgs[3].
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            // The first value is divided by 1000, so 0x03 0xE8 (1000) becomes 1.0.
                            // The second is stored raw.
                            ushort soc = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(soc / 1000d);

                            ushort allcharfault = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(allcharfault);
                        }
                        break;
                    }
                // Acknowledgement of write step 12 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                        break;
                    }
                // Read step 12 of 15 fills the first two entries of BmsCfgs[3], with the same
                // scaling as 0xA0: the first value is divided by 1000 and the second is stored
                // raw.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            ushort chargesoc = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(chargesoc / 1000d);

                            ushort chargesocrec = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(chargesocrec);
                        }
                        break;
                    }
                // Acknowledgement of write step 8 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                        break;
                    }
                // Read step 8 of 15 fills BmsCfgs[1].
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            ushort sysfaultsoc = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            // Divided by 1000, as in 0xA0 and 0xB6.
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(sysfaultsoc / 1000d);

                            ushort sysfaultrec = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(sysfaultrec);

                            // Unlike the delays in 0xD9 and 0xDB, this delay byte is stored
                            // unscaled.
                            byte delay = bt[ix++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(delay);

                        }
                        break;
                    }
                // Acknowledgement of write step 14 of 15.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                        break;
                    }
                // Read step 14 of 15 fills only FormCfg2[4]: one enable byte and one group of
                // three temperatures, converted as in 0xDD.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            BmsInstance.FormCfg2[4].IsEnable = bt[ix++] != 0;
                            ushort chaovtemwarn = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(chaovtemwarn / 10d, 2) - 273).ToString("F2"));

                            ushort chaovtemprot = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(chaovtemprot / 10d, 2) - 273).ToString());

                            ushort chaovtemrec = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(chaovtemrec / 10d, 2) - 273).ToString("F2"));

                        }
                        break;
                    }
                // Acknowledgement of the final write step. The executing indicator is cleared and
                // the progress label emptied whether or not num reports an error.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Cleared before the num check, so the indicator also ends on success,
                            // which the earlier steps leave untouched.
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
                    }
                // Final read reply. The executing indicator and progress label are cleared as in
                // 0xE6, then two temperature groups are parsed as in 0xDD.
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
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            // The first group goes to FormCfg2[6] and the second to FormCfg2[5],
                            // which copies the enable state of FormCfg2[6].
                            BmsInstance.FormCfg2[6].IsEnable = bt[ix++] != 0;
                            ushort temwarn = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temwarn / 10d, 2) - 273).ToString("F2"));

                            ushort temprot = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temprot / 10d, 2) - 273).ToString());

                            ushort temrec = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temrec / 10d, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            ushort temwarn2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temwarn2 / 10d, 2) - 273).ToString("F2"));

                            ushort temprot2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temprot2 / 10d, 2) - 273).ToString());

                            ushort temrec2 = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temrec2 / 10d, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                // Reply carrying three 16-bit values for SystemCfgs[5]. Each is multiplied by 10,
                // so 0x00 0x64 (100) becomes 1000. Success is then flashed for about one second.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            ushort ptc = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            // Here SetValue is assigned as a property, unlike the SetValue method
                            // calls used for BmsCfgs.
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = ptc * 10;
                            ushort cellr = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = cellr * 10;
                            ushort canr = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = canr * 10;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // A single 16-bit value is stored unscaled in SystemCfgs[3], followed by a
                // one-second success flash.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            ushort rint = (ushort)((bt[ix++] << 8) + bt[ix++]);
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = rint;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                // Protocol setting reply. Exactly three bytes are expected: a CAN protocol code,
                // an RS485 protocol code and the mode.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            int ix = 0;
                            if (bt.Length == 3)
                            {
                                byte can = bt[ix++];
                                byte rs485 = bt[ix++];
                                BmsInstance.ProtocolSetting.Mode = bt[ix++];
                                // The code is translated into its position in CANProtocolCodes. If
                                // the code appears more than once, the last position wins. If no
                                // entry matches, CanProtocol keeps its previous value.
                                for (int i = 0; i < CANProtocolCodes.Count(); i++)
                                {
                                    if (CANProtocolCodes[i].Code == can)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                    }
                                }
                                // Same lookup for RS485ProtocolCodes and the RS485Protocol
                                // position.
                                for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                                {
                                    if (RS485ProtocolCodes[i].Code == rs485)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    }
                                }
                            }
                            else
                            {
                                // Any other payload length sets all three settings to -1, which
                                // leaves no valid selection.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                // Compensation group 1 reply. The values are applied only when num is 0, but the
                // message window is shown in both cases with the success state.
                case 0xF0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            if (_rpack.num == 0)
                            {
                                int ix = 0;
                                // The first 16-bit value is stored raw. The second is multiplied
                                // by 0.001, so 0x01 0xF4 (500) becomes 0.5.
                                GlobalMaster.GetSystemConfig("CompensationValue1Cell").SetValue = (ushort)((bt[ix++] << 8) + bt[ix++]);
                                GlobalMaster.GetSystemConfig("CompensationValue1Resistance").SetValue = (ushort)((bt[ix++] << 8) + bt[ix++]) * 0.001;
                            }
                            GlobalMaster.MessageWindowInfo((_rpack.num == 0));
                        }
                        break;
                    }
                // Compensation group 2 uses the same layout and handling as 0xF0.
                case 0xF2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            if (_rpack.num == 0)
                            {
                                int ix = 0;
                                GlobalMaster.GetSystemConfig("CompensationValue2Cell").SetValue = (ushort)((bt[ix++] << 8) + bt[ix++]);
                                GlobalMaster.GetSystemConfig("CompensationValue2Resistance").SetValue = (ushort)((bt[ix++] << 8) + bt[ix++]) * 0.001;
                            }
                            GlobalMaster.MessageWindowInfo((_rpack.num == 0));
                        }
                        break;
                    }
                // Compensation group 3 uses the same layout and handling as 0xF0.
                case 0xF4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            if (_rpack.num == 0)
                            {
                                int ix = 0;
                                GlobalMaster.GetSystemConfig("CompensationValue3Cell").SetValue = (ushort)((bt[ix++] << 8) + bt[ix++]);
                                GlobalMaster.GetSystemConfig("CompensationValue3Resistance").SetValue = (ushort)((bt[ix++] << 8) + bt[ix++]) * 0.001;
                            }
                            GlobalMaster.MessageWindowInfo((_rpack.num == 0));
                        }
                        break;
                    }
                // A reply whose payload starts with a fixed 25-byte prefix. Success is flashed if
                // the prefix matches and an error if it does not. Nothing is shown when num is
                // non-zero, when the payload has 25 bytes or fewer, or when the first byte is not
                // 0xE5.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bt = _rpack.Bytes;
                            if (_rpack.num == 0)
                            {
                                if (bt.Length > 25 && bt[0] == 0xE5)
                                {
                                    byte[] ov = new byte[25] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // Take(25) and SequenceEqual compare the first 25 payload
                                    // bytes in order against the table above.
                                    var first = bt.Take(25);
                                    if (first.SequenceEqual(ov) == true)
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
                // Any other command code is treated as a plain acknowledgement. A non-zero num
                // flashes the error flag for about two seconds, and zero flashes success for about
                // one second. RestoreStatus runs in both branches, but not when Bytes is null.
                default:
                    {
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
                                break;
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
                            break;
                        }
                        break;
                    }
                    #endregion
            }
        }
    }
}
