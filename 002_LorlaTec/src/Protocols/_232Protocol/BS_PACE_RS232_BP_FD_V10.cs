/*
 * Decodes reply packets from an RS232 battery-management link and writes the results into the
 * shared BmsInstance model that the monitoring and configuration screens bind to. AnalyseData
 * switches on the packet's command byte; each branch checks that a payload exists, reads
 * big-endian fields from it in a fixed order, scales them and stores them, usually after calling
 * GlobalMaster.RestoreStatus. Per-pack values are indexed by BmsInstance.SelectPack - 1, so
 * SelectPack is treated as 1-based and must point at an existing MonitoringData entry before a
 * packet arrives. Changes to UI-bound collections are posted to the dispatcher, short background
 * tasks pulse the ShowSuccess and ShowErr flags, and rejected frames add to TaskManager.errIndex.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;


namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_RS232_BP_FD_V10 : Abstract.RS232Protocal
    {
        //数据解析
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // The command byte alone selects the decoder. In most branches a null payload skips
            // all work and falls through to break, so the caller sees no error and no state
            // changes for an empty reply.
            var cmd = _rpack.cmd;
            switch (cmd)
            {
                case 0x00://配网信息
                    // Requires at least 20 payload bytes. Shorter payloads skip both the status
                    // restore and the text update, leaving the previous OldProtocol value in
                    // place.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        LorlaTec.Common.GlobalMaster.RestoreStatus();
                        // The whole payload, not only its first 20 bytes, is decoded as ASCII, and
                        // every NUL and space is removed, so a field padded with trailing spaces
                        // and zero bytes collapses to just its visible characters.
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90://获取电池包数量
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is read, as the pack count passed to
                        // InitPACKS; any further bytes are ignored.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication counter for the pack selected in
                        // SerialConnectViewModel is reset to zero; the same SelectPack value is
                        // used as the index for both counter arrays on this and the following
                        // lines.
                        Service.BootStrapper.Resolve<Model.TaskManager>().communication[Service.BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        // Analysed is raised here. Unlike most other branches, this one does not
                        // call RestoreStatus.
                        Service.BootStrapper.Resolve<Model.TaskManager>().Analysed = true;
                        // The timeout counter for the selected pack is cleared as well, so an
                        // earlier run of missed replies no longer counts against that pack.
                        Service.BootStrapper.Resolve<Model.TaskManager>().TimeOutTimes[Service.BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // The flag passed to the PACKAnalog parser is true only when the first
                        // PACKCOMMAND byte is 0x2a; it, the address and InfoLen are handed over
                        // unchanged, and the result is checked for a first pack entry before any
                        // field is used.
                        var analog = new Interface.PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0x2a, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            var voltagesum = 0.0;
                            // CurrentAdr is updated before the plausibility test below, so it
                            // keeps the new address even when the frame is then rejected.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Cell voltages are summed in the same raw units as PackAllVoltage, so
                            // the two can be compared directly without scaling.
                            foreach (var vol in analog.packs[0].SingleBatteryVoltages)
                            {
                                voltagesum += vol;
                            }
                            // Plausibility check: the cell sum must lie within 80% to 120% of the
                            // reported pack voltage. For PackAllVoltage 52000 the accepted range
                            // is 41600 to 62400, so a sum of 40000 is rejected. A rejected frame
                            // leaves every monitoring field untouched.
                            if (voltagesum < analog.packs[0].PackAllVoltage * 0.8
                                || voltagesum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                // Logging depends on the system config, but errIndex is
                                // incremented on every rejection whatever the log setting, and the
                                // method returns rather than breaking.
                                if (Service.BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                                {
                                    Common.LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                Service.BootStrapper.Resolve<Model.TaskManager>().errIndex += 1;
                                return;
                            }


                            // Pack voltage is divided by 1000 and current by 100: raw 52000
                            // becomes 52.0 and raw 1250 becomes 12.5. The sign of the current is
                            // kept, and the 0x44 branch later reads it to decide the charge and
                            // discharge flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            // SOH, SOC, cycle count and both capacities are copied without any
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            //单体电压
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is an observable collection bound to the UI, so it
                                // is rebuilt on the dispatcher. The rebuild is queued, so it may
                                // run after this method has returned and after the max and min
                                // fields below are already set.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {

                                    // When a list already exists, the per-cell Alarm and
                                    // IsBalanced values, which the 0x44 branch writes, are saved
                                    // first so a fresh voltage frame does not blank them before
                                    // the next alarm frame arrives.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var oldAlarms = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        var oldbs = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                        foreach (var sb in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            oldAlarms.Add(sb.Alarm);
                                            oldbs.Add(sb.IsBalanced);
                                        }

                                        // The saved flags are reused only when the new cell count
                                        // is no larger than the saved count; the test covers the
                                        // whole list, not each index. With 16 saved cells and 16
                                        // new ones every flag carries over; with 15 saved and 16
                                        // new, every cell starts with alarm 0 and not balanced.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1, so array index i is shown
                                            // as cell i + 1; the final constructor argument is
                                            // always false in this path.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], (Interface.PACKData.AlarmEnum)(analog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0), analog.packs[0].BatteryNum <= oldbs.Count ? oldbs[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // First population of the list: each cell gets only its
                                        // number and voltage through the two-argument constructor,
                                        // with no alarm or balance values passed.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                                Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }

                                });
                                //单体电压信息
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                // Max and Min are taken from the raw array on the calling thread,
                                // not from the UI list, so they do not depend on when the queued
                                // rebuild runs.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so when two cells share
                                // the extreme voltage the lower-numbered one is reported, and
                                // adding 1 gives the 1-based cell number used in the list. For
                                // voltages {3300, 3350, 3350} the max index is 2 and the min index
                                // is 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in raw array units: with the voltages above
                                // it is 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;

                            }

                            //单体温度
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Temperatures are rebuilt on the dispatcher like the cells, but
                                // labelled by position: the last reading is the environment
                                // sensor, the one before it the MOS sensor, and all earlier ones
                                // use the TemperatureHeader text followed by a 1-based number.
                                GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell list, old alarms are kept per index: entry i
                                    // reuses the saved alarm when i is below the saved count and
                                    // starts at 0 otherwise, so a longer new list keeps the alarms
                                    // of its first entries.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var oldtems = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var tem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            oldtems.Add(tem.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // With TemperatureNum 6, indices 0 to 3 become sensors 1
                                        // to 4, index 4 the MOS entry and index 5 the environment
                                        // entry. With TemperatureNum 1, neither of the first two
                                        // tests matches and the single reading is labelled as
                                        // environment; with 2 the readings become MOS and
                                        // environment.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Each reading is the raw value minus 2730, times 0.1,
                                            // rounded to one decimal: raw 2985 gives 25.5 and raw
                                            // 2700 gives -3.0. The same conversion is repeated in
                                            // each of the six Add calls in this lambda.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                //环境温度
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (Interface.PACKData.AlarmEnum)(i < oldtems.Count() ? oldtems[i] : 0)));

                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                //MOS温度
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (Interface.PACKData.AlarmEnum)(i < oldtems.Count() ? oldtems[i] : 0)));

                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                //环境温度
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                    (Interface.PACKData.AlarmEnum)(i < oldtems.Count() ? oldtems[i] : 0)));

                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First population of the temperature list: same labels
                                        // and conversion, but built with the constructor that
                                        // takes no alarm argument.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));

                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is set to the selected pack's entry once all
                            // fields above have been written.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            // Status is restored only on the accepted path; both rejection paths
                            // return before reaching this line.
                            Common.GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when the parser yields no first pack entry. The frame is
                            // logged as a length error when logging is on, counted in errIndex,
                            // and the method returns.
                            if (Service.BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                            {
                                Common.LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            Service.BootStrapper.Resolve<Model.TaskManager>().errIndex += 1;
                            return;
                        }
                    }
                    break;
                // Alarm and status block. Its per-cell and per-sensor results are applied only to
                // lists whose sizes match, which in practice means lists already built by the 0x42
                // branch.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // Any exception in this decode, for example an index past the end of a
                        // short array, lands in the catch below, which logs it when logging is on
                        // and adds to errIndex instead of propagating; RestoreStatus is then
                        // skipped.
                        try
                        {
                            // Here the parser flag is true when the first PACKCOMMAND byte is
                            // 0xff, not 0x2a as in the analog branch.
                            var analog = new Interface.PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                            // A missing first pack entry is counted with errIndex and leaves this
                            // case through break, so none of the state below is touched.
                            if (analog == null || analog.packs[0] == null)
                            {
                                if (Service.BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                                {
                                    Common.LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                Service.BootStrapper.Resolve<Model.TaskManager>().errIndex++;
                                break;
                            }
                            //运行警告电压报警码
                            BmsInstance.VAlarm = analog.packs[0].PACKAllVoltage;
                            //均衡状态解析
                            bool[] blanceds = BalancedStatus2Array
                                (new byte[] { analog.packs[0].EqualisationStates1, analog.packs[0].EqualisationStates2 });
                            //单体电芯报警状态
                            if (analog.packs[0].SingleBatteryAlarms != null
                                && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == analog.packs[0].SingleBatteryAlarms.Length)
                            {
                                // Alarms and balance flags are written only when the alarm count
                                // equals the number of cells currently listed, so a frame for a
                                // different cell count is ignored. Balance flag i comes from the
                                // array built from the two equalisation bytes; if that array is
                                // shorter than the alarm count, the resulting exception is handled
                                // by the catch.
                                for (int i = 0; i < analog.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = analog.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = blanceds[i];
                                }
                            }
                            //温度报警状态
                            if (analog.packs[0].TemperatureAlarms != null
                                && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == analog.packs[0].TemperatureAlarms.Length)
                            {
                                // Temperature alarms follow the same rule: applied only when the
                                // count matches the listed sensors and in list order, so the last
                                // two alarms land on the MOS and environment entries.
                                for (int i = 0; i < analog.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = analog.packs[0].TemperatureAlarms[i];
                                }
                            }
                            //指令状态
                            BmsInstance.PackStates.FullyCharge = (analog.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // Each state is one bit of InstructionsStates. For 0x26 (binary
                            // 00100110), bit 0x02 sets the charge MOS on, 0x04 the discharge MOS
                            // on and 0x20 ACin true, while the heater bit 0x80 and the Limit bit
                            // 0x01 stay false. FullyCharge above is bit 0x80 of ProtectStates2.
                            BmsInstance.PackStates.UpdateChargeMOSState((analog.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((analog.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((analog.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (analog.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (analog.packs[0].InstructionsStates & 0x01) == 0x01;
                            // Current direction comes from the value stored by the last accepted
                            // 0x42 frame, not from this frame: positive means charging, negative
                            // discharging, and exactly 0 clears both flags.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm and limit enables are inverted: a set bit 0x20 or 0x10
                            // in ControlStates means disabled. The beep enable, bit 0x01, is not
                            // inverted. For ControlStates 0x21 the LED alarm is disabled, limit
                            // enabled and beep enabled.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((analog.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((analog.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((analog.packs[0].ControlStates & 0x01) == 0x01);

                            //故障状态字
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(analog.packs[0].ErrStates);
                            // Fault, protection and warning texts are stored per pack, and the
                            // protection text also takes the instruction byte. The same three
                            // formatters decode the history records in the 0xA1 branch.
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(analog.packs[0].ProtectStates1, analog.packs[0].ProtectStates2, analog.packs[0].InstructionsStates);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(analog.packs[0].AlarmStates1, analog.packs[0].AlarmStates2);
                            // The three texts for the selected pack are then copied into the
                            // Current properties, so those always show the pack that this frame
                            // was written into.
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            //98单元状态控制指令获取本地-远启锁定
                            if (DefaultStatus)
                            {
                                // Runs only while DefaultStatus is true: the system config entry
                                // 0x99_0809 is set from ControlStates bit 0x08, true when that bit
                                // is clear. Clearing DefaultStatus afterwards means later alarm
                                // frames no longer overwrite that entry until the flag is set
                                // again.
                                Common.GlobalMaster.GetSystemConfig("0x99_0809").BValue =
                                !((analog.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }


                            // RestoreStatus is reached only after every field above has been
                            // written; an early break or an exception skips it.
                            Common.GlobalMaster.RestoreStatus();

                        }
                        catch (Exception ex)
                        {

                            if (Service.BootStrapper.Resolve<Model.ConfigManager>().SysConfig.Log)
                            {
                                Common.LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            Service.BootStrapper.Resolve<Model.TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1://板载机固件版本
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // Exactly the first 20 payload bytes are decoded as ASCII, then NULs and
                        // spaces are removed. A payload shorter than 20 bytes makes GetString
                        // throw, and nothing in this branch catches it.
                        var info = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = info;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // The number of characters read is InfoLen / 2 with integer division; the
                        // first 20 form the BMS text and the rest the pack text. For InfoLen 80,
                        // half is 40: characters 0 to 19 go to bms and 20 to 39 to pack. For
                        // InfoLen 30, half is 15 and only bms is filled.
                        int half = _rpack.InfoLen / 2;
                        var bmsinfo = new byte[20];
                        var biginfo = false;
                        // infoLeft counts the characters beyond the first 20 and is floored at 0,
                        // so a short reply gives an empty array rather than a negative size.
                        int infoLeft = Math.Max(half - 20, 0);
                        var packinfo = new byte[infoLeft];
                        string bms = string.Empty;
                        string pack = string.Empty;
                        for (int i = 0; i < half; i++)
                        {
                            if (i <= 19)
                            {
                                // Characters are taken one at a time from an ASCII decode of the
                                // whole payload, so half must not exceed the decoded length or
                                // Substring throws.
                                var bmschar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bms += bmschar;
                            }
                            else
                            {
                                // biginfo records that at least one character past index 19
                                // existed.
                                biginfo = true;
                                if (i - 20 < infoLeft)
                                {
                                    var packchar = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pack += packchar;
                                }
                            }
                        }
                        bms = bms.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the reply held more than 20 characters; a
                        // short reply leaves the previous pack text in place, while BMSInfo is
                        // always overwritten.
                        if (biginfo)
                        {
                            pack = pack.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pack;
                        }
                        BmsInstance.BMSInfo = bms;

                    }
                    break;
                // History record reply: each frame carries one stored record, which is appended to
                // BoardData for display.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the records: IsReadBoardRecords is
                        // cleared and the method returns without adding anything.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {
                            // Fields are read sequentially through index, every multi-byte value
                            // high byte first, so the order of the reads below is the record
                            // layout and must not be rearranged.
                            byte[] record = _rpack.Bytes;
                            Model.SinglePackData singlePackData = new Model.SinglePackData();
                            // PackNo is fixed at 1 for every record decoded here.
                            singlePackData.PackNo = 1;
                            var index = 0;

                            string strtime = string.Empty;
                            // Six timestamp bytes follow: year as an offset from 2000, then month,
                            // day, hour, minute, second. The numbers are appended as they are, so
                            // single digits are not zero-padded, unlike the 0xB1 branch.
                            strtime += record[index++] + 2000;
                            strtime += "-";
                            strtime += record[index++];
                            strtime += "-";
                            strtime += record[index++];
                            strtime += " ";
                            strtime += record[index++];
                            strtime += ":";
                            strtime += record[index++];
                            strtime += ":";
                            strtime += record[index++];
                            singlePackData.DataTime = strtime;
                            // Index is a running 1-based number taken from the collection size
                            // before this record is added; the add itself is queued to the UI
                            // thread further down.
                            singlePackData.Index = BmsInstance.BoardData.Count() + 1;
                            //单体信息
                            {
                                // A count byte precedes the cell voltages and each cell takes two
                                // bytes, so a count of 16 consumes 32 bytes.
                                var bmsvoltagenum = record[index++];
                                for (int i = 0; i < bmsvoltagenum; i++)
                                {
                                    singlePackData.SingleBMSVoltages.Add
                                        ((UInt16)(record[index++] * 256 + record[index++]));
                                }
                            }
                            {
                                //温度信息（共mTempSensorNum个传感器,后面的数据为Dallas_DS18B20得到的温度转换到CAN数据）
                                var temnum = record[index++];
                                // Each temperature is the 16-bit raw value minus 2730, divided by
                                // 10.0: raw 2980 gives 25.0.
                                for (int i = 0; i < temnum; i++)
                                {
                                    var tem = (((UInt16)(record[index++] * 256 + record[index++]) - 2730) / 10.0);
                                    singlePackData.Temperatures.Add(tem);
                                }
                            }

                            //电流信息
                            singlePackData.Current = (Int16)(record[index++] * 256 + record[index++]) / 100.0;
                            //总电压
                            singlePackData.TotalVoltage = (UInt16)(record[index++] * 256 + record[index++]) / 1000.0;
                            //剩余容量
                            singlePackData.RemainingCapacity = (UInt16)(record[index++] * 256 + record[index++]) * 10;
                            //全部容量
                            singlePackData.FullCapacity = (UInt16)(record[index++] * 256 + record[index++]) * 10;
                            // The fields read just above follow the record layout: current as a
                            // signed 16-bit value over 100 (bytes 0xFF and 0x38 give -200, so
                            // -2.0), total voltage over 1000, and both capacities times 10. SOC is
                            // remaining over full capacity as a percentage, rounded and then
                            // clamped to the range 0 to 100.
                            var soc = Math.Round((singlePackData.RemainingCapacity / singlePackData.FullCapacity) * 100, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            singlePackData.SOC = soc;
                            //状态
                            var protect1 = record[index++];
                            // Five status bytes always follow: two protection bytes, two alarm
                            // bytes and one fault byte, in that order.
                            var protect2 = record[index++];
                            var alarm = record[index++];
                            var alarm1 = record[index++];
                            var fault = record[index++];
                            byte ins = 0;
                            // The instruction byte is optional: it is read only when the record
                            // has at least one more byte, otherwise 0 is passed to GetProtectStr.
                            if (record.Count() >= index + 1)
                            {
                                ins = record[index++];
                            }

                            // Max and Min throw on a record with no cells; that exception, like
                            // reading past the end of a short record, is caught below and ends
                            // record reading.
                            singlePackData.SingleMaxVoltage = singlePackData.SingleBMSVoltages.Max();
                            singlePackData.SingleMinVoltage = singlePackData.SingleBMSVoltages.Min();
                            // The voltage spread is max minus min in the raw cell units read
                            // above.
                            singlePackData.SingleVoltageDiff = singlePackData.SingleMaxVoltage - singlePackData.SingleMinVoltage;
                            // The fault, protection and warning texts come from the same
                            // formatters as the live 0x44 branch.
                            singlePackData.ErrMsg = GetFaultStr(fault);
                            singlePackData.ProtectMsg = GetProtectStr(protect1, protect2, ins);
                            singlePackData.WarnningMsg = GetAlarmStr(alarm, alarm1);
                            // Until isGenedSaveRecordsCloumn is set, each record sends
                            // GenBoardColumn with its cell and temperature counts; this method
                            // never sets that flag itself.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new Model.DynamicBMSTEM(singlePackData.SingleBMSVoltages.Count(), singlePackData.Temperatures.Count()),
                                    "GenBoardColumn");
                            }
                            // The record is appended and ScrollLast1 sent on the UI thread, in
                            // that order, so the scroll message follows the new row.
                            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(singlePackData);
                                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new object(),
                                    "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any failure while parsing drops the record and clears
                            // IsReadBoardRecords.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends record reading, unlike most other branches
                        // where a null payload changes nothing.
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                case 0xB1://设置系统时间
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        byte[] record = _rpack.Bytes;
                        var strtime = string.Empty;
                        // The year is offset from 2000 and the other five fields are zero-padded
                        // to two digits, so a byte of 5 in any later field shows as 05.
                        strtime += record[0] + 2000;
                        strtime += "-";
                        strtime += record[1].ToString("D2");
                        strtime += "-";
                        strtime += record[2].ToString("D2");
                        strtime += " ";
                        strtime += record[3].ToString("D2");
                        strtime += ":";
                        strtime += record[4].ToString("D2");
                        strtime += ":";
                        strtime += record[5].ToString("D2");
                        BmsInstance.BMSTime = strtime;
                        // ShowSuccess is raised for about one second on a background task; that
                        // task, not a later packet, clears the flag again.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xD0://写工厂配置1
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // For factory configuration writes, a nonzero num in the reply marks
                        // failure: the executing indicator is dropped and ShowErr is pulsed for
                        // about two seconds. The progress text is still advanced afterwards, even
                        // on failure.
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
                        // The step number shows this write's place in a 15-step sequence that does
                        // not follow command-code order: 0xD6 below is step 3 and 0xD4 step 4.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                case 0xD1://读工厂配置1
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Read replies advance the same progress text with the Reading label in
                        // place of Writing, and decode values even when num reports a failure.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Layout: an enable byte (any nonzero value means enabled), three 16-bit
                        // thresholds high byte first, then a delay byte.
                        BmsInstance.FormCfg1[0].IsEnable = record[index++] != 0;
                        var warnning = record[index++] * 256 + record[index++];
                        // Thresholds are divided by 1000 and shown with three decimals: bytes 0x0E
                        // and 0x42 give 3650, shown as 3.650.
                        BmsInstance.FormCfg1[0].SetWarnningValue(((Math.Round(warnning / 1000.0, 3)).ToString("F3")));
                        var protect = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[0].SetProtectValue(((Math.Round(protect / 1000.0, 3)).ToString("F3")));
                        var recovery = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(((Math.Round(recovery / 1000.0, 3)).ToString("F3")));
                        var delay = record[index++];
                        // The delay byte is multiplied by 100: a byte of 20 gives 2000.
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD2://写工厂配置2
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Write replies carry no values to decode; only num is inspected before
                        // the progress text moves to step 2.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;
                case 0xD3://读工厂配置2
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Same layout and scaling as the 0xD1 reply, written into the second
                        // FormCfg1 entry.
                        BmsInstance.FormCfg1[1].IsEnable = record[index++] != 0;
                        var warnning = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[1].SetWarnningValue(((Math.Round(warnning / 1000.0, 3)).ToString("F3")));
                        var protect = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[1].SetProtectValue(((Math.Round(protect / 1000.0, 3)).ToString("F3")));
                        var recovery = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(((Math.Round(recovery / 1000.0, 3)).ToString("F3")));
                        var delay = record[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD4://写工厂配置3
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // This write is labelled step 4 although its command code comes before the
                        // step-3 write; the step numbers come only from these strings.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;
                case 0xD5://读工厂配置3
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Same layout and scaling as 0xD1, written into the third FormCfg1 entry.
                        BmsInstance.FormCfg1[2].IsEnable = record[index++] != 0;
                        var warnning = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[2].SetWarnningValue(((Math.Round(warnning / 1000.0, 3)).ToString("F3")));
                        var protect = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[2].SetProtectValue(((Math.Round(protect / 1000.0, 3)).ToString("F3")));
                        var recovery = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(((Math.Round(recovery / 1000.0, 3)).ToString("F3")));
                        var delay = record[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD6://写工厂配置4
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Labelled step 3 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;
                case 0xD7://读工厂配置4
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Same layout and scaling as 0xD1, written into the fourth FormCfg1 entry.
                        BmsInstance.FormCfg1[3].IsEnable = record[index++] != 0;
                        var warnning = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[3].SetWarnningValue(((Math.Round(warnning / 1000.0, 3)).ToString("F3")));
                        var protect = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[3].SetProtectValue(((Math.Round(protect / 1000.0, 3)).ToString("F3")));
                        var recovery = record[index++] * 256 + record[index++];
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(((Math.Round(recovery / 1000.0, 3)).ToString("F3")));
                        var delay = record[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delay * 100).ToString());
                    }
                    break;
                case 0xD8://写工厂配置5
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 5, whose read counterpart fills BmsCfgs[0] instead of a FormCfg1
                        // entry.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;
                case 0xD9://读工厂配置5
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // This page fills BmsCfgs[0] with numbers instead of formatted strings:
                        // two 16-bit values passed unscaled, then a delay byte times 100, so a
                        // byte of 5 gives 500.
                        BmsInstance.BmsCfgs[0].IsEnable = record[index++] != 0;
                        var bmsvoltage = record[index++] * 256 + record[index++];
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(bmsvoltage);
                        var vbattvoltage = record[index++] * 256 + record[index++];
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(vbattvoltage);
                        var acdelay = record[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(acdelay * 100);
                    }
                    break;
                case 0xDA://写工厂配置6
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 6 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;
                case 0xDB://读工厂配置6
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = record[index++] != 0;
                        // Charge and discharge values are read as signed 16-bit and then made
                        // positive: bytes 0xFF and 0x9C are -100 and are stored as 100. A raw
                        // 0x8000 is -32768, for which Math.Abs throws OverflowException, and this
                        // branch has no catch.
                        var charge = Math.Abs((short)((record[index++] * 256) + (record[index++])));
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(charge);
                        var discharge = Math.Abs((short)((record[index++] * 256) + (record[index++])));
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(discharge);
                        // The delay byte times 100 goes into the third config of BmsCfgs[2]; its
                        // fourth to sixth configs are filled by the 0xE3 and 0xE5 replies.
                        var chargedelay = record[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(chargedelay * 100);
                    }
                    break;
                case 0xDC://写工厂配置7
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 9 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;
                case 0xDD://读工厂配置7
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // One enable byte serves two forms: FormCfg2[0] reads it here and
                        // FormCfg2[2] copies it further down.
                        BmsInstance.FormCfg2[0].IsEnable = record[index++] != 0;
                        var t1ch1w = (record[index++] * 256 + record[index++]);
                        // Temperature thresholds are divided by 10, rounded to two decimals,
                        // reduced by 273 and shown with two decimals: raw 3230 becomes 323.0 - 273
                        // = 50.00, and raw 2730 becomes 0.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(t1ch1w / 10.0, 2)) - 273).ToString("F2"));
                        var t1ch1p = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(t1ch1p / 10.0, 2)) - 273).ToString("F2"));
                        var t1ch1r = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(t1ch1r / 10.0, 2)) - 273).ToString("F2"));
                        // The second three values go to FormCfg2[2], which has no enable byte of
                        // its own in this reply.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var t1dcw = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(t1dcw / 10.0, 2)) - 273).ToString("F2"));
                        var t1dcp = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(t1dcp / 10.0, 2)) - 273).ToString("F2"));
                        var t1dcr = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(t1dcr / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xDE://写工厂配置8
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 10 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF://读工厂配置8
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Same layout and conversion as 0xDD, filling FormCfg2[1] and then
                        // FormCfg2[3], which copies the shared enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = record[index++] != 0;
                        var t2ch1w = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(t2ch1w / 10.0, 2)) - 273).ToString("F2"));
                        var t2ch1p = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(t2ch1p / 10.0, 2)) - 273).ToString("F2"));
                        var t2ch1r = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(t2ch1r / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var t2dcw = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(t2dcw / 10.0, 2)) - 273).ToString("F2"));
                        var t2dcp = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(t2dcp / 10.0, 2)) - 273).ToString("F2"));
                        var t2dcr = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(t2dcr / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE2://写工厂配置-1
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 7, labelled by the string only; its read reply is 0xE3.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;
                case 0xE3://读工厂配置-1
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // A signed 16-bit value made positive, then a byte scaled by 25 (a byte of
                        // 4 gives 100); these fill the fourth and fifth configs of BmsCfgs[2].
                        var balance = Math.Abs((short)((record[index++] * 256) + (record[index++])));
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(balance);
                        var discha = record[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(discha * 25);
                    }
                    break;
                case 0xE4://写工厂配置-2
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 11 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;
                case 0xE5://读工厂配置-2
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Only the first byte is read; a byte is never negative, so Math.Abs
                        // leaves it unchanged before the times-25 scaling, and a byte of 8 gives
                        // 200.
                        var cellbalan = Math.Abs(record[index]);
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(cellbalan * 25);
                    }
                    break;
                case 0xA8://写工厂配置-3
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 13 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;
                case 0xA0://读工厂配置-3
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // The first value is divided by 1000 as a double, so 3650 gives 3.65; the
                        // second is stored raw. Both go to the third and fourth configs of
                        // BmsCfgs[3].
                        var hardovw = (record[index++] * 256 + record[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(hardovw / (double)1000);
                        var hardovr = (record[index++] * 256 + record[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(hardovr);
                    }
                    break;
                case 0xB5://写工厂配置-4
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 12 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case 0xB6://读工厂配置-4
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Same pattern as the 0xA0 reply, but into the first two configs of
                        // BmsCfgs[3].
                        var singlechgw = (record[index++] * 256 + record[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(singlechgw / (double)1000);
                        var singlechgr = (record[index++] * 256 + record[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(singlechgr);
                    }
                    break;
                case 0xAE://写工厂配置-4
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 8 of the write sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;
                case 0xAF://读工厂配置-4
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // Fills BmsCfgs[1]: a value over 1000, a raw 16-bit value, then a raw byte
                        // with no scaling.
                        var singcelw = (record[index++] * 256 + record[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(singcelw / (double)1000);
                        var avecelw = (record[index++] * 256 + record[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(avecelw);
                        var deter = record[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(deter);
                    }
                    break;
                case 0xE0://写工厂配置-5
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        // Step 14, the last numbered write; the 0xE6 reply below closes the
                        // sequence.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;
                case 0xE1://读工厂配置-5
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        var record = _rpack.Bytes;
                        var index = 0;
                        // FormCfg2[4] uses the enable-plus-three-thresholds layout and the
                        // divide-by-10 minus 273 conversion, with no paired form.
                        BmsInstance.FormCfg2[4].IsEnable = record[index++] != 0;
                        var t13 = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(t13 / 10.0, 2)) - 273).ToString("F2"));
                        var t13p = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(t13p / 10.0, 2)) - 273).ToString("F2"));
                        var t13r = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(t13r / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // The final write reply: ShowExecuting is dropped whatever num says and
                        // the progress text is cleared instead of getting a step number.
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
                case 0xE7://读工厂配置-6
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // The final read reply also drops ShowExecuting and clears the progress
                        // text before decoding, closing the read sequence.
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
                        var record = _rpack.Bytes;
                        var index = 0;
                        // FormCfg2[6] is read first and FormCfg2[5] second, sharing one enable
                        // byte, so the reversed indices follow the byte order rather than the list
                        // order.
                        BmsInstance.FormCfg2[6].IsEnable = record[index++] != 0;
                        var t16 = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(t16 / 10.0, 2)) - 273).ToString("F2"));
                        var t16p = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(t16p / 10.0, 2)) - 273).ToString("F2"));
                        var t16r = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(t16r / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var t14w = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(t14w / 10.0, 2)) - 273).ToString("F2"));
                        var t14p = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(t14p / 10.0, 2)) - 273).ToString("F2"));
                        var t14r = (record[index++] * 256 + record[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(t14r / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6://读SOC
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        var record = _rpack.Bytes;
                        var index = 0;
                        var rebit = (record[index++] * 256 + record[index++]);
                        // Three 16-bit values, each times 10, are assigned into SystemCfgs[5]: a
                        // raw 30 becomes 300.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = rebit * 10;
                        var period = (record[index++] * 256 + record[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = period * 10;
                        var ohm = (record[index++] * 256 + record[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = ohm * 10;
                        // Success is pulsed here without checking num.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED://写运输电流值
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        var record = _rpack.Bytes;
                        var index = 0;
                        // The transport current is stored as the raw 16-bit value with no scaling,
                        // followed by the same one-second success pulse.
                        var transport = (record[index++] * 256 + record[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = transport;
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
                        Common.GlobalMaster.RestoreStatus();
                        var record = _rpack.Bytes;
                        var index = 0;
                        // A valid protocol reply is exactly three bytes: CAN protocol code, RS485
                        // protocol code, then mode. Any other length sets all three settings to
                        // -1.
                        if (record.Length == 3)
                        {
                            var canprotocol = record[index++];
                            var rs485protocol = record[index++];
                            BmsInstance.ProtocolSetting.Mode = record[index++];
                            // Codes are mapped to their position in CANProtocolCodes. The loop
                            // does not stop at a match, so with duplicate codes the last one wins,
                            // and an unknown code leaves the previous CanProtocol value.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == canprotocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
                            // The RS485 code is mapped the same way, to its position in
                            // RS485ProtocolCodes.
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == rs485protocol)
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
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        Common.GlobalMaster.RestoreStatus();
                        // Only successful replies, num 0 with a non-empty payload, are decoded,
                        // and the first byte selects the sub-format; any other 0xFF reply just
                        // restores status.
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var resultBytes = _rpack.Bytes;
                            switch (resultBytes[0])
                            {
                                case 0xE5:
                                    // Needs more than 25 bytes. If the first 25 match the fixed
                                    // sequence below, success is pulsed and the inner break skips
                                    // the error pulse; any other prefix pulses ShowErr. A reply of
                                    // 25 bytes or fewer shows neither.
                                    if (resultBytes.Length > 25)
                                    {
                                        byte[] bytearr = new byte[]
                                               {0xE5,0xA4,0x8D,0xE4,0xBD,0x8D,0xE5,0xAF,0x84,0xE5,0xAD,0x98,0xE5,0x99,0xA8,0xE7,0x9A,0x84,0xE5,0x80,0xBC,0xE6,0x98,0xAF,0x3A};
                                        if (resultBytes.Take(25).SequenceEqual(bytearr))
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        }
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0xEF:
                                    // The threshold joins bytes 1 and 2, high byte first: 0x01 and
                                    // 0x2C give 300. Each state byte reads as Enable only when it
                                    // equals 1, so 0 and 2 both give Disable.
                                    CommunicationAntiTheftThreshold = (resultBytes[1] << 8) + resultBytes[2];
                                    CommunicationAntiTheftEnableState = resultBytes[3] == 1 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = resultBytes[4] == 1 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // Any other first byte is handled only when the reply is
                                    // exactly six bytes: the whole reply, first byte included,
                                    // goes to Jiami and the result is stored in RandomChar. Other
                                    // lengths are ignored.
                                    if (resultBytes.Length == 6)
                                    {
                                        RandomChar = Common.GlobalMaster.Jiami(resultBytes).ToArray();
                                        break;
                                    }
                                    break;
                            }
                        }
                    }

                    break;
                default:
                    // Every command not listed above is treated as a plain acknowledgement: a
                    // nonzero num pulses ShowErr for about two seconds and zero pulses ShowSuccess
                    // for about one.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            Common.GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            Common.GlobalMaster.RestoreStatus();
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
