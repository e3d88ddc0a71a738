/*
 * Decodes replies from a battery management system on a serial link and copies the decoded values
 * into the shared BmsInstance model that the monitoring and settings screens read. AnalyseData
 * receives one parsed RecivePack and switches on its command byte. For each known reply it reads
 * big-endian fields from Bytes, scales them, and writes them to one of three places: the selected
 * pack's monitoring entry, the alarm and state flags, or the protection and configuration tables.
 * Changes to bound collections are queued to the UI thread, while success and error banners are
 * raised and cleared on thread-pool tasks. The analog reply (0x42) builds the cell and temperature
 * lists that the alarm reply (0x44) later decorates, so alarm flags only land after an analog
 * reply with matching counts.
 */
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
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class BS_PACE_232_XH_V10 : RS232Protocal
    {
        /// <summary>
        /// Command codes of the replies AnalyseData handles: the standard PACE requests of CommunicationLink.
        /// The handlers match those the other BS_PACE_232 versions give these codes (same order, same bodies,
        /// same "(n/15)" steps of the parameter transfer).
        /// </summary>
        public static class Constants
        {
            public const byte GET_PROTOCAL_VER = 0x00;
            /// <summary>
            /// Slave-count reply; the handler sizes the pack list from its first payload byte.
            /// </summary>
            public const byte GET_SLAVE_NUM = 0x90;
            public const byte SIMULATION_QUANTITY = 0x42;
            public const byte ALARM_STATUS = 0x44;
            public const byte SOFTWARE_VERSION = 0xC1;
            public const byte HARDWARE = 0xC2;
            /// <summary>
            /// Board-record reply; each reply adds one stored record to BoardData, and an empty
            /// payload clears IsReadBoardRecords.
            /// </summary>
            public const byte READ_BOARD_RECORDS = 0xA1;
            public const byte READ_TIME = 0xB1;
            /// <summary>
            /// Codes 0xD0 to 0xE7 come in pairs, an even save code followed by its odd read code,
            /// and each pair belongs to one numbered step of the parameter transfer.
            /// </summary>
            public const byte SAVE_SYSTEM_PROTECT = 0xD0;
            public const byte READ_SYSTEM_PROTECT = 0xD1;
            public const byte SAVE_CELLTEMP_PROTECT = 0xD2;
            public const byte READ_CELLTEMP_PROTECT = 0xD3;
            public const byte SAVE_SOCSOH_PROTECT = 0xD4;
            public const byte READ_SOCSOH_PROTECT = 0xD5;
            public const byte SAVE_VOLTAGE_PROTECT = 0xD6;
            public const byte READ_VOLTAGE_PROTECT = 0xD7;
            public const byte SAVE_AVG = 0xD8;
            public const byte READ_AVG = 0xD9;
            public const byte SAVE_VOCCOC = 0xDA;
            public const byte READ_VOCCOC = 0xDB;
            public const byte SAVE_ENVTEMP_PROTECT = 0xDC;
            public const byte READ_ENVTEMP_PROTECT = 0xDD;
            public const byte SAVE_MOSTEMP_PROTECT = 0xDE;
            public const byte READ_MOSTEMP_PROTECT = 0xDF;
            public const byte SAVE_BALCUR = 0xE2;
            public const byte READ_BALCUR = 0xE3;
            public const byte SAVE_BALSTART = 0xE4;
            public const byte READ_BALSTART = 0xE5;
            /// <summary>
            /// These three pairs do not follow the even/odd rule: the save and read codes are
            /// 0xA8/0xA0, 0xB5/0xB6 and 0xAE/0xAF.
            /// </summary>
            public const byte SAVE_DOCV = 0xA8;
            public const byte READ_DOCV = 0xA0;
            public const byte SAVE_DOV = 0xB5;
            public const byte READ_DOV = 0xB6;
            public const byte SAVE_DUCV = 0xAE;
            public const byte READ_DUCV = 0xAF;
            public const byte SAVE_ENVDIFF_PROTECT = 0xE0;
            public const byte READ_ENVDIFF_PROTECT = 0xE1;
            public const byte SAVE_BOARDTEMP_PROTECT = 0xE6;
            public const byte READ_BOARDTEMP_PROTECT = 0xE7;
            /// <summary>
            /// The 0xA6, 0xED and 0xEB reads sit outside the numbered steps; the first two flash
            /// the success banner and 0xEB fills the protocol settings.
            /// </summary>
            public const byte READ_SYSTEM_PROTECT_PARAM = 0xA6;
            public const byte READ_OPT_MAX_CHGCURRENT = 0xED;
            public const byte READ_PROTOCOL = 0xEB;
            /// <summary>
            /// Replies under this code carry a sub-type in their first payload byte, and
            /// AnalyseData branches on that byte rather than on the command alone.
            /// </summary>
            public const byte READ_OTHERINT_BOARD_PROTECT = 0xFF;
        }


        /// <summary>
        /// Handles one reply at a time and returns nothing. Every branch first requires a non-null
        /// Bytes payload, so a reply without payload is ignored, except for 0xA1, where it also
        /// ends board-record reading. Monitoring entries are chosen by BmsInstance.SelectPack, not
        /// by the reply address, and any command code without its own case falls to the default
        /// branch, which treats the reply as the answer to a write.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                //协议编号
                case Constants.GET_PROTOCAL_VER:
                    // The version text is taken only from payloads of at least 20 bytes. The whole
                    // payload is decoded as ASCII and then NUL padding and spaces are removed, so
                    // a 24-byte reply keeps all 24 characters before trimming.
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            // RestoreStatus is called only on an accepted reply; shorter replies
                            // leave BmsInstance.OldProtocol unchanged and skip it.
                            GlobalMaster.RestoreStatus();
                            var ver = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                            BmsInstance.OldProtocol = ver;
                        }
                    }
                    break;
                //获取从机数量
                case Constants.GET_SLAVE_NUM:
                    // Precondition: the payload holds at least one byte, since its first byte is
                    // passed to InitPACKS as the pack count without a length check.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);

                        // Once the pack list is built, the communication counter and the timeout
                        // count for the pack selected in SerialConnectViewModel are reset to zero,
                        // and TaskManager.Analysed is set to true.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                //模拟量
                case Constants.SIMULATION_QUANTITY:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload, and its second argument is true when the
                        // first PACKCOMMAND byte is 0xFF. Only the first decoded pack (index 0) is
                        // used, and the guard skips all updates when parsing yields no such pack.
                        var anas = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xff, _rpack.adr, _rpack.InfoLen);
                        var packindex = 0;
                        if (anas != null && anas.packs != null && anas.packs.Length > packindex && anas.packs[packindex] != null)
                        {
                            // The replying address is recorded before the voltage cross-check, so
                            // it is kept even when the reply is later discarded.
                            BmsInstance.CurrentAdr = _rpack.adr;

                            #region 更新BMS 数据
                            //Update BMS 数据

                            var caculateVoltage = 0d;
                            // The cell voltages are summed to cross-check the pack total reported
                            // in the same reply.
                            foreach (var voltage in anas.packs[packindex].SingleBatteryVoltages)
                            {
                                caculateVoltage += voltage;
                            }

                            // A reply is discarded when the cell sum lies outside 80 %–120 % of
                            // the reported pack voltage, both in the same raw units. Example: a
                            // reported total of 52000 accepts sums from 41600 to 62400. A sum of
                            // 40000 is dropped, logged when logging is on, and counted in
                            // TaskManager.errIndex, and the early return skips RestoreStatus and
                            // every model update.
                            if (caculateVoltage < anas.packs[packindex].PackAllVoltage * 0.8d || caculateVoltage > anas.packs[packindex].PackAllVoltage * 1.2d)
                            {

                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }

                            // SelectPack is used as a one-based index, so pack 1 fills
                            // MonitoringData[0]. Raw voltages are divided by 1000 and currents by
                            // 100: 52300 becomes 52.3 and -1550 becomes -15.5.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = anas.packs[packindex].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = anas.packs[packindex].PackCurrent / 100.0;
                            // SOH, SOC, the cycle count and both capacities are copied without
                            // scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = anas.packs[packindex].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = anas.packs[packindex].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = anas.packs[packindex].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = anas.packs[packindex].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = anas.packs[packindex].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = anas.packs[packindex].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = anas.packs[packindex].IndependentCurrent / 100.0;

                            // Cell data is refreshed only when the reply reports at least one
                            // cell; with zero cells, the previous list, extremes and difference
                            // stay as they were.
                            if (anas.packs[packindex].BatteryNum > 0)
                            {
                                // The cell list is a UI-bound observable collection, so it is
                                // rebuilt through the dispatcher. This lambda may run after the
                                // lines below have already set the extremes.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When a list already exists, each cell's Alarm and IsBalanced
                                    // flags are saved first, because those come from the 0x44
                                    // reply and not from this one. The rebuilt list reuses them by
                                    // position.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var isBalanceds = new ObservableCollection<bool>();
                                        foreach (var sb in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(sb.Alarm);
                                            isBalanceds.Add(sb.IsBalanced);
                                        }
                                        // Clearing and refilling happen in the same UI-thread
                                        // callback that saved the flags.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the new cell count does
                                        // not exceed the saved count. Example: 16 old cells and 16
                                        // new cells keep all flags, while 16 old and 17 new give
                                        // every cell the default alarm and a false balance state.
                                        // New entries are numbered from 1.
                                        for (int i = 0; i < anas.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, anas.packs[0].SingleBatteryVoltages[i],
                                                (anas.packs[0].BatteryNum <= alarms.Count ? alarms[i] : default(PACKData.AlarmEnum)), (anas.packs[0].BatteryNum <= isBalanceds.Count ? isBalanceds[i] : false), false));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous cells, the list is built from voltages
                                        // alone, numbered from 1, using the SingleBatteryVoltage
                                        // constructor without alarm or balance arguments.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < anas.packs[packindex].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, anas.packs[packindex].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });

                                // Extremes are computed on the receiving thread from the parsed
                                // array, not from the rebuilt list. Array.IndexOf returns the
                                // first match, so when the maximum sits at array positions 1 and 2
                                // the reported index is 2. The difference is simply maximum minus
                                // minimum, e.g. 3350 - 3300 = 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = anas.packs[packindex].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = anas.packs[packindex].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(anas.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(anas.packs[packindex].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are refreshed only when at least one sensor is
                            // reported, and like the cells the list is rebuilt on the UI thread.
                            if (anas.packs[packindex].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Existing temperature alarms are saved by position so the
                                    // rebuild keeps what the last 0x44 reply set. Unlike the cell
                                    // list, each entry falls back to the default alarm only where
                                    // its own position is beyond the saved count.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < anas.packs[packindex].TemperatureNum; i++)
                                        {
                                            // The last two sensors become the MOS and environment
                                            // entries, and the rest are numbered cell sensors. Raw
                                            // values are in tenths offset by 2730, so 2980 gives
                                            // (2980 - 2730) × 0.1 = 25.0. With four sensors,
                                            // entries 0 and 1 are numbered 1 and 2, entry 2 is MOS
                                            // and entry 3 is environment; with one sensor, it
                                            // becomes the environment entry.
                                            if (i < anas.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((anas.packs[packindex].Temperatures[i] - 2730) * 0.1), 1), (i < alarms.Count() ? alarms[i] : default(PACKData.AlarmEnum))));
                                            }
                                            else if (i == anas.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((anas.packs[packindex].Temperatures[i] - 2730) * 0.1), 1), (i < alarms.Count() ? alarms[i] : default(PACKData.AlarmEnum))));
                                            }
                                            else if (i == anas.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((anas.packs[packindex].Temperatures[i] - 2730) * 0.1), 1), (i < alarms.Count() ? alarms[i] : default(PACKData.AlarmEnum))));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Same labelling and conversion as above, but without
                                        // alarm values, for the first build of the list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < anas.packs[packindex].TemperatureNum; i++)
                                        {
                                            if (i < anas.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((anas.packs[packindex].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == anas.packs[packindex].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((anas.packs[packindex].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                            else if (i == anas.packs[packindex].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((anas.packs[packindex].Temperatures[i] - 2730) * 0.1), 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // The selected pack's entry is published as the current monitoring
                            // data once its scalar fields are set; the queued list rebuilds may
                            // still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            #endregion

                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when parsing yielded no first pack: the reply is logged if
                            // logging is on and counted in errIndex, and no model value changes.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                //告警状态
                case Constants.ALARM_STATUS:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The whole alarm decode sits in a try block. A malformed payload or
                            // an out-of-range index is logged when logging is on and counted in
                            // errIndex, instead of leaving AnalyseData with an exception.
                            try
                            {
                                // PACKAlarms parses the payload, and only its first pack is
                                // applied, to the slot chosen by SelectPack.
                                var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                var packindex = 0;
                                if (alarms != null && alarms.packs[packindex] != null)
                                {
                                    BmsInstance.CurrentAdr = _rpack.adr;

                                    BmsInstance.VAlarm = alarms.packs[packindex].PACKAllVoltage;
                                    // BalancedStatus2Array is given the two equalisation bytes,
                                    // and its result is read below by cell position.
                                    var equArray = BalancedStatus2Array(new byte[] { alarms.packs[packindex].EqualisationStates1, alarms.packs[packindex].EqualisationStates2 });
                                    // Per-cell alarms and balance flags are copied only when the
                                    // current cell list, built by the last 0x42 reply, has exactly
                                    // as many entries as the alarm array; with 16 cells listed and
                                    // 15 alarms, nothing is copied. This keeps alarm position i
                                    // aligned with cell i + 1.
                                    if (alarms.packs[packindex].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[packindex].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[packindex].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[packindex].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equArray[i];
                                        }
                                    }

                                    // Temperature alarms follow the same rule and are copied only
                                    // when their count matches the list built from the analog
                                    // reply.
                                    if (alarms.packs[packindex].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[packindex].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarms.packs[packindex].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[packindex].TemperatureAlarms[i];
                                        }
                                    }

                                    // Bit 7 (0x80) of the second protection byte marks a full
                                    // charge.
                                    BmsInstance.PackStates.FullyCharge = (alarms.packs[packindex].ProtectStates2 & 0x80) == 0x80;

                                    // InstructionsStates is a bit field: 0x02 charge MOS, 0x04
                                    // discharge MOS, 0x80 heater, 0x20 AC input and 0x01 limit.
                                    // For example, 0x06 turns both MOS states on and leaves the
                                    // heater, AC input and limit flags off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[packindex].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.Heater = (alarms.packs[packindex].InstructionsStates & 0x80) == 0x80;
                                    // ControlStates bits: 0x40 means system lock enabled and 0x01
                                    // beep alarm enabled. Bits 0x20 and 0x10 are inverted, so a
                                    // set bit means the LED alarm or limiting is disabled.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                    BmsInstance.PackStates.ACin = (alarms.packs[packindex].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (alarms.packs[packindex].InstructionsStates & 0x01) == 0x01;
                                    // The charge and discharge current states come from the sign
                                    // of SelectCurrent, set by the last analog reply rather than
                                    // by this payload; a current of zero clears both.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[packindex].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[packindex].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[packindex].ControlStates & 0x01) == 0x01);
                                    // Fault, protection and warning texts are built from the
                                    // status bytes and stored per pack under the one-based
                                    // SelectPack. They are then copied to the Current* properties.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[packindex].ErrStates, alarms.packs[packindex].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[packindex].ProtectStates1, alarms.packs[packindex].ProtectStates2, alarms.packs[packindex].InstructionsStates);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[packindex].AlarmStates1, alarms.packs[packindex].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                    // One-shot: the first alarm reply while DefaultStatus is set
                                    // writes system config 0x99_0809 from the inverted 0x08 bit of
                                    // ControlStates. It then clears the flag, so later replies
                                    // leave that config alone.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    // RestoreStatus runs only when the alarms were applied; both
                                    // failure branches skip it.
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
                                    // Parsing produced a null result or no first pack, so the
                                    // reply is dropped and counted in errIndex.
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog($"解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                            }
                            catch (Exception e)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，"+ e);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }

                    break;
                //软件版本
                case Constants.SOFTWARE_VERSION:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Only a payload of exactly 20 bytes is accepted; other lengths leave
                            // SoftWareVersion unchanged and skip RestoreStatus. NUL padding and
                            // spaces are removed from the ASCII text before it is stored.
                            if (_rpack.Bytes.Length == 20)
                            {
                                GlobalMaster.RestoreStatus();

                                var ver = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SoftWareVersion=ver;
                                BmsInstance.CurrentAdr = _rpack.adr;
                            }
                        }
                    }
                    break;
                //获取硬件、总线2.0地址、机架ID
                case Constants.HARDWARE:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // This handler records the address and calls RestoreStatus before
                            // decoding, without checking the payload length first.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            GlobalMaster.RestoreStatus();
                            // The character count is half of InfoLen. The first 20 characters form
                            // BMSInfo, and characters from position 20 up to that count form
                            // PACKInfo, which is written only when the count exceeds 20. Example:
                            // InfoLen 80 gives 40 characters, 20 for each string, while InfoLen 40
                            // gives BMSInfo only and leaves PACKInfo unchanged. Substring needs
                            // the payload to hold at least that many bytes.
                            var len = _rpack.InfoLen / 2;
                            bool bms = false;
                            int blen = len - 20;

                            string str = string.Empty;
                            string pstr = string.Empty;
                            for (int i = 0; i < len; i++)
                            {
                                if (i <= 19)
                                {
                                    var r = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    str += r;
                                }
                                else
                                {
                                    bms = true;
                                    if (i - 20 < blen)
                                    {
                                        var r = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        pstr += r;
                                    }
                                }

                            }
                            // NUL padding and every space are stripped from both strings before
                            // storing, so spaces inside the text disappear too.
                            str = str.Replace("\0", "").Replace(" ", "");
                            if (bms)
                            {
                                pstr = pstr.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = pstr;
                            }
                            BmsInstance.BMSInfo = str;

                        }
                    }
                    break;
                //读板级告警时数据
                case Constants.READ_BOARD_RECORDS:
                    if (_rpack.Bytes != null)
                    {
                        // An empty payload clears IsReadBoardRecords and adds nothing;
                        // RestoreStatus has already run by then.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        // Any exception while walking the record, such as too few bytes or an
                        // empty cell list reaching Max, also clears IsReadBoardRecords. Records
                        // already added stay in BoardData.
                        try
                        {
                            var rec = _rpack.Bytes;
                            var sbd = new SinglePackData();
                            // Every record is labelled pack 1, whichever pack is selected.
                            sbd.PackNo = 1;
                            int index = 0;
                            string dt = string.Empty;
                            // The first six bytes are year-since-2000, month, day, hour, minute
                            // and second, joined without zero padding. Single-digit fields
                            // therefore appear as one digit, unlike the 0xB1 time reply, which
                            // pads to two.
                            dt += (rec[index++] + 2000).ToString();
                            dt += "-";
                            dt += rec[index++].ToString();
                            dt += "-";
                            dt += rec[index++].ToString();
                            dt += " ";
                            dt += rec[index++].ToString();
                            dt += ":";
                            dt += rec[index++].ToString();
                            dt += ":";
                            dt += rec[index++].ToString();
                            sbd.DataTime = dt;

                            // Index is one more than the number of records already in BoardData at
                            // decode time.
                            sbd.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte precedes the cell voltages, each a big-endian 16-bit
                            // value. With a count of 0, no voltages follow and the later Max call
                            // throws into the catch below.
                            var btLen = rec[index++];
                            for (int i = 0; i < btLen; i++)
                            {
                                sbd.SingleBMSVoltages.Add((UInt16)((rec[index++] << 8) + rec[index++]));
                            }

                            // A second count byte precedes the temperatures, each converted as
                            // (raw - 2730) / 10, so 3030 becomes 30.0.
                            var ptLen = rec[index++];
                            for (int i = 0; i < ptLen; i++)
                            {
                                var t = (((UInt16)((rec[index++] << 8) + rec[index++])) - 2730) / 10.0;
                                sbd.Temperatures.Add(t);
                            }
                            // Next come the current, read as signed and divided by 100 (0xFF9C
                            // reads as -100 and gives -1.0), then the total voltage divided by
                            // 1000, then the remaining and full capacities, each multiplied by 10.
                            sbd.Current = (Int16)((rec[index++] << 8) + rec[index++]) / 100.0;
                            sbd.TotalVoltage = (UInt16)((rec[index++] << 8) + rec[index++]) / 1000.0;
                            sbd.RemainingCapacity = ((UInt16)((rec[index++] << 8) + rec[index++])) * 10;
                            sbd.FullCapacity = ((UInt16)((rec[index++] << 8) + rec[index++])) * 10;
                            // SOC is remaining over full capacity as a rounded percentage clamped
                            // to 0–100, so 4500 of 5000 gives 90. A full capacity of 0 yields
                            // infinity, clamped to 100, or NaN when remaining is also 0, which
                            // neither clamp changes.
                            double soc = Math.Round((double)sbd.RemainingCapacity / ((double)sbd.FullCapacity) * 100.0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            sbd.SOC = soc;
                            // Five status bytes follow in fixed order. The control byte is read
                            // only if one more byte remains; otherwise it stays 0.
                            byte prot1 = rec[index++];
                            byte prot2 = rec[index++];
                            byte err1 = rec[index++];
                            byte err1_2 = rec[index++];
                            byte instru = rec[index++];
                            byte control = 0;
                            if (rec.Count() >= (index + 1))
                            {
                                control = rec[index++];
                            }
                            sbd.SingleMaxVoltage = sbd.SingleBMSVoltages.Max();
                            sbd.SingleMinVoltage = sbd.SingleBMSVoltages.Min();
                            sbd.SingleVoltageDiff = sbd.SingleMaxVoltage - sbd.SingleMinVoltage;
                            // The record texts combine the bytes differently from the 0x44
                            // handler. The fault text uses only the first error byte, the
                            // protection text takes the control byte as its third argument, and
                            // the warning text is built from the second error byte and the
                            // instruction byte.
                            sbd.ErrMsg = GetFaultStr(err1, 0);
                            sbd.ProtectMsg = GetProtectStr(prot1, prot2, control);
                            sbd.WarnningMsg = GetAlarmStr(err1_2, instru);
                            // Until isGenedSaveRecordsCloumn is set, each record sends a
                            // GenBoardColumn message carrying its cell and temperature counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(sbd.SingleBMSVoltages.Count(), sbd.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added to BoardData on the UI thread, followed by a
                            // ScrollLast1 message.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(sbd);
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
                        // A null payload also ends board-record reading, with no RestoreStatus
                        // call.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                //读BMS系统时间
                case Constants.READ_TIME:
                    // The payload must hold at least six bytes: year-since-2000, then month, day,
                    // hour, minute and second, each padded to two digits with D2 so 7 becomes 07.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rec = _rpack.Bytes;
                        string dt = string.Empty;
                        dt += (rec[0] + 2000).ToString();
                        dt += "-";
                        dt += rec[1].ToString("D2");
                        dt += "-";
                        dt += rec[2].ToString("D2");
                        dt += " ";
                        dt += rec[3].ToString("D2");
                        dt += ":";
                        dt += rec[4].ToString("D2");
                        dt += ":";
                        dt += rec[5].ToString("D2");

                        BmsInstance.BMSTime = dt;
                        // The success banner is shown for one second on a thread-pool task, so the
                        // Sleep blocks that task's thread and not the caller.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //系统参数保护配置
                case Constants.SAVE_SYSTEM_PROTECT:
                    // Write acknowledgement for step 1 of the parameter transfer. A non-zero num
                    // is handled as an error result: the executing indicator is cleared and the
                    // error banner shows for two seconds. ReadStatu advances to the step number
                    // whatever num holds.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Read reply for step 1. After the same error handling, the payload is parsed even
                // when num is non-zero. Layout: an enable byte, then three big-endian 16-bit
                // values (warning, protect, recovery) in thousandths, then a delay byte in units
                // of 100. Example: 0x0E 0x10 = 3600 shows as 3.600, and delay 5 shows as 500. At
                // least eight bytes are needed.
                case Constants.READ_SYSTEM_PROTECT:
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

                        var one = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[0].IsEnable = one[index++] != 0;
                        // Each 16-bit field is built high byte first from two consecutive bytes,
                        // and index advances past both.
                        var cpv = (ushort)((one[index++] << 8) + one[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(cpv / 1000.0, 3)).ToString("F3"));
                        var lpv = (ushort)((one[index++] << 8) + one[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(lpv / 1000.0, 3)).ToString("F3"));
                        var rpv = (ushort)((one[index++] << 8) + one[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(rpv / 1000.0, 3)).ToString("F3"));
                        var pd = (one[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;
                //系统参数保护配置end
                case Constants.SAVE_CELLTEMP_PROTECT:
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
                // Read reply for step 2, with the same eight-byte layout and scaling as step 1,
                // stored in FormCfg1[1].
                case Constants.READ_CELLTEMP_PROTECT:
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

                        var two = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[1].IsEnable = two[index++] != 0;
                        var cpv = (ushort)((two[index++] << 8) + two[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(cpv / 1000.0, 3)).ToString("F3"));
                        var lpv = (ushort)((two[index++] << 8) + two[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(lpv / 1000.0, 3)).ToString("F3"));
                        var rpv = (ushort)((two[index++] << 8) + two[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(rpv / 1000.0, 3)).ToString("F3"));
                        var pd = (two[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((pd * 100).ToString());
                    }

                    break;
                //SOC ,SOH保护设置
                case Constants.SAVE_SOCSOH_PROTECT:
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
                // Read reply for step 4 into FormCfg1[2], with the same layout and scaling as step
                // 1.
                case Constants.READ_SOCSOH_PROTECT:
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

                        var four = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg1[2].IsEnable = four[index++] != 0;
                        var cpv = (ushort)((four[index++] << 8) + four[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(cpv / 1000.0, 3)).ToString("F3"));
                        var lpv = (ushort)((four[index++] << 8) + four[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(lpv / 1000.0, 3)).ToString("F3"));
                        var rpv = (ushort)((four[index++] << 8) + four[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(rpv / 1000.0, 3)).ToString("F3"));
                        var pd = (four[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;
                //SOC ,SOH保护设置End
                case Constants.SAVE_VOLTAGE_PROTECT:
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
                // Read reply for step 3 into FormCfg1[3], with the same eight-byte layout and
                // thousandths scaling as step 1.
                case Constants.READ_VOLTAGE_PROTECT:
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

                        var three = _rpack.Bytes;
                        int index = 0;

                        //放电电压保护设定
                        BmsInstance.FormCfg1[3].IsEnable = three[index++] != 0;
                        var cpv = (ushort)((three[index++] << 8) + three[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(cpv / 1000.0, 3)).ToString("F3"));
                        var lpv = (ushort)((three[index++] << 8) + three[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(lpv / 1000.0, 3)).ToString("F3"));
                        var rpv = (ushort)((three[index++] << 8) + three[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(rpv / 1000.0, 3)).ToString("F3"));
                        var pd = (three[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((pd * 100).ToString());
                    }
                    break;
                //电压保护end
                case Constants.SAVE_AVG:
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
                // Read reply for step 5 into BmsCfgs[0]: an enable byte, two unsigned 16-bit
                // values passed unscaled, and a delay byte multiplied by 100, so 3 becomes 300. At
                // least six bytes are needed.
                case Constants.READ_AVG:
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

                        var five = _rpack.Bytes;
                        int index = 0;
                        // Unlike the FormCfg1 reads, these values go to SetValue on Configs
                        // entries as numbers, not as formatted strings.
                        BmsInstance.BmsCfgs[0].IsEnable = five[index++] != 0;
                        var ccb = (UInt16)((five[index++] << 8) + five[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(ccb);
                        var vlld = (UInt16)((five[index++] << 8) + five[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(vlld);
                        var pd = five[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(pd * 100);
                    }
                    break;
                // Write acknowledgement for step 6.
                case Constants.SAVE_VOCCOC:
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
                // Read reply for step 6 into BmsCfgs[2]. The two 16-bit values are read as signed
                // and stored as absolute values, so 0xFF38 (-200) and 0x00C8 (200) both become
                // 200. The delay byte is multiplied by 100.
                case Constants.READ_VOCCOC:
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

                        var six = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = six[index++] != 0;
                        var dcb = (Int16)((six[index++] << 8) + six[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(dcb));
                        var dgl = (Int16)((six[index++] << 8) + six[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dgl));
                        var pd = six[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(pd * 100);

                    }
                    break;
                // Write acknowledgement for step 9.
                case Constants.SAVE_ENVTEMP_PROTECT:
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
                // Read reply for step 9. The payload has one enable byte and two groups of
                // warning, protect and recovery values: the first group goes to FormCfg2[0] and
                // the second to FormCfg2[2]. At least 13 bytes are needed.
                case Constants.READ_ENVTEMP_PROTECT:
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

                        var nine = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[0].IsEnable = nine[index++] != 0;
                        var cpv = (ushort)((nine[index++] << 8) + nine[index++]);
                        // Each temperature is divided by 10, rounded, and reduced by 273, then
                        // shown with two decimals: 3230 shows as 50.00 and 2530 as -20.00.
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        var lpv = (ushort)((nine[index++] << 8) + nine[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        var rpv = (ushort)((nine[index++] << 8) + nine[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));
                        ////branch
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        // The second group has no enable byte of its own; FormCfg2[2] shares the
                        // one read at the start of the payload.
                        cpv = (ushort)((nine[index++] << 8) + nine[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        lpv = (ushort)((nine[index++] << 8) + nine[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        rpv = (ushort)((nine[index++] << 8) + nine[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10.
                case Constants.SAVE_MOSTEMP_PROTECT:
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
                // Read reply for step 10, with the same 13-byte layout and temperature conversion
                // as step 9. The first group fills FormCfg2[1] and the second FormCfg2[3], which
                // shares the enable flag.
                case Constants.READ_MOSTEMP_PROTECT:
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

                        var ten = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[1].IsEnable = ten[index++] != 0;
                        var cpv = (ushort)((ten[index++] << 8) + ten[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        var lpv = (ushort)((ten[index++] << 8) + ten[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        var rpv = (ushort)((ten[index++] << 8) + ten[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        cpv = (ushort)((ten[index++] << 8) + ten[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        lpv = (ushort)((ten[index++] << 8) + ten[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        rpv = (ushort)((ten[index++] << 8) + ten[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7.
                case Constants.SAVE_BALCUR:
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
                // Read reply for step 7, with no enable byte. A signed 16-bit value is stored as
                // its absolute value in BmsCfgs[2].Configs[3], then a byte multiplied by 25 goes
                // into Configs[4], so 4 becomes 100.
                case Constants.READ_BALCUR:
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

                        var seven = _rpack.Bytes;
                        int index = 0;
                        var chgbc = (Int16)((seven[index++] << 8) + seven[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(chgbc));
                        var topBal = seven[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(topBal * 25);
                    }
                    break;
                // Write acknowledgement for step 11.
                case Constants.SAVE_BALSTART:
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
                // Read reply for step 11: a single byte, multiplied by 25, goes into
                // BmsCfgs[2].Configs[5], so 2 becomes 50.
                case Constants.READ_BALSTART:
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

                        var nine = _rpack.Bytes;
                        int index = 0;
                        var diff = nine[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(diff * 25);
                    }
                    break;
                // Write acknowledgement for step 13.
                case Constants.SAVE_DOCV:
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
                // Read reply for step 13 into BmsCfgs[3], with no enable byte and at least four
                // bytes needed. The first unsigned 16-bit value is divided by 1000 for Configs[2],
                // so 3450 becomes 3.45; the second is stored unscaled in Configs[3].
                case Constants.READ_DOCV:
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

                        var thirteen = _rpack.Bytes;
                        int index = 0;
                        var vct = (UInt16)((thirteen[index++] << 8) + thirteen[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(vct / 1000.0);
                        var cv = (UInt16)((thirteen[index++] << 8) + thirteen[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(cv);
                    }
                    break;
                // Write acknowledgement for step 12.
                case Constants.SAVE_DOV:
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
                // Read reply for step 12, with the same four-byte layout as step 13. It fills
                // BmsCfgs[3].Configs[0] with the first value divided by 1000 and Configs[1] with
                // the second unscaled.
                case Constants.READ_DOV:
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

                        var twelve = _rpack.Bytes;
                        int index = 0;
                        var docvld = (UInt16)((twelve[index++] << 8) + twelve[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(docvld / 1000.0);
                        var docvd = (UInt16)((twelve[index++] << 8) + twelve[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(docvd);

                    }
                    break;
                // Write acknowledgement for step 8.
                case Constants.SAVE_DUCV:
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
                // Read reply for step 8 into BmsCfgs[1]: a 16-bit value divided by 1000, a 16-bit
                // value unscaled, then one byte unscaled. At least five bytes are needed.
                case Constants.READ_DUCV:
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

                        var eight = _rpack.Bytes;
                        int index = 0;

                        var ducvld = (UInt16)((eight[index++] << 8) + eight[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(ducvld / 1000.0);
                        var ducvd = (UInt16)((eight[index++] << 8) + eight[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(ducvd);
                        var ducoff = (byte)eight[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(ducoff);
                    }
                    break;
                // Write acknowledgement for step 14.
                case Constants.SAVE_ENVDIFF_PROTECT:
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
                // Read reply for step 14 into FormCfg2[4]: one enable byte and a single group of
                // warning, protect and recovery temperatures, converted as in step 9. At least
                // seven bytes are needed.
                case Constants.READ_ENVDIFF_PROTECT:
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

                        var fourteen = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[4].IsEnable = fourteen[index++] != 0;
                        var cpv = (ushort)((fourteen[index++] << 8) + fourteen[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        var lpv = (ushort)((fourteen[index++] << 8) + fourteen[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        var rpv = (ushort)((fourteen[index++] << 8) + fourteen[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                /////***********BoardProtect 温度告警滞回*///
                case Constants.SAVE_BOARDTEMP_PROTECT:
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
                    }
                    break;
                // Read reply for the last step, ending the read the same way. It holds an enable
                // byte and two temperature groups: the first fills FormCfg2[6] and the second
                // FormCfg2[5], which shares the enable flag. 13 bytes are needed.
                case Constants.READ_BOARDTEMP_PROTECT:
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

                        var sixteen = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[6].IsEnable = sixteen[index++] != 0;
                        var cpv = (ushort)((sixteen[index++] << 8) + sixteen[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        var lpv = (ushort)((sixteen[index++] << 8) + sixteen[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        var rpv = (ushort)((sixteen[index++] << 8) + sixteen[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));

                        ///branch

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        // The second group is read in order after the first, and FormCfg2[5] takes
                        // FormCfg2[6]'s enable flag set just above.
                        cpv = (ushort)((sixteen[index++] << 8) + sixteen[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(cpv / 10.0, 2) - 273).ToString("F2"));
                        lpv = (ushort)((sixteen[index++] << 8) + sixteen[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lpv / 10.0, 2) - 273).ToString("F2"));
                        rpv = (ushort)((sixteen[index++] << 8) + sixteen[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(rpv / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                //保护参数保存&读取 0xA6
                case Constants.READ_SYSTEM_PROTECT_PARAM:
                    // Three unsigned 16-bit values, each multiplied by 10, are assigned to the
                    // SetValue properties of SystemCfgs[5].Configs[0] to [2], so 50 becomes 500.
                    // This branch ignores num and flashes the success banner for one second on
                    // every non-null payload.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rpp = _rpack.Bytes;
                        var isc = 0;
                        var iscv = (ushort)((rpp[isc++] << 8) + rpp[isc++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue =(iscv * 10);
                        var iscd = (ushort)((rpp[isc++] << 8) + rpp[isc++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue =(iscd * 10);
                        var  iscdelay= (ushort)((rpp[isc++] << 8) + rpp[isc++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (iscdelay * 10);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One unsigned 16-bit value, unscaled, goes to SystemCfgs[3].Configs[0]. num is
                // not checked, and success is shown for one second.
                case Constants.READ_OPT_MAX_CHGCURRENT:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var rpl = _rpack.Bytes;
                        var listSetIndex = 0;
                        var val = (UInt16)((rpl[listSetIndex++] << 8) + rpl[listSetIndex++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue =(val);
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case Constants.READ_PROTOCOL:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _arg = _rpack.Bytes;
                        var listSetIndex = 0;
                        // A valid reply is exactly three bytes: CAN protocol code, RS485 protocol
                        // code and mode. Any other length sets all three settings to -1.
                        if (_arg.Length == 3)
                        {
                            var _canProtocol = _arg[listSetIndex++];
                            var _RS485Protocol = _arg[listSetIndex++];
                            // Mode is stored as the raw third byte, not looked up in a code list.
                            BmsInstance.ProtocolSetting.Mode =(int)_arg[listSetIndex++];
                            // Each code becomes the position of the matching entry in its code
                            // list; for example, a CAN code found at list position 2 sets
                            // CanProtocol to 2. If no entry matches, the setting keeps its earlier
                            // value; if several match, the last one wins.
                            for (int i = 0; i < CANProtocolCodes.Count(); i++)
                            {
                                if (CANProtocolCodes[i].Code == _canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol=(i);
                                }
                            }
                            for (int i = 0; i < RS485ProtocolCodes.Count(); i++)
                            {
                                if (RS485ProtocolCodes[i].Code == _RS485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol=(i);
                                }
                            }
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol=(-1) ;
                            BmsInstance.ProtocolSetting.RS485Protocol=(-1);
                            BmsInstance.ProtocolSetting.Mode = (-1);

                        }
                    }
                    break;
                case Constants.READ_OTHERINT_BOARD_PROTECT:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Sub-replies are handled only when num is zero and the payload is not
                        // empty, and the first byte selects which sub-reply it is.
                        if (_rpack.num == 0 && _rpack.Bytes.Length > 0)
                        {
                            var _arg = _rpack.Bytes;
                            switch (_arg[0])
                            {
                                case 0xE5:
                                    // For payloads longer than 25 bytes, the first 25 bytes are
                                    // compared in order with a fixed byte sequence. A match shows
                                    // the success banner for one second and any difference the
                                    // error banner for two; payloads of 25 bytes or fewer show
                                    // neither.
                                    if (_arg.Length > 25)
                                    {
                                        byte[] byts = new byte[25] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58 };
                                        var sn = _arg.Take(25);
                                        if (sn.SequenceEqual(byts))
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
                                    break;
                                case 0xEF:
                                    // Bytes 1 and 2 form a big-endian threshold, so 0x01 0x2C
                                    // gives 300. Bytes 3 and 4 become "Enable" only when exactly
                                    // 0x01, and any other value gives "Disable". The payload must
                                    // hold at least five bytes.
                                    CommunicationAntiTheftThreshold = (_arg[1] << 8) + _arg[2];
                                    CommunicationAntiTheftEnableState = _arg[3] == 0x01 ? "Enable" : "Disable";
                                    CommunicationAntiTheftProtectedState = _arg[4] == 0x01 ? "Enable" : "Disable";
                                    break;
                                default:
                                    // Any other first byte is handled only when the payload is
                                    // exactly six bytes. The whole payload, selector byte
                                    // included, is passed to GlobalMaster.Jiami, and the result is
                                    // stored as an array in RandomChar.
                                    if (_arg.Length == 6)
                                    {
                                        RandomChar = GlobalMaster.Jiami(_arg).ToArray();
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                //write 包括设置AH归零
                default:
                    // Replies to commands without a case of their own land here. A non-zero num
                    // shows the error banner for two seconds, zero shows the success banner for
                    // one second, and RestoreStatus runs in both cases.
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
