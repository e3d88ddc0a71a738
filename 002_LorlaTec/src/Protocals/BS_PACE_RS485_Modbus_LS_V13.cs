/*
 * Turns each parsed RS485/Modbus reply into updates of the shared BMSInstance model and of
 * TaskManager's per-pack polling counters, choosing the decoding by the reply's command code. Live
 * data comes as a 0x42 analog reply, which rebuilds the selected pack's cell and temperature
 * lists, and a 0x44 alarm reply, which writes alarms back into those lists only when their lengths
 * match, so alarms land only after a matching 0x42. Configuration traffic forms a fifteen-step
 * exchange reported through ReadStatu: write acknowledgements carry no fields, while read replies
 * decode big-endian fields at a running byte index into FormCfg1, FormCfg2, BmsCfgs and
 * SystemCfgs. Bound collections change through the UI dispatcher, and ShowErr and ShowSuccess
 * flash on pool threads.
 */
using LorlaTec.Common;
using LorlaTec.Model;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Abstract;
using System.IO.Ports;
using LorlaTec.Model.Monitoring;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;

namespace LorlaTec.Protocals
{
    public partial class BS_PACE_RS485_Modbus_LS_V13 : RS485Protocal
    {
        /// <summary>
        /// 分析接收到的数据
        /// </summary>
        /// <param name="_rpack"></param>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Dispatches on the reply's command code. Nearly every branch clears the selected
            // pack's timeout and communication counters and sets Analysed, so the task loop treats
            // the request as answered.
            switch (_rpack.cmd)
            {
                // Command 0 reads the first data byte directly, so the reply must carry at least
                // one byte or Bytes[0] throws. The TaskManager arrays are indexed by
                // SerialConnectViewModel.SelectPack as it stands, whereas MonitoringData further
                // down is indexed by BMSInstance.SelectPack - 1; these are two separate properties
                // and the code keeps them apart.
                case 0:
                    BMSInstance.InitPACKS(_rpack.Bytes[0]);
                    BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    BootStrapper.Resolve<TaskManager>().Analysed = true;
                    BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    // IsModbusAnd485 is cleared here and in the 0x90, version, info, RTC,
                    // final-step, system and default replies, but not in 0x42, 0x44, 0xA1 or the
                    // intermediate configuration replies.
                    BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                    break;
                case 0x90:
                    // Same handling as command 0, but a missing or empty payload leaves Analysed
                    // and both counters as they were, and InitPACKS is not called.
                    if (_rpack.Bytes != null && _rpack.Bytes.Length > 0)
                    {
                        BMSInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                    }
                    break;
                // 0x42 as BS_PACE_RS485_LS_V13 reads it, through SumPackAnalog: a reply whose cell
                // voltages do not sum to 80%–120% of the pack voltage is dropped; cell and sensor
                // alarms (from 0x44) are carried over by position.
                case 0x42:
                    // A null payload skips the branch entirely: no log line, no errIndex increment
                    // and no counter reset.
                    if (_rpack.Bytes != null)
                    {
                        // Only the first pack of the parsed result is used; a null result from
                        // SumPackAnalog and a null first pack both leave data null and take the
                        // discard path below.
                        var analog = SumPackAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.InfoLen);
                        var data = analog?.packs[0];
                        // Worked example: with PackAllVoltage 52000 the accepted cell sum runs
                        // from about 41600 to 62400, so a sum of 41000 or 63000 is discarded. Both
                        // sides are compared in raw units, before any scaling is applied.
                        if (data == null || data.SingleBatteryVoltages.Sum() < data.PackAllVoltage * 0.8 || data.SingleBatteryVoltages.Sum() > data.PackAllVoltage * 1.2)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败,丢弃");
                            }
                            // errIndex counts discarded replies. The break leaves the case before
                            // any counter is reset, so a rejected 0x42 does not set Analysed.
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            break;
                        }
                        // CurrentAdr is taken only from replies that passed the voltage check.
                        BMSInstance.CurrentAdr = _rpack.adr;
                        // BMSInstance.SelectPack is 1-based here: pack 1 writes MonitoringData[0],
                        // and a SelectPack of 0 would index -1 and throw. The values below are
                        // written into the list entry for that pack.
                        var monitoring = BMSInstance.MonitoringData[BMSInstance.SelectPack - 1];
                        // Raw values are scaled for display: PackAllVoltage 52340 becomes 52.34
                        // and PackCurrent -1250 becomes -12.5. The sign of SelectCurrent is what
                        // the 0x44 branch later reads to tell charging from discharging.
                        monitoring.AllVoltage = data.PackAllVoltage / 1000d;
                        monitoring.SelectCurrent = data.PackCurrent / 100d;
                        monitoring.Cycles = data.Cycles;
                        monitoring.SelectSOH = data.SOH;
                        monitoring.SelectSOC = data.SOC;
                        // Capacities are stored as received, unlike the history records of 0xA1,
                        // which multiply theirs by 10.
                        monitoring.RemainingCapacity = data.PackRemainingCapacity;
                        monitoring.FullCapacity = data.PackFullyCapacity;
                        // The four lifetime totals are divided by 1000: a raw 123456 is stored as
                        // 123.456.
                        monitoring.TotalDischargeCapacity = data.TotalDischargeCapacity * 0.001;
                        monitoring.TotalDischargeElectronic = data.TotalDischargeElectronic * 0.001;
                        monitoring.TotalChargeCapacity = data.TotalChargeCapacity * 0.001;
                        monitoring.TotalChargeElectronic = data.TotalChargeElectronic * 0.001;
                        // With BatteryNum 0 the cell list and the max, min, index and difference
                        // fields all keep their previous values.
                        if (data.BatteryNum > 0)
                        {
                            // SingleBatteries is rebuilt through MvvmLight's DispatcherHelper,
                            // which runs the lambda at once on the UI thread or queues it
                            // otherwise. The statistics after it read from data, not from the
                            // collection, so they do not depend on when the rebuild runs.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The old entries are copied before Clear so each new entry can
                                // inherit the alarm and balance state that 0x44 last wrote for the
                                // same position.
                                var cells = monitoring.SingleBatteries.ToList();
                                monitoring.SingleBatteries.Clear();
                                for (int i = 0; i < data.BatteryNum; i++)
                                {
                                    // Old state is carried over only when the new count does not
                                    // exceed the old one. Example: 15 cells before and 16 now
                                    // gives kept false for all 16, so every cell restarts with
                                    // alarm 0 and not balanced until the next 0x44; going from 16
                                    // to 15 keeps the first 15 states.
                                    bool kept = data.BatteryNum <= cells.Count;
                                    // Cells are numbered from 1, and each voltage is passed raw,
                                    // without the division by 1000 applied to the pack voltage.
                                    monitoring.SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.SingleBatteryVoltages[i], kept ? cells[i].Alarm : 0, kept && cells[i].IsBalanced));
                                }
                            });
                            // Max and Min run over the whole SingleBatteryVoltages array, not only
                            // over its first BatteryNum entries.
                            monitoring.MaxSingleBatteryVoltage = data.SingleBatteryVoltages.Max();
                            monitoring.MinSingleBatteryVoltage = data.SingleBatteryVoltages.Min();
                            // IndexOf returns the first match, so ties go to the lowest cell, and
                            // +1 makes the index 1-based. Example: voltages 3301, 3310, 3310 give
                            // MaxSingleIndex 2 and MinSingleIndex 1.
                            monitoring.MaxSingleIndex = Array.IndexOf(data.SingleBatteryVoltages, monitoring.MaxSingleBatteryVoltage) + 1;
                            monitoring.MinSingleIndex = Array.IndexOf(data.SingleBatteryVoltages, monitoring.MinSingleBatteryVoltage) + 1;
                            // The difference stays in the raw cell units: 3310 - 3301 gives 9.
                            monitoring.VoltageDifference = monitoring.MaxSingleBatteryVoltage - monitoring.MinSingleBatteryVoltage;
                        }
                        if (data.TemperatureNum > 0)
                        {
                            // Cell sensors, then MOS and ambient (the last two), then the average of the first four.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Old sensor entries are copied so alarms can be carried forward
                                // by index for the cell sensors; the MOS, ambient and average
                                // entries start without one.
                                var sensors = monitoring.Temperatures.ToList();
                                monitoring.Temperatures.Clear();
                                for (int i = 0; i < data.TemperatureNum; i++)
                                {
                                    // Raw readings are in tenths with an offset of 2730: a raw
                                    // 2980 gives (2980 - 2730) * 0.1 = 25.0, and a raw 2700 gives
                                    // -3.0.
                                    double temperature = Math.Round((data.Temperatures[i] - 2730) * 0.1, 1);
                                    // With TemperatureNum 6, indices 0 to 3 become numbered cell
                                    // entries 1 to 4 and keep the old alarm at that index if one
                                    // exists, index 4 becomes the MOS entry and index 5 the
                                    // ambient entry. With TemperatureNum 1, the bound is 1 - 2 =
                                    // -1, so index 0 is labelled ambient; with 2, index 0 is MOS
                                    // and index 1 ambient.
                                    if (i < data.TemperatureNum - 2)
                                        monitoring.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), temperature, i < sensors.Count ? sensors[i].Alarm : 0));
                                    else
                                        monitoring.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey(i == data.TemperatureNum - 2 ? "MOSTemperatureHeader" : "ENVTemperatureHeader"), temperature));
                                }
                                // The average uses the first four raw values whatever
                                // TemperatureNum is, so with fewer than four cell sensors the MOS
                                // and ambient readings are part of it. Example: raws 2980, 2990,
                                // 3000, 3010 average 2995, giving 26.5. This appended entry makes
                                // the list TemperatureNum + 1 long.
                                monitoring.Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("AverageCellTemp"), Math.Round((data.Temperatures.Take(4).Select(x => (int)x).Average() - 2730) * 0.1, 1)));
                            });
                        }
                        // This success path sets none of the TaskManager counters or Analysed
                        // itself.
                        BMSInstance.CurrentMonitoringData = monitoring;
                        // Reached only when a 0x42 reply passes the voltage check.
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x44:
                    // A null payload is ignored without logging or counting an error.
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsing takes the raw bytes, the reply address and InfoLen. Any
                            // exception thrown while parsing or while applying the fields below
                            // lands in the catch, which logs when logging is on and increments
                            // errIndex without resetting the counters.
                            Interface.PACKAlarms alarms = new Interface.PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // Only the first pack of the parsed alarms is used.
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                BMSInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes become one flag per position through
                                // BalancedStatus2Array; the loop below indexes the result by cell
                                // number, so it has to be at least as long as the cell list.
                                bool[] isGroups = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Alarms are written only when the cell list built by the last
                                // 0x42 has exactly as many entries as the alarm array. Otherwise
                                // cell alarms and balance flags stay as they were, while the
                                // pack-level states below are still updated.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        // These writes go straight into the items of the bound
                                        // collection, outside the UI dispatcher, and they change
                                        // the entries that the next 0x42 copies forward.
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = isGroups[i];
                                    }
                                }
                                // After a 0x42 the list holds TemperatureNum + 1 entries because
                                // of the appended average, so the alarm array must match that full
                                // count, MOS, ambient and average included, before any temperature
                                // alarm is applied.
                                if (alarms.packs[0].TemperatureAlarms != null && BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Bit 0x80 of ProtectStates2 sets FullyCharge.
                                BMSInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                // InstructionsStates bits as read here: 0x01 Limit, 0x02 charge
                                // MOS, 0x04 discharge MOS, 0x20 ACin, 0x80 heater. Example: 0x86
                                // sets charge MOS, discharge MOS and heater on, ACin and Limit
                                // off.
                                BMSInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BMSInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BMSInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BMSInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BMSInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;

                                // Charge and discharge direction come from the current stored by
                                // the last accepted 0x42, not from this reply; a current of
                                // exactly 0 clears both flags.
                                BMSInstance.PackStates.NomalChargeCurrent = BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectCurrent > 0;

                                BMSInstance.PackStates.NomalDisChargeCurrent = BMSInstance.MonitoringData[BMSInstance.SelectPack - 1].SelectCurrent < 0;
                                // In ControlStates the 0x20 and 0x10 bits enable LED alarm and
                                // limiting when they are clear, while 0x01 enables the beep when
                                // it is set. Example: 0x21 turns LED alarm off, limiting on and
                                // beep on.
                                BMSInstance.PackStates.UpdateLEDAlarmEnable((alarms.packs[0].ControlStates & 0x20) == 0x00);

                                BMSInstance.PackStates.UpdateLimitEnable((alarms.packs[0].ControlStates & 0x10) == 0x00);
                                BMSInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);
                                // Per-pack texts come from GetFaultStr, GetProtectStr and
                                // GetAlarmStr applied to the raw flag bytes; the protection text
                                // takes InstructionsStates as its third byte. The same helpers
                                // describe the history records in 0xA1.
                                BMSInstance.MalfunctionState[BMSInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                BMSInstance.ProtectionState[BMSInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates);
                                BMSInstance.WarnningState[BMSInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                                // The Current* properties mirror the selected pack's entries;
                                // within this method only the 0x44 reply refreshes them.
                                BMSInstance.CurrentMalfunctionState = BMSInstance.MalfunctionState[BMSInstance.SelectPack - 1];
                                BMSInstance.CurrentProtectionState = BMSInstance.ProtectionState[BMSInstance.SelectPack - 1];
                                BMSInstance.CurrentWarnningState = BMSInstance.WarnningState[BMSInstance.SelectPack - 1];
                                // Counters and Analysed are reset only after a successful parse;
                                // both failure paths leave them as they were.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            }
                            else
                            {
                                // Reached when the parsed alarms have no first pack.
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
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                        // The first 20 data bytes are read as ASCII, so the payload must hold at
                        // least 20 bytes or GetString throws. NULs become spaces and then every
                        // space is removed: "V1.3" padded with NULs becomes "V1.3", and "V 1.3"
                        // becomes "V1.3" as well.
                        string ver = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace('\0', ' ').Replace(" ", "");
                        BMSInstance.SoftWareVersion = ver;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                        // Half of InfoLen gives the number of characters taken from the payload.
                        // Example: InfoLen 80 gives 40, so characters 0 to 19 form BMSInfo and 20
                        // to 39 form PACKInfo; with 20 or fewer, isCBPack stays false and PACKInfo
                        // keeps its previous value.
                        int len = _rpack.InfoLen / 2;
                        var isCBPack = false;
                        // len1 is the length of the second block, counted from character 20.
                        int len1 = len - 20;
                        string str = string.Empty;
                        string cbpackstr = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is cut from the whole payload decoded as ASCII,
                                // so the payload must be at least len bytes long or Substring
                                // throws.
                                string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                str += t;
                            }
                            else
                            {
                                isCBPack = true;
                                if (i - 20 < len1)
                                {
                                    string t = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    cbpackstr += t;
                                }
                            }
                        }
                        // Both strings drop NULs and spaces, the same cleanup as the version
                        // string in 0xC1.
                        str = str.Replace('\0', ' ').Replace(" ", "");
                        if (isCBPack)
                        {
                            cbpackstr = cbpackstr.Replace('\0', ' ').Replace(" ", "");
                            BMSInstance.PACKInfo = cbpackstr;
                        }
                        // BMSInfo is written on every payload, even when PACKInfo is left
                        // unchanged.
                        BMSInstance.BMSInfo = str;
                    }
                    break;

                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // An empty payload ends record reading by clearing IsReadBoardRecords;
                            // the counters were reset just above, so the empty reply still counts
                            // as answered.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BMSInstance.IsReadBoardRecords = false;
                                break;
                            }

                            try
                            {
                                // Record layout, read at the running index recsindex: six date and
                                // time bytes, a cell count and that many big-endian words, a
                                // sensor count and that many words, then current, total voltage,
                                // remaining and full capacity as one word each, five flag bytes
                                // and an optional sixth. Example: 16 cells and 6 sensors need 6 +
                                // 1 + 32 + 1 + 12 + 8 + 5 = 65 bytes, or 66 with the optional
                                // flag.
                                byte[] recs = _rpack.Bytes;
                                SinglePackData data = new SinglePackData();
                                // PackNo records which pack was selected when the record arrived.
                                data.PackNo = BMSInstance.SelectPack;
                                int recsindex = 0;
                                string time = string.Empty;
                                // The year is the byte plus 2000; month, day and time parts are
                                // written without zero padding, so a minute byte of 7 prints as 7,
                                // unlike the RTC reply in 0xB1, which pads to two digits.
                                time += (recs[recsindex++] + 2000).ToString();
                                time += "-";
                                time += recs[recsindex++].ToString();
                                time += "-";
                                time += recs[recsindex++].ToString();
                                time += " ";
                                time += recs[recsindex++].ToString();
                                time += ":";
                                time += recs[recsindex++].ToString();
                                time += ":";
                                time += recs[recsindex++].ToString();
                                data.DataTime = time;
                                // Index is the 1-based position the record is expected to take in
                                // BoardData, computed before the UI-thread add below.
                                data.Index = BMSInstance.BoardData.Count() + 1;
                                //cell voltage
                                {
                                    int count = recs[recsindex++];
                                    for (int i = 0; i < count; i++)
                                    {
                                        // Each word is high byte first: bytes 0x0C 0xE4 give 3300.
                                        // C# evaluates the two recsindex++ operands left to right,
                                        // and that order is what makes the read big-endian.
                                        data.SingleBMSVoltages.Add((double)((recs[recsindex++] << 8) + recs[recsindex++]));
                                    }
                                }
                                //temperature
                                {
                                    int count = recs[recsindex++];
                                    for (int i = 0; i < count; i++)
                                    {
                                        // Temperature words use the same offset as the live data:
                                        // bytes 0x0B 0xA4 form 2980, giving 25.0.
                                        double temp = (double)((((recs[recsindex++] << 8) + recs[recsindex++]) - 2730) / 10.0);
                                        data.Temperatures.Add(temp);
                                    }
                                }
                                // Average of up to the first four parsed temperatures; with no
                                // sensors Average throws and the catch ends record reading.
                                data.AverageCellTemp = data.Temperatures.Take(4).Average();
                                // Current is a signed word in hundredths: bytes 0xFF 0x38 form
                                // -200 as a short and are stored as -2.0. Total voltage is an
                                // unsigned word in thousandths.
                                data.Current = (double)((short)((recs[recsindex++] << 8) + recs[recsindex++]) / 100.0);
                                data.TotalVoltage = (double)((ushort)((recs[recsindex++] << 8) + recs[recsindex++]) / 1000.0);
                                // Capacities are multiplied by 10: a word of 500 is stored as
                                // 5000.
                                data.RemainingCapacity = ((ushort)((recs[recsindex++] << 8) + recs[recsindex++])) * 10;
                                data.FullCapacity = ((ushort)((recs[recsindex++] << 8) + recs[recsindex++])) * 10;
                                // SOC is remaining over full capacity as a rounded percentage
                                // clamped to 0..100: 3750 of 5000 gives 75. With FullCapacity 0
                                // the division gives Infinity, which is clamped to 100, or NaN
                                // when RemainingCapacity is also 0, which neither clamp changes.
                                double soc = Math.Round((double)data.RemainingCapacity / (double)data.FullCapacity * 100.0, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                data.SOC = soc;
                                // Flag bytes in order: two protection bytes, one fault byte, two
                                // warning bytes.
                                byte protectflag11 = recs[recsindex++];
                                byte protectflag12 = recs[recsindex++];
                                byte errflag1 = recs[recsindex++];
                                byte warnflag11 = recs[recsindex++];
                                byte warnflag12 = recs[recsindex++];
                                byte protectflag13 = 0;
                                // The sixth flag byte is read only when at least one byte remains
                                // after the first five; shorter records leave it 0.
                                if (recs.Count() >= recsindex + 1)
                                {
                                    protectflag13 = recs[recsindex++];
                                }

                                // Max and Min throw on a record with no cells, which also ends
                                // record reading through the catch.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // The fault text gets 0 as its second byte, since a record carries
                                // a single fault byte.
                                data.ErrMsg = GetFaultStr(errflag1, 0);
                                data.ProtectMsg = GetProtectStr(protectflag11, protectflag12, protectflag13);
                                data.WarnningMsg = GetAlarmStr(warnflag11, warnflag12);
                                // While isGenedSaveRecordsCloumn is false, a GenBoardColumn
                                // message asks for table columns sized to this record's cell and
                                // sensor counts; the flag itself is not set in this method.
                                if (!BMSInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added and then the ScrollLast1 message sent, both
                                // on the UI thread and in that order.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BMSInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // A truncated or otherwise unreadable record stops record reading;
                                // the counters were already reset before the try.
                                BMSInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also stops record reading.
                            BMSInstance.IsReadBoardRecords = false;
                            break;
                        }
                    }
                    break;



                case 0xB1://设置RTC
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // The RTC reply needs six bytes: year offset by 2000, then month, day,
                            // hour, minute and second, each padded to two digits, so a month byte
                            // of 3 prints as 03.
                            var time = _rpack.Bytes;
                            string t = string.Empty;
                            t += (time[0] + 2000).ToString();
                            t += "-";
                            t += time[1].ToString("D2");
                            t += "-";
                            t += time[2].ToString("D2");
                            t += " ";
                            t += time[3].ToString("D2");
                            t += ":";
                            t += time[4].ToString("D2");
                            t += ":";
                            t += time[5].ToString("D2");
                            BMSInstance.BMSTime = t;
                            // ShowSuccess is raised for one second on a pool thread; this method
                            // returns without waiting for it.
                            Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BMSInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // Acknowledges the write of step 1 of 15. A nonzero num clears ShowExecuting and
                // flashes ShowErr for two seconds on a pool thread, yet ReadStatu still advances;
                // a zero num adds nothing beyond the status text.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
                // Read-back for step 1, filling FormCfg1[0]. A nonzero num flashes the error but
                // does not stop the fields below from being decoded.
                case 0xD1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";

                            // Payload layout, 8 bytes: an enable byte (nonzero means enabled),
                            // then warning, protection and recovery values as big-endian words in
                            // thousandths, then a delay byte in units of 100. A shorter payload
                            // makes the indexing throw.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg1[0].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                // Example: bytes 0x0E 0x10 form 3600, shown as "3.600". The two
                                // ByteIndex++ operands are evaluated left to right, so the first
                                // byte read is the high byte.
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[0].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[0].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                byte v = _bytes[ByteIndex++];
                                // The delay byte is multiplied by 100: a byte of 20 becomes
                                // "2000".
                                BMSInstance.FormCfg1[0].SetProtectionDelayValue((v * 100).ToString());
                            }


                        }
                    }
                    break;
                // Write acknowledgement for step 2, with the same status and error handling as
                // 0xD0.
                case 0xD2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                        }
                    }
                    break;
                // Step 2 read-back, same 8-byte layout as 0xD1, into FormCfg1[1].
                case 0xD3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg1[1].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[1].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[1].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                byte v = _bytes[ByteIndex++];
                                BMSInstance.FormCfg1[1].SetProtectionDelayValue((v * 100).ToString());
                            }


                        }
                    }
                    break;
                // The status text calls this step 4, while 0xD6 and 0xD7 report step 3, so the
                // progress numbers follow the status strings and not the order of the command
                // codes.
                case 0xD4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                        }
                    }
                    break;
                // Step 4 read-back into FormCfg1[2], same 8-byte layout as 0xD1.
                case 0xD5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg1[2].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[2].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[2].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                byte v = _bytes[ByteIndex++];
                                BMSInstance.FormCfg1[2].SetProtectionDelayValue((v * 100).ToString());
                            }


                        }
                    }
                    break;
                // Write acknowledgement for step 3.
                case 0xD6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;

                // Step 3 read-back into FormCfg1[3], same 8-byte layout as 0xD1.
                case 0xD7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg1[3].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[3].SetWarnningValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[3].SetProtectValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(v / 1000.0, 3).ToString("F3"));
                            }
                            {
                                byte v = _bytes[ByteIndex++];
                                BMSInstance.FormCfg1[3].SetProtectionDelayValue((v * 100).ToString());
                            }


                        }
                    }
                    break;


                // Write acknowledgement for step 5.
                case 0xD8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xD9:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            // Step 5 payload, 6 bytes: an enable byte for BmsCfgs[0], two unsigned
                            // words passed to SetValue unscaled, and a delay byte times 100, so a
                            // byte of 30 becomes 3000.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.BmsCfgs[0].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[0].Configs[0].SetValue(v);
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[0].Configs[1].SetValue(v);
                            }
                            {
                                byte v = _bytes[ByteIndex++];
                                BMSInstance.BmsCfgs[0].Configs[2].SetValue(v * 100);
                            }

                        }
                    }
                    break;

                // Write acknowledgement for step 6.
                case 0xDA:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xDB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";

                            // Step 6 fills BmsCfgs[2] from two signed words whose magnitude is
                            // kept: bytes 0xFF 0x38 form -200 and store 200, and 0x00 0xC8 also
                            // store 200, so the sign on the wire does not reach the form.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.BmsCfgs[2].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                short v = (short)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(v));
                            }
                            {
                                short v = (short)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(v));
                            }
                            {
                                // The last byte is multiplied by 100, like the delay bytes of the
                                // FormCfg1 replies.
                                byte v = _bytes[ByteIndex++];
                                BMSInstance.BmsCfgs[2].Configs[2].SetValue(v * 100);
                            }
                        }
                    }
                    break;
                // Write acknowledgement for step 9.
                case 0xDC:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
                    }
                    break;
                case 0xDD:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;

                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                            // Step 9 payload, 13 bytes: one enable byte followed by six words; the
                            // first three go to FormCfg2[0] and the next three to FormCfg2[2].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg2[0].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                // Temperature words are tenths, rounded to two decimals, minus
                                // 273.0: a word of 3231 gives 323.1 - 273.0 = "50.10", and 2631
                                // gives "-9.90".
                                BMSInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[0].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            // FormCfg2[2] has no enable byte of its own and copies the flag just
                            // decoded for FormCfg2[0].
                            BMSInstance.FormCfg2[2].IsEnable = BMSInstance.FormCfg2[0].IsEnable;
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[2].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                        }
                    }
                    break;
                // Write acknowledgement for step 10.
                case 0xDE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";

                        }
                    }
                    break;
                case 0xDF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            // Step 10 read-back with the same 13-byte layout as 0xDD, filling
                            // FormCfg2[1] and then FormCfg2[3].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg2[1].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[1].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            // FormCfg2[3] shares the enable flag of FormCfg2[1].
                            BMSInstance.FormCfg2[3].IsEnable = BMSInstance.FormCfg2[1].IsEnable;
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[3].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                        }
                    }
                    break;
                // Write acknowledgement for step 7.
                case 0xE2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xE3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                            // Step 7 payload, 3 bytes and no enable byte: a signed word stored as
                            // its magnitude into BmsCfgs[2].Configs[3], then a byte times 25 into
                            // Configs[4], so a byte of 8 becomes 200. This extends the BmsCfgs[2]
                            // group that step 6 filled.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;


                            short v3 = (short)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                            BMSInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(v3));
                            byte v4 = _bytes[ByteIndex++];
                            BMSInstance.BmsCfgs[2].Configs[4].SetValue(v4 * 25);

                        }
                    }
                    break;
                // Write acknowledgement for step 11.
                case 0xE4:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                        }
                    }
                    break;
                case 0xE5:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;


                            // A single byte at index 0, times 25, goes to BmsCfgs[2].Configs[5]; a
                            // byte of 4 becomes 100. The index is not advanced since nothing else
                            // is read.
                            byte v = _bytes[ByteIndex];
                            BMSInstance.BmsCfgs[2].Configs[5].SetValue(v * 25);
                        }
                    }
                    break;
                // Write acknowledgement for step 13.
                case 0xA8:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;


                case 0xA0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                            // Step 13 payload, 4 bytes: a word in thousandths into
                            // BmsCfgs[3].Configs[2], so 3200 becomes 3.2, and a raw word into
                            // Configs[3]. Steps 12 and 13 together fill Configs 0 to 3 of
                            // BmsCfgs[3].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[3].Configs[2].SetValue(v / 1000.0);
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[3].Configs[3].SetValue(v);
                            }

                        }
                    }
                    break;
                // Write acknowledgement for step 12.
                case 0xB5://零电设置参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                        }
                    }
                    break;
                case 0xB6://零电读取参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                            // Step 12 payload, same two-word layout as 0xA0, into Configs[0] and
                            // Configs[1] of BmsCfgs[3].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[3].Configs[0].SetValue(v / 1000.0);
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[3].Configs[1].SetValue(v);
                            }

                        }
                    }
                    break;
                // Write acknowledgement for step 8.
                case 0xAE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xAF:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            // Step 8 payload, 5 bytes for BmsCfgs[1]: a word in thousandths, a raw
                            // word, and a final byte passed unscaled, unlike the delay bytes of
                            // the other read-backs.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[1].Configs[0].SetValue(v / 1000.0);
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.BmsCfgs[1].Configs[1].SetValue(v);
                            }
                            {
                                byte v = _bytes[ByteIndex++];
                                BMSInstance.BmsCfgs[1].Configs[2].SetValue(v);
                            }
                        }
                    }
                    break;
                // Write acknowledgement for step 14.
                case 0xE0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowExecuting = false;
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            // Step 14 payload, 7 bytes: an enable byte and three temperature words
                            // with the same encoding as 0xDD, forming a single group for
                            // FormCfg2[4].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg2[4].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[4].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                        }
                    }
                    break;
                // Final write acknowledgement: ShowExecuting is cleared whatever num is, and
                // ReadStatu is emptied, which ends the progress text.
                case 0xE6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                            BMSInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = string.Empty;
                        }
                    }
                    break;
                case 0xE7:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                            // Final read-back: ShowExecuting is cleared and ReadStatu emptied
                            // before decoding, whether or not num reports an error.
                            BMSInstance.ShowExecuting = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            BMSInstance.ReadStatu = string.Empty;
                            // Same 13-byte layout as 0xDD, but the first group goes to FormCfg2[6]
                            // and the second to FormCfg2[5].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            BMSInstance.FormCfg2[6].IsEnable = (_bytes[ByteIndex++] != 0);
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[6].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }

                            // FormCfg2[5] takes its enable flag from FormCfg2[6], the reverse of
                            // the index order used by 0xDD and 0xDF.
                            BMSInstance.FormCfg2[5].IsEnable = BMSInstance.FormCfg2[6].IsEnable;
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[5].SetProtectValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)v / 10, 2) - 273.0).ToString("F2"));
                            }
                        }
                    }
                    break;
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;

                            // Three words, each multiplied by 10, are assigned to the SetValue
                            // property of SystemCfgs[5].Configs[0] to [2]: a word of 250 becomes
                            // 2500.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.SystemCfgs[5].Configs[0].SetValue = v*10;
                            }
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.SystemCfgs[5].Configs[1].SetValue = v * 10;
                            }

                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.SystemCfgs[5].Configs[2].SetValue = v * 10;
                            }
                            // num is not checked in this branch, so ShowSuccess flashes whenever
                            // the payload is present.
                            Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BMSInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;

                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;

                            // One unscaled word goes to SystemCfgs[3].Configs[0], and success
                            // flashes without checking num.
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            {
                                ushort v = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                                BMSInstance.SystemCfgs[3].Configs[0].SetValue = v;
                            }
                            Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BMSInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xF3:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;

                            // Payload layout, 30 bytes: four dotted-decimal bytes, six MAC bytes,
                            // three more groups of four (wangguan, ziwang, dns), a big-endian port
                            // word, then a second dotted address and port for SystemCfgs[9].
                            byte[] _bytes = _rpack.Bytes;
                            int ByteIndex = 0;
                            string ip = _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString();
                            BMSInstance.SystemCfgs[8].Configs[0].SetStrValue = ip;
                            // MAC bytes are written as two uppercase hex digits joined by colons,
                            // so 0x0A prints as 0A, while the dotted groups use plain decimal.
                            string mac = _bytes[ByteIndex++].ToString("X2") + ":" + _bytes[ByteIndex++].ToString("X2") + ":" + _bytes[ByteIndex++].ToString("X2") + ":" + _bytes[ByteIndex++].ToString("X2") + ":" + _bytes[ByteIndex++].ToString("X2") + ":" + _bytes[ByteIndex++].ToString("X2");

                            BMSInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                            string wangguan = _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString();
                            BMSInstance.SystemCfgs[8].Configs[2].SetStrValue = wangguan;
                            string ziwang = _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString();
                            BMSInstance.SystemCfgs[8].Configs[3].SetStrValue = ziwang;
                            string dns = _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString();
                            BMSInstance.SystemCfgs[8].Configs[4].SetStrValue = dns;

                            // Port example: bytes 0x1F 0x90 form 8080, stored as the string
                            // "8080".
                            ushort port = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                            BMSInstance.SystemCfgs[8].Configs[5].SetStrValue = port.ToString();

                            string ip1 = _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString() + "." + _bytes[ByteIndex++].ToString();
                            BMSInstance.SystemCfgs[9].Configs[0].SetStrValue = ip1;
                            ushort port1 = (ushort)((_bytes[ByteIndex++] << 8) + _bytes[ByteIndex++]);
                            BMSInstance.SystemCfgs[9].Configs[1].SetStrValue = port1.ToString();

                            // As in 0xA6 and 0xED, success flashes for one second without checking
                            // num.
                            Task.Factory.StartNew(() =>
                            {
                                BMSInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BMSInstance.ShowSuccess = false;
                            });
                        }

                        break;
                    }
                // Any other code with a payload resets the counters and flashes ShowErr for two
                // seconds when num is nonzero, or ShowSuccess for one second when it is zero.
                // ShowExecuting and ReadStatu are left untouched, and a null payload does nothing
                // at all.
                default:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().IsModbusAnd485 = false;
                            if (_rpack.num != 0)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BMSInstance.ShowErr = false;
                                });
                            }
                            else
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BMSInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BMSInstance.ShowSuccess = false;
                                });
                            }
                        }
                        break;
                    }
            }
        }
    }
}
