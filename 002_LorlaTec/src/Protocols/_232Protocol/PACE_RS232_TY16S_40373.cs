/*
 * Decodes one reply frame from a battery management system, selected by its command byte, and
 * writes the results into the shared BmsInstance state and the TaskManager bookkeeping. Most
 * branches zero the selected pack's communication and TimeOutTimes entries, set Analysed, and then
 * read the payload as big-endian fields at a running index. The 0x42 and 0x44 branches work as a
 * pair. 0x42 rebuilds the cell and temperature lists on the UI thread and keeps earlier alarm and
 * balance flags by position, while 0x44 fills those flags only when its counts match the lists.
 * Configuration read and write replies fill form rows and advance a ReadStatu step label, and a
 * nonzero _rpack.num raises a timed error flag. Success and error flags are raised and lowered on
 * thread-pool tasks that sleep in between.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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

#endregion

namespace LorlaTec.Protocols._232Protocol
{
    public partial class PACE_RS232_TY16S_40373 : RS232Protocal
    {
        /// <summary>
        /// 解析
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The reply's command byte picks the branch, and any value without its own case falls
            // to default, which judges the reply only by _rpack.num. Almost every branch first
            // checks that Bytes is not null, so a reply without a payload changes nothing unless a
            // branch handles that case itself, as 0xA1 does.
            switch (_rpack.cmd)
            {
                case 0x00://获取通信协议
                {
                    // Payloads shorter than 20 bytes are dropped silently: no status restore and
                    // no protocol string. Unlike most other branches, this one never touches the
                    // TaskManager counters, even on success.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        // RestoreStatus runs only when the length check passes, and before the
                        // protocol string is stored.
                        GlobalMaster.RestoreStatus();
                        // The whole payload is read as ASCII and every NUL and space is removed,
                        // so a padded buffer holding "AB 12" followed by NULs is stored as "AB12".
                        BmsInstance.OldProtocol =
                            System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0,
                                _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }

                    break;
                }
                case 0x90://基本信息
                {
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is used here. It is passed to InitPACKS and
                        // the rest of the reply is ignored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // These three statements recur in most branches: the selected pack's
                        // entries in communication and TimeOutTimes are zeroed and Analysed is
                        // raised. They index by SerialConnectViewModel.SelectPack directly,
                        // without the -1 offset used for MonitoringData below, so the two pack
                        // selectors come from different objects and are used with different
                        // offsets.
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                }
                    break;
                case 0x42: //模拟量信息
                {
                    if (_rpack.Bytes != null)
                    {
                        // The decoder receives the raw bytes, a flag that is true when the first
                        // PACKCOMMAND byte is 0xff, the pack address and InfoLen. Everything after
                        // this reads only packs[0].
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes
                            , _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr,
                            _rpack.InfoLen
                        );
                        // The frame is accepted only when packs[0] exists. Otherwise the else
                        // branch at the end logs when logging is on and increments errIndex,
                        // leaving the previous monitoring values in place.
                        if (analog != null && analog.packs[0] != null)
                        {
                            // The cell voltages are summed so the total can be checked against the
                            // pack voltage reported in the same frame.
                            double voltages = 0;
                            // CurrentAdr is recorded before the voltage check below, so it changes
                            // even when the frame is then discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var vol in analog.packs[0].SingleBatteryVoltages)
                            {
                                voltages += vol;
                            }

                            // The sum must lie within 20 percent of the reported pack total.
                            // Example: a PackAllVoltage of 52000 accepts cell sums from 41600 to
                            // 62400, so cells adding up to 51950 pass and a sum of 40000 is
                            // rejected.
                            if (voltages < analog.packs[0].PackAllVoltage * 0.8 ||
                                voltages > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // errIndex counts discarded frames. The early return skips every
                                // write below, including the reset of communication, TimeOutTimes
                                // and Analysed, so those entries for this pack keep their current
                                // values.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // BmsInstance.SelectPack is 1-based here, hence the -1. The pack
                            // voltage is divided by 1000, so 52000 becomes 52.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                analog.packs[0].PackAllVoltage / 1000.0;
                            // The current uses a divisor of 100, not 1000, so a PackCurrent of
                            // 1250 becomes 12.5. Its sign later decides the charge and discharge
                            // flags in the 0x44 branch.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                analog.packs[0].PackCurrent / 100.0;
                            // SOH, SOC, cycles and both capacities are copied exactly as decoded,
                            // with no scaling, unlike the voltage and current above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                                analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                                analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                                analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                analog.packs[0].PackFullyCapacity;
                            /*******************单体电压*******************/
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is an ObservableCollection, so it is rebuilt
                                // through CheckBeginInvokeOnUI. On the UI thread the lambda runs
                                // at once. From any other thread it is queued, and then the
                                // maximum, minimum and difference below are written before the
                                // list itself changes.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // are copied out before Clear, so the rebuilt list can carry
                                    // them over. These values are the ones written by the 0x44
                                    // branch.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarm =
                                            new ObservableCollection<PACKData.AlarmEnum>()
                                            {
                                            };
                                        ObservableCollection<bool> IsBalanceds = new ObservableCollection<bool>();
                                        foreach (var singleBattery in BmsInstance.MonitoringData[
                                                     BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            // tempAlarm and IsBalanceds hold the old flags in list
                                            // order, so position j in these lists belongs to cell
                                            // j + 1.
                                            tempAlarm.Add(singleBattery.Alarm);
                                            IsBalanceds.Add(singleBattery.IsBalanced);
                                        }

                                        // The list is cleared and refilled rather than updated in
                                        // place, so the number of entries always follows
                                        // BatteryNum of the newest frame.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Clear();
                                        // Old flags are reused by position only when the old list
                                        // had at least as many entries as the new cell count.
                                        // Example: with 16 cells now and 16 saved, tempAlarm[j]
                                        // and IsBalanceds[j] are reused. With 16 cells now and 15
                                        // saved, every cell gets alarm 0 and balance false, the
                                        // first 15 included.
                                        for (int j = 0; j < analog.packs[0].BatteryNum; j++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(
                                                    new SingleBatteryVoltage(j + 1,
                                                        analog.packs[0].SingleBatteryVoltages[j],
                                                        analog.packs[0].BatteryNum <= tempAlarm.Count
                                                            ? tempAlarm[j]
                                                            : 0,
                                                        analog.packs[0].BatteryNum <= IsBalanceds.Count &&
                                                        IsBalanceds[j],
                                                        false
                                                    )
                                                );
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill there is nothing to carry over, so
                                        // each cell is built only from its 1-based number (j + 1)
                                        // and its voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                            .Clear();
                                        for (int j = 0; j < analog.packs[0].BatteryNum; j++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(
                                                    new SingleBatteryVoltage(j + 1,
                                                        analog.packs[0].SingleBatteryVoltages[j]
                                                    )
                                                );
                                        }
                                    }
                                });
                                // The statistics come from the raw decoded array, not from the UI
                                // list, so they are in the decoder's units and do not wait for the
                                // queued rebuild. Example: voltages {3300, 3310, 3310} give a
                                // maximum of 3310 and a minimum of 3300.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match and +1 makes it 1-based,
                                // so ties go to the lowest cell number. In {3300, 3310, 3310} the
                                // maximum is reported at cell 2 and the minimum at cell 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(analog.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MinSingleBatteryVoltage) + 1;
                                // The difference stays in raw units: 3310 - 3300 gives 10.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            /*******************温度*******************/
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the UI thread for the same reason as
                                // the cells. The last two readings are labelled differently.
                                // Example: for a TemperatureNum of 6, readings 0 to 3 are labelled
                                // with the TemperatureHeader text plus 1 to 4, reading 4 gets the
                                // MOSTemperatureHeader text and reading 5 the ENVTemperatureHeader
                                // text.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // The branch choice only decides whether old alarms are
                                    // carried over. Both branches use the same labels and the same
                                    // conversion.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count >
                                        0)
                                    {
                                        // Saved temperature alarms are reused whenever j is below
                                        // the saved count. This is looser than the cell list,
                                        // which reuses flags only when the whole new list fits in
                                        // the saved one. Example: with 4 saved and 6 now, entries
                                        // 0 to 3 keep their alarms and entries 4 and 5 get 0.
                                        ObservableCollection<PACKData.AlarmEnum> tempAlarm =
                                            new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var temprature in BmsInstance.MonitoringData[
                                                     BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            tempAlarm.Add(temprature.Alarm);
                                        }

                                        // After Clear, the list is refilled with exactly
                                        // TemperatureNum entries, since the three tests below are
                                        // disjoint and together cover every j.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                        {
                                            // Raw readings are offset by 2730 and scaled by 0.1,
                                            // then rounded to one decimal. Example: 2980 gives
                                            // 25.0 and 2700 gives -3.0.
                                            if (j < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "TemperatureHeader") +
                                                            (j + 1).ToString(),
                                                            Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1,
                                                                1),
                                                            j < tempAlarm.Count() ? tempAlarm[j] : 0
                                                        )
                                                    );
                                            }

                                            // Only the reading at TemperatureNum - 2 takes the MOS
                                            // label, and it has no sensor number appended.
                                            if (j == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                            Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1,
                                                                1),
                                                            j < tempAlarm.Count() ? tempAlarm[j] : 0
                                                        )
                                                    );
                                            }

                                            // The final reading takes the ENV label. With a
                                            // TemperatureNum of 1 only this test matches, so the
                                            // list holds a single ENV entry. With 2 it holds MOS
                                            // and ENV and no numbered sensors.
                                            if (j == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "ENVTemperatureHeader"), Math.Round(
                                                                (analog.packs[0].Temperatures[j] - 2730) * 0.1, 1),
                                                            j < tempAlarm.Count() ? tempAlarm[j] : 0
                                                        )
                                                    );
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The first fill uses the same labels and the same 2730
                                        // offset and 0.1 scale, but no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "TemperatureHeader") +
                                                            (j + 1).ToString(),
                                                            Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)
                                                        )
                                                    );
                                            }

                                            if (j == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                            Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)
                                                        )
                                                    );
                                            }

                                            if (j == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(
                                                        new TemperatureInfo(
                                                            ResourceManager.Current.GetStringResourceByKey(
                                                                "ENVTemperatureHeader"),
                                                            Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)
                                                        )
                                                    );
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry, so
                            // consumers of that property see the values just written.
                            BmsInstance.CurrentMonitoringData =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // The counters are reset only here, after the frame has passed every
                            // check, so a rejected 0x42 never counts as a reply.
                            BootStrapper.Resolve<TaskManager>().communication[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }
                        else
                        {
                            // Logging depends on SysConfig.Log, but errIndex is incremented either
                            // way, so it counts every discarded 0x42 frame whether or not a log
                            // line was written.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }

                    break;
                }
                case 0x44: //报警信息
                {
                    // Unlike most branches, 0x44 never resets communication, TimeOutTimes or
                    // Analysed.
                    if (_rpack.Bytes != null)
                    {
                        // The whole 0x44 branch runs under one try. A decoder exception, or an
                        // index outside the cell, temperature or state arrays, is caught below,
                        // logged when logging is on, and counted in errIndex instead of leaving
                        // AnalyseData.
                        try
                        {
                            // The same four arguments as the 0x42 decoder are used, and again only
                            // packs[0] is read afterwards.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes
                                , _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr,
                                _rpack.InfoLen
                            );
                            if (alarm != null && alarm.packs[0] != null)
                            {
                                // VAlarm takes the pack voltage field of the alarm frame unscaled.
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // BalancedStatus2Array expands the two equalisation bytes into
                                // per-cell balance flags. The result is indexed by the same cell
                                // number i as the alarms below.
                                var balanceds = BalancedStatus2Array(new byte[]
                                    {alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2}
                                );
                                //有的BMS会传入0长度的告警数据
                                if (alarm.packs[0].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[
                                            BmsInstance.SelectPack - 1]
                                        .SingleBatteries.Count ==
                                    alarm.packs[0].SingleBatteryAlarms.Length)
                                {
                                    // Cell alarms and balance flags are applied only when the
                                    // alarm count equals the current cell list length. Before the
                                    // first 0x42 has built the list, or for a zero-length alarm
                                    // block, the counts differ and nothing is copied. The values
                                    // written here are the ones the next 0x42 rebuild carries
                                    // over.
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance
                                            .MonitoringData[
                                                BmsInstance.SelectPack -
                                                1]
                                            .SingleBatteries[
                                                i].Alarm =
                                                alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance
                                            .MonitoringData[
                                                BmsInstance.SelectPack -
                                                1]
                                            .SingleBatteries[
                                                i].IsBalanced =
                                                balanceds[i];
                                    }
                                }

                                //有的协议会返回温度告警为0长度
                                if (alarm.packs[0].TemperatureAlarms != null &&
                                    BmsInstance
                                        .MonitoringData[
                                            BmsInstance.SelectPack -
                                            1]
                                        .Temperatures.Count ==
                                    alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    // Temperature alarms follow the same equal-count rule. The
                                    // temperature list includes the MOS and ENV entries, so
                                    // TemperatureAlarms must cover those too before any alarm is
                                    // applied.
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance
                                            .MonitoringData[
                                                BmsInstance.SelectPack -
                                                1]
                                            .Temperatures[
                                                i].Alarm =
                                                alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                #region BMS状态判断

                                // Each status flag is tested with a single mask. FullyCharge comes
                                // from ProtectStates2, while the MOS, heater, ACin and Limit flags
                                // come from InstructionsStates.
                                BmsInstance.PackStates.FullyCharge =
                                    (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // Example: an InstructionsStates of 0x06 sets the charge and
                                // discharge MOS states and clears heater, ACin and Limit. A value
                                // of 0x81 sets only heater and Limit.
                                BmsInstance.PackStates.UpdateChargeMOSState(
                                    (alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState(
                                    (alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable(
                                    (alarm.packs[0].InstructionsStates & 0x80) ==
                                    0x80);
                                BmsInstance.PackStates.ACin =
                                    (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit =
                                    (alarm.packs[0].InstructionsStates & 0x01) == 0x01;
                                // Current direction is not read from the alarm frame. It comes
                                // from SelectCurrent as written by the last accepted 0x42, so
                                // these flags reflect that frame, and a current of exactly 0
                                // clears both.
                                BmsInstance.PackStates.NomalChargeCurrent =
                                    BmsInstance.MonitoringData[
                                                      BmsInstance.SelectPack - 1]
                                                  .SelectCurrent >
                                              0;
                                BmsInstance.PackStates.NomalDisChargeCurrent =
                                    BmsInstance.MonitoringData[
                                                      BmsInstance.SelectPack - 1]
                                                  .SelectCurrent <
                                              0;
                                // The LED alarm and limit enables are inverted, so a set bit means
                                // disabled, while the beep enable is direct. Example: a
                                // ControlStates of 0x21 gives LED alarm off, limit on and beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(
                                    !((alarm.packs[0].ControlStates & 0x20) ==
                                      0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(
                                    !((alarm.packs[0].ControlStates & 0x10) ==
                                      0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable(
                                    (alarm.packs[0].ControlStates & 0x01) ==
                                    0x01);
                                #endregion

                                #region 告警

                                // Fault, protection and warning texts are kept per pack, again at
                                // SelectPack - 1. The fault text depends only on ErrStates.
                                BmsInstance.MalfunctionState[
                                        BmsInstance.SelectPack -
                                        1] =
                                    GetFaultStr(alarm.packs[0]
                                        .ErrStates);
                                // The protection text combines both protect bytes with
                                // InstructionsStates and AlarmStates[10]. If AlarmStates has fewer
                                // than 11 entries, the index throws and the catch below discards
                                // the frame.
                                BmsInstance.ProtectionState[
                                        BmsInstance.SelectPack -
                                        1] = GetProtectStr(
                                    alarm.packs[0].ProtectStates1,
                                    alarm.packs[0].ProtectStates2,
                                    alarm.packs[0].InstructionsStates,
                                    alarm.packs[0].AlarmStates[10]);
                                // The warning text combines both alarm bytes with AlarmStates[9].
                                BmsInstance.WarnningState[
                                        BmsInstance.SelectPack -
                                        1] =
                                    GetAlarmStr(
                                        alarm.packs[0].AlarmStates1,
                                        alarm.packs[0].AlarmStates2,
                                        alarm.packs[0].AlarmStates[9]);

                                // The Current* properties copy the selected pack's strings just
                                // built, so after a successful frame they match the per-pack
                                // arrays for that pack.
                                BmsInstance.CurrentMalfunctionState =
                                    BmsInstance.MalfunctionState[
                                        BmsInstance.SelectPack -
                                        1];
                                BmsInstance.CurrentProtectionState =
                                    BmsInstance.ProtectionState[
                                        BmsInstance.SelectPack -
                                        1];
                                BmsInstance.CurrentWarnningState =
                                    BmsInstance.WarnningState[
                                        BmsInstance.SelectPack -
                                        1];

                                #endregion

                                // DefaultStatus makes this a one-shot step. The first successful
                                // 0x44 after the flag is set copies the inverted 0x08 bit of
                                // ControlStates into the system config entry keyed "0x99_0809" and
                                // clears the flag, so later frames leave that entry alone.
                                if (DefaultStatus)
                                {
                                    //通讯超时时间设置
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                        !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only after a fully parsed alarm frame. The
                                // failure and exception paths skip it.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                // A missing packs[0] is treated like an exception: the frame is
                                // discarded and errIndex grows by one.
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }

                            // The exception text goes into the log line, but the counter
                            // increments even when logging is off.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                }
                case 0xC1: //应用程序版本
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Exactly 20 bytes are decoded whatever the payload length, then NULs and
                        // spaces are removed. Bytes after the 20th are ignored.
                        string SoftWareVersion =
                            System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0,
                                20).Replace("\0", "").Replace(" ", "")
                                ;
                        BmsInstance.SoftWareVersion = SoftWareVersion;
                    }

                    break;
                case 0xC2: //厂商信息
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // InfoLen counts hex characters, so halving it gives the byte count. The
                        // first 20 bytes are the BMS info text and any remaining bytes are the
                        // pack info.
                        int Length = _rpack.InfoLen / 2;
                        byte[] info = new byte[20];
                        // THRs records whether any index past the first 20 was visited, which
                        // decides below whether PACKInfo is written at all.
                        bool THRs = false;
                        // tlen is negative when the reply holds fewer than 20 bytes, and Math.Max
                        // keeps the array size at 0 in that case.
                        int tlen = Length - 20;
                        byte[] Tbytes = new byte[Math.Max(tlen, 0)];
                        string Info = string.Empty;
                        string THR = string.Empty;
                        // Example: an InfoLen of 60 gives a Length of 30, so indexes 0 to 19 feed
                        // Info and indexes 20 to 29 feed THR.
                        for (int i = 0; i < Length; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded on each pass and one character is
                                // taken at index i. ASCII yields one character per byte, so
                                // character i is byte i.
                                string inf = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                Info += inf;
                            }
                            else
                            {
                                THRs = true;
                                if (i - 20 < tlen)
                                {
                                    string s = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    THR += s;
                                }
                            }
                        }

                        Info = Info.Replace("\0", "").Replace(" ", "");
                        // With a Length of 20 or less the else branch never ran, so THRs stays
                        // false and the previous PACKInfo is kept, while BMSInfo is replaced on
                        // every non-null reply.
                        if (THRs)
                        {
                            THR = THR.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = THR;
                        }

                        BmsInstance.BMSInfo = Info;
                    }

                    break;
                case 0xC6: //CPU硬件版本
                    if (_rpack.Bytes != null)
                    {
                        // Unlike most branches, this one restores status but leaves the
                        // TaskManager counters alone.
                        GlobalMaster.RestoreStatus();
                        // The last 10 bytes are the hardware version and everything before them is
                        // the software version. Example: a 30-byte payload gives a count of 20,
                        // bytes 0 to 19 for PACESoftWareVersion and bytes 20 to 29 for
                        // HardwareVersion.
                        int count = _rpack.Bytes.Length - 10;
                        string PACESoft = System.Text.Encoding.ASCII
                                .GetString(_rpack.Bytes, 0,
                                    count).Replace("\0", "")
                                .Replace(" ", "")
                            ;
                        BmsInstance.PACESoftWareVersion = PACESoft;
                        string hard = System.Text.Encoding.ASCII
                                .GetString(_rpack.Bytes, count, 10)
                                .Replace("\0", "").Replace(" ", "")
                            ;
                        BmsInstance.HardwareVersion = hard;
                    }

                    break;
                case 0xA1: //历史记录
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // An empty payload means there is no further record, so the board-record
                        // read ends. A null payload does the same in the outer else.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                byte[] bytes = _rpack.Bytes;
                                // PackNo is fixed at 1 for every record.
                                SinglePackData data = new SinglePackData
                                {
                                    PackNo = 1
                                };
                                // index walks the record in a fixed order and every read below
                                // advances it, so the order of these statements must match the
                                // field order of the frame exactly.
                                int index = 0;
                                string date = string.Empty;
                                // Timestamp: the year byte plus 2000, then month, day, hour,
                                // minute and second as plain numbers without zero padding, so a
                                // minute byte of 7 prints as "7". The 0xB1 time is padded to "07".
                                date += bytes[index++] + 2000;
                                date += "-";
                                date += bytes[index++];
                                date += "-";
                                date += bytes[index++];
                                date += " ";
                                date += bytes[index++];
                                date += ":";
                                date += bytes[index++];
                                date += ":";
                                date += bytes[index++];
                                data.DataTime = date;
                                // Records are numbered from 1 in arrival order, based on the
                                // BoardData count when the record is parsed.
                                data.Index = BmsInstance.BoardData.Count() + 1;
                                //单体电压个数
                                int SCnt = bytes[index++];
                                for (int i = 0; i < SCnt; i++)
                                    data.SingleBMSVoltages.Add((ushort)((bytes[index++] << 8) + bytes[index++]));

                                // Temperatures use the same count-then-pairs layout. Example: a
                                // raw 2980 becomes (2980 - 2730) / 10.0 = 25.0.
                                int TCnt = bytes[index++];
                                for (int i = 0; i < TCnt; i++)
                                {
                                    double t = (((ushort)((bytes[index++] << 8) + bytes[index++])) - 2730) /
                                               10.0;
                                    data.Temperatures.Add(t);
                                }

                                // Current is cast to short, so raw values from 0x8000 up read as
                                // negative. Example: 0xFB 0x1E gives -1250, which becomes -12.5.
                                data.Current = ((short)((bytes[index++] << 8) + bytes[index++])) / 100.0;
                                // Total voltage is read unsigned and divided by 1000. Both
                                // capacities are read as raw values multiplied by 10.
                                data.TotalVoltage = ((ushort)((bytes[index++] << 8) + bytes[index++])) /
                                                    1000.0;
                                data.RemainingCapacity =
                                    ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                                data.FullCapacity = ((ushort)((bytes[index++] << 8) + bytes[index++])) * 10;
                                // SOC is the remaining capacity as a percentage of the full
                                // capacity, rounded to a whole number and clamped into the range 0
                                // to 100.
                                double soc = Math.Round(
                                    data.RemainingCapacity / data.FullCapacity * 100.0, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;

                                data.SOC = soc;
                                // The next five bytes are status bytes read by position. Their
                                // names do not describe their use. Below, the third feeds the
                                // fault text, the first and second feed the protection text, and
                                // the fourth and fifth feed the warning text.
                                byte Adr = bytes[index++];
                                byte Can = bytes[index++];
                                byte Bms = bytes[index++];
                                byte Can1 = bytes[index++];
                                byte Chk = bytes[index++];
                                byte Cmd = 0;
                                // The sixth status byte is optional and stays 0 when the record
                                // ends here. The test bytes.Count() >= index + 1 is the same as
                                // index < length.
                                if (bytes.Count() >= index + 1)
                                    Cmd = bytes[index++];

                                // Eighteen bytes are skipped without a length check. When the
                                // record ends before or within them, the two optional bytes after
                                // them read as 0.
                                index += 2; //String
                                index += 4; //半字节数(16Bit)
                                index += 4; //半字节数(32Bit)
                                index += 4; //半字节数(16Bit加密)
                                index += 4; //半字节数(32Bit加密)
                                // Cmd1 joins the warning text and Can2 the protection text.
                                byte Cmd1 = 0;
                                if (bytes.Count() >= index + 1)
                                    Cmd1 = bytes[index++];

                                byte Can2 = 0;
                                if (bytes.Count() >= index + 1)
                                    Can2 = bytes[index++];


                                //数据上传
                                data.SingleMaxVoltage =
                                    data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage =
                                    data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage -
                                                         data.SingleMinVoltage;
                                data.ErrMsg = GetFaultStr(Bms);
                                data.ProtectMsg = GetProtectStr(Adr, Can, Cmd, Can2);
                                data.WarnningMsg = GetAlarmStr(Can1, Chk, Cmd1);
                                //对于第一次读取，需要生成查询界面的动态列
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(
                                        new DynamicBMSTEM(data.SingleBMSVoltages.Count(),
                                            data.Temperatures.Count()), "GenBoardColumn");
                                }

                                // The record is appended through the dispatcher like the other
                                // lists here. ScrollLast1 is sent from the same lambda, so the
                                // scroll request always comes after the append.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    //让滚动列表滚动到最后
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception, such as a record shorter than its counts claim,
                                // stops the read by clearing IsReadBoardRecords. Nothing is logged
                                // and errIndex is left alone, unlike in the 0x42 and 0x44
                                // branches.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;
                case 0xB1: //读时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // The payload has six bytes: the year offset by 2000, then month, day,
                        // hour, minute and second, each padded by D2, so a byte of 7 becomes "07".
                        byte[] times = _rpack.Bytes;
                        string time = string.Empty;
                        time += times[0] + 2000;
                        time += "-";
                        time += times[1].ToString("D2");
                        time += "-";
                        time += times[2].ToString("D2");
                        time += " ";
                        time += times[3].ToString("D2");
                        time += ":";
                        time += times[4].ToString("D2");
                        time += ":";
                        time += times[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // ShowSuccess is raised for one second on a thread-pool thread, and
                        // AnalyseData returns without waiting for it to drop.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                // This is the acknowledgement for a write step. The write and read branches from
                // here on share one shape: reset the TaskManager counters; on a nonzero num, hide
                // ShowExecuting and raise ShowErr for two seconds in the background; then set
                // ReadStatu to a step label of the form (n/15).
                case 0xD0: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // ReadStatu below is updated even when num reports an error, so the step
                        // label advances whatever the outcome.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // The step numbers come from these literals, not from the command order.
                        // Writes go D0 1, D2 2, D6 3, D4 4, D8 5, DA 6, E2 7, AE 8, DC 9, DE 10,
                        // E4 11, B5 12, A8 13, E0 14, and E6 ends the sequence by clearing the
                        // label.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(1/15)";
                    }

                    break;
                case 0xD1: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(1/15)";
                        // Read reply layout for this form row: one enable byte, three big-endian
                        // values and one delay byte, eight bytes in all.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        // Any nonzero enable byte counts as enabled.
                        BmsInstance.FormCfg1[0].IsEnable = rbytes[ridx++] != 0x00;
                        ushort SingleW = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        // Values are divided by 1000 and shown with three decimals, so 4200
                        // becomes "4.200" and 2800 becomes "2.800".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((SingleW)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort SingleP = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round((SingleP)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort SingleR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[0]
                            .SetProtectionRecoveryValue((Math.Round((SingleR)*1.0 / 1000.0, 3)).ToString("F3"));
                        // The delay byte is multiplied by 100 before display, so 5 becomes "500".
                        byte SingleT = (byte)(rbytes[ridx++]);
                        BmsInstance.FormCfg1[0]
                            .SetProtectionDelayValue((SingleT * 100).ToString());
                    }

                    break;
                case 0xD2: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 2. On success ShowExecuting is left as it is, and
                        // only the error path clears it before the final step.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(2/15)";
                    }

                    break;
                case 0xD3: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(2/15)";
                        // Same eight-byte layout and scaling as 0xD1, written to FormCfg1 row 1,
                        // and reported as reading step 2.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.FormCfg1[1].IsEnable = rbytes[ridx++] != 0x00;
                        ushort P2W = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[1]
                            .SetWarnningValue((Math.Round((P2W)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort P2P = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[1]
                            .SetProtectValue((Math.Round((P2P)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort P2R = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[1]
                            .SetProtectionRecoveryValue((Math.Round((P2R)*1.0 / 1000.0, 3)).ToString("F3"));
                        byte P2T = (byte)(rbytes[ridx++]);
                        BmsInstance.FormCfg1[1]
                            .SetProtectionDelayValue((P2T * 100).ToString());
                    }

                    break;
                case 0xD4: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 4, although its command comes before 0xD6, which
                        // reports step 3.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(4/15)";
                    }

                    break;
                case 0xD5: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(4/15)";
                        // Same layout as 0xD1, for FormCfg1 row 2. Example: a delay byte of 3 is
                        // shown as "300". This is reading step 4.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.FormCfg1[2].IsEnable = rbytes[ridx++] != 0x00;
                        ushort SOCW = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[2]
                            .SetWarnningValue((Math.Round((SOCW)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort SOCP = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[2]
                            .SetProtectValue((Math.Round((SOCP)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort SOCR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[2]
                            .SetProtectionRecoveryValue((Math.Round((SOCR)*1.0 / 1000.0, 3)).ToString("F3"));
                        byte SOCT = (byte)(rbytes[ridx++]);
                        BmsInstance.FormCfg1[2]
                            .SetProtectionDelayValue((SOCT * 100).ToString());
                    }

                    break;
                case 0xD6: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 3 in the label sequence.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(3/15)";
                    }

                    break;
                case 0xD7: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(3/15)";
                        // Same layout as 0xD1, for FormCfg1 row 3. This is reading step 3, while
                        // 0xD5 reports step 4.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.FormCfg1[3].IsEnable = rbytes[ridx++] != 0x00;
                        ushort WarnValue = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[3]
                            .SetWarnningValue((Math.Round((WarnValue)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort ProtectValue = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[3]
                            .SetProtectValue((Math.Round((ProtectValue)*1.0 / 1000.0, 3)).ToString("F3"));
                        ushort RecoveryValue = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg1[3]
                            .SetProtectionRecoveryValue((Math.Round((RecoveryValue)*1.0 / 1000.0, 3)).ToString("F3"));
                        byte DelayValue = (byte)(rbytes[ridx++]);
                        BmsInstance.FormCfg1[3]
                            .SetProtectionDelayValue((DelayValue * 100).ToString());
                    }

                    break;
                case 0xD8: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 5.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(5/15)";
                    }

                    break;
                case 0xD9: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(5/15)";

                        // Reply for BmsCfgs[0]: an enable byte, two unscaled big-endian values
                        // passed straight to SetValue, and a delay byte times 100, seven bytes in
                        // all. Example: 0x01, 0x0F 0xA0, 0x0D 0xAC, 0x0A sets enabled, 4000, 3500
                        // and 1000.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = rbytes[ridx++] != 0x00;
                        ushort SingleL = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(SingleL);
                        ushort SingleR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(SingleR);
                        byte SingleT = rbytes[ridx++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(SingleT * 100);
                    }

                    break;
                case 0xDA: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 6.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(6/15)";
                    }

                    break;
                case 0xDB: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(6/15)";
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        // This reply fills rows 0 to 2 of BmsCfgs[2]. Rows 3 to 5 of the same
                        // group come from 0xE3 and 0xE5, and BmsCfgs[1] is filled by 0xAF.
                        BmsInstance.BmsCfgs[2].IsEnable = rbytes[ridx++] != 0x00;
                        // These two values are signed, and Math.Abs drops the sign before storing.
                        // Example: 0xFC 0x18 reads as -1000 and is stored as 1000.
                        short P2L = (short)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(P2L));
                        short P2R = (short)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(P2R));
                        // The delay byte is scaled by 100 as in 0xD9, so 2 becomes 200.
                        byte P2T = rbytes[ridx++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(P2T * 100);
                    }

                    break;
                case 0xDC: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 9.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(9/15)";
                    }

                    break;
                case 0xDD: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(9/15)";
                        // One reply fills two FormCfg2 rows, 0 and 2, which share the single
                        // enable byte. Six big-endian values follow it, three per row, 13 bytes in
                        // all.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.FormCfg2[0].IsEnable = rbytes[ridx++] !=
                            0x00;
                        ushort CALarm = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        // Conversion: divide by 10, round to two decimals, subtract 273 and format
                        // with two decimals. Example: 3230 gives 323.0 - 273 = "50.00", and 2680
                        // gives "-5.00".
                        BmsInstance.FormCfg2[0]
                            .SetWarnningValue((Math.Round((CALarm)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort CAProtect = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[0]
                            .SetProtectValue((Math.Round((CAProtect)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort CARecovery = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[0]
                            .SetProtectionRecoveryValue((Math.Round((CARecovery)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                        // Row 2 has no enable byte of its own, so it copies the state just stored
                        // for row 0. This only works because row 0 is assigned first.
                        BmsInstance.FormCfg2[2].IsEnable =
                            BmsInstance.FormCfg2[0].IsEnable;
                        ushort EALarm = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[2]
                            .SetWarnningValue((Math.Round((EALarm)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort EAProtect = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[2]
                            .SetProtectValue((Math.Round((EAProtect)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort EARecovery = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[2]
                            .SetProtectionRecoveryValue((Math.Round((EARecovery)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                    }

                    break;
                case 0xDE: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 10.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(10/15)";
                    }

                    break;
                case 0xDF: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(10/15)";
                        // Same layout and conversion as 0xDD, feeding FormCfg2 rows 1 and 3. Row 3
                        // copies row 1's enable state.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.FormCfg2[1].IsEnable = rbytes[ridx++] !=
                            0x00;
                        ushort CALarm = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[1]
                            .SetWarnningValue((Math.Round((CALarm)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort CAProtect = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[1]
                            .SetProtectValue((Math.Round((CAProtect)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort CARecovery = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[1]
                            .SetProtectionRecoveryValue((Math.Round((CARecovery)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable =
                            BmsInstance.FormCfg2[1].IsEnable;
                        ushort EALarm = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[3]
                            .SetWarnningValue((Math.Round((EALarm)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort EAProtect = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[3]
                            .SetProtectValue((Math.Round((EAProtect)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort EARecovery = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[3]
                            .SetProtectionRecoveryValue((Math.Round((EARecovery)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                    }

                    break;
                case 0xE2: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 7.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(7/15)";
                    }

                    break;
                case 0xE3: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(7/15)";
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        // This reply has no enable byte. It opens with a signed big-endian value
                        // stored by magnitude in BmsCfgs[2] row 3, then one byte multiplied by 25
                        // for row 4, so a byte of 4 becomes 100.
                        short DischargeL = (short)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[2].Configs[3]
                            .SetValue(Math.Abs(DischargeL));
                        byte CurrentT = rbytes[ridx++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(CurrentT * 25);
                    }

                    break;
                case 0xE4: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 11.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(11/15)";
                    }

                    break;
                case 0xE5: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(11/15)";
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        // Only the first byte is read and multiplied by 25 into BmsCfgs[2] row 5,
                        // so 8 becomes 200. ridx is not advanced because nothing follows.
                        byte CurrentT = rbytes[ridx];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(CurrentT * 25);
                    }

                    break;
                case 0xA8: //写PACK基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 13.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(13/15)";
                    }

                    break;
                case 0xA0: //保护判断时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(13/15)";
                        // Two big-endian values for BmsCfgs[3] rows 2 and 3. The first is divided
                        // by 1000.0, so 1500 becomes 1.5, and the second is stored raw. This reply
                        // sets the reading label to step 13.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        ushort PackProtectTime = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[3].Configs[2]
                            .SetValue(PackProtectTime / 1000.0);
                        ushort PackReleaseTime = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(PackReleaseTime);
                    }

                    break;
                case 0xB6: //读PACK基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(12/15)";
                        // Same two-value layout as 0xA0, for BmsCfgs[3] rows 0 and 1, reported as
                        // reading step 12.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        ushort PackProtectTime = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[3].Configs[0]
                            .SetValue(PackProtectTime / 1000.0);
                        ushort PackReleaseTime = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(PackReleaseTime);
                    }

                    break;
                case 0xB5: //写PACK基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 12.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(12/15)";
                    }

                    break;
                case 0xAE: //写连接失败检测时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 8.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(8/15)";
                    }

                    break;
                case 0xAF: //读连接失败检测时间
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(8/15)";
                        // Three fields for BmsCfgs[1]: a big-endian value divided by 1000.0, a raw
                        // big-endian value and a single raw byte, five bytes in all. Example: 0x0B
                        // 0xB8, 0x00 0x3C, 0x02 gives 3.0, 60 and 2.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        ushort PackProtectTime = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[1].Configs[0]
                            .SetValue(PackProtectTime / 1000.0);
                        ushort PackReleaseTime = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(PackReleaseTime);
                        byte Ad = rbytes[ridx++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Ad);
                    }

                    break;
                case 0xE0: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // This is write step 14.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") +
                                                "(14/15)";
                    }

                    break;
                case 0xE1: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") +
                                                "(14/15)";
                        // Two FormCfg2 rows, 4 and 5, are filled from one enable byte and six
                        // values, using the same divide-by-10, subtract-273 conversion as 0xDD.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        BmsInstance.FormCfg2[4].IsEnable = rbytes[ridx++] != 0x00;
                        ushort HeaterAL = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[4]
                            .SetWarnningValue((Math.Round((HeaterAL)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort HeaterAP = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[4]
                            .SetProtectValue((Math.Round((HeaterAP)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort HeaterAR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[4]
                            .SetProtectionRecoveryValue((Math.Round((HeaterAR)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable =
                            BmsInstance.FormCfg2[4].IsEnable;
                        ushort FanAL = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[5]
                            .SetWarnningValue((Math.Round((FanAL)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort FanAP = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[5]
                            .SetProtectValue((Math.Round((FanAP)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort FanAR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[5]
                            .SetProtectionRecoveryValue((Math.Round((FanAR)*1.0 / 10.0, 2) - 273).ToString("F2"));
                    }

                    break;
                case 0xE6: //写BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // This is the final write step. ShowExecuting is cleared whatever num
                        // says, the error flag is raised only on a nonzero num, and ReadStatu is
                        // emptied, which ends the step label.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                    }

                    break;
                case 0xE7: //读BMS基本配置
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // This is the final read step and closes the sequence the same way as
                        // 0xE6.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        // The first triple goes to FormCfg2 row 7 and the second to row 6, the
                        // reverse of the order used by 0xDD, 0xDF and 0xE1. Row 6 copies row 7's
                        // enable state.
                        BmsInstance.FormCfg2[7].IsEnable = rbytes[ridx++] !=
                            0x00;
                        ushort CurrentAL = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[7]
                            .SetWarnningValue((Math.Round((CurrentAL)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort CurrentAP = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[7]
                            .SetProtectValue((Math.Round((CurrentAP)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort CurrentAR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[7]
                            .SetProtectionRecoveryValue((Math.Round((CurrentAR)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                        BmsInstance.FormCfg2[6].IsEnable =
                            BmsInstance.FormCfg2[7].IsEnable;
                        ushort PowerAL = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[6]
                            .SetWarnningValue((Math.Round((PowerAL)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort PowerAP = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[6]
                            .SetProtectValue((Math.Round((PowerAP)*1.0 / 10.0, 2) - 273).ToString("F2"));
                        ushort PowerAR = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.FormCfg2[6]
                            .SetProtectionRecoveryValue((Math.Round((PowerAR)*1.0 / 10.0, 2) - 273)
                                .ToString("F2"));
                    }

                    break;
                case 0xA6://读
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        // Three big-endian values, each multiplied by 10 and assigned to the
                        // SetValue property of SystemCfgs[5] rows 0 to 2, so 150 becomes 1500.
                        // This branch never looks at num and raises ShowSuccess for one second
                        // whenever the payload is present.
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        ushort pv1 = (ushort) ((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = pv1 * 10;
                            
                        ushort pv2 = (ushort) ((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = pv2 * 10;
                            
                        ushort pv3 = (ushort) ((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = pv3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                case 0xEd: //发送校准命令
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rbytes = _rpack.Bytes;
                        int ridx = 0;
                        // A single big-endian value is stored unscaled in SystemCfgs[3] row 0,
                        // followed by a one-second success flag. num is not checked.
                        ushort adcV = (ushort)((rbytes[ridx++] << 8) | (rbytes[ridx++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue =
                                adcV;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1 * 1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEb://读设备地址
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                            BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        byte[] rbytes =_rpack.Bytes;
                        int idx = 0;
                        // Only a reply of exactly three bytes is decoded: CAN protocol code, RS485
                        // protocol code and mode. Any other length, including an empty payload,
                        // sets all three settings to -1.
                        if (rbytes.Length == 3)
                        {
                            byte can = rbytes[idx++];
                            byte r485 = rbytes[idx++];
                            BmsInstance.ProtocolSetting.Mode = (int)rbytes[idx++];
                            // The settings store list positions, not the codes, so each list is
                            // scanned for the received code. If no entry matches, the previous
                            // CanProtocol or RS485Protocol is kept. If several match, the last one
                            // wins because the loop does not stop.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == r485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xff: //相应消息
                    if (_rpack.Bytes != null)
                    {
                        // RestoreStatus runs for every non-null response, before num is checked.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] rbytes = _rpack.Bytes;
                            // Only a successful response longer than 25 bytes whose first byte is
                            // 0xE5 gets any feedback. Every other response ends here with no
                            // success or error flag.
                            if (rbytes.Length > 25 && rbytes[0] == 0xE5)
                            {
                                byte[] CAL_RECIVE =
                                {
                                    0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5,
                                    0x99,
                                    0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                };

                                // The first 25 bytes must equal CAL_RECIVE exactly. A match raises
                                // ShowSuccess for one second, and anything else raises ShowErr for
                                // two seconds.
                                if (rbytes.Take(25).SequenceEqual(CAL_RECIVE))
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1 * 1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(1 * 2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }

                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Commands without their own case are judged only by num. A nonzero num
                        // restores status and raises ShowErr for two seconds but leaves the
                        // communication and timeout counters alone.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(1 * 2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            // A zero num counts as a plain acknowledgement: the counters are reset
                            // and ShowSuccess is raised for one second. A null payload does
                            // neither.
                            BootStrapper.Resolve<TaskManager>().communication[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1 * 1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }

                    break;
            }
        }
    }
}
