/*
 * Decodes replies from a battery management device on a serial link into the shared BmsInstance
 * model, the global settings and UI notices. AnalyseData switches on the reply's command byte,
 * reads big-endian payload fields, scales them into display units and usually ends by calling
 * GlobalMaster.RestoreStatus and raising a success, error or unsupported flag that a pool task
 * clears after one or two seconds. Bound collections are rebuilt through the dispatcher, while
 * scalar properties are set on the calling thread. Alarms from 0x44 only land on cell and
 * temperature lists that a 0x42 reply built with the same length. GenSystemSettingPack adds the
 * page whose named setting the 0xEF reply fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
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
using System.Collections.ObjectModel;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 手持单机版RS232
    /// </summary>
    public partial class OT054_ASP_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），按名称读写的单体过放保护休眠时间（DT_OVERDISCHARGE_GUARDSleepTime）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // Starts from the base class pages passed through WithB35Pages, then appends one page
            // that is keyed by name rather than by position.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The 0xEF reply writes its value by looking up "DT_OVERDISCHARGE_GUARDSleepTime"
            // through GlobalMaster.GetSystemConfig. The strings given to KeyPage here have to stay
            // in step with that name, or that lookup will not reach this page.
            packs.Add(KeyPage("DT_OVERDISCHARGE_GUARD", false, "SleepTime"));
            return packs;
        }

        /// <summary>
        /// Bounds-tolerant read used for the length bytes of the 0x64 reply. An index past either
        /// end yields 0 instead of an exception, so a truncated reply reads its remaining length
        /// fields as zero and the following ReadAsciiField calls return empty strings. Example: on
        /// a 12-byte buffer, ByteAt(buffer, 12) is 0.
        /// </summary>
        private static byte ByteAt(byte[] buffer, int index)
        {
            return index >= 0 && index < buffer.Length ? buffer[index] : (byte)0;
        }

        /// <summary>
        /// Decodes up to length bytes as ASCII, starting at index and clipped to what the buffer
        /// holds. It returns an empty string for a negative index, a length of zero or less, or a
        /// start at or beyond the end. Example: a 20-byte buffer with index 7 and length 40 decodes
        /// only bytes 7 to 19, which is 13 characters. It returns a string in every case.
        /// </summary>
        private static string ReadAsciiField(byte[] buffer, int index, int length)
        {
            if (index < 0 || length <= 0 || index >= buffer.Length)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(buffer, index, Math.Min(length, buffer.Length - index));
        }

        /// <summary>
        /// Handles one received frame. cmd selects the branch, Bytes is the payload and num is the
        /// device's result code; most branches show a non-zero num as an error. adr and InfoLen are
        /// passed on to the 0x42 and 0x44 parsers. A null payload makes the branches skip their
        /// work, RestoreStatus included, with two exceptions: 0x63 ignores the payload, and 0xA1
        /// ends the black-box read. return and break have the same effect here because nothing
        /// follows the switch.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                //帧错误
                case 0x63:
                    // 0x63 reports a frame-level result and reads no payload. A num of 0x09
                    // restores status and shows a localized warning notice; every other num
                    // restores status and flashes ShowSuccess for one second.
                    if (_rpack.num == 0x09)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show touches UI elements, so it is queued on the dispatcher,
                        // because AnalyseData can run on the receiving thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(
                                GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"),
                                3, MessageBoxIcon.Warning);
                        });
                        return;
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flag is set, held for 1000 ms and cleared on a pool task, so the
                        // sleep never blocks the thread that is handling frames.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                        return;
                    }
                case 0x00:

                    // 0x00 takes the whole payload as the old-protocol identifier, but only when
                    // it has at least 20 bytes. NULs and spaces are removed, so a padded "AB
                    // 12\0\0" becomes "AB12". Shorter payloads leave OldProtocol unchanged and do
                    // not restore status.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(
                    _rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").
                    Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                // 0x90 passes the first payload byte to InitPACKS. An empty payload skips that
                // call but still restores status.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length > 0)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        }
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                //0x60.always主机 , 实时模拟量 从机
                case 0x42:
                    // 0x42 carries the real-time analog values. PACKAnalog parses the payload with
                    // the sender address and InfoLen, and only its first pack is used. All values
                    // go into MonitoringData at SelectPack - 1 because SelectPack is 1-based, so
                    // SelectPack must be at least 1 and no larger than the list.
                    if (_rpack.Bytes != null)
                    {
                        var analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);

                        // When packs[0] is null, the frame is logged if logging is enabled and
                        // counted in TaskManager.errIndex by the else branch below, and no model
                        // field changes.
                        if (analog != null && analog.packs[0] != null)
                        {
                            var cellVoltageSum = 0.0;
                            // CurrentAdr is updated before the voltage check, so even a frame that
                            // is about to be rejected changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the per-cell readings in the same raw units as PackAllVoltage
                            // so the two can be compared directly.
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                cellVoltageSum += item;
                            }

                            // Plausibility check: the cell sum must lie within 80% to 120% of the
                            // reported pack voltage. Example: a PackAllVoltage of 52000 gives a
                            // window of 41600 to 62400, so a sum of 51800 passes and a sum of
                            // 40000 is dropped. A dropped frame bumps errIndex and returns before
                            // RestoreStatus and before any monitoring field is written.
                            if (cellVoltageSum < 0.8 * analog.packs[0].PackAllVoltage || cellVoltageSum > 1.2 * analog.packs[0].PackAllVoltage)
                            {
                                //发送总电压和电池之和不符，丢弃
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }

                            // Scaling into display units: voltages are divided by 1000 and
                            // currents by 100. A raw pack voltage of 52340 becomes 52.34 and a raw
                            // current of 1250 becomes 12.5. SOH, SOC, cycles and the capacity
                            // fields are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;

                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            // The independent voltage and current use the same divisors as the
                            // pack values above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;

                            // The totals are copied exactly as the parser reports them, with no
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;


                            //注意这边也满足即，有单体不为0即可，设计如此
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is a bound collection, so it is rebuilt on the UI
                                // thread. When it already has entries, their alarm and balance
                                // flags, which 0x44 replies set, are saved by position and
                                // reapplied, because the rebuild would otherwise wipe them. They
                                // are reused only when BatteryNum is no larger than the saved
                                // count: 16 saved cells with 16 new ones keep their flags, while
                                // 20 new ones all start as 正常 and unbalanced.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var Alarms = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                        var IsBalanceds = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            Alarms.Add(item.Alarm);
                                            IsBalanceds.Add(item.IsBalanced);
                                        }
                                        // Clearing and re-adding raises one reset and then one add
                                        // per cell on the bound collection.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Reads SingleBatteryVoltages[i] for every i below
                                        // BatteryNum, so the parser's array must hold at least
                                        // BatteryNum values.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= Alarms.Count ? Alarms[i] : PACKData.AlarmEnum.正常, analog.packs[0].BatteryNum <= IsBalanceds.Count ? IsBalanceds[i] : false, false));
                                        }
                                        // This return leaves only the dispatched lambda; the fill
                                        // below runs only when the list was empty.
                                        return;
                                    }
                                    // First fill, when no earlier cells exist: entries use the
                                    // constructor's defaults for alarm and balance.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                    }
                                });

                                // Maximum and minimum are taken from the whole raw array on the
                                // receiving thread, not from the rebuilt list, and they can be set
                                // before the queued UI rebuild has run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();

                                // Indexes are the first matching position plus one, so they are
                                // 1-based and ties go to the lower cell. For readings 3300, 3350,
                                // 3350 the maximum index is 2.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                // The difference stays in raw units, like the maximum and minimum
                                // it is built from.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            


                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the UI thread in the same way, but
                                // an old alarm is reused for every position that existed before,
                                // not only when the count did not grow. Each reading is (raw -
                                // 2730) × 0.1 rounded to one place, so 2980 gives 25.0. The last
                                // two entries are labeled as the MOS and environment sensors and
                                // the rest are numbered, so a TemperatureNum of 6 yields four
                                // numbered sensors, then MOS, then ENV.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alrams = new System.Collections.ObjectModel.ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alrams.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // With a TemperatureNum of 1, the single entry matches
                                            // the last branch and is labeled as the environment
                                            // sensor. With 2, the entries are MOS and then
                                            // environment, and no numbered sensor appears.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alrams.Count() ? alrams[i] : PACKData.AlarmEnum.正常));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alrams.Count() ? alrams[i] : PACKData.AlarmEnum.正常));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < alrams.Count() ? alrams[i] : PACKData.AlarmEnum.正常));
                                            }
                                        }
                                        // As with the cells, this return ends only the lambda, so
                                        // the first-fill path below is skipped.
                                        return;
                                    }
                                    // First fill: no earlier alarms exist, so the constructor's
                                    // default applies.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < analog.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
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
                                });
                            }

                            // Points the current view at the selected pack's entry; the queued
                            // cell and temperature rebuilds may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // Status is restored only for an accepted frame, because the rejection
                            // paths return or branch away before this line.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            //接收数据格式不正确，丢弃
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                //0x61.always主机 , 报警状态
                case 0x44:
                    // 0x44 carries alarm and status bits. The whole decode is inside a try, so an
                    // exception from the parser or from indexing is logged when logging is enabled
                    // and counted in errIndex instead of leaving AnalyseData.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                // The pack-level voltage alarm is stored exactly as the parser
                                // gives it.
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;


                                //M1001 任务二 均衡告警
                                var balanced = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms and balance flags are applied only when the cell
                                // list built by 0x42 has exactly as many entries as the alarm
                                // array. Any mismatch, including an empty list before the first
                                // 0x42, leaves the cells untouched. The flags from
                                // BalancedStatus2Array are indexed by the same cell position.
                                if (alarms.packs[0].SingleBatteryAlarms != null)
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                        }
                                    }
                                }
                                // Temperature alarms follow the same rule: the count must match
                                // the list from the last 0x42 rebuild, or nothing is applied.
                                if (alarms.packs[0].TemperatureAlarms != null)
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                }
                                //对应主机的风扇状态 充满状态
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // Status bits as tested here: ProtectStates2 bit 7 is the
                                // full-charge flag, and ProtectStates3 bit 0 is Bluetooth and bit
                                // 1 Wi-Fi. In InstructionsStates, bit 1 is the charge MOS, bit 2
                                // the discharge MOS, bit 7 the heater, bit 5 AC input and bit 0
                                // the limit. Example: an InstructionsStates of 0x06 marks both MOS
                                // on, with heater, AC input and limit off.
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);

                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                //对应主机的系统闭锁
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent stored by the last accepted 0x42 reply, not from
                                // this frame. A current of exactly 0 clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                //暂无对应
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                // ControlStates bits 5 and 4 are inverted, so a set bit disables
                                // the LED alarm or the limit. Bit 0 enables the beeper and bit 6
                                // the system lock directly.
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are built from the status
                                // bytes and stored per pack at SelectPack - 1. They are then
                                // mirrored into the Current properties below.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                // The protection text takes ProtectStates3 as its fourth input
                                // here, while the black-box branch passes null in that place.
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);


                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //从机特有 默认的单机蜂鸣器报警在主界面控制使能
                                //以060对应的系统设置的值先拿到;

                                if (DefaultStatus)//第一次发送解析只执行一次
                                {
                                    (GlobalMaster.GetSystemConfig("0x99_0809")).BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    // DefaultStatus gates a one-time copy of ControlStates bit 3,
                                    // inverted, into the "0x99_0809" system setting. Once the flag
                                    // is cleared, later 0x44 replies leave that setting alone
                                    // until DefaultStatus is set to true again.
                                    DefaultStatus = false;
                                }

                                // Status is restored only when packs[0] was present; the failure
                                // paths below only log and count.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                //接收数据格式不正确，丢弃
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            //接收数据格式不正确，丢弃
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                #region 软件版本 BmsInstance.SoftWareVersion
                // In 0xC1, at most the first 20 payload bytes form the software version. NULs and
                // spaces are removed, so a padded 20-byte field shrinks to its visible characters.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //去除不能标示类型的空白字符
                        string softwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, Math.Min(20, _rpack.Bytes.Length)) ?? "").
                    Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = softwareVersion;
                    }
                    break;
                #endregion
                #region 软件版本号(PACE),硬件版本号 BmsInstance.PACESoftWareVersion+BmsInstance.HardwareVersion
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xC6 splits the payload: the last 10 bytes are the hardware version and
                        // everything before them is the software version. Example: 30 bytes give
                        // 20 software bytes and 10 hardware bytes. With 8 bytes the split point is
                        // 0, so the software version is empty and all 8 bytes become the hardware
                        // version.
                        int HardWareNumIndex = Math.Max(0, _rpack.Bytes.Length - 10);
                        //去除不能标示类型的空白字符
                        string softwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, HardWareNumIndex) ?? "").
                    Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softwareVersion;

                        //去除不能标示类型的空白字符
                        string Hardware = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, HardWareNumIndex, Math.Min(10, _rpack.Bytes.Length - HardWareNumIndex)) ?? "").
                    Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = Hardware;
                    }
                    break;
                #endregion
                #region BMS信息+PACK信息 BmsInstance.BMSInfo+BmsInstance.PACKInfo
                // 0xC2 holds two text fields: the first 20 characters are the BMS info and
                // anything after them is the pack info. The usable length is half of InfoLen,
                // capped at the payload length. Example: an InfoLen of 80 with a 40-byte payload
                // gives 40, so characters 0 to 19 go to BMSInfo and 20 to 39 go to PACKInfo.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int Totallength = Math.Min(_rpack.InfoLen / 2, _rpack.Bytes.Length);
                        byte[] BMSbyte = new byte[20];
                        //去除不能标示类型的空白字符
                        bool PackFlag = false;
                        int PackByteLen = Math.Max(0, Totallength - 20);
                        byte[] PackByte = new byte[PackByteLen];
                        string BMSInfo = string.Empty;
                        string PackInfo = string.Empty;
                        // Walks character by character over the ASCII decoding of the payload.
                        // Positions 0 to 19 build the BMS text and later positions build the pack
                        // text.
                        for (int i = 0; i < Totallength; i++)
                        {
                            if (i <= 19)
                            {
                                string oneChar = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfo += oneChar;
                            }
                            else
                            {
                                //存在PACK信息
                                PackFlag = true;
                                if (i - 20 < PackByteLen)
                                {
                                    string oneChar = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PackInfo += oneChar;
                                }
                            }
                        }
                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is overwritten only when the usable length went past 20
                        // characters, so a reply with BMS info only keeps the previous pack text.
                        // BMSInfo is always replaced.
                        if (PackFlag)
                        {
                            PackInfo = PackInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = PackInfo;
                        }
                        BmsInstance.BMSInfo = BMSInfo;
                    }
                    break;
                #endregion

                #region 黑匣子记录数据 返回黑匣子数据 BmsInstance.BoardData.Add(data);
                // 0xA1 returns one black-box record per reply. An empty payload clears
                // IsReadBoardRecords. The same happens for a null payload and for any exception
                // while parsing, such as a record shorter than its counts claim.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 00)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            var ByteDataGrop = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            // Every record is filed as pack 1, whatever the reply's address.
                            data.PackNo = 1;
                            int Byteindex = 0;
                            string strDataTime = string.Empty;
                            #region M1016 说明文档的第一条数据命令修正数据转换错误
                            // The timestamp is six bytes: the year offset by 2000, then month,
                            // day, hour, minute and second. They are printed without zero padding,
                            // so a month byte of 3 appears as "3", unlike the padded 0xB1 time
                            // reply.
                            strDataTime += (ByteDataGrop[Byteindex++] + 2000);
                            strDataTime += "-";
                            strDataTime += ByteDataGrop[Byteindex++];
                            strDataTime += "-";
                            strDataTime += ByteDataGrop[Byteindex++];
                            strDataTime += " ";
                            strDataTime += ByteDataGrop[Byteindex++];
                            strDataTime += ":";
                            strDataTime += ByteDataGrop[Byteindex++];
                            strDataTime += ":";
                            strDataTime += ByteDataGrop[Byteindex++];
                            data.DataTime = strDataTime;
                            #endregion
                            // Index is a 1-based sequence number taken from the current BoardData
                            // count; the record itself is added later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            // The record body is big-endian throughout. It starts with a cell
                            // count byte, followed by that many 2-byte cell voltages kept in raw
                            // units.
                            int cellCount = ByteDataGrop[Byteindex++];
                            for (int i = 0; i < cellCount; i++)
                            {
                                // Each value is (high << 8) + low, so the bytes 0D 05 give 3333.
                                data.SingleBMSVoltages.Add((((ByteDataGrop[Byteindex++] << 8) + ByteDataGrop[Byteindex++])));
                            }
                            int temperatureCount = ByteDataGrop[Byteindex++];
                            for (int i = 0; i < temperatureCount; i++)
                            {
                                // Temperatures follow the same count-then-values layout. Each one
                                // is (raw - 2730) / 10, so 2981 becomes 25.1.
                                double temperature = (((((ByteDataGrop[Byteindex++] << 8) + ByteDataGrop[Byteindex++])) - 2730) / 10.0);
                                data.Temperatures.Add(temperature);
                            }
                            // Current is read as a signed 16-bit value and divided by 100, so the
                            // bytes FF 9C give -100 and therefore -1.00. Total voltage is divided
                            // by 1000, and both capacities are multiplied by 10, so a raw 500
                            // becomes 5000.
                            data.Current = ((short)((ByteDataGrop[Byteindex++] << 8) + ByteDataGrop[Byteindex++]) / 100.0);
                            data.TotalVoltage = ((((ByteDataGrop[Byteindex++] << 8) + ByteDataGrop[Byteindex++])) / 1000.0);
                            data.RemainingCapacity = ((((ByteDataGrop[Byteindex++] << 8) + ByteDataGrop[Byteindex++])) * 10);
                            data.FullCapacity = ((((ByteDataGrop[Byteindex++] << 8) + ByteDataGrop[Byteindex++])) * 10);
                            // SOC is derived from the two capacities, rounded to a whole number
                            // and clamped to 0..100, so an inconsistent record cannot show more
                            // than full or less than empty.
                            var SOC = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100.00, 0);
                            if (SOC > 100)
                            {
                                SOC = 100;
                            }
                            if (SOC < 0)
                            {
                                SOC = 0;
                            }
                            data.SOC = SOC;

                            // These status bytes feed the fault, protection, warning and reason
                            // texts below in the order the helpers expect.
                            byte protectState1 = ByteDataGrop[Byteindex++];
                            byte protectState2 = ByteDataGrop[Byteindex++];
                            byte faultState1 = ByteDataGrop[Byteindex++];
                            byte alarmState1 = ByteDataGrop[Byteindex++];
                            byte alarmState2 = ByteDataGrop[Byteindex++];
                            byte instructionState = 0x00;
                            // The instruction byte and the later status bytes are optional. Shorter
                            // records leave them at 0.
                            if (ByteDataGrop.Count() >= Byteindex + 1)
                            {
                                instructionState = ByteDataGrop[Byteindex++];
                            }
                            // The two bytes after the instruction byte are skipped without being
                            // read. The index moves past them even when the instruction byte
                            // itself was absent.
                            Byteindex++;
                            Byteindex++;

                            #region M1015 冗余主机，单从机故障和冗余主机不确定问题，Byte增加判断，空指针异常处理
                            // Each trailing status byte is read only while bytes remain; otherwise
                            // it stays 0. Shorter records therefore still decode, with those texts
                            // built from zero bits.
                            byte faultState2 = 0x00;
                            if (ByteDataGrop.Count() >= Byteindex + 1)
                            {
                                faultState2 = ByteDataGrop[Byteindex++];
                            }
                            byte faultState3 = 0x00;
                            if (ByteDataGrop.Count() >= Byteindex + 1)
                            {
                                faultState3 = ByteDataGrop[Byteindex++];
                            }
                            byte reasonState1 = 0x00;
                            if (ByteDataGrop.Count() >= Byteindex + 1)
                            {
                                reasonState1 = ByteDataGrop[Byteindex++];
                            }
                            byte reasonState2=0x00;
                            if (ByteDataGrop.Count() >= Byteindex + 1)
                            {
                                reasonState2 = ByteDataGrop[Byteindex++];
                            }
                            #endregion

                            // A record with no cells makes Max throw. The catch then clears
                            // IsReadBoardRecords, so such a record also stops the read.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = (data.SingleMaxVoltage - data.SingleMinVoltage);

                            // The fault text takes three bytes here, against two in the 0x44
                            // branch. The record reason comes from the two reason bytes through
                            // GetStatusStr.
                            data.ErrMsg = GetFaultStr(faultState1, faultState2, faultState3);
                            data.ProtectMsg = GetProtectStr(protectState1, protectState2,
                            instructionState, null);
                            data.WarnningMsg = GetAlarmStr(alarmState1, alarmState2);
                            data.RecordReason = GetStatusStr(reasonState1, reasonState2);


                            // While isGenedSaveRecordsCloumn is false, each record sends its cell
                            // and temperature counts on the "GenBoardColumn" token to listeners on
                            // that token.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData is bound, so the append is queued on the UI thread and
                            // followed by a "ScrollLast1" message. Because the add is queued,
                            // BoardData.Count can lag behind records that have already been
                            // parsed.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload is handled like the end of the records.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                #endregion

                #region 时间 BmsInstance.BMSTime
                // 0xB1 needs at least six bytes: the year offset by 2000, then month, day, hour,
                // minute and second, each padded to two digits and joined as yyyy-MM-dd HH:mm:ss.
                // A shorter payload restores status but leaves BMSTime and the success flag alone.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var BMStime = _rpack.Bytes;
                        if (BMStime.Length < 6)
                        {
                            break;
                        }
                        string Time = string.Empty;

                        Time += (BMStime[0] + 2000);
                        Time += "-";
                        Time += BMStime[1].ToString("D2");
                        Time += "-";
                        Time += BMStime[2].ToString("D2");
                        Time += " ";
                        Time += BMStime[3].ToString("D2");
                        Time += ":";
                        Time += BMStime[4].ToString("D2");
                        Time += ":";
                        Time += BMStime[5].ToString("D2");

                        BmsInstance.BMSTime = Time;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 写入黑匣子/从机参数设置82路BmsInstance.FormCfg1
                // The D0 to E7, A0, A8, AE, AF, B5 and B6 commands form write/read pairs in a
                // 15-step sequence shown in ReadStatu. A write acknowledgement shows the Writing
                // resource text plus (n/15), and a read reply shows Reading plus (n/15). The steps
                // are D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8,
                // DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13 and E0/E1 14; E6/E7 clear the
                // text.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A non-zero num clears ShowExecuting and flashes ShowErr for two seconds.
                        // The progress text is still advanced afterwards, and in the read replies
                        // the payload is still decoded.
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        // D1 uses an 8-byte layout: an enable flag, then big-endian 16-bit
                        // warning, protection and recovery values, then a one-byte delay. The
                        // three thresholds are divided by 1000 and formatted with three decimals,
                        // so 3650 becomes "3.650". The delay is multiplied by 100, so 30 becomes
                        // "3000". A shorter payload leaves FormCfg1[0] unchanged.
                        if (args.Length < 8)
                        {
                            break;
                        }
                        BmsInstance.FormCfg1[0].IsEnable = (args[index++] != 0);
                        // Each 16-bit field is (high << 8) + low, so the bytes 0E 42 give 3650.
                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((warning / 1000.00), 3)).ToString("F3"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((protection / 1000.00), 3)).ToString("F3"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((recovery / 1000.00), 3)).ToString("F3"));
                        byte delay = args[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 8)
                        {
                            break;
                        }
                        // Same 8-byte layout as D1, written into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = (args[index++] != 0);
                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((warning / 1000.00), 3)).ToString("F3"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((protection / 1000.00), 3)).ToString("F3"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((recovery / 1000.00), 3)).ToString("F3"));
                        byte delay = args[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 8)
                        {
                            break;
                        }
                        // Same layout again, written into FormCfg1[2], even though D5 is step 4 of
                        // the sequence.
                        BmsInstance.FormCfg1[2].IsEnable = (args[index++] != 0);
                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((warning / 1000.00), 3)).ToString("F3"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((protection / 1000.00), 3)).ToString("F3"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((recovery / 1000.00), 3)).ToString("F3"));
                        byte delay = args[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 8)
                        {
                            break;
                        }
                        // Same layout, written into FormCfg1[3], for step 3.
                        BmsInstance.FormCfg1[3].IsEnable = (args[index++] != 0);
                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((warning / 1000.00), 3)).ToString("F3"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((protection / 1000.00), 3)).ToString("F3"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((recovery / 1000.00), 3)).ToString("F3"));
                        byte delay = args[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                    #endregion

                #region 写入黑匣子/从机参数设置单体/温度门限 BmsInstance.BmsCfgs[2] 新增74/75两条指令合并到一条08 31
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        // D9 uses 6 bytes: an enable flag, 16-bit warning and protection values
                        // and a delay byte. They are written into BmsCfgs[0] unscaled, except the
                        // delay, which is multiplied by 100 (5 becomes 500).
                        if (args.Length < 6)
                        {
                            break;
                        }
                        BmsInstance.BmsCfgs[0].IsEnable = (args[index++] != 0);
                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protection);
                        byte delay = args[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((delay * 100));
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 6)
                        {
                            break;
                        }
                        BmsInstance.BmsCfgs[2].IsEnable = (args[index++] != 0);


                        // DB reads its two thresholds as signed 16-bit values and stores their
                        // magnitude, so the bytes FF 38 (-200) and 00 C8 (200) both store 200. The
                        // results go to BmsCfgs[2].Configs 0 to 2.
                        short warning = (short)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        short protection = (short)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protection));
                        byte delay = args[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
                    }
                    break;
                #endregion

                #region 从机读写环境参数 BmsInstance.FormCfg2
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

                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        // DD needs 13 bytes: an enable flag and two sets of warning, protection
                        // and recovery values. Each value is divided by 10, rounded to two places
                        // and reduced by 273, so 2980 shows as "25.00". The first set goes to
                        // FormCfg2[0] and the second to FormCfg2[2].
                        if (args.Length < 13)
                        {
                            break;
                        }
                        BmsInstance.FormCfg2[0].IsEnable = (args[index++] != 0);


                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((warning / 10.00), 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((protection / 10.00), 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((recovery / 10.00), 2) - 273).ToString("F2"));

                        // The second set has no enable byte of its own and copies the first set's
                        // flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;

                        ushort secondWarning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((secondWarning / 10.00), 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((secondProtection / 10.00), 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.00), 2) - 273).ToString("F2"));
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

                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 13)
                        {
                            break;
                        }
                        // Same 13-byte layout as DD, filling FormCfg2[1] and, with the shared
                        // enable flag, FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = (args[index++] != 0);


                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((warning / 10.00), 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((protection / 10.00), 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((recovery / 10.00), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;

                        ushort secondWarning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((secondWarning / 10.00), 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((secondProtection / 10.00), 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.00), 2) - 273).ToString("F2"));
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;

                        // E3 carries 3 bytes and no enable flag. A signed 16-bit protection value
                        // is stored as its magnitude in BmsCfgs[2].Configs[3], and a delay byte is
                        // multiplied by 25 into Configs[4], so 8 becomes 200.
                        if (args.Length < 3)
                        {
                            break;
                        }
                        short protection = (short)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protection));
                        byte delay = args[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay * 25);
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;

                        if (args.Length < 1)
                        {
                            break;
                        }
                        // A single delay byte, multiplied by 25 like E3's (4 becomes 100), stored
                        // in BmsCfgs[2].Configs[5].
                        byte shortCircuitDelay = args[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
                    }
                    break;
                #endregion

                #region 写入从机参数设置82路辅助配置参数 BmsInstance.BmsCfgs[3] 新增 a8,a7 合并33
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

                        byte[] args = _rpack.Bytes;
                        int index = 0;

                        if (args.Length < 4)
                        {
                            break;
                        }
                        // A0 is the read half of step 13 and needs 4 bytes. A 16-bit value is
                        // divided by 1000 into BmsCfgs[3].Configs[2], so 3200 becomes 3.2, and a
                        // second 16-bit value goes unscaled into Configs[3].
                        ushort sleepVoltage = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.00);
                        ushort sleepDelay = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;

                        if (args.Length < 4)
                        {
                            break;
                        }
                        // Same 4-byte shape: the balance start voltage is divided by 1000 into
                        // BmsCfgs[3].Configs[0], and the balance difference is stored unscaled in
                        // Configs[1].
                        ushort balanceStartVoltage = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((balanceStartVoltage / 1000.00));
                        ushort balanceVoltageDiff = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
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
                        byte[] args = _rpack.Bytes;
                        int index = 0;

                        if (args.Length < 5)
                        {
                            break;
                        }
                        // AF uses 5 bytes. The cut-off voltage is divided by 1000 into
                        // BmsCfgs[1].Configs[0]. The cut-off current and the low-SOC byte go
                        // unscaled into Configs[1] and Configs[2].
                        ushort cutOffVoltage = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((cutOffVoltage / 1000.00));
                        ushort cutOffCurrent = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowSocWarning = args[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowSocWarning);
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

                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 7)
                        {
                            break;
                        }
                        // E1 has a single set of values after the enable byte (7 bytes in all),
                        // converted like DD's and written into FormCfg2[4].
                        BmsInstance.FormCfg2[4].IsEnable = (args[index++] != 0);

                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((warning / 10.00), 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((protection / 10.00), 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((recovery / 10.00), 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 写入从机/黑匣子参数设置82路辅助配置参数 BmsInstance.BmsCfgs[0] 新增B4 50 cmd0 3 0.160
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // E6 and E7 end the sequence. ShowExecuting is cleared at once whatever
                        // num is, and ReadStatu is emptied instead of showing a step.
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
                        BmsInstance.ReadStatu = "";
                    }
                    break;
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
                        BmsInstance.ReadStatu = "";

                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 13)
                        {
                            break;
                        }
                        // E7 has DD's 13-byte layout but fills the indexes the other way round.
                        // The first set goes to FormCfg2[6], and the second, sharing its enable
                        // flag, goes to FormCfg2[5].
                        BmsInstance.FormCfg2[6].IsEnable = (args[index++] != 0);

                        ushort warning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((warning / 10.00), 2) - 273).ToString("F2"));
                        ushort protection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((protection / 10.00), 2) - 273).ToString("F2"));
                        ushort recovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((recovery / 10.00), 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        ushort secondWarning = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((secondWarning / 10.00), 2) - 273).ToString("F2"));
                        ushort secondProtection = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((secondProtection / 10.00), 2) - 273).ToString("F2"));
                        ushort secondRecovery = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((secondRecovery / 10.00), 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion

                #region 从机系统设置 BmsInstance.SystemCfgs
                // A6 carries three 16-bit capacities, each multiplied by 10 into
                // SystemCfgs[5].Configs 0 to 2, so 1000 becomes 10000. The success flash runs only
                // when all 6 bytes are present.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] args = _rpack.Bytes;
                        int index = 0;


                        if (args.Length < 6)
                        {
                            break;
                        }
                        ushort remainingCapacity = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = remainingCapacity * 10;
                        ushort fullCapacity = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = fullCapacity * 10;
                        ushort designCapacity = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = designCapacity * 10;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] args = _rpack.Bytes;
                        int index = 0;

                        if (args.Length < 2)
                        {
                            break;
                        }
                        // One 16-bit start-up current, stored unscaled in
                        // SystemCfgs[3].Configs[0].
                        ushort startUpCurrent = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = startUpCurrent;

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
                        byte[] args = _rpack.Bytes;
                        int index = 0;


                        // Only an exact 3-byte reply is taken: the CAN protocol, RS485 protocol
                        // and mode, stored as raw numbers. Any other length sets all three to -1,
                        // unlike 0x62, which sets the mode to -2.
                        if (args.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = args[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = args[index++];
                            BmsInstance.ProtocolSetting.Mode = args[index++];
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

                #region 从机设备协议 BmsInstance.CANProtocolNumber++BmsInstance.CANProtocolList++BmsInstance.RS485ProtocolNumber++BmsInstance.RS485ProtocolList
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        if (data.Length < 1)
                        {
                            break;
                        }
                        // Two count-prefixed lists: a CAN count and that many protocol codes, then
                        // an RS485 count and its codes. Example: 02 01 05 01 03 gives CAN codes 1
                        // and 5 and RS485 code 3. Entries are appended to the existing lists,
                        // which nothing here clears. A payload that ends early stops each loop at
                        // its last byte, and if the RS485 count is absent, that list is skipped.
                        var CANNumber = data[index++];
                        BmsInstance.CANProtocolNumber = CANNumber;
                        for (int i = 0; i < CANNumber && index < data.Length; i++)
                        {
                            // Each ProtocolItem starts from its code alone; its name arrives later
                            // in a 0x61 reply.
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                        if (index >= data.Length)
                        {
                            break;
                        }
                        var RS485Number = data[index++];
                        BmsInstance.RS485ProtocolNumber = RS485Number;
                        for (int i = 0; i < RS485Number && index < data.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(data[index++]));
                        }
                    }
                    break;
                //设备协议
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        if (data.Length < 1)
                        {
                            break;
                        }
                        var nameCount = data[index++];
                        // The request's PACKCOMMAND bytes decide how the reply is read. Byte 0
                        // equal to 0 means ASCII names. Byte 1 equal to 1 picks the RS485 list,
                        // and anything else picks the CAN list. Byte 2 must equal the name count
                        // in the reply, or the whole reply is ignored.
                        var isAscii = (_rpack.PACKCOMMAND[0] == 0 ? true : false);  //ASCALL编码
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            // Names can only be matched within the one list chosen here.
                            var ProtocolsList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < nameCount; i++)
                            {
                                if (index >= data.Length)
                                {
                                    break;
                                }
                                // Each entry is a protocol number byte followed by a
                                // NUL-terminated name. A name that runs to the end of the payload
                                // ends there, and the remaining entries are skipped by the check
                                // above.
                                var protocolNumber = data[index++];
                                string name = "";
                                if (isAscii)
                                {
                                    while (index < data.Length)
                                    {
                                        // ASCII names are decoded one byte at a time until a NUL
                                        // or the end of the payload.
                                        string character = Encoding.ASCII.GetString(data, index++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        name += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (index < data.Length)
                                    {
                                        var nameByte = data[index++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }

                                    // For non-ASCII names, the first byte decides the encoding. If
                                    // its hex form starts with "E" (0xE0 to 0xEF), the name is
                                    // decoded as UTF-8; anything else is decoded as GB2312. An
                                    // empty name gives an empty hex string, which falls to GB2312.
                                    if (BitConverter.ToString(nameBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        name = System.Text.Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names are attached only to protocols that 0x60 already listed
                                // with the same serial; unknown numbers are dropped.
                                var protocol = ProtocolsList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (protocol != null)
                                {
                                    protocol.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        // An exact 2-byte reply holds the active CAN and RS485 protocol serials,
                        // which are turned into positions in the lists from 0x60. Example: a CAN
                        // list with serials 1 and 5 and a reply serial of 5 gives CanProtocol 1. A
                        // serial missing from its list leaves that property as it was. Mode is set
                        // to -2 in both outcomes, and any other length sets both protocols to -1.
                        if (data.Length == 2)
                        {
                            var CanIndex  = data[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++) {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == CanIndex)
                                {
                                    // The stored value is the list position i, not the serial
                                    // itself.
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var RS485Index = data[index++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485Index)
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

                #region 黑匣子 BmsInstance.CurrentStationCode+BmsInstance.CurrentMACAddress
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // Like 0x66, 0x67, 0x68 and 0x80, this branch resets the communication
                        // counter and marks the reply as analysed on the TaskManager. It uses the
                        // pack chosen in SerialConnectViewModel, not BmsInstance.SelectPack, and
                        // it does not call RestoreStatus. A non-zero num or a payload under 2
                        // bytes flashes ShowErr and stops.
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
                            return;
                        }
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 2)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        // args[0] == 1 means success, with args[1] holding the network state.
                        // Otherwise args[0] == 0 means the feature is unsupported and any other
                        // value is an error.
                        if (args[index++] == 1)
                        {
                            // Network state codes 0 to 4 map to localized texts; any other value
                            // shows "Unknown".
                            var Status = args[index++];
                            switch (Status)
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
                            // The next six bytes are shown as 12 hex digits; if fewer remain, the
                            // rest stay zero. The index moves by six either way, so later ByteAt
                            // calls may start past the end and read 0.
                            byte[] macAddressByte = new byte[6];
                            if (index < _rpack.Bytes.Length)
                            {
                                Array.Copy(_rpack.Bytes, index, macAddressByte, 0, Math.Min(6, _rpack.Bytes.Length - index));
                            }
                            var MacAddress = BitConverter.ToString(macAddressByte).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = MacAddress;
                            index += 6;

                            // The remaining fields are length-prefixed ASCII: a length byte, then
                            // that many characters. Example: 03 followed by three characters gives
                            // a three-character station code and moves the index by four. ByteAt
                            // and ReadAsciiField turn a truncated tail into empty strings rather
                            // than exceptions.
                            var LengthOfStationCode = ByteAt(args, index++);
                            //去除不能标示类型的空白字符
                            var stationCode = (ReadAsciiField(_rpack.Bytes, index, LengthOfStationCode) ?? "").
                        Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = stationCode;
                            index += LengthOfStationCode;


                            // The second text field has the same length-prefixed shape and is
                            // stored separately from the hex digits above.
                            var LengthOfMAC = ByteAt(args, index++);
                            //去除不能标示类型的空白字符
                            var macText = (ReadAsciiField(_rpack.Bytes, index, LengthOfMAC) ?? "").
                        Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = macText;
                            index += LengthOfMAC;

                            // This byte is displayed as a number, and only that one byte is
                            // consumed; the QR code length follows it directly.
                            var LengthOfVersion = ByteAt(args, index++);
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = LengthOfVersion.ToString();

                            var LengthOfQRCode = ByteAt(args, index++);
                            //去除不能标示类型的空白字符
                            var qrCode = (ReadAsciiField(_rpack.Bytes, index, LengthOfQRCode) ?? "").
                        Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = qrCode;
                            index += LengthOfQRCode;

                            var LengthOfStationURL = ByteAt(args, index++);
                            //去除不能标示类型的空白字符
                            var stationUrl = (ReadAsciiField(_rpack.Bytes, index, LengthOfStationURL) ?? "").
                        Replace("\0", "").Replace(" ", "");
                            // The URL is the last field, so its length does not move the index.
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = stationUrl;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            if (args[0] == 0)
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
                            return;
                        }
                    }
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        // Same bookkeeping, num check and length check as in 0x64.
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
                            return;
                        }
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        if (args.Length < 2)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        if (args[index++] == 1)
                        {
                            // After the success byte come a length byte and that many ASCII
                            // characters of the password, stored with NULs and spaces removed in
                            // SystemCfgs[9].Configs[0]. A length beyond the payload is clipped by
                            // ReadAsciiField.
                            var LengthOfPassword = args[index++];
                            string passwordValue = (ReadAsciiField(_rpack.Bytes, index, LengthOfPassword) ?? "").
    Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = passwordValue;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            // Same convention as 0x64: a leading 0 means unsupported, and any
                            // other value means error.
                            if (args[0] == 0)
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
                            return;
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
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            return;
                        }
                        byte[] args = _rpack.Bytes;
                        // args[3] and args[4] form a big-endian sub-command, and args[5] is its
                        // result: 0 success, 1 unsupported. Any other value, or a payload of 5
                        // bytes or fewer, is an error.
                        if (args.Length > 5 && args[5] == 0)
                        {
                            switch ((args[3] << 8) + args[4])
                            {
                                // 0x0F03 carries no value and only flashes success.
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04:
                                    // For 0x0F04 and 0x0F05, args[8] is shown as a number followed
                                    // by " dbm*(-1)", so 65 shows as "65 dbm*(-1)". A zero or
                                    // absent byte writes an error text into the same field and
                                    // flashes ShowErr. 0x0F04 fills SystemCfgs[10], and 0x0F05
                                    // fills SystemCfgs[11].
                                    if (args.Length > 8 && args[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = args[8] + " dbm*(-1)";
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
                                case 0x0F05:
                                    if (args.Length > 8 && args[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = args[8] + " dbm*(-1)";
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
                                // Any other sub-command counts as an error.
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
                        else if (args.Length > 5 && args[5] == 1)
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
                    break;

                //透传执行标志
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // Also sets IsPassThrough and zeroes the timeout count for the
                            // selected pack before the payload length is checked.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] args = _rpack.Bytes;
                            // A reply under 7 bytes clears ShowExecuting and ends without a
                            // notice.
                            if (args.Length < 7)
                            {
                                BmsInstance.ShowExecuting = false;
                                break;
                            }
                            // Header layout: args[2..3] is the big-endian order number, args[4]
                            // the result type (0 means success), args[5..6] the value length, and
                            // the value starts at args[7].
                            var type = args[4];
                            string info = "";

                            int ValueLength = ((args[5] << 8) | (args[6]));
                            int orderNumber = ((args[2] << 8) | args[3]);
                            switch (orderNumber)
                            {
                                // 0x0500 needs 19 bytes of one-byte flags from args[7] to
                                // args[18]; a 1 maps to one localized text and anything else to
                                // another, and args[13] is not read. A short payload skips only
                                // these fields: this break leaves the inner switch, so the notice
                                // below is still shown.
                                case 0x0500:
                                    if (args.Length < 19)
                                    {
                                        break;
                                    }
                                    BmsInstance.DMParameter.GpsSignal = (args[7] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = args[8].ToString();
                                    BmsInstance.DMParameter.SimCard = (args[9] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = (args[10] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = (args[11] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = (args[12] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = (args[14] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = (args[15] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = (args[16] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = (args[17] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = (args[18] == 1) ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 0x0502:
                                    // The address and port are fixed-width fields at offset 7 (40
                                    // bytes) and offset 47 (6 bytes), joined with ":". Padding
                                    // NULs stay in the decoded text, and a truncated payload gives
                                    // shorter or empty fields.
                                    var TmpIP = ReadAsciiField(args, 7, 40) ?? "";
                                    var TmpPort = ReadAsciiField(args, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = TmpIP + ":" + TmpPort;
                                    break;
                                case 0x0503:
                                    if (args.Length < 9)
                                    {
                                        break;
                                    }
                                    // 16-bit big-endian values need 9 bytes; shorter payloads
                                    // leave the property unchanged.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (args[7] << 8) | (args[8]);
                                    break;
                                case 0x0505:
                                    if (args.Length < 9)
                                    {
                                        break;
                                    }
                                    BmsInstance.DMParameter.ReadMileage = (args[7] << 8) | (args[8]);
                                    break;
                                case 0x0506:
                                    // Variable-length text fields use the length from args[5..6],
                                    // clipped to the payload by ReadAsciiField.
                                    BmsInstance.DMParameter.ReadICCID = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    break;
                                case 0x0507:
                                    BmsInstance.DMParameter.ReadGpsService = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    break;
                                case 0x0509:
                                    BmsInstance.DMParameter.ReadConfigInfo = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    break;
                                case 0x050B:
                                    if (args.Length < 8)
                                    {
                                        break;
                                    }
                                    BmsInstance.DMParameter.ReadLoggingTime = args[7];
                                    break;
                                case 0x050C:
                                    BmsInstance.DMParameter.ReadCommandData = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    break;
                                case 0x050F:
                                    var TmpOtherIP = ReadAsciiField(args, 7, 40) ?? "";
                                    var TmpOtherPort = ReadAsciiField(args, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = TmpOtherIP + ":" + TmpOtherPort;
                                    break;
                                case 0x0511:
                                    if (args.Length < 15)
                                    {
                                        break;
                                    }
                                    // Two 32-bit big-endian values from args[7..10] and
                                    // args[11..14]; the bytes 00 00 0E 10 give 3600. A value with
                                    // its top bit set comes out negative, because the shifts are
                                    // done on int.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = ((args[7] << 24) | (args[8] << 16) | (args[9] << 8) | (args[10]));
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = ((args[11] << 24) | (args[12] << 16) | (args[13] << 8) | (args[14]));
                                    break;
                                case 0x0513:
                                    BmsInstance.DMParameter.ReadAPN = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    break;
                                case 0x0580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    break;
                                case 0x0581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadAsciiField(args, 7, ValueLength) ?? "";
                                    

                                    // Only the 0x0581 order turns the result type into a detail
                                    // text; for other orders, a failure notice shows no detail.
                                    switch (type)
                                    {
                                        case 0x00:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                            break;
                                        case 0x01:
                                            info = "CHKSUM ERROR";
                                            break;
                                        case 0x02:
                                            info = "WRITE FLASH ERROR";
                                            break;
                                        case 0x03:
                                            info = "FLASH ADDRESS ERROR";
                                            break;
                                        case 0x04:
                                            info = "UPDATA ERROR";
                                            break;
                                        case 0x05:
                                            info = "OTHER ERROR";
                                            break;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            // Every reply that gets this far shows a success notice for type 0 and
                            // a warning with the detail text otherwise, then clears ShowExecuting.
                            if(type == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"),
ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Panuon.UI.Silver.Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info,
ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                });
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // The catch rethrows, so any exception in this branch leaves AnalyseData
                        // unchanged.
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
                            return;
                        }
                        byte[] args = _rpack.Bytes;
                        int index = 0;
                        // Needs 4 bytes: a clock-source byte (0 means external, anything else
                        // internal), an MCU state byte (0 means normal, anything else abnormal)
                        // and a 16-bit operating time shown as decimal text. A short payload does
                        // nothing further and shows no flash.
                        if (args.Length < 4)
                        {
                            break;
                        }
                        BmsInstance.MCUFreqClockType = (args[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = (args[index++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        var InternalMCUOperatingTime = (ushort)((args[index++] << 8) + args[index++]);
                        BmsInstance.InternalMCUOperatingTime = InternalMCUOperatingTime.ToString();

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #endregion

                #region 厂家操作操作--EF 
                case 0xEF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                            // With num 0 and at least 2 bytes, the two bytes are converted by
                            // GlobalMaster.ByteArray2Int and stored in the setting named
                            // "DT_OVERDISCHARGE_GUARDSleepTime", the page added in
                            // GenSystemSettingPack. The result window appears for both outcomes,
                            // with num equal to 0 passed as success.
                            if (_rpack.num == 0)
                            {
                                var args = _rpack.Bytes;
                            if (args.Length >= 2)
                            {
                                GlobalMaster.GetSystemConfig("DT_OVERDISCHARGE_GUARDSleepTime").SetValue = GlobalMaster.ByteArray2Int(new[] { args[0], args[1] });
                            }

                            }

                        GlobalMaster.MessageWindowInfo(_rpack.num == 0, null, MessageBoxIcon.None);

                    }
                    break;
                #endregion

                #region FF 复位寄存器的值
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var args = _rpack.Bytes;
                            // Success requires num 0, more than 25 payload bytes, and the first 25
                            // bytes equal to a fixed byte table. A payload that starts with the
                            // table's first byte but differs later flashes ShowErr. Shorter
                            // payloads, or payloads with another first byte, show nothing.
                            if (args.Length > 25 && args[0] == 0xE5)
                            {
                                var expectedPrefix = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (args.Take(25).SequenceEqual(expectedPrefix))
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
                    // Any other command is treated as a plain acknowledgement: a non-zero num
                    // flashes ShowErr for two seconds, a zero num flashes ShowSuccess for one
                    // second, and status is restored either way.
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
                            return;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

            }
        }
    }
}
