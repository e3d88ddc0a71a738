/*
 * Decodes replies from a battery management board on a serial link and writes the decoded values
 * into the shared BmsInstance model, its status flags and a few task counters. AnalyseData
 * switches on the reply's command byte. Monitoring replies (0x42 analog, 0x44 alarm) fill the
 * selected pack's MonitoringData entry, and identity replies store model, version and info
 * strings. Black-box replies append one row each to BoardData, and parameter replies fill
 * FormCfg1, FormCfg2, BmsCfgs and SystemCfgs, while write acknowledgements only advance a "(n/15)"
 * progress string. Multi-byte fields are read big-endian with a running index, UI collections are
 * changed through the MvvmLight dispatcher, and success or error is shown by background tasks that
 * raise ShowSuccess or ShowErr for one or two seconds.
 */
using Aspose.Cells;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Enums;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using Panuon.UI.Silver;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// BS_PACE_232_ALLARIA_V11-PACE协议
    /// </summary>
    public partial class BS_PACE_232_ALLARIA_V11 : RS232Protocal
    {
        /// <summary>
        /// Command codes of the replies AnalyseData handles. Its handlers match those of BS_PACE_232_ALLARIA_V1 one
        /// for one (same order, same bodies, same "(n/15)" steps of the parameter transfer): the values are the
        /// codes V1 gives them.
        /// </summary>
        public enum CmdEnum : byte
        {
            /// <summary>
            /// Each value is compared against RecivePack.cmd in AnalyseData. Most Write/Read pairs
            /// use an even write code followed by the next odd read code; the pairs on 0xA8/0xA0
            /// and 0xB5/0xB6 break that pattern.
            /// </summary>
            Model = 0x00,
            PACKNum = 0x90,
            AnalogInfomation = 0x42,
            AlarmInformation = 0x44,
            PACKVersion = 0xC1,
            PACKMSG = 0xC2,
            PackRecord = 0xA1,
            TiminganRead = 0xB1,
            WriteBMSFormConfig1 = 0xD0,
            ReadBMSFormConfig1 = 0xD1,
            WriteBMSFormConfig2 = 0xD2,
            ReadBMSFormConfig2 = 0xD3,
            WriteBMSFormConfig3 = 0xD4,
            ReadBMSFormConfig3 = 0xD5,
            WriteBMSFormConfig4 = 0xD6,
            ReadBMSFormConfig4 = 0xD7,
            WriteBMSFormConfig5 = 0xD8,
            ReadBMSFormConfig5 = 0xD9,
            WriteBMSFormConfig6 = 0xDA,
            ReadBMSFormConfig6 = 0xDB,
            WriteBMSFormConfig7 = 0xDC,
            ReadBMSFormConfig7 = 0xDD,
            WriteBMSFormConfig8 = 0xDE,
            ReadBMSFormConfig8 = 0xDF,
            WriteBMSFormConfig12 = 0xE2,
            ReadBMSFormConfig12 = 0xE3,
            WriteBMSFormConfig9 = 0xE4,
            ReadBMSFormConfig9 = 0xE5,
            /// <summary>
            /// The read code 0xA0 is lower than this write code, so these two codes are not
            /// neighbours like the other pairs.
            /// </summary>
            WriteBMSFormConfig13 = 0xA8,
            ReadBMSFormConfig13 = 0xA0,
            WriteBMSFormConfig10 = 0xB5,
            ReadBMSFormConfig10 = 0xB6,
            WriteBMSFormConfig11 = 0xAE,
            ReadBMSFormConfig11 = 0xAF,
            WriteBMSFormConfig14 = 0xE0,
            ReadBMSFormConfig14 = 0xE1,
            WriteBMSFormConfig15 = 0xE6,
            ReadBMSFormConfig15 = 0xE7,
            /// <summary>
            /// The handler reads three big-endian words from this reply and scales each by 10.
            /// </summary>
            ReadSystemConfig1 = 0xA6,
            ReadSystemConfig2 = 0xED,
            /// <summary>
            /// Only a nonzero num in this reply has a visible effect, an error flash.
            /// </summary>
            Initing = 0xCE,
            ReadBMSFormConfig16 = 0xCF,
            ReadBMSFormConfig17 = 0xEB,
            ReadBMSFormConfig18 = 0xEC,
            /// <summary>
            /// The reply to this code counts as a success only when its payload starts with a fixed
            /// 25-byte sequence.
            /// </summary>
            SaveSystemSetting = 0xFF,
        }

        /// <summary>
        /// Runs the base monitoring setup, then turns on the ShowWeakCurrent and ShowCommLock flags
        /// of PackStates. The alarm handler below sets the matching weak-current and comm-lock
        /// states from bits of ErrStates2.
        /// </summary>
        public override void InitMonitoringData()
        {
            base.InitMonitoringData();
            BmsInstance.PackStates.ShowWeakCurrent = true;
            BmsInstance.PackStates.ShowCommLock = true;
        }

        /// <summary>
        /// Handles one received reply. The cmd byte picks the case, Bytes is the payload, num is
        /// read as a status where nonzero means failure, and adr and InfoLen are passed on to the
        /// frame parsers. A null payload leaves every case without effect, except the black-box
        /// case, which then ends record reading. Codes not listed in CmdEnum fall to the default
        /// case, which only shows success or failure.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                //BMS型号
                case (byte)CmdEnum.Model:
                    // The model string needs at least 20 payload bytes, and shorter replies are
                    // ignored completely. The whole payload is decoded as ASCII with NUL and space
                    // characters removed, so "AB 12\0\0" becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                    }
                    break;

                //单体总数
                case (byte)CmdEnum.PACKNum:
                    // The first payload byte is the pack count given to InitPACKS.
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        // The communication counter and TimeOutTimes are both cleared for the pack
                        // index held by SerialConnectViewModel.SelectPack, not
                        // BmsInstance.SelectPack. Analysed is set between the two resets.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;

                //模拟量信息
                case (byte)CmdEnum.AnalogInfomation:
                    if (_rpack.Bytes != null)
                    {
                        // The second argument is true when the first PACKCOMMAND byte is 0xFF.
                        // From here on only packs[0] of the result is used.
                        PACKAnalog info = new PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen);
                        // If the first pack is missing, the else branch treats the reply as a
                        // length error. It logs the error when logging is on, increments errIndex
                        // and changes no monitoring field.
                        if (info != null && info.packs[0] != null)
                        {
                            //解析校验
                            double sum = 0;
                            // CurrentAdr is updated before the voltage check below, so a reply
                            // rejected by that check still changes it.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Sums the raw cell voltages so they can be compared with the reported
                            // pack total.
                            foreach (var item in info.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // The reply is accepted only when the cell sum lies between 80% and
                            // 120% of the reported pack total. For a total of 52000 the accepted
                            // range is 41600 to 62400, so sixteen cells of 3250 (sum 52000) pass.
                            // A single cell misread as 0 gives a sum of 48750, which still passes.
                            if (sum < info.packs[0].PackAllVoltage * 0.8 || sum > info.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts discarded frames. The return skips every update
                                // below, including RestoreStatus, so nothing in MonitoringData
                                // changes.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // SelectPack is 1-based, so the entry used is at index SelectPack - 1.
                            // The total is divided by 1000 (52000 gives 52.0) and the current by
                            // 100 (-1520 gives -15.2). SOH, SOC, cycles and both capacities are
                            // copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = info.packs[0].PackAllVoltage / 1000.0;//总电压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = info.packs[0].PackCurrent / 100.0;//电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = info.packs[0].SOH;//SOH
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = info.packs[0].SOC;//SOC
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = info.packs[0].Cycles;//循环次数
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = info.packs[0].PackRemainingCapacity;//剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = info.packs[0].PackFullyCapacity;//满充容量

                            //单体信息
                            if (info.packs[0].BatteryNum > 0)
                            {
                                // The cell list is rebuilt through the dispatcher. It runs at once
                                // on the UI thread and is queued from any other thread. The lambda
                                // reads BmsInstance.SelectPack when it runs, not when it is
                                // queued. The max/min statistics below read the parsed array
                                // directly, so they do not depend on when the rebuild happens.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values
                                    // (set by the 0x44 reply) are saved and reapplied by position
                                    // after the list is rebuilt. They are reapplied only if the
                                    // new cell count does not exceed the old one. Sixteen old
                                    // cells and sixteen new cells keep their states, but growing
                                    // to twenty gives every cell the default alarm and false
                                    // balance.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> _Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> balances = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            _Alarms.Add(item.Alarm);
                                            balances.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // SingleBatteryVoltages must hold at least BatteryNum
                                        // values. Cells are numbered from 1.
                                        for (int i = 0; i < info.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, info.packs[0].SingleBatteryVoltages[i],
                                                info.packs[0].BatteryNum <= _Alarms.Count ? _Alarms[i] : default(PACKData.AlarmEnum),
                                                info.packs[0].BatteryNum <= balances.Count ? balances[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first fill, cells are created without alarm or
                                        // balance data. Those values arrive with the next alarm
                                        // reply.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < info.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, info.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and min come from the raw array, in the same units as the
                                // reply. IndexOf returns the first match, and adding 1 gives the
                                // cell number. For [3300, 3310, 3310, 3290] the max is 3310 at
                                // cell 2, the min is 3290 at cell 4, and the difference is 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = info.packs[0].SingleBatteryVoltages.Max();//最大单体
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = info.packs[0].SingleBatteryVoltages.Min();//最小单体
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(info.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;//最大单体Index
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(info.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;//最小单体Index
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;//压差
                            }
                            //温度信息
                            if (info.packs[0].TemperatureNum > 0)
                            {
                                // The last two probes are labelled as the MOS and environment
                                // sensors, and the ones before them are numbered from 1. With
                                // TemperatureNum 6 the labels are T1 to T4, MOS and ENV. With 2
                                // they are MOS and ENV, and with 1 the single probe gets the ENV
                                // label.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell rebuild, old temperature alarms are
                                        // reused for each index below the old count, even when the
                                        // number of probes grows. New positions get alarm 0.
                                        ObservableCollection<PACKData.AlarmEnum> _Alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            _Alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < info.packs[0].TemperatureNum; i++)
                                        {
                                            // A raw value is converted by (raw - 2730) * 0.1 and
                                            // rounded to one decimal, so 2980 becomes 25.0 and
                                            // 2650 becomes -8.0.
                                            if (i < info.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add
                                                    (new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((info.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _Alarms.Count() ? _Alarms[i] : 0));
                                            }
                                            else if (i == info.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add
                                                    (new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((info.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _Alarms.Count() ? _Alarms[i] : 0));
                                            }
                                            else if (i == info.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add
                                                    (new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((info.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < _Alarms.Count() ? _Alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < info.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < info.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add
                                                    (new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((info.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == info.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add
                                                    (new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((info.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == info.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add
                                                    (new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((info.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // Runs only after every field above has been written, and makes the
                            // selected pack's entry the current monitoring data. RestoreStatus
                            // follows only on this accepted path.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog yields no first pack. The frame is logged as
                            // a length error and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;

                //报警信息
                case (byte)CmdEnum.AlarmInformation:
                    // The whole alarm decode is inside a try. Any exception is logged when logging
                    // is on and counted in errIndex, the same way as a missing first pack.
                    if (_rpack.Bytes != null)
                        try
                        {
                            PACKAlarms info = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (info != null && info.packs[0] != null)
                            {
                                // VAlarm receives the pack-total voltage alarm as reported.
                                BmsInstance.VAlarm = info.packs[0].PACKAllVoltage;//总电压报警

                                #region 均衡初始化
                                // BalancedStatus2Array turns the two equalisation bytes into
                                // per-cell flags. The loop below indexes the result by cell
                                // number, so it must be at least as long as the cell list.
                                bool[] BalancedStatus = BalancedStatus2Array(new byte[2] { info.packs[0].EqualisationStates1, info.packs[0].EqualisationStates2 });
                                #endregion

                                #region 单体报警
                                // Cell alarms are applied only when the existing cell list has the
                                // same length as the alarm array. A 0x42 reply must therefore have
                                // built the list first, and a mismatched count skips the whole
                                // loop.
                                if (info.packs[0].SingleBatteryAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == info.packs[0].SingleBatteryAlarms.Length)
                                    for (int i = 0; i < info.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = info.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = BalancedStatus[i];
                                    }
                                #endregion

                                #region 温度信息
                                // Temperature alarms follow the same rule: they are applied only
                                // if the count matches the list built by the 0x42 handler.
                                if (info.packs[0].TemperatureAlarms != null &&
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == info.packs[0].TemperatureAlarms.Length)
                                    for (int i = 0; i < info.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = info.packs[0].TemperatureAlarms[i];
                                    }
                                #endregion

                                #region 状态灯信息
                                // Bit map used here. ProtectStates2 bit 7 sets FullyCharge.
                                // InstructionsStates bit 0 is Limit, bit 1 the charge MOS, bit 2
                                // the discharge MOS, bit 5 ACin and bit 7 the heater. For example,
                                // InstructionsStates 0x06 turns both MOS states on and the rest
                                // off.
                                BmsInstance.PackStates.FullyCharge = (info.packs[0].ProtectStates2 & 0b10000000) == 0b10000000;
                                BmsInstance.PackStates.UpdateChargeMOSState((info.packs[0].InstructionsStates & 0b00000010) == 0b00000010);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((info.packs[0].InstructionsStates & 0b00000100) == 0b00000100);
                                BmsInstance.PackStates.UpdateHeaterEnable((info.packs[0].InstructionsStates & 0b10000000) == 0b10000000);
                                BmsInstance.PackStates.ACin = (info.packs[0].InstructionsStates & 0b00100000) == 0b00100000;
                                BmsInstance.PackStates.Limit = (info.packs[0].InstructionsStates & 0b00000001) == 0b00000001;
                                // ErrStates2 bit 0 is the comm-lock enable, bit 1 the comm lock
                                // itself and bit 2 the weak-current state.
                                BmsInstance.PackStates.UpdateWeakCurrent((info.packs[0].ErrStates2 & 0b00000100) == 0b00000100);
                                BmsInstance.PackStates.UpdateCommLockEnable((info.packs[0].ErrStates2 & 0b00000001) == 0b00000001);
                                BmsInstance.PackStates.CommLock = (info.packs[0].ErrStates2 & 0b00000010) == 0b00000010;
                                // Charge and discharge indicators come from the sign of the
                                // current stored by the last accepted 0x42 reply. A current of
                                // exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;
                                // The LED-alarm bit (bit 5) and limit bit (bit 4) of ControlStates
                                // are inverted, so a set bit means disabled and ControlStates 0x20
                                // disables the LED alarm. The beep bit (bit 0) is not inverted.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((info.packs[0].ControlStates & 0b00100000) == 0b00100000));
                                BmsInstance.PackStates.UpdateLimitEnable(!((info.packs[0].ControlStates & 0b00010000) == 0b00010000));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((info.packs[0].ControlStates & 0b00000001) == 0b00000001);
                                #endregion

                                #region 警告保护故障
                                // The fault, protection and warning texts are stored per pack
                                // (index SelectPack - 1) and also copied into the Current
                                // properties for the selected pack.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(info.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(info.packs[0].ProtectStates1, info.packs[0].ProtectStates2, info.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(info.packs[0].AlarmStates1, info.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                #endregion
                                #region 初始换参数界面
                                // The first alarm reply handled while DefaultStatus is true sets
                                // system setting "0x99_0809" from ControlStates bit 3, inverted.
                                // Clearing DefaultStatus means later alarm replies leave that
                                // setting alone.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((info.packs[0].ControlStates & 0b00001000) == 0b00001000);
                                    DefaultStatus = false;
                                }
                                #endregion

                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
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
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    break;

                //获取板子软件版本
                case (byte)CmdEnum.PACKVersion:
                    if (_rpack.Bytes != null)
                    {
                        // Only the first 20 payload bytes are decoded as ASCII, with NUL and space
                        // characters removed.
                        GlobalMaster.RestoreStatus();
                        //板子软件版本
                        string SoftWareVersion = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = SoftWareVersion;
                    }
                    break;

                //单体信息格式
                case (byte)CmdEnum.PACKMSG:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // itemcount is half of InfoLen. The first 20 characters form BMSInfo and
                        // the rest, itemcount - 20, form PACKInfo. With InfoLen 80 the split is 20
                        // and 20. With InfoLen 40 or less there is no pack part, and
                        // BmsInstance.PACKInfo keeps its old value.
                        int itemcount = _rpack.InfoLen / 2;
                        byte[] BMSBytes = new byte[20];
                        bool HasPackInfo = false;
                        int PackByteCount = itemcount - 20;
                        // Math.Max keeps the array size from going negative when itemcount is
                        // below 20.
                        byte[] PACKBytes = new byte[Math.Max(PackByteCount, 0)];
                        string BMSInfo = string.Empty;
                        string PACKInfo = string.Empty;
                        for (int i = 0; i < itemcount; i++)
                        {
                            if (i <= 19)
                            {
                                // Each step decodes the whole payload and takes the character at
                                // position i. The decoded string must therefore be longer than
                                // itemcount - 1.
                                string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                BMSInfo += temp;
                            }
                            else
                            {
                                HasPackInfo = true;
                                if (i - 20 < PackByteCount)
                                {
                                    string temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    PACKInfo += temp;
                                }

                            }
                        }
                        BMSInfo = BMSInfo.Replace("\0", "").Replace(" ", ""); ;
                        if (HasPackInfo)
                        {
                            PACKInfo = PACKInfo.Replace("\0", "").Replace(" ", ""); ;
                            // PACKInfo is assigned only when the reply carried characters beyond
                            // the first 20.
                            BmsInstance.PACKInfo = PACKInfo;
                        }
                        BmsInstance.BMSInfo = BMSInfo;
                    }
                    break;
                #region 黑匣子读取和导出
                //电池板记录格式0x01 读取
                case (byte)CmdEnum.PackRecord:
                    // Each reply is one black-box record, laid out as follows: six time bytes, a
                    // cell count N and N words, a probe count M and M words, a signed current
                    // word, a total-voltage word, remaining and full capacity words, five status
                    // bytes and an optional instruction byte.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //去除zero响应
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }

                        try
                        {
                            var bytes = _rpack.Bytes;
                            var data = new SinglePackData();
                            data.PackNo = 1;
                            int currentIndex = 0;

                            #region 时间
                            data.DataTime = "";
                            // The first time byte is an offset added to 2000. The fields are not
                            // zero-padded, so a month byte of 3 becomes "3", unlike the padded BMS
                            // clock reply below.
                            data.DataTime += bytes[currentIndex++] + 2000;
                            data.DataTime += "-";
                            data.DataTime += bytes[currentIndex++];
                            data.DataTime += "-";
                            data.DataTime += bytes[currentIndex++];
                            data.DataTime += " ";
                            data.DataTime += bytes[currentIndex++];
                            data.DataTime += ":";
                            data.DataTime += bytes[currentIndex++];
                            data.DataTime += ":";
                            data.DataTime += bytes[currentIndex++];
                            #endregion

                            // The row number is 1-based and counted from the rows already in
                            // BoardData.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            #region 单体电压
                            {
                                int singlecell_count = bytes[currentIndex++];
                                for (int i = 0; i < singlecell_count; i++)
                                {
                                    // C# evaluates operands left to right, so the high byte is
                                    // read first. Bytes 0x0C, 0x0E give 3086.
                                    data.SingleBMSVoltages.Add((UInt16)((bytes[currentIndex++] << 8) + bytes[currentIndex++]));
                                }
                            }
                            #endregion

                            #region 温度
                            {
                                int temperature_count = bytes[currentIndex++];
                                for (int i = 0; i < temperature_count; i++)
                                {
                                    //转换为度
                                    //{0}t℃=(T{0}t-2730)÷10
                                    double value = ((UInt16)((bytes[currentIndex++] << 8) + bytes[currentIndex++]) - 2730) / 10.0;
                                    data.Temperatures.Add(value);
                                }
                            }
                            #endregion

                            #region 包电流
                            {
                                // The Int16 cast makes the current signed. Bytes 0xFF, 0x06 give
                                // 0xFF06, which is -250 and becomes -2.5 after dividing by 100.
                                data.Current = (Int16)((bytes[currentIndex++] << 8) + bytes[currentIndex++]) / 100.0;

                            }
                            #endregion

                            #region 总电压
                            {
                                // Bytes 0xCB, 0x20 give 52000, which becomes 52.0 after dividing
                                // by 1000.
                                data.TotalVoltage = (UInt16)((bytes[currentIndex++] << 8) + bytes[currentIndex++]) / 1000.0;
                            }
                            #endregion

                            #region 剩余和满充容量
                            // Both capacities are multiplied by 10 before they are stored.
                            data.RemainingCapacity = (UInt16)((bytes[currentIndex++] << 8) + bytes[currentIndex++]) * 10;
                            data.FullCapacity = (UInt16)((bytes[currentIndex++] << 8) + bytes[currentIndex++]) * 10;
                            //计算soc
                            double soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            // The rounded SOC is clamped to the range 0 to 100.
                            if (soc > 100) soc = 100;
                            if (soc < 0) soc = 0;
                            data.SOC = soc;
                            #endregion


                            #region 单体和温度保护,告警
                            //温度保护
                            byte ProtectionState1 = bytes[currentIndex++];
                            //包保护
                            byte ProtectionState2 = bytes[currentIndex++];

                            //温度告警
                            byte AlarmState1 = bytes[currentIndex++];
                            //包告警
                            byte AlarmState2 = bytes[currentIndex++];

                            //电池故障
                            byte ErrState = bytes[currentIndex++];

                            //指令状态
                            byte InstructionsState = 0;
                            // The instruction byte is read only if at least one byte remains.
                            // Otherwise 0, meaning no instruction bits, goes into the protection
                            // text.
                            if (bytes.Count() >= currentIndex+1)
                                InstructionsState = bytes[currentIndex++];
                            #endregion

                            //格式化一些属性便于统计

                            #region 格式化电压属性
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            #endregion

                            #region 格式化信息

                            //故障
                            data.ErrMsg = GetFaultStr(ErrState);
                            //保护
                            data.ProtectMsg = GetProtectStr(ProtectionState1, ProtectionState2, InstructionsState);
                            //告警
                            data.WarnningMsg = GetAlarmStr(AlarmState1, AlarmState2);

                            #endregion



                            // Asks for grid columns sized to this record's cell and probe counts.
                            // This method only reads the flag and never sets it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                //生成列
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The row is added through the dispatcher. The ScrollLast1 message is
                            // sent only after the row is in the collection.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(data);
                                Messenger.Default.Send<object>(new object(), "ScrollLast1");
                            });

                        }
                        catch (Exception)
                        {
                            // Any decoding failure in a record ends the read session instead of
                            // skipping that record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        // A null payload also ends reading and returns without calling
                        // RestoreStatus.
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                #endregion
                //读取BMS实时时间
                case (byte)CmdEnum.TiminganRead:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        string DataTime = string.Empty;
                        // Six bytes are read: a year offset from 2000, then month, day, hour,
                        // minute and second, each padded to two digits ("D2"), so an hour byte of
                        // 8 becomes "08".
                        DataTime += bytes[0] + 2000;
                        DataTime += "-";
                        DataTime += bytes[1].ToString("D2");
                        DataTime += "-";
                        DataTime += bytes[2].ToString("D2");
                        DataTime += " ";
                        DataTime += bytes[3].ToString("D2");
                        DataTime += ":";
                        DataTime += bytes[4].ToString("D2");
                        DataTime += ":";
                        DataTime += bytes[5].ToString("D2");
                        BmsInstance.BMSTime = DataTime;
                        // Each reply starts its own task, so replies less than a second apart each
                        // set the flag and clear it on their own schedule.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                //读取单体保护参数
                case (byte)CmdEnum.WriteBMSFormConfig1:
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
                        // The step text is set even when num reports an error.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                    }
                    break;

                // Reads the first cell-voltage group into FormCfg1[0] from 8 bytes: an enable
                // byte, three words divided by 1000 with three decimals, and a delay byte times
                // 100. For example, 01 0E10 0ED8 0DAC 0A gives enabled, "3.600", "3.800", "3.500"
                // and "1000".
                case (byte)CmdEnum.ReadBMSFormConfig1:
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
                        // Parsing goes ahead even when num is nonzero, so the payload must still
                        // hold all 8 bytes.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0x00;
                        UInt16 _vwarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(_vwarn / 1000.0, 3)).ToString("F3"));

                        UInt16 _pvlow = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(_pvlow / 1000.0, 3)).ToString("F3"));

                        UInt16 _vlr = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(_vlr / 1000.0, 3)).ToString("F3"));

                        byte _vldelay = bytes[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((_vldelay * 100).ToString());
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig2:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                    }
                    break;

                // Same 8-byte layout as config 1, stored in FormCfg1[1].
                case (byte)CmdEnum.ReadBMSFormConfig2:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0x00;
                        UInt16 _vwarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(_vwarn / 1000.0, 3)).ToString("F3"));

                        UInt16 _pvlow = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(_pvlow / 1000.0, 3)).ToString("F3"));

                        UInt16 _vlr = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(_vlr / 1000.0, 3)).ToString("F3"));

                        byte _vldelay = bytes[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((_vldelay * 100).ToString());
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig3:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                    }
                    break;

                // Same layout, stored in FormCfg1[2]. This config is step 4 of the transfer, while
                // config 4 is step 3.
                case (byte)CmdEnum.ReadBMSFormConfig3:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0x00;
                        UInt16 _vwarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(_vwarn / 1000.0, 3)).ToString("F3"));

                        UInt16 _pvlow = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(_pvlow / 1000.0, 3)).ToString("F3"));

                        UInt16 _vlr = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(_vlr / 1000.0, 3)).ToString("F3"));

                        byte _vldelay = bytes[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((_vldelay * 100).ToString());
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig4:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
                    }
                    break;

                // Same layout, stored in FormCfg1[3], as step 3.
                case (byte)CmdEnum.ReadBMSFormConfig4:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0x00;
                        UInt16 _vwarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(_vwarn / 1000.0, 3)).ToString("F3"));

                        UInt16 _pvlow = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(_pvlow / 1000.0, 3)).ToString("F3"));

                        UInt16 _vlr = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(_vlr / 1000.0, 3)).ToString("F3"));

                        byte _vldelay = bytes[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((_vldelay * 100).ToString());
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig5:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
                    }
                    break;

                // Fills BmsCfgs[0] from an enable byte, two raw words and a byte multiplied by
                // 100, so a last byte of 50 is stored as 5000. The payload takes 6 bytes.
                case (byte)CmdEnum.ReadBMSFormConfig5:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[index++] != 0x00;

                        UInt16 _cap = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(_cap);

                        UInt16 _cco = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(_cco);

                        byte soc = bytes[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(soc * 100);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig6:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
                    }
                    break;

                // Fills BmsCfgs[2] from an enable byte, two signed words stored as absolute values
                // and a byte multiplied by 100. Bytes 0xFF, 0x38 give -200, which is stored as
                // 200.
                case (byte)CmdEnum.ReadBMSFormConfig6:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[index++] != 0x00;
                        Int16 _dcc = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(_dcc));

                        Int16 _dccoc = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(_dccoc));

                        var _dcurec = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(_dcurec * 100);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig7:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
                    }
                    break;

                // One enable byte is shared by FormCfg2[0] and FormCfg2[2], followed by six words
                // (13 bytes in all). Each word is converted by round(raw / 10, 2) - 273 and
                // formatted with two decimals, so 3230 becomes "50.00". This equals the (raw -
                // 2730) / 10 rule used in the monitoring replies.
                case (byte)CmdEnum.ReadBMSFormConfig7:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0x00;
                        UInt16 _tempWarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(_tempWarn / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(_tempProtect / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(_tempReclaim / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 _tempWarn_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(_tempWarn_1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(_tempProtect_1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(_tempReclaim_1 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig8:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
                    }
                    break;

                // Same 13-byte layout as config 7, stored in FormCfg2[1] and FormCfg2[3], which
                // share the enable byte.
                case (byte)CmdEnum.ReadBMSFormConfig8:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0x00;
                        UInt16 _tempWarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(_tempWarn / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(_tempProtect / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(_tempReclaim / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 _tempWarn_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(_tempWarn_1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(_tempProtect_1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(_tempReclaim_1 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig12:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
                    }
                    break;

                // This reply has no enable byte. A signed word is stored as its absolute value in
                // BmsCfgs[2].Configs[3], and a byte multiplied by 25 goes to Configs[4], so 4
                // becomes 100.
                case (byte)CmdEnum.ReadBMSFormConfig12:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        Int16 _zccoc = (Int16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(_zccoc));

                        var _zcdelay = bytes[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(_zcdelay * 25);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig9:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
                    }
                    break;

                // Reads a single byte without advancing the index and stores it times 25 in
                // BmsCfgs[2].Configs[5].
                case (byte)CmdEnum.ReadBMSFormConfig9:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        byte _flcurec = bytes[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(_flcurec * 25);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig13:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
                    }
                    break;

                // The first word is divided by 1000 into BmsCfgs[3].Configs[2], and the second
                // word goes unchanged into Configs[3].
                case (byte)CmdEnum.ReadBMSFormConfig13:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 _apartval = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(_apartval / 1000.0);

                        UInt16 _apartdelay = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(_apartdelay);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig10:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
                    }
                    break;

                // The first word is divided by 1000 into BmsCfgs[3].Configs[0], so 3400 becomes
                // 3.4. The second word goes unchanged into Configs[1].
                case (byte)CmdEnum.ReadBMSFormConfig10:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 _tempequal = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((_tempequal) / 1000.0);

                        UInt16 _vEqual = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(_vEqual);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig11:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
                    }
                    break;

                // Fills BmsCfgs[1].Configs[0] to [3] from a word divided by 1000, a raw word and
                // two raw bytes, 6 bytes in all.
                case (byte)CmdEnum.ReadBMSFormConfig11:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 _diffval = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(_diffval / 1000.0);

                        UInt16 _diffdelay = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(_diffdelay);

                        var _enable = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(_enable);

                        var onoff = bytes[index++];
                        BmsInstance.BmsCfgs[1].Configs[3].SetValue(onoff);
                    }
                    break;

                case (byte)CmdEnum.WriteBMSFormConfig14:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
                    }
                    break;

                // Same triple layout as the first half of config 7, 7 bytes in all, stored in
                // FormCfg2[4].
                case (byte)CmdEnum.ReadBMSFormConfig14:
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0x00;
                        UInt16 _tempWarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(_tempWarn / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(_tempProtect / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(_tempReclaim / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;

                // This is the last step of a transfer. ShowExecuting is cleared whatever num says,
                // and the progress text is emptied. A nonzero num still flashes the error.
                case (byte)CmdEnum.WriteBMSFormConfig15:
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
                        BmsInstance.ReadStatu = 
                        "";
                    }
                    break;

                // The enable byte and the first triple go to FormCfg2[6], and the second triple
                // goes to FormCfg2[5], which copies the enable. This order is the reverse of the
                // configs 7 and 8 pairs.
                case (byte)CmdEnum.ReadBMSFormConfig15:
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
                        BmsInstance.ReadStatu = "";
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0x00;
                        UInt16 _tempWarn = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(_tempWarn / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(_tempProtect / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(_tempReclaim / 10.0, 2)) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 _tempWarn_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(_tempWarn_1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempProtect_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(_tempProtect_1 / 10.0, 2)) - 273).ToString("F2"));

                        UInt16 _tempReclaim_1 = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(_tempReclaim_1 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;

                //系统保护
                case (byte)CmdEnum.ReadSystemConfig1:
                    // Three words, each multiplied by 10, are assigned to the SetValue property of
                    // SystemCfgs[5].Configs[0] to [2]. Success is shown without checking num.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 _V = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = _V * 10;

                        UInt16 _cc = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = _cc * 10;

                        UInt16 _dc = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = _dc * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //系统保护恢复
                case (byte)CmdEnum.ReadSystemConfig2:
                    // One word is stored unchanged in SystemCfgs[3].Configs[0], followed by a
                    // success flash without checking num.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 _R = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = _R;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;

                //初始化
                case (byte)CmdEnum.Initing:
                    // Success has no visible effect here beyond RestoreStatus. The return ends the
                    // method the same way the break would.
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
                            return;
                        }
                    }
                    break;

                //放电倍率
                case (byte)CmdEnum.ReadBMSFormConfig16:
                    // One word is stored unchanged in BmsCfgs[1].Configs[5], with no num check and
                    // no flash.
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        UInt16 _dcrate = (UInt16)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[1].Configs[5].SetValue(_dcrate);
                    }
                    break;

                // Only a nonzero num has an effect, an error flash. The payload is not read.
                case (byte)CmdEnum.ReadBMSFormConfig17:
                    //充电倍率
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
                            return;
                        }
                    }
                    break;

                //均衡保护启动条件
                case (byte)CmdEnum.ReadBMSFormConfig18:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] bytes = _rpack.Bytes;
                        int index = 0;
                        // The two bytes are combined as an int in the range 0 to 65535 and stored
                        // in BmsCfgs[1].Configs[4].
                        BmsInstance.BmsCfgs[1].Configs[4].SetValue((bytes[index++] << 8) + bytes[index++]);
                    }
                    break;

                #region 系统参数0x99
                case (byte)CmdEnum.SaveSystemSetting:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // With a nonzero num, or with a payload of 25 bytes or fewer, or one whose
                        // first byte is not 0xE5, no flash is shown at all.
                        if (_rpack.num == 0)
                        {
                            var vs = _rpack.Bytes;
                            if (vs.Length > 25 && vs[0] == 0xE5)
                            {
                                var xs = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                // Only the first 25 payload bytes are compared with the fixed
                                // table. A match flashes success for one second, and any
                                // difference flashes the error for two seconds.
                                if (vs.Take(25).SequenceEqual(xs))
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
                #endregion
                default:
                    // Any other command code that has a payload is treated as a plain
                    // acknowledgement. A nonzero num flashes the error for two seconds, otherwise
                    // success shows for one second, and RestoreStatus runs in both cases.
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
