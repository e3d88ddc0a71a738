/*
 * Decodes replies from a battery management system received over a serial link and copies their
 * values into the shared BmsInstance model, mostly into the slot of the selected pack,
 * BmsInstance.SelectPack - 1. AnalyseData switches on each reply's command byte, reads the
 * big-endian payload with a running index and scales raw integers to display units. Live data
 * comes from the 0x42 analog and 0x44 alarm replies, and system totals from the 0x60 summary that
 * GetSummaryData requests. Parameter pages arrive as acknowledge codes and read-back codes that
 * advance a one-of-fifteen progress label. Bound collections are rebuilt through DispatcherHelper
 * on the UI thread, and brief success or error flags are raised and cleared on background tasks.
 */
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Model.Monitoring;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_ARS_V10 : RS232Protocal
    {
        /// <summary>
        /// The summary of all packs is the 0x60 reply AnalyseData reads into SummaryData (the BS
        /// summary page); the request carries no data, as the 0x43 summary request.
        /// </summary>
        public override SendPack GetSummaryData(byte adr)
        {
            return GenSendPack(0x60, adr);
        }

        /// <summary>
        /// Runs once per received frame. cmd picks the branch, Bytes holds the payload, adr is the
        /// responding address and InfoLen is passed to the pack parsers. num is treated as a
        /// status: in the acknowledge branches a non-zero value raises ShowErr. Every branch except
        /// 0xA1 does nothing when Bytes is null, so a frame without a payload is ignored rather
        /// than reported.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Requires at least 20 payload bytes; a shorter or missing payload leaves
                // OldProtocol and the status unchanged. The whole payload, not only its first 20
                // bytes, is decoded into the string.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // Both NUL padding and every space are removed, including spaces inside
                        // the text, so bytes spelling "AB C\0\0" become "ABC".
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first payload byte is read, as the pack count for InitPACKS.
                        // Only the null check guards it, so an empty payload throws
                        // IndexOutOfRangeException out of this method before the counters are
                        // reset.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // The task manager's communication and timeout counters are indexed by
                        // SerialConnectViewModel.SelectPack with no minus one, unlike the
                        // BmsInstance arrays. Both counters for that pack are set back to zero,
                        // and Analysed is set to true.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }                 
                    break;
                // Analog frame. PACKAnalog parses the payload, and its second argument is true
                // when PACKCOMMAND starts with 0xFF. Only packs[0] is used; when it is null the
                // frame is logged (if SysConfig.Log is on) and counted in errIndex.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF,_rpack.adr, _rpack.InfoLen);
                        // analog cannot be null right after new, so packs[0] is the test that
                        // matters.
                        if(analog != null && analog.packs[0]!=null)
                        {
                            // Plausibility check before anything is stored: the sum of the cell
                            // voltages must lie between 80% and 120% of the reported pack voltage,
                            // both in the same raw unit. For PackAllVoltage 52000 the sum must be
                            // 41600 to 62400. Cells summing to 30000 get the frame logged, counted
                            // in errIndex and dropped by the return, which also skips
                            // RestoreStatus.
                            var vol = 0.0;

                            // CurrentAdr is set before the plausibility check, so it changes even
                            // for a frame that is then dropped.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                                vol += item;
                            if(vol < analog.packs[0].PackAllVoltage*0.8 || vol>analog.packs[0].PackAllVoltage*1.2)
                            {
                                if(BootStrapper.Resolve<ConfigManager>().SysConfig.Log ==true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex+=1;
                                return;
                            }

                            // Pack voltage is divided by 1000, so 52000 gives 52.0. Current is
                            // divided by 100, so -1234 gives -12.34 with the sign kept. SOH, SOC,
                            // cycles and capacities are copied unscaled. SelectPack is one-based,
                            // so a SelectPack of 0 would index -1 and throw.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;

                            // When no cells are reported, the cell list and the max, min and
                            // difference figures all keep their previous values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt on the UI thread. The max and min
                                // figures below are computed straight from the raw array on the
                                // calling thread, so they do not wait for the list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Before clearing, each old cell's Alarm and IsBalanced are
                                    // saved in order. Those values come from the 0x44 alarm frame
                                    // and would otherwise be reset on every analog refresh until
                                    // the next alarm frame.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var temp = new ObservableCollection<PACKData.AlarmEnum>();
                                        var temp1 = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            temp.Add(item.Alarm);
                                            temp1.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                            new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i], analog.packs[0].BatteryNum <= temp.Count ? temp[i] : 0, analog.packs[0].BatteryNum <= temp1.Count ? temp1[i] : false));
                                        }


                                    }
                                    else
                                    {
                                        // On the first fill, or after the list was emptied, cells
                                        // are created without saved alarm or balance values.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                            new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }

                                });
                                // Max and min come from the raw array, and their cell numbers are
                                // the first matching index plus one. Voltages 3300, 3350 and 3290
                                // give a max of 3350 at cell 2, a min of 3290 at cell 3 and a
                                // difference of 60. On ties, the lower cell number wins.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = 1 + Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage);
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = 1 + Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage);
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // The last two temperature channels get the MOS and environment
                            // labels; the others are numbered from 1. Raw values are tenths of a
                            // kelvin offset by 2730, so 2980 gives (2980 - 2730) * 0.1 = 25.0.
                            // With six channels the labels are header 1 to 4, MOS and ENV. With
                            // one channel, index 0 equals TemperatureNum - 1 and gets the ENV
                            // label.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Saved temperature alarms are matched by position. Each index
                                    // the old list covers reuses its alarm, unlike the cell list,
                                    // which reuses flags only when the old list covers every cell.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var temp = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            temp.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Channels beyond the old list's length fall back to
                                                // alarm 0 through the i < temp.Count() test.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((analog.packs[0].Temperatures[i]) - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i]) - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i]) - 2730) * 0.1, 1), i < temp.Count() ? temp[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: same labels and conversion as above, but
                                        // without saved alarms.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((analog.packs[0].Temperatures[i]) - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i]) - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                            new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((analog.packs[0].Temperatures[i]) - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });                               
                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry. The
                            // status is restored only for a frame that passed both checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }

                        else
                        {
                            // Reached when the parser produced no first pack. The frame is dropped
                            // and counted, and the monitoring data stays as it was.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }

                    }
                    break;
                // System summary in a fixed big-endian layout, read with a post-incremented index.
                // C# evaluates operands left to right, so in (data[index++] << 8) + data[index++]
                // the first byte is the high byte. The layout spans 65 bytes and is not
                // length-checked, so a shorter payload throws out of AnalyseData after
                // RestoreStatus has already run.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Byte 0 is the pack count. UpdatePackNum is called on the first summary
                        // while IsInitPack is false, or whenever the count differs from
                        // BmsInstance.PACKNum. While the count stays the same, it is not called
                        // again.
                        var packNum = data[index++];
                        BmsInstance.SummaryData.ModuleNum = packNum;
                        if (!BootStrapper.Resolve<TaskManager>().IsInitPack || BmsInstance.PACKNum != packNum)
                        {
                            BootStrapper.Resolve<TaskManager>().IsInitPack = true;
                            BootStrapper.Resolve<SerialConnectViewModel>().UpdatePackNum(packNum);
                        }
                        // The two-byte system voltage is stored raw, without scaling.
                        var vol = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.SystemVoltage = vol;
                        // Four bytes are shifted into an int, so the top bit becomes the sign. FF
                        // FF FB 2E is -1234 and is stored as -12.34.
                        var cur = (data[index++] << 24) + (data[index++] << 16) + (data[index++] << 8) + data[index++];
                        BmsInstance.SummaryData.SystemCurrent = cur / 100.0;
                        // Remaining, full and design capacity are four-byte values multiplied by
                        // 10, so a raw 10000 is stored as 100000.
                        var rem = (data[index++] << 24) + (data[index++] << 16) + (data[index++] << 8) + data[index++];
                        BmsInstance.SummaryData.SystemRemainCapacity = rem * 10;
                        var fc = (data[index++] << 24) + (data[index++] << 16) + (data[index++] << 8) + data[index++];
                        BmsInstance.SummaryData.SystemFullyCapacity = fc * 10;
                        var dc = (data[index++] << 24) + (data[index++] << 16) + (data[index++] << 8) + data[index++];
                        BmsInstance.SummaryData.SystemDesignCapacity = dc * 10;
                        // Single bytes give the highest and lowest SOC and SOH, each followed by
                        // one byte naming the pack address that holds it.
                        var maxsoc = data[index++];
                        BmsInstance.SummaryData.MAXSOC = maxsoc;
                        var maxsocadr = data[index++];
                        BmsInstance.SummaryData.MAXSOCAdr = maxsocadr;
                        var minsoc = data[index++];
                        BmsInstance.SummaryData.MINSOC = minsoc;
                        var minsocadr = data[index++];
                        BmsInstance.SummaryData.MINSOCAdr = minsocadr;
                        var maxsoh = data[index++];
                        BmsInstance.SummaryData.MAXSOH = maxsoh;
                        var maxsohadr = data[index++];
                        BmsInstance.SummaryData.MAXSOHAdr = maxsohadr;
                        var minsoh = data[index++];
                        BmsInstance.SummaryData.MINSOH = minsoh;
                        var minsohadr = data[index++];
                        BmsInstance.SummaryData.MINSOHAdr = minsohadr;
                        // Cycle counts are two bytes, each followed by a one-byte pack address.
                        var maxcycle = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXCycles = maxcycle;
                        var maxcycleadr = data[index++];
                        BmsInstance.SummaryData.MAXCyclesAdr = maxcycleadr;
                        ushort mincycle = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINCycles = mincycle;
                        var mincycleadr = data[index++];
                        BmsInstance.SummaryData.MINCyclesAdr = mincycleadr;
                        // Tenths of a kelvin: raw divided by 10, rounded to one place, minus 273.
                        // A raw 2981 gives 298.1 - 273 = 25.1.
                        var maxmoscell = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXMOSTemp = Math.Round(maxmoscell / 10.0, 1) - 273;
                        var maxmoscelladr = data[index++];
                        BmsInstance.SummaryData.MAXMOSTempAdr = maxmoscelladr;
                        var minmoscell = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINMOSTemp = Math.Round(minmoscell / 10.0, 1) - 273;
                        var minmoscelladr = data[index++];
                        BmsInstance.SummaryData.MINMOSTempAdr = minmoscelladr;
                        var maxenvcell = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXENVTemp = Math.Round(maxenvcell / 10.0, 1) - 273;
                        var maxenvcelladr = data[index++];
                        BmsInstance.SummaryData.MAXENVTempAdr = maxenvcelladr;
                        var minenvcell = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINENVTemp = Math.Round(minenvcell / 10.0, 1) - 273;
                        var minenvcelladr = data[index++];
                        BmsInstance.SummaryData.MINENVTempAdr = minenvcelladr;
                        // From the cell voltage extremes on, each location field is two bytes
                        // wide, unlike the one-byte pack addresses before it. The voltages
                        // themselves are stored raw.
                        var maxvol = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXVoltage = maxvol;
                        var maxvoladr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXVoltageAdr = maxvoladr;
                        var minvol = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINVoltage = minvol;
                        var minvoladr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINVoltageAdr = minvoladr;
                        // Cell temperature extremes use the same kelvin conversion as the MOS and
                        // environment values, with two-byte locations.
                        var maxcell = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXCellTemp = Math.Round(maxcell / 10.0, 1) - 273;
                        var maxcelladr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MAXCellTempAdr = maxcelladr;
                        var mincell = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINCellTemp = Math.Round(mincell / 10.0, 1) - 273;
                        var mincelladr = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.MINCellTempAdr = mincelladr;
                        // The layout ends with the averages: one byte each for SOC and SOH, then a
                        // two-byte cell temperature converted the same way.
                        var avgsoc = data[index++];
                        BmsInstance.SummaryData.AverageSOC = avgsoc;
                        var avgsoh = data[index++];
                        BmsInstance.SummaryData.AverageSOH = avgsoh;
                        var avgcelltemp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SummaryData.AverageCellTemp = Math.Round(avgcelltemp / 10.0, 1) - 273;
                    }
                    break;
                // Alarm and state frame. Everything runs inside the try block. An index beyond a
                // parsed array or a missing monitoring entry is logged (if SysConfig.Log is on)
                // and counted in errIndex instead of escaping.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsed with the same 0xFF command flag, address and info length as
                            // the analog frame.
                            PACKAlarms alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF,_rpack.adr, _rpack.InfoLen);
                            if (alarm != null && alarm.packs[0] != null)
                            {
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // The two equalisation state bytes are turned into per-cell flags.
                                // balance is indexed with the cell index, so it needs at least as
                                // many entries as there are cell alarms; otherwise the catch below
                                // handles the frame.
                                bool[] balance = BalancedStatus2Array(new byte[] { (byte)alarm.packs[0].EqualisationStates1, (byte)alarm.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the list built by the latest
                                // 0x42 frame has exactly as many cells. Before the first analog
                                // frame, or after a change in cell count, the cell part of this
                                // frame is skipped.
                                if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                    for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balance[i];
                                    }
                                // Temperature alarms follow the same equal-count rule against the
                                // temperature list.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                // State bits: ProtectStates2 bit 0x80 means full charge. In
                                // InstructionsStates, 0x02 is the charge MOS, 0x04 the discharge
                                // MOS, 0x80 the heater, 0x20 AC input and 0x01 limit. For
                                // InstructionsStates 0x26, the charge MOS, discharge MOS and AC
                                // input flags are true, and heater and limit are false.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 2) == 2);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 4) == 4);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarm.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarm.packs[0].InstructionsStates & 1) == 1;

                                // Charge or discharge direction comes from the sign of the current
                                // stored by the last analog frame. A current of exactly 0 sets
                                // both flags false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                // ControlStates bits 0x20 and 0x10 are inverted, so a set bit
                                // disables the LED alarm or the limit. The beep bit 0x01 further
                                // down is taken as it is.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarm.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarm.packs[0].ControlStates & 0x10) == 0x10));
                                // DefaultStatus is consumed by the first alarm frame. The inverted
                                // ControlStates bit 0x08 seeds SystemCfgs[3].Configs[1], and
                                // clearing the flag keeps later frames from overwriting that
                                // setting.
                                if (DefaultStatus)
                                {
                                    BmsInstance.SystemCfgs[3].Configs[1].BValue = !((alarm.packs[0].ControlStates & 8) == 8);
                                    DefaultStatus = false;
                                }
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 1) == 1);
                                // Fault, protection and warning texts are stored in the selected
                                // pack's slot and then copied into the Current properties. The
                                // protection text also takes InstructionsStates into account.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr((byte)alarm.packs[0].ErrStates);               
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr((byte)alarm.packs[0].ProtectStates1, (byte)alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr((byte)alarm.packs[0].AlarmStates1, (byte)alarm.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 8) == 8);
                                    DefaultStatus = false;
                                }

                                // Status is restored only after a frame whose first pack was
                                // parsed.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A frame whose first pack failed to parse is dropped and counted,
                                // and the status is not restored.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex?.ToString());
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }

                    break;
                // Software version: exactly the first 20 bytes are decoded as ASCII, with NULs and
                // spaces removed. A payload shorter than 20 bytes makes GetString throw.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var psw = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = psw;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        // Half of InfoLen is taken as the character count. The first 20 characters
                        // become the BMS code and any after them the pack code. InfoLen 80 gives
                        // 40 characters, split 20 and 20. With InfoLen 40 or less, only BMSInfo is
                        // updated and PACKInfo keeps its old value.
                        int length = _rpack.InfoLen / 2;
                        byte[] engineCodeBytes = new byte[20];
                        bool secondReq = false;
                        int strLen = length - 20;
                        byte[] batCodeBytes = new byte[Math.Max(strLen, 0)];
                        string engineCodeStr = string.Empty;
                        string batCodeStr = string.Empty;
                        for (int i = 0; i < length; i++)
                        {
                            if (i <= 19)
                            {
                                    // Each step takes character i of the whole payload decoded as
                                    // ASCII. The character count must not exceed the payload
                                    // length, or Substring throws.
                                    string a = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                engineCodeStr += a;
                            }
                            else
                            {
                                secondReq = true;
                                if ((i - 20) < strLen)
                                { 
                                    string a = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    batCodeStr += a;
                                }
                             }
                        }

                        // NULs and all spaces are removed from each code before it is stored.
                        engineCodeStr = engineCodeStr.Replace("\0", "").Replace(" ", "");
                        if (secondReq)
                        {
                            batCodeStr = batCodeStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = batCodeStr;
                        }

                        BmsInstance.BMSInfo = engineCodeStr;
                    }
                    break; // 读故障记录
                // One history record per frame. A null payload, an empty payload or a parse
                // exception each set IsReadBoardRecords to false. The break inside the empty check
                // leaves the switch.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }

                        try
                        {
                            var rx_buff = _rpack.Bytes;

                            // Record layout: 6 time bytes; a cell count followed by two bytes per
                            // cell; a temperature count followed by two bytes each; then current,
                            // total voltage, remaining and full capacity at two bytes each; five
                            // state bytes; and an optional instruction byte. Every record is
                            // tagged as pack 1.
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int ptr = 0;
                            var date = string.Empty;
                            // The first time byte is offset by 2000 and no part is zero-padded, so
                            // a minute byte of 7 prints as 7, unlike the padded clock text of
                            // 0xB1.
                            date += (rx_buff[ptr++] + 2000).ToString();
                            date += "-";
                            date += rx_buff[ptr++].ToString();
                            date += "-";
                            date += rx_buff[ptr++].ToString();
                            date += " ";
                            date += rx_buff[ptr++].ToString();
                            date += ":";
                            date += rx_buff[ptr++].ToString();
                            date += ":";
                            date += rx_buff[ptr++].ToString();

                            data.DataTime = date;
                            // Index is one more than the number of records already in BoardData,
                            // counted here before the add that is queued to the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;
                            // Each cell voltage is a raw two-byte value, kept unscaled.
                            var singleVolNum = rx_buff[ptr++];
                            for (int n = 0; n < singleVolNum; n++)
                            {
                                data.SingleBMSVoltages.Add((ushort)((rx_buff[ptr++] << 8) + rx_buff[ptr++]));
                            }

                            var temperatureNum = rx_buff[ptr++];
                            for (int n = 0; n < temperatureNum; n++)
                            {
                                // Same tenth-of-kelvin encoding as the analog frame, so 2980 gives
                                // 25.0.
                                var temp = ((ushort)((rx_buff[ptr++] << 8) + rx_buff[ptr++]) - 2730) / 10.0;

                                data.Temperatures.Add(temp);
                            }

                            // The Int16 cast keeps the sign: bytes FB 2E give -1234, stored as
                            // -12.34. Total voltage is unsigned and divided by 1000, and both
                            // capacities are multiplied by 10.
                            data.Current = (Int16)((rx_buff[ptr++] << 8) + rx_buff[ptr++]) / 100.0;
                            data.TotalVoltage = ((UInt16)((rx_buff[ptr++] << 8) + rx_buff[ptr++])) / 1000.0;                  
                            data.RemainingCapacity = (UInt16)((rx_buff[ptr++] << 8) + rx_buff[ptr++]) * 10;
                            data.FullCapacity = (UInt16)((rx_buff[ptr++] << 8) + rx_buff[ptr++]) * 10;
                            // SOC is recomputed from the two capacities rather than read from the
                            // record. It is rounded to a whole number and clamped to 0 through
                            // 100.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            data.SOC = soc;

                            // Five state bytes in fixed order: two protection bytes, one fault
                            // byte and two alarm bytes.
                            var protectFirstState = rx_buff[ptr++];
                            var protectSecondState = rx_buff[ptr++];
                            var faultState = rx_buff[ptr++];
                            var alarmFirstState = rx_buff[ptr++];
                            var alarmSecondState = rx_buff[ptr++];
                            var orderState = (byte)0;
                            // The instruction byte is optional. It is read only if at least one
                            // byte remains; otherwise 0 goes to GetProtectStr.
                            if (rx_buff.Count() >= ptr + 1)
                                orderState = rx_buff[ptr++];


                            // Max and Min throw on a record with no cells, which lands in the
                            // catch and stops reading.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;

                            data.ErrMsg = GetFaultStr(faultState);
                            data.ProtectMsg = GetProtectStr(protectFirstState, protectSecondState, orderState);
                            data.WarnningMsg = GetAlarmStr(alarmFirstState, alarmSecondState);

                            // While isGenedSaveRecordsCloumn is false, this record's cell and
                            // temperature counts are sent under the GenBoardColumn token. The flag
                            // is not set here, so the message repeats for every record until it is
                            // set elsewhere.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count())
                                    , "GenBoardColumn"
                                    );

                            }
                            // The add and the ScrollLast1 message are queued to the UI thread, or
                            // run at once if this call is already on it.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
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
                // Clock read. The bytes are year offset by 2000, then month, day, hour, minute and
                // second. Each after the first is padded to two digits, so 9 becomes "09". The six
                // bytes are not length-checked.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rx_buff = _rpack.Bytes;
                        string time = string.Empty;
                        time += (rx_buff[0] + 2000).ToString();
                        time += "-";
                        time += rx_buff[1].ToString("D2");
                        time += "-";
                        time += rx_buff[2].ToString("D2");
                        time += " ";
                        time += rx_buff[3].ToString("D2");
                        time += ":";
                        time += rx_buff[4].ToString("D2");
                        time += ":";
                        time += rx_buff[5].ToString("D2");
                        BmsInstance.BMSTime = time;
                        // ShowSuccess is raised for one second on a thread-pool task, so the sleep
                        // does not block this method.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Parameter transfer in 15 steps. Some codes only acknowledge a write and set the
                // Writing label; their partners carry values read back and set the Reading label.
                // Here a non-zero num clears ShowExecuting and raises ShowErr for two seconds. In
                // either case ReadStatu shows step 1 of 15.
                case 0xD0:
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Step 1 read into FormCfg1[0]: one enable byte, three two-byte values in
                // thousandths and a one-byte delay, 8 bytes in all. The values are parsed even
                // when num reports an error.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0;
                        // The first value goes to the warning field and the second to the protect
                        // field. Dividing by 1000 with three decimals turns 3650 into "3.650".
                        var overVoltProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(overVoltProt / 1000.0,3).ToString("F3"));
                        var overVoltWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(overVoltWarn / 1000.0, 3).ToString("F3"));
                        var overVoltRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(overVoltRelease / 1000.0, 3).ToString("F3"));
                        // The delay byte is multiplied by 100, so 10 becomes "1000".
                        var overDelay = data[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue(((overDelay) * 100).ToString());


                    }
                    break;
                // Write acknowledgement for step 2, with the same status handling as step 1.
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
                // Step 2 read into FormCfg1[1], using the same 8-byte layout as step 1.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0;
                        var lowerVoltProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(lowerVoltProt / 1000.0, 3).ToString("F3"));
                        var lowerVoltWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(lowerVoltWarn / 1000.0, 3).ToString("F3"));
                        var lowerVoltRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(lowerVoltRelease / 1000.0, 3).ToString("F3"));
                        var underDelay = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue(((underDelay) * 100).ToString());

                    }
                    break;
                // This acknowledgement is labelled step 4, while 0xD6 and 0xD7 are labelled step
                // 3, so the step numbers do not follow the command codes.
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
                // Step 4 read into FormCfg1[2], using the same 8-byte layout.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0;
                        var VoltDiffProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(VoltDiffProt / 1000.0, 3).ToString("F3"));
                        var VoltDiffWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(VoltDiffWarn / 1000.0, 3).ToString("F3"));
                        var VoltDiffRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(VoltDiffRelease / 1000.0, 3).ToString("F3"));
                        var VoltDiffDelay = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue(((VoltDiffDelay) * 100).ToString());

                    }
                    break;
                // Write acknowledgement labelled step 3.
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
                // Step 3 read into FormCfg1[3], using the same layout as step 1.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0;
                        var SinVoltProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(SinVoltProt / 1000.0, 3).ToString("F3"));
                        var SinVoltWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(SinVoltWarn / 1000.0, 3).ToString("F3"));
                        var SinVoltRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(SinVoltRelease / 1000.0, 3).ToString("F3"));
                        var SinVoltDelay = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue(((SinVoltDelay) * 100).ToString());

                    }
                    break;

                // Write acknowledgement for step 5.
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
                // Step 5 read into BmsCfgs[0]: an enable byte, two unscaled two-byte values and a
                // delay byte multiplied by 100, 6 bytes in all. Unlike the FormCfg1 pages, the
                // values go to Configs as numbers through SetValue, not as formatted strings.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0;
                        var overVoltProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(overVoltProt);
                        var overVoltWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(overVoltWarn);
                        var overVoltDelay = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(overVoltDelay * 100);
                    }
                    break;

                // Write acknowledgement for step 6.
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
                // Step 6 read into BmsCfgs[2]: an enable byte, two signed two-byte values stored
                // as magnitudes, then a delay byte multiplied by 100.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
                        // The Int16 cast keeps the sign and Math.Abs drops it, so FF 38 is -200
                        // and is stored as 200. A raw 80 00 is -32768, whose magnitude does not
                        // fit in Int16, so Math.Abs throws OverflowException.
                        var overCurrentProt = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(overCurrentProt));
                        var overCurrentWarn = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(overCurrentWarn));
                        var overCurrentDelay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(overCurrentDelay * 100);
                    }
                    break;
                // Write acknowledgement for step 9.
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
                // Step 9 read: one enable byte shared by FormCfg2[0] and FormCfg2[2], then two
                // groups of three temperatures, 13 bytes in all.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0;
                        // Tenths of a kelvin: raw divided by 10, rounded to two places, minus 273,
                        // shown with two decimals. A raw 3231 gives "50.10".
                        var tempWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(tempWarn / 10.0, 2) - 273.00).ToString("F2"));
                        var tempProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tempProt / 10.0, 2) - 273.00).ToString("F2"));
                        var tempRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tempRelease / 10.0, 2) - 273.00).ToString("F2"));

                        // FormCfg2[2] has no enable byte of its own and copies the one read for
                        // FormCfg2[0].
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var tempWarn1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tempWarn1 / 10.0, 2) - 273.00).ToString("F2"));
                        var tempProt1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tempProt1 / 10.0, 2) - 273.00).ToString("F2"));
                        var tempRelease1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tempRelease1 / 10.0, 2) - 273.00).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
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
                // Step 10 read: the same 13-byte layout as step 9, into FormCfg2[1] and
                // FormCfg2[3], which share one enable byte.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0;
                        var tempWarn = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(tempWarn / 10.0, 2) - 273.00).ToString("F2"));
                        var tempProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tempProt / 10.0, 2) - 273.00).ToString("F2"));
                        var tempRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tempRelease / 10.0, 2) - 273.00).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var tempWarn1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tempWarn1 / 10.0, 2) - 273.00).ToString("F2"));
                        var tempProt1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tempProt1 / 10.0, 2) - 273.00).ToString("F2"));
                        var tempRelease1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tempRelease1 / 10.0, 2) - 273.00).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7.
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
                // Step 7 read adds to BmsCfgs[2], which step 6 also fills. It has no enable byte:
                // a signed two-byte value stored as a magnitude, then a delay byte multiplied by
                // 25, so 8 gives 200.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var shortCircuitCurrentWarn = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(shortCircuitCurrentWarn));
                        var shortCircuitCurrentdelay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(shortCircuitCurrentdelay * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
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
                // Step 11 read: a single delay byte, multiplied by 25, into BmsCfgs[2].Configs[5].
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var underCurrentdelay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(underCurrentdelay * 25);
                    }
                    break;
                // Write acknowledgement for step 13; its read partner is 0xA0.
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
                // Step 13 read into BmsCfgs[3]: a two-byte value in thousandths and an unscaled
                // two-byte value, 4 bytes. The double cast keeps the fraction, so 3400 gives 3.4
                // where integer division would give 3.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var balanceBegin = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((double)balanceBegin / 1000);
                        var balanceOpenDiff = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(balanceOpenDiff);

                    }
                    break;
                // Write acknowledgement for step 12; its read partner is 0xB6.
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
                // Step 12 read into BmsCfgs[3].Configs[0] and [1], using the same 4-byte layout as
                // step 13.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var balanceThre = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((double)balanceThre / 1000);
                        var balanceTime = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceTime);

                    }
                    break;
                // Write acknowledgement for step 8.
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
                // Step 8 read into BmsCfgs[1]: a two-byte value in thousandths, an unscaled
                // two-byte value and one single byte, 5 bytes in all.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var charge = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((double)charge / 1000);
                        var cycleCharge = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cycleCharge);
                        var accumulateCharge = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(accumulateCharge);

                    }
                    break;
                // Write acknowledgement for step 14.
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
                // Step 14 read into FormCfg2[4]: an enable byte and three temperatures in the step
                // 9 encoding, 7 bytes.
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
                        byte[] data = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0;
                        var TempReleaseValue = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(TempReleaseValue / 10.0, 2) - 273.00).ToString("F2"));
                        var lowTempProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(lowTempProt / 10.0, 2) - 273.00).ToString("F2"));
                        var lowTempRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(lowTempRelease / 10.0, 2) - 273.00).ToString("F2"));

                    }
                    break;

                // Final write acknowledgement. ShowExecuting is cleared whatever num says, and
                // emptying ReadStatu removes the progress label.
                case 0xE6:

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
                        BmsInstance.ReadStatu = string.Empty;

                    }
                    break;
                // Final read. ShowExecuting and the progress label are cleared before parsing.
                // FormCfg2[6] and FormCfg2[5] are then filled from one shared enable byte and two
                // groups of three temperatures, 13 bytes in all.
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
                        BmsInstance.ReadStatu = string.Empty;

                        byte[] data = _rpack.Bytes;

                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0;
                        var TempReleaseValue = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(TempReleaseValue / 10.0, 2) - 273.00).ToString("F2"));
                        var lowTempProt = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(lowTempProt / 10.0, 2) - 273.00).ToString("F2"));
                        var lowTempRelease = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(lowTempRelease / 10.0, 2) - 273.00).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var TempReleaseValue1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(TempReleaseValue1 / 10.0, 2) - 273.00).ToString("F2"));
                        var lowTempRelease1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowTempRelease1 / 10.0, 2) - 273.00).ToString("F2"));
                        var lowTempRelease2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowTempRelease2 / 10.0, 2) - 273.00).ToString("F2"));
                    }
                    break;
                // Three two-byte values, each multiplied by 10, go to SystemCfgs[5] through its
                // SetValue property, and ShowSuccess is raised for one second. num is not checked
                // in this branch.
                case 0xA6:


                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var SOCDegree = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = SOCDegree * 10;
                        var CapacityMAX = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = CapacityMAX * 10;
                        var CapacityMIN = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = CapacityMIN * 10;
                        Task.Factory.StartNew(() =>
                          {
                              BmsInstance.ShowSuccess = true;
                              System.Threading.Thread.Sleep(1000);
                              BmsInstance.ShowSuccess = false;
                          });


                    }
                    break;
                case 0xED:   //SCM地址写入


                    // A two-byte value is stored into SystemCfgs[3].Configs[0], followed by a
                    // one-second success flag; num is not checked.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        var Address = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Address;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });


                    }
                    break;

                case 0xEB: //协议选择

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] data = _rpack.Bytes;
                        int index = 0;
                        // Only an exact 3-byte payload is read: CAN code, RS485 code and mode. Any
                        // other length sets all three settings to -1.
                        if (data.Length == 3)
                        {
                            byte can = data[index++];
                            byte rs485 = data[index++];
                            BmsInstance.ProtocolSetting.Mode = data[index++];
                            // Each code is mapped to its position in its code table. If several
                            // entries share a code, the last one wins, and an unknown code leaves
                            // the previous selection. With CAN codes 1 and 5, a code of 5 gives
                            // CanProtocol 1.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                }
                            }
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
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                    }
                    break;

                // Success here is judged from the content. When num is 0 and the payload is longer
                // than 25 bytes and starts with 0xE5, its first 25 bytes are compared with the
                // fixed prefix: a match raises ShowSuccess and a mismatch raises ShowErr. Any
                // other payload raises neither flag.
                case 0xFF:

                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] d = _rpack.Bytes;
                            if (d.Length > 25 && d[0] == 0xE5)
                            {
                                byte[] check = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (d.Take(25).SequenceEqual(check))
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
                // Any command without its own branch is treated as a plain acknowledgement: a
                // non-zero num raises ShowErr for two seconds, and zero raises ShowSuccess for
                // one.
                default:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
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
