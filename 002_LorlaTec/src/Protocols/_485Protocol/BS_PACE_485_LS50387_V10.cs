/*
 * Decodes each reply frame from a battery management system on an RS-485 link and writes the
 * results into the shared BmsInstance model, the global config lookups and the TaskManager
 * counters. AnalyseData switches on the reply's command code, and most payloads are read as
 * big-endian 16-bit fields with fixed scale factors. Live 0x42 frames rebuild the selected pack's
 * cell and temperature lists, and 0x44 frames apply alarm flags to those lists only when their
 * lengths match. Parameter replies form a numbered 15-step read/write sequence shown through
 * ReadStatu. Rejected frames raise TaskManager.errIndex, and ShowErr or ShowSuccess are flashed
 * from background tasks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;

namespace LorlaTec.Protocols._485Protocol {
    public partial class BS_PACE_485_LS50387_V10 : RS485Protocal {
        /// <summary>
        /// Gets every value from _rpack and reports results only through side effects on shared
        /// state. Nearly every case first checks that Bytes is non-null, and calls
        /// GlobalMaster.RestoreStatus only for frames it accepts. Changes to UI-bound collections
        /// are posted through DispatcherHelper, while scalar properties are set directly on the
        /// calling thread. Nothing follows the switch, so a return inside a case ends the call just
        /// as break does.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack) {
            switch (_rpack.cmd) {
                // Command 0 stores the whole payload as ASCII in OldProtocol, with NUL and space
                // characters stripped. A payload shorter than 20 bytes is ignored silently:
                // errIndex does not change and RestoreStatus is not called.
                case 0:
                    // 读BMS版本信息参数集
                    if (_rpack.Bytes is {Length: >= 20}) {
                        // RestoreStatus runs before the string is decoded, so it also runs when
                        // the decoded text is empty.
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol =
                            System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace(
                                "\0", "")?.Replace(" ", "");
                    }

                    break;
                // Command 144 (0x90) reports how many packs are present in its first byte. A
                // non-null but empty payload would throw when Bytes[0] is read.
                case 144:
                    if (_rpack.Bytes != null) {
                        // A count of zero changes nothing. The method still returns, and the pack
                        // is not marked as connected.
                        if (_rpack.Bytes[0] > 0) {
                            // InitPACKS is given the pack count before the link is flagged as
                            // connected. The pack slot used for the TaskManager arrays comes from
                            // SerialConnectViewModel.SelectPack, not from BmsInstance.SelectPack.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // 标记已连接
                            BootStrapper.Resolve<TaskManager>().communication[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Analysed is set only after a non-zero pack count has been seen.
                            // Resetting TimeOutTimes for the same slot restarts its timeout
                            // counting from zero.
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // 查询到电池包数量及初始化了对应数量的电池包信息后，重置超时次数
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[
                                BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        }

                        // Nothing follows the switch, so this return ends the method. A null
                        // payload reaches the break below instead, which also ends it.
                        return;
                    }

                    break;
                // Command 0x42 carries live analog data. The first pack in the decoded result is
                // copied into MonitoringData[SelectPack - 1], which assumes SelectPack is at least
                // 1 and no larger than the list.
                case 0x42:
                    if (_rpack.Bytes != null) {
                        // PACKAnalog does the byte-level decoding. Its third argument is true only
                        // when the first PACKCOMMAND byte is 0xff, and adr and InfoLen are passed
                        // through unchanged.
                        var data = PACKAnalog(true, _rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        // A null result or a null first pack goes to the else branch below, which
                        // logs and counts the frame as a length error.
                        if (data?.packs[0] != null) {
                            // The cell voltages are summed here so the total can be checked
                            // against the pack voltage reported in the same frame.
                            var c_totalVol = 0d;
                            foreach (var vol in data.packs[0].SingleBatteryVoltages) {
                                c_totalVol += vol;
                            }

                            // Frames whose cell sum is outside 80% to 120% of PackAllVoltage are
                            // dropped. For example, with PackAllVoltage 52000 the allowed band is
                            // 41600 to 62400, so a sum of 51800 passes and a sum of 30000 is
                            // rejected.
                            if (c_totalVol < data.packs[0].PackAllVoltage * 0.8 ||
                                c_totalVol > data.packs[0].PackAllVoltage * 1.2) {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }

                                // A rejected frame leaves every previously stored value in place.
                                // It only raises errIndex, and RestoreStatus is skipped.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // Raw values are scaled on store. PackAllVoltage 53120 becomes 53.12,
                            // and PackCurrent -1520 becomes -15.2. SOH, SOC, cycles and the two
                            // capacities are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage =
                                data.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent =
                                data.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH =
                                data.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC =
                                data.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles =
                                data.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity =
                                data.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity =
                                data.packs[0].PackFullyCapacity;

                            #region 单体电压

                            // With no cells reported, the cell list and the max/min statistics all
                            // keep their previous values.
                            if (data.packs[0].BatteryNum > 0) {
                                // CheckBeginInvokeOnUI runs the lambda at once when called on the
                                // UI thread; otherwise it queues it. The statements after this
                                // block may therefore run before the list is rebuilt.
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    // When the list already has entries, their Alarm and
                                    // IsBalanced values are saved first. Those values come from
                                    // earlier 0x44 frames, and clearing the list would otherwise
                                    // lose them until the next 0x44 frame arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count >
                                        0) {
                                        ObservableCollection<PACKData.AlarmEnum> alarms =
                                            new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balances =
                                            new ObservableCollection<bool>();
                                        foreach (var cell in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .SingleBatteries) {
                                            alarms.Add(cell.Alarm);
                                            balances.Add(cell.IsBalanced);
                                        }

                                        // The list is cleared and refilled rather than updated in
                                        // place, so bound views see a full reset followed by one
                                        // Add per cell.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only if the new cell count is no
                                        // larger than the saved count. For example, 16 old cells
                                        // and 16 new cells keep their flags, while 15 old and 16
                                        // new give every cell alarm 0 and not balanced.
                                        for (var i = 0; i < data.packs[0].BatteryNum; i++) {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(new SingleBatteryVoltage(i + 1,
                                                    data.packs[0].SingleBatteryVoltages[i],
                                                    (PACKData.AlarmEnum)(data.packs[0].BatteryNum <= alarms.Count
                                                        ? alarms[i]
                                                        : 0),
                                                    data.packs[0].BatteryNum <= balances.Count
                                                        ? balances[i]
                                                        : false));
                                        }
                                    } else {
                                        // On the first fill there are no saved flags, so each cell
                                        // is created with the constructor that takes only its
                                        // number and voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (var i = 0; i < data.packs[0].BatteryNum; i++) {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries
                                                .Add(new SingleBatteryVoltage(i + 1,
                                                    data.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // The maximum and minimum are taken from the decoded array, not
                                // from the UI list, so they are correct even while the queued
                                // rebuild is still pending.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    data.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    data.packs[0].SingleBatteryVoltages.Min();

                                // Array.IndexOf returns the first match, so the stored 1-based
                                // cell number points to the lowest-numbered cell when several
                                // cells share the extreme voltage.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(data.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(data.packs[0].SingleBatteryVoltages,
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .MinSingleBatteryVoltage) + 1;
                                // The spread is the maximum minus the minimum. For example, cells
                                // of 3310 and 3290 give a difference of 20, in the same raw units
                                // as the array.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                        .MinSingleBatteryVoltage;
                            }

                            #endregion

                            #region 温度

                            // Temperatures are rebuilt the same way as cells, but saved alarms are
                            // matched index by index instead of being dropped when the count
                            // changes.
                            if (data.packs[0].TemperatureNum > 0) {
                                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                    // Only the Alarm values are saved, since temperature entries
                                    // carry no balance flag.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count >
                                        0) {
                                        ObservableCollection<PACKData.AlarmEnum> alarms =
                                            new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var cell in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1]
                                            .Temperatures) {
                                            alarms.Add(cell.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < data.packs[0].TemperatureNum; i++) {
                                            // The last two readings get fixed labels and all
                                            // earlier ones are numbered. With TemperatureNum 6,
                                            // indexes 0 to 3 become TemperatureHeader1 to
                                            // TemperatureHeader4, index 4 uses the
                                            // MOSTemperatureHeader key and index 5 the
                                            // ENVTemperatureHeader key.
                                            if (i < data.packs[0].TemperatureNum - 2) {
                                                // The conversion subtracts 2730 and multiplies by
                                                // 0.1, rounded to one decimal. A raw 2980 gives
                                                // 25.0, and a raw 2650 gives -8.0. An index beyond
                                                // the saved alarms gets alarm 0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey(
                                                                "TemperatureHeader") + (i + 1),
                                                        Math.Round(
                                                            (data.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1),
                                                        (PACKData.AlarmEnum)(i < alarms.Count()
                                                            ? alarms[i]
                                                            : 0)));
                                            } else if (i == data.packs[0].TemperatureNum - 2) {
                                                // The second-to-last reading always takes this
                                                // label. When TemperatureNum is 1, no index equals
                                                // TemperatureNum - 2, so only the ENV entry is
                                                // added.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                        Math.Round(
                                                            (data.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1),
                                                        (PACKData.AlarmEnum)(i < alarms.Count()
                                                            ? alarms[i]
                                                            : 0)));
                                            } else if (i == data.packs[0].TemperatureNum - 1) {
                                                // The final reading uses the ENVTemperatureHeader
                                                // key. It carries over the alarm saved at the same
                                                // index, if there is one.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey(
                                                                "ENVTemperatureHeader"),
                                                        Math.Round(
                                                            (data.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1),
                                                        (PACKData.AlarmEnum)(i < alarms.Count()
                                                            ? alarms[i]
                                                            : 0)));
                                            }
                                        }
                                    } else {
                                        // The first fill uses the same labels and conversion as
                                        // above, without alarm values.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (var i = 0; i < data.packs[0].TemperatureNum; i++) {
                                            if (i < data.packs[0].TemperatureNum - 2) {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey(
                                                                "TemperatureHeader") + (i + 1),
                                                        Math.Round(
                                                            (data.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            } else if (i == data.packs[0].TemperatureNum - 2) {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey(
                                                                "MOSTemperatureHeader"),
                                                        Math.Round(
                                                            (data.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            } else if (i == data.packs[0].TemperatureNum - 1) {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures
                                                    .Add(new TemperatureInfo(
                                                        ResourceManager.Current
                                                            .GetStringResourceByKey(
                                                                "ENVTemperatureHeader"),
                                                        Math.Round(
                                                            (data.packs[0].Temperatures[i] - 2730) * 0.1,
                                                            1)));
                                            }
                                        }
                                    }
                                });
                            }

                            #endregion

                            // CurrentMonitoringData is given the selected pack's entry itself, so
                            // later field writes to that entry appear through both references.
                            BmsInstance.CurrentMonitoringData =
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // RestoreStatus is called only here, after every field of an accepted
                            // 0x42 frame has been stored.
                            GlobalMaster.RestoreStatus();
                        } else {
                            #region 异常

                            // Reached when PACKAnalog returns null or a null first pack. The log
                            // text describes the failure as a data-length error.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }

                            // The bad frame is dropped without touching the monitoring data.
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;

                            #endregion
                        }
                    }

                    break;
                // Command 0x44 carries alarm and status bits. Every step is inside a try block, so
                // a decoding exception is logged and counted instead of leaving the method.
                case 0x44:
                    //解析告警
                    if (_rpack.Bytes != null) {
                        try {
                            // The PACKAlarms constructor takes the same flag, address and length
                            // arguments as PACKAnalog in case 0x42.
                            var data = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr,
                                _rpack.InfoLen);
                            if (data?.packs[0] != null) {
                                // VAlarm receives the whole-pack voltage alarm directly, whatever
                                // the cell list looks like.
                                BmsInstance.VAlarm = data.packs[0].PACKAllVoltage;
                                // The two equalisation state fields are combined into one array,
                                // which the loop below indexes by cell number.
                                var balancedSts = BalancedStatus2Array(
                                    new[] {
                                        data.packs[0].EqualisationStates1, data.packs[0].EqualisationStates2
                                    });
                                // Per-cell alarms are written only when the alarm array and the
                                // existing cell list have exactly the same length. On a mismatch,
                                // for example before any 0x42 frame has built the list, they are
                                // skipped without counting an error.
                                if (data.packs[0].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count ==
                                    data.packs[0].SingleBatteryAlarms.Length) {
                                    // balancedSts is indexed with the same i, so it must be at
                                    // least as long as SingleBatteryAlarms.
                                    for (var i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++) {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
                                                .Alarm =
                                            data.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i]
                                                .IsBalanced =
                                            balancedSts[i];
                                    }
                                }

                                // Temperature alarms follow the same rule: they are applied only
                                // when their count equals the current length of the Temperatures
                                // list.
                                if (data.packs[0].TemperatureAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count ==
                                    data.packs[0].TemperatureAlarms.Length) {
                                    for (var i = 0; i < data.packs[0].TemperatureAlarms.Length; i++) {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i]
                                                .Alarm =
                                            data.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Fully charged is bit 0x80 of ProtectStates2. In
                                // InstructionsStates, the charge MOS state is bit 0x02, the
                                // discharge MOS state bit 0x04 and the heater bit 0x80.
                                BmsInstance.PackStates.FullyCharge = (data.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((data.packs[0].InstructionsStates & 0x02) ==
                                                                            0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[0].InstructionsStates & 0x04)
                                    == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((data.packs[0].InstructionsStates & 0x80) ==
                                                                          0x80);
                                // ACin comes from bit 0x20 of InstructionsStates and Limit from
                                // bit 0x01, tested in the same byte as the MOS bits.
                                BmsInstance.PackStates.ACin = (data.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (data.packs[0].InstructionsStates & 0x01) == 0x01;
                                // The charge and discharge flags use the sign of the current
                                // stored by the last 0x42 frame, not data from this frame. A
                                // current of exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // LED alarm (0x20) and limit (0x10) in ControlStates are inverted:
                                // a set bit means disabled.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((data.packs[0].ControlStates & 0x20) ==
                                    0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((data.packs[0].ControlStates & 0x10) ==
                                    0x10));
                                // The beep alarm bit 0x01 is not inverted, unlike the two
                                // ControlStates bits above.
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[0].ControlStates & 0x01) ==
                                    0x01);

                                // Fault, protection and warning text is kept per pack, indexed by
                                // SelectPack - 1, and built by the helper methods from the raw
                                // state bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] =
                                    GetFaultStr(data.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
                                    data.packs[0].ProtectStates1, data.packs[0].ProtectStates2,
                                    data.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] =
                                    GetAlarmStr(data.packs[0].AlarmStates1, data.packs[0].AlarmStates2);

                                // The Current* properties take the selected pack's strings so the
                                // view can bind to one value.
                                BmsInstance.CurrentMalfunctionState =
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState =
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState =
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus makes this a one-time step. The first accepted
                                // 0x44 frame copies ControlStates bit 0x08, inverted, into the
                                // named system config, then clears the flag so later frames leave
                                // that config alone.
                                if (DefaultStatus) {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                        !((data.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only after every status field from this frame
                                // has been applied.
                                GlobalMaster.RestoreStatus();
                            } else {
                                // A null result or a null first pack is counted as a failed frame
                                // without logging the cause.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }

                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        } catch (Exception e) {
                            // Any exception during decoding or applying is logged with its details
                            // when logging is enabled. Fields already assigned before the throw
                            // keep their new values.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log) {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{e}");
                            }

                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                // Only the first 20 bytes become SoftWareVersion, even if the payload is longer.
                // Shorter payloads are ignored.
                case 0xc1:
                    //读硬件版本信息
                    if (_rpack.Bytes is {Length: >= 20}) {
                        GlobalMaster.RestoreStatus();
                        var str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "")
                            ?.Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }

                    break;
                // Command 0xC2 splits one ASCII payload into a BMS part and a pack part. Payloads
                // under 40 bytes are ignored.
                case 0xC2:
                    //读BMS信息参数集
                    if (_rpack.Bytes is {Length: >= 40}) {
                        GlobalMaster.RestoreStatus();
                        // len treats half of InfoLen as the character count. For example, InfoLen
                        // 80 gives len 40: characters 0 to 19 go to bmsInfo and characters 20 to
                        // 39 go to packInfo.
                        var len = _rpack.InfoLen / 2;
                        var state = false;
                        var packlen = len - 20;
                        var bmsInfo = string.Empty;
                        var packInfo = string.Empty;
                        // Each pass takes one character at position i. The decoded string must be
                        // at least len characters long; otherwise Substring throws, and no try
                        // block here catches it.
                        for (var i = 0; i < len; i++) {
                            if (i <= 19) {
                                string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfo += str;
                            } else {
                                state = true;
                                if ((i - 20) < packlen) {
                                    string str = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packInfo += str;
                                }
                            }
                        }

                        bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                        // state becomes true only when len exceeds 20. A payload with only the BMS
                        // part leaves PACKInfo at its previous value.
                        if (state) {
                            packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = packInfo;
                        }

                        BmsInstance.BMSInfo = bmsInfo;
                    }

                    break;
                // Command 0xa1 returns one stored board record per reply, and the record is
                // appended to BoardData. Reading stops when an empty, null or undecodable reply
                // arrives.
                case 0xa1:
                    //解析数据板单包记录
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        // An empty payload is treated as the end of the record list.
                        if (_rpack.Bytes.Length == 0) {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try {
                            var bytes = _rpack.Bytes;
                            var data = new SinglePackData();
                            // Each record is tagged with the pack that was selected when it was
                            // read.
                            data.PackNo = BmsInstance.SelectPack;
                            var index = 0;
                            var dataTime = string.Empty;
                            // The first six bytes are year (an offset from 2000), month, day,
                            // hour, minute and second. They are not zero-padded here, so
                            // single-digit fields show as one digit.
                            dataTime += bytes[index++] + 2000;
                            dataTime += "-";
                            dataTime += bytes[index++];
                            dataTime += "-";
                            dataTime += bytes[index++];
                            dataTime += " ";
                            dataTime += bytes[index++];
                            dataTime += ":";
                            dataTime += bytes[index++];
                            dataTime += ":";
                            dataTime += bytes[index++];
                            data.DataTime = dataTime;
                            // Index is the 1-based position the record will take, counted before
                            // the queued Add below runs.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Next comes a cell count byte, followed by two big-endian bytes per
                            // cell. For example, 0x0C 0xE4 gives 3300.
                            var batterynum = bytes[index++];
                            for (int i = 0; i < batterynum; i++) {
                                data.SingleBMSVoltages.Add((((bytes[index++] << 8) + bytes[index++]) * 1d));
                            }

                            // After the cells comes a temperature count byte, again followed by
                            // two bytes per reading.
                            var tempnum = bytes[index++];
                            for (var i = 0; i < tempnum; i++) {
                                // Temperatures use (raw - 2730) / 10. A raw 2980 gives 25.0.
                                var temp = ((((bytes[index++] << 8) + bytes[index++])) - 2730) / 10d;
                                data.Temperatures.Add(temp);
                            }

                            // The cast to short makes current signed. The bytes 0xFA 0x24 give
                            // -1500, stored as -15.0.
                            data.Current = (short)((bytes[index++] << 8) + bytes[index++]) / 100d;
                            // Total voltage is divided by 1000, and both capacities are multiplied
                            // by 10.
                            data.TotalVoltage = ((bytes[index++] << 8) + bytes[index++]) / 1000d;
                            data.RemainingCapacity = ((bytes[index++] << 8) + bytes[index++]) * 10;
                            data.FullCapacity = ((bytes[index++] << 8) + bytes[index++]) * 10;
                            // SOC is remaining over full capacity as a whole percentage, clamped
                            // to 0 to 100. Remaining 1000 with full 2000 gives 50.
                            var b_soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (b_soc > 100) {
                                b_soc = 100;
                            }

                            if (b_soc < 0) {
                                b_soc = 0;
                            }

                            data.SOC = b_soc;
                            // Five status bytes follow in fixed order, and they feed the fault,
                            // protection and alarm text helpers below.
                            var pf = bytes[index++];
                            var qi = bytes[index++];
                            var add = bytes[index++];
                            var adr = bytes[index++];
                            var and = bytes[index++];
                            byte bms = 0;
                            // The sixth status byte is optional. When the frame ends after the
                            // five fixed bytes, 0 is passed to GetProtectStr in its place.
                            if (bytes.Count() >= index + 1) {
                                bms = bytes[index++];
                            }

                            // With zero cells, Max throws, and the catch below then stops record
                            // reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The byte order matters here: add is the fault byte, pf, qi and bms
                            // go to the protection text, and adr and and go to the warning text.
                            data.ErrMsg = GetFaultStr(add);
                            data.ProtectMsg = GetProtectStr(pf, qi, bms);
                            data.WarnningMsg = GetAlarmStr(adr, and);
                            // While the column flag is unset, every record asks the view to build
                            // columns sized to its cell and temperature counts. This case never
                            // sets the flag.
                            if (!BmsInstance.isGenedSaveRecordsCloumn) {
                                //生成动态列
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(),
                                        data.Temperatures.Count()),
                                    "GenBoardColumn");
                            }

                            // Records are appended on the UI thread, and a scroll request is sent
                            // with them so the newest row stays in view.
                            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        } catch (Exception) {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    } else {
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }

                    break;
                // Command 0xB1 returns the BMS clock. Unlike record timestamps, each field after
                // the year is zero-padded to two digits.
                case 0xB1:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        var str = string.Empty;
                        // The year byte is an offset from 2000; the five bytes after it are
                        // formatted with D2.
                        str += bytes[0] + 2000;
                        str += "-";
                        str += bytes[1].ToString("D2");
                        str += "-";
                        str += bytes[2].ToString("D2");
                        str += " ";
                        str += bytes[3].ToString("D2");
                        str += ":";
                        str += bytes[4].ToString("D2");
                        str += ":";
                        str += bytes[5].ToString("D2");

                        BmsInstance.BMSTime = str;

                        // The success indicator stays on for one second. A background task sleeps
                        // through that time so the caller is not blocked.
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                // Write acknowledgement for step 1 of 15. A non-zero num counts as a failed reply.
                case 0xD0:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        // On failure the executing indicator is cleared and the error indicator is
                        // shown for two seconds on a background task. The step label below is
                        // still updated.
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        // The step label is built from a localized resource plus the fixed step
                        // text.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }

                    break;
                // Read reply for step 1, which fills FormCfg1[0].
                case 0xD1:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        // A failed read leaves FormCfg1[0] unchanged. This is the only read case
                        // in this range that stops before parsing.
                        if (_rpack.num != 0) {
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // The layout is an enable byte, three big-endian words for warning,
                        // protect and recovery values, and a delay byte.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                        // The words are divided by 1000 and written with three decimals. For
                        // example, 0x0E10 (3600) becomes "3.600".
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(temp_1 / 1000d, 3).ToString("F3"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(temp_2 / 1000d, 3).ToString("F3"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp_3 / 1000d, 3).ToString("F3"));
                        // The delay byte is multiplied by 100. For example, 20 becomes "2000".
                        var temp_4 = bytes[index++];
                        BmsInstance.FormCfg1[0]
                            .SetProtectionDelayValue((temp_4 * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 2.
                case 0xD2:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }

                    break;
                // Read reply for step 2. It uses the same eight-byte layout as 0xD1 but stores
                // into FormCfg1[1], and it parses whether or not num is zero.
                case 0xD3:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(temp_1 / 1000d, 3).ToString("F3"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(temp_2 / 1000d, 3).ToString("F3"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp_3 / 1000d, 3).ToString("F3"));
                        var temp_4 = bytes[index++];
                        BmsInstance.FormCfg1[1]
                            .SetProtectionDelayValue((temp_4 * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 4. The step labels do not follow the command
                // codes in order: 0xD6 and 0xD7 are step 3.
                case 0xD4:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }

                    break;
                // Read reply for step 4, stored into FormCfg1[2] with the 0xD1 layout and scaling.
                case 0xD5:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(temp_1 / 1000d, 3).ToString("F3"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(temp_2 / 1000d, 3).ToString("F3"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp_3 / 1000d, 3).ToString("F3"));
                        var temp_4 = bytes[index++];
                        BmsInstance.FormCfg1[2]
                            .SetProtectionDelayValue((temp_4 * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 3.
                case 0xD6:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }

                    break;
                // Read reply for step 3, stored into FormCfg1[3] with the 0xD1 layout and scaling.
                case 0xD7:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(temp_1 / 1000d, 3).ToString("F3"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(temp_2 / 1000d, 3).ToString("F3"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp_3 / 1000d, 3).ToString("F3"));
                        var temp_4 = bytes[index++];
                        BmsInstance.FormCfg1[3]
                            .SetProtectionDelayValue((temp_4 * 100).ToString());
                    }

                    break;
                // Write acknowledgement for step 5.
                case 0xD8:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }

                    break;
                // Read reply for step 5: an enable byte, then three words for
                // BmsCfgs[0].Configs[0] to Configs[2].
                case 0xD9:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0;
                        var temp_0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(temp_0);
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(temp_1);
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Only the third word is scaled, by a factor of 100. For example, 30
                        // becomes 3000.
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(temp_2 * 100);
                    }

                    break;
                // Write acknowledgement for step 6.
                case 0xDA:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }

                    break;
                // Read reply for step 6: an enable byte, then five signed words. The first three
                // go to BmsCfgs[2] and the last two to named BMS configs.
                case 0xDB:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0;
                        // The first two values are read as signed and stored as their magnitude.
                        // For example, 0xFF38 is -200 and is stored as 200.
                        var temp_0 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(temp_0));
                        var temp_1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(temp_1));
                        var temp_2 = (short)((bytes[index++] << 8) + bytes[index++]);
                        // The third value keeps its sign and is multiplied by 100.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(temp_2 * 100);
                        var temp_3 = (short)((bytes[index++] << 8) + bytes[index++]);
                        // The last two words go to named BMS configs through GlobalMaster lookups
                        // instead of indexed slots.
                        GlobalMaster.GetBmsConfig("ParaConfig_DisChargeCurrentOverCurrentAutoRecoveryDelay")
                            .SetValue(temp_3);
                        var temp_4 = (short)((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_DisChargeCurrentOverCurrentLockedNumberTimes")
                            .SetValue(temp_4);
                    }

                    break;
                // Write acknowledgement for step 9.
                case 0xDC:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }

                    break;
                // Read reply for step 9: one enable byte, then two groups of three words that fill
                // FormCfg2[0] and FormCfg2[2].
                case 0xDD:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        // Each word is divided by 10, then 273 is subtracted, with two decimals.
                        // For example, 2980 becomes "25.00".
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temp_1 / 10d, 2) - 273).ToString("F2"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp_2 / 10d, 2) - 273).ToString("F2"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp_3 / 10d, 2) - 273)
                            .ToString("F2"));
                        // FormCfg2[2] has no enable byte of its own and copies the one just read
                        // for FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var temp_4 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp_4 / 10d, 2) - 273).ToString("F2"));
                        var temp_5 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp_5 / 10d, 2) - 273).ToString("F2"));
                        var temp_6 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp_6 / 10d, 2) - 273)
                            .ToString("F2"));
                    }

                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }

                    break;
                // Read reply for step 10, with the same layout as 0xDD but filling FormCfg2[1] and
                // FormCfg2[3].
                case 0xDF:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temp_1 / 10d, 2) - 273).ToString("F2"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp_2 / 10d, 2) - 273).ToString("F2"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp_3 / 10d, 2) - 273)
                            .ToString("F2"));
                        // FormCfg2[3] shares the enable state of FormCfg2[1].
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var temp_4 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp_4 / 10d, 2) - 273).ToString("F2"));
                        var temp_5 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp_5 / 10d, 2) - 273).ToString("F2"));
                        var temp_6 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp_6 / 10d, 2) - 273)
                            .ToString("F2"));
                    }

                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }

                    break;
                // Read reply for step 7: one signed word stored as its magnitude, then a byte.
                case 0xE3:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var temp_0 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp_0));
                        var temp_1 = bytes[index++];
                        // The byte is multiplied by 25. For example, 4 becomes 100.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(temp_1 * 25);
                    }

                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }

                    break;
                // Read reply for step 11: a byte, then two signed words for named BMS configs.
                case 0xE5:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var temp_0 = bytes[index++];
                        // The leading byte is multiplied by 50. For example, 6 becomes 300.
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(temp_0 * 50);
                        var temp_1 = (short)((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingCellFailureVoltageDiff")
                            .SetValue(temp_1);
                        var temp_2 = (short)((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingCellRecoveryVoltageDiff")
                            .SetValue(temp_2);
                    }

                    break;
                // Write acknowledgement for step 13. Its read reply is 0xA0.
                case 0xA8:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }

                    break;
                // Read reply for step 13: three words, stored into BmsCfgs[3] slots 2 and 3 and
                // one named config.
                case 0xA0:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var temp_0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // The first word is divided by 1000, so 3450 becomes 3.45. The second word
                        // is stored unscaled.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(temp_0 / 1000d);
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(temp_1);

                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // The third word is multiplied by 0.1, so 300 becomes 30.
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingStandbySleepDelay")
                            .SetValue(temp_2 * 0.1);
                    }

                    break;
                // Write acknowledgement for step 12.
                case 0xB5:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }

                    break;
                // Read reply for step 12: six words.
                case 0xB6:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var temp_0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((temp_0 / 1000d));
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(temp_1);
                        // The third word goes to Configs[4], not Configs[2]. The variable numbers
                        // do not follow byte order, but the reads must stay in this sequence.
                        var temp_4 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[4].SetValue(temp_4);
                        // The two temperature words use (raw - 2730) * 0.1 without rounding. For
                        // example, 3180 becomes 45.
                        var temp_2 = ((((bytes[index++] << 8) + bytes[index++])) - 2730) * 0.1;
                        GlobalMaster
                            .GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingMO_BatteryBalancedHighTemperatureProhibit")
                            .SetValue(temp_2);
                        var temp_3 = ((((bytes[index++] << 8) + bytes[index++])) - 2730) * 0.1;
                        GlobalMaster
                            .GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingMO_BatteryBalancedLowTemperatureProhibit")
                            .SetValue(temp_3);
                        var temp_5 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetBmsConfig("ParaConfig_BalancedSleepVoltageSettingStaticMO_BatteryBalancedTimed")
                            .SetValue(temp_5 * 0.1);
                    }

                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }

                    break;
                // Read reply for step 8: two words and a byte for BmsCfgs[1]. The first word is
                // divided by 1000, and the others are stored as read.
                case 0xAF:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var temp_0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((temp_0 / 1000d));
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(temp_1);
                        var temp_2 = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(temp_2);
                    }

                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }

                    break;
                // Read reply for step 14: an enable byte and three words for FormCfg2[4], using
                // the divide-by-10, minus-273 conversion.
                case 0xE1:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp_1 / 10d, 2) - 273).ToString("F2"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp_2 / 10d, 2) - 273).ToString("F2"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp_3 / 10d, 2) - 273)
                            .ToString("F2"));
                    }

                    break;
                // This write acknowledgement ends the sequence. The executing indicator is cleared
                // whatever num is, and the step label is emptied.
                case 0xE6:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                    }

                    break;
                // This read reply also ends the sequence. It fills FormCfg2[6] first and then
                // FormCfg2[5], in byte order.
                case 0xE7:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // FormCfg2[5] later copies this enable value, since the frame carries only
                        // one enable byte for the pair.
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp_1 / 10d, 2) - 273).ToString("F2"));
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp_2 / 10d, 2) - 273).ToString("F2"));
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp_3 / 10d, 2) - 273)
                            .ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var temp_4 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp_4 / 10d, 2) - 273).ToString("F2"));
                        var temp_5 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp_5 / 10d, 2) - 273).ToString("F2"));
                        var temp_6 = (ushort)((bytes[index++] << 8) + bytes[index++]);

                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp_6 / 10d, 2) - 273)
                            .ToString("F2"));
                    }

                    break;
                // Command 0xA6 returns three words, each multiplied by 10 into SystemCfgs[5]. For
                // example, 50 becomes 500.
                case 0xA6:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int index = 0;
                        var levelOne = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // In system configs SetValue is a property and is assigned, while BMS
                        // configs call SetValue as a method.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = levelOne * 10;
                        var levelTwo = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = levelTwo * 10;
                        var levelThree = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = levelThree * 10;
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                // Command 0xED returns two unscaled words: a current into SystemCfgs[3] and an
                // interval time into a named system config.
                case 0xED:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        var current = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = current;
                        var time = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        GlobalMaster.GetSystemConfig("SysConfig_StartUpCurrentSettingIntervalTime").SetValue = time;
                        Task.Factory.StartNew(() => {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }

                    break;
                // Command 0xEB expects exactly three bytes: CAN protocol, RS-485 protocol and
                // mode.
                case 0xEB:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        if (bytes.Length == 3) {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                            BmsInstance.ProtocolSetting.Mode = bytes[index++];
                        } else {
                            // Any other length sets all three fields to -1.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }

                    break;
                // Write acknowledgement with no step number. It clears the executing indicator and
                // the step label.
                case 0xE8:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                    }

                    break;
                // Read reply with no step number. It returns fifteen words of recovery thresholds
                // and related values spread across several config tables.
                case 0xE9:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0) {
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }

                        BmsInstance.ReadStatu = string.Empty;
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        var temp_0 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // The config slots are not filled in sequential order. The voltage entries
                        // go to FormCfg1 slots 0, 2, 1, 3, so the reads must not be reordered. The
                        // values here use ToString() without a format, so 3.600 shows as "3.6".
                        BmsInstance.FormCfg1[0].SetWarnningRecoveryValue(Math.Round(temp_0 / 1000d, 3).ToString());
                        var temp_1 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningRecoveryValue(Math.Round(temp_1 / 1000d, 3).ToString());
                        var temp_2 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningRecoveryValue(Math.Round(temp_2 / 1000d, 3).ToString());
                        var temp_3 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningRecoveryValue(Math.Round(temp_3 / 1000d, 3).ToString());
                        var temp_4 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // A plain word goes to BmsCfgs[0] slot 3. The next value is signed and is
                        // stored as its magnitude.
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(temp_4);
                        var temp_5 = (short)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[6].SetValue(Math.Abs(temp_5));
                        var temp_6 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // The seven temperature recovery values fill FormCfg2 slots 4, 0, 2, 1, 3,
                        // 5 and 6, using the divide-by-10, minus-273 conversion.
                        BmsInstance.FormCfg2[4]
                            .SetWarnningRecoveryValue((Math.Round(temp_6 / 10d, 2) - 273).ToString());
                        var temp_7 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0]
                            .SetWarnningRecoveryValue((Math.Round(temp_7 / 10d, 2) - 273).ToString());
                        var temp_8 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2]
                            .SetWarnningRecoveryValue((Math.Round(temp_8 / 10d, 2) - 273).ToString());
                        var temp_9 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1]
                            .SetWarnningRecoveryValue((Math.Round(temp_9 / 10d, 2) - 273).ToString());
                        var temp_10 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3]
                            .SetWarnningRecoveryValue((Math.Round(temp_10 / 10d, 2) - 273).ToString());
                        var temp_11 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5]
                            .SetWarnningRecoveryValue((Math.Round(temp_11 / 10d, 2) - 273).ToString());
                        var temp_12 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6]
                            .SetWarnningRecoveryValue((Math.Round(temp_12 / 10d, 2) - 273).ToString());
                        // The last two words are stored unscaled into BmsCfgs[4].
                        var temp_13 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[4].Configs[0].SetValue(temp_13);
                        var temp_14 = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[4].Configs[1].SetValue(temp_14);
                    }

                    break;
                // Command 0xFB returns the heating settings. The settings are parsed only when num
                // is zero.
                case 0xFB:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        if (_rpack.num == 0) {
                            GlobalMaster.GetSystemConfig("MO_HeatingMO_HeatingStatus").BValue =
                                (bytes[0] == 0x01);
                            // Each temperature is built from a byte pair by ByteArray2Int, then
                            // converted with (value - 2730) * 0.1.
                            GlobalMaster.GetSystemConfig("MO_HeatingOpenTemperature").SetValue =
                                (GlobalMaster.ByteArray2Int(new byte[] { bytes[1], bytes[2] }) - 2730) * 0.1;
                            GlobalMaster.GetSystemConfig("MO_HeatingCloseTemperature").SetValue =
                                (GlobalMaster.ByteArray2Int(new byte[] { bytes[3], bytes[4] }) - 2730) * 0.1;
                        }

                        // The message window is shown whether or not num is zero, and it is told
                        // which case applies.
                        GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                    }

                    break;
                // Command 0xFF compares its reply against a fixed 25-byte header.
                case 0xFF:
                    if (_rpack.Bytes != null) {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0) {
                            var bytes = _rpack.Bytes;
                            // The payload must be longer than 25 bytes and start with 0xE5.
                            // Otherwise the case ends without any indicator.
                            if (bytes.Length > 25 && bytes[0] == 0xE5) {
                                byte[] expectedHeader = new byte[] {
                                    0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5,
                                    0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A
                                };
                                // A full header match flashes success for one second. A mismatch
                                // flashes the error indicator for two seconds.
                                if (bytes.Take(25).SequenceEqual(expectedHeader)) {
                                    Task.Factory.StartNew(() => {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    return;
                                }

                                Task.Factory.StartNew(() => {
                                    BmsInstance.ShowErr = true;
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                                return;
                            }
                        }
                    }

                    // Also reached when num is non-zero or the header check is skipped. In both
                    // cases only RestoreStatus has run.
                    break;
                // Any other command is treated as a plain acknowledgement. A non-zero num shows
                // the error indicator for two seconds, and zero shows success for one second. A
                // null payload does nothing.
                default:
                    if (_rpack.Bytes != null) {
                        if (_rpack.num != 0) {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        } else {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() => {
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
