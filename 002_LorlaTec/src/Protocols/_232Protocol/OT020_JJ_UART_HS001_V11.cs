/*
 * Decodes reply frames from a battery management system and builds two outgoing setting frames, as
 * a subclass of OT020_JJ_UART_HS001_V10 that registers itself with the BMS it is given.
 * AnalyseData switches on the reply's command byte and reads big-endian fields at a running index
 * into the shared BmsInstance model: live analog values, alarms and status bits, board records,
 * device texts, network details and the groups of a 15-step parameter read/write sequence. Bound
 * collections are rebuilt on the UI thread through DispatcherHelper, while ShowSuccess, ShowErr
 * and ShowUnSup are raised and cleared from short thread-pool tasks. PACKAnalog decodes the 0x42
 * body for AnalyseData, and IsNetworkStatusComplete checks a 0x64 body before it is read.
 * SetPACKCapacityInfo and C_0xF1H divide stored values by 10 again before framing them with
 * GenCommand, which undoes the times-10 scaling the 0xA6 and 0xF0 decoders apply.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Panuon.UI.Silver;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// 232通信规约
    /// </summary>
    public class OT020_JJ_UART_HS001_V11 : OT020_JJ_UART_HS001_V10
    {
        #region 构造函数
        /// <summary>
        /// 初始化一个V11协议
        /// </summary>
        public OT020_JJ_UART_HS001_V11(BMS bms) : base(bms)
        {
            // These three identifiers are assigned after base(bms) has run, so any values the base
            // constructor gave them are replaced by the ones this protocol reports.
            ProtocolSerial = 0x2F;
            ProtocolVersion = 0x11;
            CustomSerial = 0x00;

            // Adds this object to the BMS's protocol collection only if Contains does not already
            // find it, so a second call on the same object does not register it twice.
            if (!BmsInstance.Protocols.Contains(this))
            {
                BmsInstance.Protocols.Add(this);
            }
        }
        #endregion

        /// <summary>
        /// Commands of the replies; the same as the literals V10 and V12 switch on.
        /// </summary>
        private enum CommandEnum : byte
        {
            /// <summary>
            /// Reply command bytes handled by name; AnalyseData casts them back to byte so they sit
            /// in the same switch as the literal cases, and each value must stay distinct from
            /// every literal label there or the switch will not compile.
            /// </summary>
            ReadAnalog = 0x42,
            ReadAlarm = 0x44,
            ReadSoftwareVersion = 0xC1,
            ReadMachineInfo = 0xC2,
            ReadHardwareVersion = 0xC6,
        }

        /// <summary>
        /// Mode byte of a protocol-name request (PACKCOMMAND[1]): 1 selects the RS485 list, as in V10.
        /// </summary>
        private enum ProtocolMode : byte
        {
            /// <summary>
            /// Only this value selects the RS485 list in the 0x61 branch; any other mode byte makes
            /// that branch write names into the CAN list.
            /// </summary>
            RS485 = 0x01,
        }

        #region 将收到的数据进行分析

        /// <summary>
        /// 将收到的数据进行分析
        /// </summary>
        /// <param name="_rpack">收包</param>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            // Most branches require a non-null body, call GlobalMaster.RestoreStatus, then read
            // fields at a running index i, with 16-bit values as (high << 8) + low. Only the 0x44
            // and 0xA1 branches wrap their reads in try/catch; the 0x42 branch relies on
            // PACKAnalog catching its own errors, so other branches expect a body of their full
            // length.
            switch (_rpack.cmd)
            {
                // For 0x63 the num field decides the outcome: 9 means the setting failed and a
                // warning notice is shown; any other value is taken as success and flashes
                // ShowSuccess for one second.
                case 0x63:
                    if (_rpack.num != 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // The flash runs on a thread-pool task so the one-second Thread.Sleep
                        // blocks neither the receive path nor the UI; the same pattern recurs
                        // throughout, with 1000 ms for success and 2000 ms for errors or
                        // unsupported replies.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show is a UI call, so it is marshalled through MvvmLight's
                        // CheckBeginInvokeOnUI, which runs it directly when already on the
                        // dispatcher thread and posts it otherwise.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"), Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });
                    }
                    break;
                // A 0x00 reply carries the device's protocol name as ASCII text. Bodies shorter
                // than 20 bytes are ignored entirely, without RestoreStatus; longer ones have NUL
                // padding and every space removed, so a fixed-width padded name ends up compact
                // before it is stored in OldProtocol.
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            var protocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "")
                             .Replace(" ", "");
                            BmsInstance.OldProtocol = protocol;
                        }
                    }
                    break;

                // The first body byte is handed to InitPACKS, so a 0x90 body must hold at least
                // one byte; RestoreStatus is called only after InitPACKS returns.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }

                    break;

                // The 0x42 analog reply is decoded by PACKAnalog into a single pack record, whose
                // fields are copied with scaling into MonitoringData[SelectPack - 1]; SelectPack
                // is therefore treated as 1-based and must be at least 1. A null result or a null
                // first record is logged and counted as an error instead.
                case (byte)CommandEnum.ReadAnalog:
                    if (_rpack.Bytes != null)
                    {
                        var analog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            //展示模拟量
                            double allVol = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double vol in analog.packs[0].SingleBatteryVoltages)
                            {
                                allVol = allVol + vol;
                            }
                            // Raw integers become display values here: pack voltages are divided
                            // by 1000 and currents by 100, e.g. a raw total of 52140 becomes 52.14
                            // and a signed current of -1250 becomes -12.5. Capacities, cycles, SOC
                            // and SOH are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0; ;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                            // Cell rows and the min/max figures are refreshed only when the reply
                            // reports at least one cell, so a zero count leaves the previous rows
                            // and extremes in place; it also keeps Max and Min below away from an
                            // empty array, where LINQ would throw.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                //如果size一致则取之前的Alarm
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When rows already exist, their Alarm and IsBalanced values,
                                    // which the 0x44 decoder sets, are saved before Clear so that
                                    // a voltage refresh does not reset them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> priorAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> priorCiritical = new ObservableCollection<bool>();
                                        foreach (var voltage in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            priorAlarms.Add(voltage.Alarm);
                                            priorCiritical.Add(voltage.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved states are reused only if the new cell count does
                                        // not exceed the saved count: 16 saved rows and 16 new
                                        // cells keep every state, 15 new cells keep the first 15,
                                        // but 20 new cells start every row as Normal and not
                                        // balanced.
                                        for (int j = 0; j < analog.packs[0].BatteryNum; j++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage
                                            (
                                                   j + 1,
                                                   analog.packs[0].SingleBatteryVoltages[j],
                                                   analog.packs[0].BatteryNum <= priorAlarms.Count ? priorAlarms[j] : PACKData.AlarmEnum.Normal,
                                                   analog.packs[0].BatteryNum <= priorCiritical.Count ? priorCiritical[j] : false
                                            ));
                                        }
                                    }
                                    else
                                    {
                                        // First fill after the collection is empty: rows are
                                        // created with the two-argument constructor, numbered from
                                        // 1, with the raw voltages from PACKAnalog.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int j = 0; j < analog.packs[0].BatteryNum; j++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(j + 1, analog.packs[0].SingleBatteryVoltages[j]));
                                        }
                                    }
                                });

                                // The extremes use the raw per-cell values, not divided by 1000.
                                // IndexOf returns the first match, so with tied cells the lowest
                                // position wins, and +1 makes the index 1-based; e.g. voltages
                                // {3301, 3310, 3310} give MaxSingleIndex 2, MinSingleIndex 1 and a
                                // difference of 9.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }


                            // Temperature rows are rebuilt the same way. With N sensors, the first
                            // N-2 get a numbered header, sensor N-2 is labelled MOS and the last
                            // one ENV; e.g. N = 6 gives four numbered rows, then MOS, then ENV,
                            // and N = 1 gives only the ENV row.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Unlike the cell rows, a prior temperature alarm is
                                        // reused per index whenever j falls inside the saved list,
                                        // so a longer list keeps the first saved alarms and starts
                                        // the extra rows at Normal.
                                        var priorTemperatures = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var temperature in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            priorTemperatures.Add(temperature.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // Raw readings are stored offset by 2730 in tenths,
                                                // so (raw - 2730) * 0.1 rounded to one place gives
                                                // the displayed value; e.g. 2980 gives 25.0 and 2630
                                                // gives -10.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1), j < priorTemperatures.Count() ? priorTemperatures[j] : PACKData.AlarmEnum.Normal));
                                                continue;
                                            }
                                            else if (j == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1), j < priorTemperatures.Count() ? priorTemperatures[j] : PACKData.AlarmEnum.Normal));
                                            }
                                            else if (j == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1), j < priorTemperatures.Count() ? priorTemperatures[j] : PACKData.AlarmEnum.Normal));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Empty collection: the same labelling rule with the
                                        // constructor that takes no alarm, so every row starts
                                        // with its default alarm state.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int j = 0; j < analog.packs[0].TemperatureNum; j++)
                                        {
                                            if (j < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (j + 1).ToString(), Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                                continue;
                                            }

                                            if (j == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                     Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                            else if (j == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((analog.packs[0].Temperatures[j] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected pack's record after
                            // its scalar fields are set; the posted UI-thread rebuilds of that
                            // record's collections may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Failed decode path: the entry is written only when logging is
                            // enabled in SysConfig, but TaskManager.errIndex is incremented either
                            // way, and MonitoringData keeps its previous values.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                // The 0x44 alarm reply is decoded by PACKAlarms, then per-cell and per-sensor
                // alarms, balance flags, status bits and fault, protection and warning texts are
                // applied to the selected pack. Any exception in this branch is logged when
                // enabled and counted in errIndex instead of leaving AnalyseData.
                case (byte)CommandEnum.ReadAlarm:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarms != null && alarms.packs[0] != null)
                            {
                                //展示告警
                                BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded by BalancedStatus2Array,
                                // and the result is indexed by cell position in the loop below,
                                // one entry per cell.
                                var balanceFlags = BalancedStatus2Array(new byte[] { alarms.packs[0].EqualisationStates1, alarms.packs[0].EqualisationStates2 });
                                // Per-cell alarms are applied only when the row count already
                                // equals the alarm count, so an alarm reply that arrives before
                                // the 0x42 rows exist, or while their count differs, leaves every
                                // cell row untouched.
                                if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceFlags[i];
                                    }
                                }

                                // The same count check guards temperature alarms: rows built by
                                // the 0x42 branch, including the MOS and ENV rows, must match the
                                // number of temperature alarms one to one.
                                if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // ProtectStates2 bit 7 marks full charge; ProtectStates3 bits 0
                                // and 1 carry the Bluetooth and Wi-Fi states, each tested with its
                                // mask.
                                BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;


                                // InstructionsStates bits: 1 charge MOS, 2 discharge MOS, 7
                                // heater, 5 ACin, 0 limit. E.g. 0x86 sets charge MOS, discharge
                                // MOS and heater, and clears ACin and limit.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);                                BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;


                                // ControlStates bits: 6 system lock and 0 beep alarm are direct,
                                // while bits 5 (LED alarm) and 4 (limit) are inverted, so a set
                                // bit means disabled. E.g. 0x61 gives lock on, LED alarm off,
                                // limit on and beep on.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                                // The charge and discharge flags come from the sign of
                                // SelectCurrent, set by the last 0x42 reply rather than by this
                                // one; a current of exactly zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);


                                //eErrStates
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                                //eProtectStates
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                                //eAlarmStates
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);
                                // The per-pack texts computed just above are copied into the
                                // Current* properties as well; here GetProtectStr receives
                                // ProtectStates3 as a fourth byte, unlike the board-record
                                // decoder, which uses the three-argument form.
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                //默认门禁状态为禁止外部设备访问
                                if (DefaultStatus)
                                {
                                    // Applied only while DefaultStatus is true: config "0x99_0809"
                                    // takes the inverse of ControlStates bit 3, and clearing
                                    // DefaultStatus makes later 0x44 replies leave that config
                                    // alone until DefaultStatus is true again.
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when PACKAlarms produced no first pack record; handled
                                // like a parse failure, with optional logging and an errIndex
                                // increment.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }

                        }
                        catch (Exception ex)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                // Exactly the first 20 body bytes hold the software version; GetString with a
                // count of 20 requires a body at least that long, and NULs and spaces are stripped
                // before storing.
                case (byte)CommandEnum.ReadSoftwareVersion:
                    if (_rpack.Bytes != null)
                    {
                        //展示软件版本
                        GlobalMaster.RestoreStatus();
                        var protocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.SoftWareVersion = protocol;
                    }
                    break;

                case (byte)CommandEnum.ReadHardwareVersion:
                    if (_rpack.Bytes != null)
                    {
                        //展示硬件版本
                        GlobalMaster.RestoreStatus();
                        // The 0xC6 body is split from the end: the last 10 bytes are the hardware
                        // version and everything before them the pack software version, e.g. a
                        // 30-byte body gives 20 and 10. The body must be at least 10 bytes long so
                        // that infoLen is not negative.
                        var infoLen = _rpack.Bytes.Length - 10;
                        var software = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, infoLen) ?? "").Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = software;
                        var hard = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, infoLen, 10) ?? "").Replace("\0", "")
                            .Replace(" ", "");
                        BmsInstance.HardwareVersion = hard;
                    }
                    break;

                case (byte)CommandEnum.ReadMachineInfo:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        //展示机型信息
                        var len = _rpack.InfoLen / 2;
                        var model = new byte[20];
                        bool isex = false;
                        int exlen = len - 20;
                        var exmodel = new byte[Math.Max(exlen, 0)];
                        string modelstr = string.Empty;
                        string exmodelstr = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character is cut from an ASCII decoding of the whole body,
                                // so Bytes must be at least len bytes long for Substring to
                                // succeed.
                                var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                modelstr += character;
                            }
                            else
                            {
                                isex = true;
                                if (i - 20 < exlen)
                                {
                                    var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1); ;
                                    exmodelstr += character;
                                }
                            }
                        }
                        modelstr = modelstr.Replace("\0", "")
                            .Replace(" ", "");
                        if (isex)
                        {
                            exmodelstr = exmodelstr.Replace("\0", "")
                                .Replace(" ", "");
                            BmsInstance.PACKInfo = exmodelstr;
                        }
                        BmsInstance.BMSInfo = modelstr;
                    }
                    break;
                // Each 0xA1 reply carries one stored board record, appended to BoardData. An empty
                // body, a null body or any exception while parsing clears IsReadBoardRecords; the
                // empty and null cases also return from AnalyseData at once.
                case 0xA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            return;
                        }
                        try
                        {

                            var data = new SinglePackData();
                            data.PackNo = 1;  //因为是单机，默认给pack id 为1
                            int offset = 0;
                            data.DataTime = "";
                            // Six time bytes: year as an offset from 2000, then month, day, hour,
                            // minute and second, written without zero padding, unlike the 0xB1
                            // clock decoder, so a month byte of 3 prints as 3.
                            data.DataTime += (_rpack.Bytes[offset++] + 2000).ToString();
                            data.DataTime += "-";
                            data.DataTime += (_rpack.Bytes[offset++]).ToString();
                            data.DataTime += "-";
                            data.DataTime += (_rpack.Bytes[offset++]).ToString();
                            data.DataTime += " ";
                            data.DataTime += (_rpack.Bytes[offset++]).ToString();
                            data.DataTime += ":";
                            data.DataTime += (_rpack.Bytes[offset++]).ToString();
                            data.DataTime += ":";
                            data.DataTime += (_rpack.Bytes[offset++]).ToString();
                            // Index numbers records from 1 using the count of BoardData at decode
                            // time; the Add itself happens later on the UI thread.
                            data.Index = BmsInstance.BoardData.Count() + 1;

                            // A count byte followed by that many big-endian 16-bit cell voltages,
                            // kept as raw integers.
                            var singleCnt = _rpack.Bytes[offset++];
                            for (int i = 0; i < singleCnt; i++)
                            {
                                data.SingleBMSVoltages.Add(Convert.ToUInt16((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]));
                            }

                            // Temperatures use the same count-then-pairs layout and the same 2730
                            // offset with tenths scaling as the analog decoder, e.g. 3030 gives
                            // 30.0.
                            var tempCnt = _rpack.Bytes[offset++];
                            for (int i = 0; i < tempCnt; i++)
                            {
                                double temperature = (Convert.ToUInt16((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) - 2730) / 10.0;
                                data.Temperatures.Add(temperature);
                            }

                            // Current is signed through the Int16 cast, so 0xFB 0x2E (-1234) gives
                            // -12.34; the total voltage is divided by 1000 and both 16-bit
                            // capacities are multiplied by 10.
                            data.Current = (Int16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 100.0;
                            data.TotalVoltage = Convert.ToUInt16((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) / 1000.0;
                            data.RemainingCapacity = Convert.ToUInt16((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            data.FullCapacity = Convert.ToUInt16((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]) * 10;
                            // SOC is taken from the 16-bit capacities just read, before the 4-byte
                            // values below replace them, and clamped to 0..100; e.g. raws 500 and
                            // 1000 give 5000 / 10000 * 100 = 50.
                            var soc = Math.Round(data.RemainingCapacity / data.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            data.SOC = soc;
                            // Eight status bytes follow in fixed order; the first six feed the
                            // message texts, while reserve and status are read only to move offset
                            // past them.
                            var protect1 = _rpack.Bytes[offset++];
                            var protect2 = _rpack.Bytes[offset++];
                            var fault = _rpack.Bytes[offset++];
                            var alarm1 = _rpack.Bytes[offset++];
                            var alarm2 = _rpack.Bytes[offset++];
                            var instructionState = _rpack.Bytes[offset++];
                            var reserve = _rpack.Bytes[offset++];
                            var status = _rpack.Bytes[offset++];

                            // Three 4-byte values converted by GlobalMaster.ByteArray2Double and
                            // multiplied by 10 replace the remaining and full capacities read
                            // earlier and set the design capacity; the SOC computed above is not
                            // recalculated from them.
                            data.RemainingCapacity = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[offset++], _rpack.Bytes[offset++], _rpack.Bytes[offset++], _rpack.Bytes[offset++] }) * 10;
                            data.FullCapacity = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[offset++], _rpack.Bytes[offset++], _rpack.Bytes[offset++], _rpack.Bytes[offset++] }) * 10;
                            data.DesignCapacity = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[offset++], _rpack.Bytes[offset++], _rpack.Bytes[offset++], _rpack.Bytes[offset++] }) * 10;

                            // Max and Min need at least one cell voltage; with a zero cell count
                            // LINQ throws InvalidOperationException, which the catch turns into
                            // IsReadBoardRecords = false.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = Math.Abs(data.SingleMaxVoltage - data.SingleMinVoltage);
                            // A record carries a single fault byte, so 0x00 is passed as the
                            // second fault byte, and protection uses the overload without a fourth
                            // status byte.
                            data.ErrMsg = GetFaultStr(fault, 0x00);
                            data.ProtectMsg = GetProtectStr(protect1, protect2, instructionState);
                            data.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            // While the flag is false, the cell and sensor counts are sent with
                            // the GenBoardColumn token; the flag is not changed here, so this
                            // message goes out with every record until it is set.
                            if (BmsInstance.isGenedSaveRecordsCloumn == false)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is changed on the UI thread, and ScrollLast1 is sent from
                            // there after the Add, so its receivers see the new record already in
                            // the collection.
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
                        BmsInstance.IsReadBoardRecords = false;
                        return;
                    }
                    break;
                // Six clock bytes: year offset from 2000, the rest zero-padded to two digits with
                // D2, so a minute byte of 7 prints as 07; the text goes to BMSTime and success is
                // flashed.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var time = "";
                        time += (_rpack.Bytes[0] + 2000).ToString();
                        time += "-";
                        time += (_rpack.Bytes[1].ToString("D2"));
                        time += "-";
                        time += (_rpack.Bytes[2].ToString("D2"));
                        time += " ";
                        time += (_rpack.Bytes[3].ToString("D2"));
                        time += ":";
                        time += (_rpack.Bytes[4].ToString("D2"));
                        time += ":";
                        time += (_rpack.Bytes[5].ToString("D2"));
                        BmsInstance.BMSTime = time;

                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xD0 to 0xE7 with 0xA0, 0xA8, 0xAE, 0xAF, 0xB5 and 0xB6 form a 15-step parameter
                // sequence: each write acknowledgement sets ReadStatu to Writing (n/15), each read
                // reply to Reading (n/15) and fills one setting group. A non-zero num clears
                // ShowExecuting and flashes ShowErr, yet the step text is still set and read
                // replies are still parsed.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;
                // Step 1 read reply, filling FormCfg1[0].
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        int i = 0;
                        // Eight-byte layout: enable flag, where any non-zero byte is true;
                        // warning, protection and recovery as big-endian 16-bit values divided by
                        // 1000 and shown with three decimals; then a delay byte times 100. E.g.
                        // 0x0E 0x10 (3600) becomes "3.600" and a delay byte of 5 becomes "500".
                        BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;

                        var volWarn = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(volWarn / 1000.0, 3)).ToString("F3"));

                        var volProtection = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(volProtection / 1000.0, 3)).ToString("F3"));

                        var volProtectionRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(volProtectionRecovery / 1000.0, 3)).ToString("F3"));

                        var volProtectionDelay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((volProtectionDelay * 100).ToString());
                    }
                    break;
                // Step 2 write acknowledgement; only the status text and the error flash depend on
                // it.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 2 read reply: the same eight-byte layout as 0xD1, filling
                        // FormCfg1[1].
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        int i = 0;
                        BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;

                        var volWarn = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(volWarn / 1000.0, 3)).ToString("F3"));

                        var volProtection = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(volProtection / 1000.0, 3)).ToString("F3"));

                        var volProtectionRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(volProtectionRecovery / 1000.0, 3)).ToString("F3"));

                        var volProtectionDelay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((volProtectionDelay * 100).ToString());

                    }
                    break;
                // Labelled step 4 although it appears third among the write codes; the (n/15)
                // labels, not the command values, give the sequence order.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 4 read reply: the eight-byte 0xD1 layout again, filling
                        // FormCfg1[2].
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        int i = 0;
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;

                        var volWarn = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(volWarn / 1000.0, 3)).ToString("F3"));

                        var volProtection = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(volProtection / 1000.0, 3)).ToString("F3"));

                        var volProtectionRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(volProtectionRecovery / 1000.0, 3)).ToString("F3"));

                        var volProtectionDelay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((volProtectionDelay * 100).ToString());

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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 3 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 3 read reply: the eight-byte 0xD1 layout, filling FormCfg1[3].
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        int i = 0;
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;

                        var volWarn = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(volWarn / 1000.0, 3)).ToString("F3"));

                        var volProtection = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(volProtection / 1000.0, 3)).ToString("F3"));

                        var volProtectionRecovery = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(volProtectionRecovery / 1000.0, 3)).ToString("F3"));

                        var volProtectionDelay = _rpack.Bytes[i++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((volProtectionDelay * 100).ToString());
                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 5 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 5 fills BmsCfgs[0] with raw values through SetValue: an enable
                        // byte, 16-bit warning and protection left unscaled, then a delay byte
                        // times 100, seven bytes in all.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        int i = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;

                        var currentWarnning = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(currentWarnning);

                        var currentProtection = (ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(currentProtection);

                        var currentDelay = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(currentDelay * 100);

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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 6 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 6 fills BmsCfgs[2]: after the enable byte, both thresholds are read
                        // as signed 16-bit values and stored as their magnitudes, e.g. 0xFF 0x38
                        // reads as -200 and is stored as 200; the delay byte is multiplied by 100.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        int i = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;

                        var currentWarnning = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(currentWarnning));

                        var currentProtection = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(currentProtection));

                        var currentDelay = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(currentDelay * 100);

                    }
                    break;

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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 9 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 9 reads 13 bytes: one enable flag shared by FormCfg2[0] and
                        // FormCfg2[2], then three temperatures for each. Each raw value is divided
                        // by 10, rounded to two places, reduced by 273 and shown with two
                        // decimals, e.g. 3231 becomes "50.10".
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        int i = 0;
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        var disTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(disTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var disTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(disTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var disTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(disTempRecover / 10.0, 2) - 273).ToString("F2"));
                        // The second group has no enable byte of its own; it copies the flag just
                        // read for the first group, so both are always enabled or disabled
                        // together.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        //充电
                        var chargeTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(chargeTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(chargeTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(chargeTempRecover / 10.0, 2) - 273).ToString("F2"));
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 10 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 10 read reply: the 13-byte 0xDD layout, filling FormCfg2[1] and
                        // FormCfg2[3], the latter sharing the former's enable flag.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        int i = 0;
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        var disTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(disTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var disTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(disTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var disTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(disTempRecover / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        //充电
                        var chargeTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(chargeTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(chargeTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(chargeTempRecover / 10.0, 2) - 273).ToString("F2"));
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 7 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 7 has no enable byte: a signed 16-bit threshold stored as its
                        // magnitude in BmsCfgs[2].Configs[3], then a delay byte scaled by 25
                        // rather than 100, e.g. 8 becomes 200.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        int i = 0;

                        var disCurrentWarnning = (Int16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(disCurrentWarnning));

                        var disCurrentDelay = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((disCurrentDelay * 25));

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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 11 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 11 reads a single byte, the delay scaled by 25 into
                        // BmsCfgs[2].Configs[5]; i is not advanced because nothing follows it.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        int i = 0;
                        var shortCircuitDelay = _rpack.Bytes[i];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((shortCircuitDelay) * 25);

                    }
                    break;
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 13 write acknowledgement, paired with the 0xA0 read reply.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 13 fills BmsCfgs[3]: a 16-bit value divided by 1000 into
                        // Configs[2], e.g. 30 becomes 0.03, and a raw 16-bit value into
                        // Configs[3].
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        int i = 0;

                        var balanceStartVol = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(balanceStartVol / 1000.0);

                        var balanceMaxTemp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(balanceMaxTemp);

                    }
                    break;
                case (byte)0xB5:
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
                        // Step 12 write acknowledgement, paired with the 0xB6 read reply.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;
                case (byte)0xB6:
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
                        // Step 12 fills BmsCfgs[3].Configs[0] with a 16-bit value divided by 1000
                        // and Configs[1] with a raw 16-bit value, four bytes in all.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        int i = 0;

                        var balanceStartPressureDiff = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceStartPressureDiff / 1000.0);

                        var balanceMaxPressureDiff = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceMaxPressureDiff);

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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 8 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 8 fills BmsCfgs[1]: a 16-bit value divided by 1000, a raw 16-bit
                        // value and a single raw byte, five bytes in all.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        int i = 0;

                        var endBalanceOffPressureDiff = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(endBalanceOffPressureDiff / 1000.0);

                        var endBalanceMaxOffTemp = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(endBalanceMaxOffTemp);

                        var chargeBalanceMaxOffTime = _rpack.Bytes[i++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(chargeBalanceMaxOffTime);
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 14 write acknowledgement.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // Step 14 fills FormCfg2[4] with its own enable flag and three
                        // temperatures in the 0xDD format, seven bytes in all.
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        int i = 0;

                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        var chargeTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(chargeTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(chargeTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(chargeTempRecover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final write acknowledgement: ShowExecuting is cleared at once, on
                        // success as well, and ReadStatu is emptied to end the sequence.
                        BmsInstance.ShowExecuting = false;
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
                        BmsInstance.ReadStatu = "";
                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Final read reply: ends the sequence like 0xE6, then fills FormCfg2[6]
                        // and FormCfg2[5] in the 13-byte 0xDD layout, with [5] taking [6]'s enable
                        // flag.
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
                        int i = 0;
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[i++] == 0 ? false : true;
                        var disTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(disTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var disTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(disTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var disTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(disTempRecover / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        //充电
                        var chargeTempWarnning = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(chargeTempWarnning / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(chargeTempProtection / 10.0, 2) - 273).ToString("F2"));

                        var chargeTempRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(chargeTempRecover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The 0xA6 capacity reply pairs with the 0xA7 frame from
                        // SetPACKCapacityInfo: three 16-bit values times 10, then three 4-byte
                        // values times 10 that overwrite Configs[0..2], so the body must carry all
                        // 18 bytes.
                        int i = 0;

                        var volProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        // Stored values are raw times 10, e.g. 0x13 0x88 (5000) is stored as
                        // 50000; SetPACKCapacityInfo divides by 10 again when sending.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = volProtection * 10;

                        var volRecover = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = volRecover * 10;

                        var volUnder = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = volUnder * 10;

                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++] }) * 10;
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++] }) * 10;
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++] }) * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Pairs with the 0xF1 frame built by C_0xF1H: a 16-bit value times 10,
                        // then overwritten by a 4-byte value times 10, six bytes in all.
                        int i = 0;
                        var volProtection = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[13].Configs[0].SetValue = volProtection * 10;
                        BmsInstance.SystemCfgs[13].Configs[0].SetValue = GlobalMaster.ByteArray2Double(new byte[] { _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++], _rpack.Bytes[i++] }) * 10;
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
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // A single big-endian 16-bit value stored unscaled in
                        // SystemCfgs[3].Configs[0], followed by a success flash.
                        var acin = (UInt16)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = acin;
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
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // Exactly three bytes give the CAN protocol, the RS485 protocol and the
                        // mode as raw bytes; any other length marks all three -1. The 0x62 branch,
                        // by contrast, stores list positions.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[i++];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[i++];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[i++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // Body layout is a CAN count at byte 0, that many serials, an RS485 count
                        // and its serials. The guard ensures the RS485 count byte exists and both
                        // lists fit, e.g. CAN count 3 with RS485 count 2 needs more than 4 bytes
                        // and at least 3 + 2 + 2 = 7.
                        if (_rpack.Bytes.Length == 0 || _rpack.Bytes.Length <= _rpack.Bytes[0] + 1 || _rpack.Bytes.Length < _rpack.Bytes[0] + 2 + _rpack.Bytes[_rpack.Bytes[0] + 1])
                        {
                            break;
                        }
                        var canNumber = _rpack.Bytes[i++];//can支持的协议数量
                        BmsInstance.CANProtocolNumber = canNumber;
                        // New ProtocolItem entries are appended to the lists as they stand; this
                        // branch does not clear them first.
                        for (int j = 0; j < canNumber; j++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[i++]));
                        }
                        var rs485Number = _rpack.Bytes[i++];//rs485支持的协议数量
                        BmsInstance.RS485ProtocolNumber = rs485Number;
                        for (int j = 0; j < rs485Number; j++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[i++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        byte nameCount = _rpack.Bytes[i++];
                        // PACKCOMMAND supplies three bytes here: [0] selects ASCII names when 0,
                        // [1] selects the list, and [2] is the expected name count; a reply whose
                        // first byte differs from [2] is ignored.
                        bool isASCII = _rpack.PACKCOMMAND[0] == 0 ? true : false;
                        if (nameCount == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == (byte)ProtocolMode.RS485 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;//根据mode选择list
                            for (int j = 0; j < nameCount; j++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name;
                                // if the NUL is missing, reading stops at the end of the body.
                                byte protocolSerial = _rpack.Bytes[i++];
                                string protocolName = "";
                                if (isASCII)
                                {
                                    while (i < _rpack.Bytes.Length)
                                    {
                                        string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        protocolName += character;
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (i < _rpack.Bytes.Length)
                                    {
                                        byte nameByte = _rpack.Bytes[i++];
                                        if (nameByte == 0)
                                        {
                                            break;
                                        }
                                        nameBytes.Add(nameByte);
                                    }
                                    // Non-ASCII names are told apart by their first byte: a hex
                                    // form starting with E means a first byte from 0xE0 to 0xEF
                                    // and is decoded as UTF-8, anything else as GB2312. An empty
                                    // name gives an empty hex string and so takes the GB2312 path,
                                    // yielding an empty name.
                                    var nameHex = BitConverter.ToString(nameBytes.ToArray()).Replace("-", "");
                                    if (nameHex.StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // Names attach by serial, so an entry whose serial is not yet in
                                // the chosen list, for instance before a 0x60 reply has filled it,
                                // is dropped.
                                var currentItem = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolSerial);
                                if (currentItem != null)
                                {
                                    currentItem.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int i = 0;
                        // Exactly two bytes, the CAN serial then the RS485 serial, each turned
                        // into its position in the matching list; e.g. CAN serials {4, 7, 9} and
                        // serial 7 give CanProtocol 1. A serial not found leaves that setting
                        // unchanged.
                        if (_rpack.Bytes.Length == 2)
                        {
                            var protocolSerialCan = _rpack.Bytes[i++];//获取设置的can协议序列号

                            for (int j = 0; j < BmsInstance.CANProtocolList.Count(); j++)//根据序列号获取序列表中的序列号，以获取当前值的下标
                            {
                                if (BmsInstance.CANProtocolList[j].ProtocolSerial == protocolSerialCan)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = j;
                                    break;
                                }
                            }

                            var protocolSerial485 = _rpack.Bytes[i++];//获取设置的rs485协议序列号

                            for (int j = 0; j < BmsInstance.RS485ProtocolList.Count(); j++)//根据序列号获取序列表中的序列号，以获取当前值的下标
                            {
                                if (BmsInstance.RS485ProtocolList[j].ProtocolSerial == protocolSerial485)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = j;
                                    break;
                                }
                            }
                            // Mode becomes -2 whether or not the length check passed, unlike the
                            // -1 set by the 0xEB branch for a bad reply.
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

                case 100:
                    if (_rpack.Bytes != null)
                    {
                        // Decimal case 100 (0x64), network status. Like cases 102, 103 and 128, it
                        // resets the TaskManager.communication entry for the pack selected in
                        // SerialConnectViewModel and sets Analysed, instead of calling
                        // RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // A non-zero num here means a failed reply: the error flashes for two
                        // seconds and the body is not read.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int i = 0;
                            // IsNetworkStatusComplete checks every length-prefixed field before
                            // any is read, so a truncated success body flashes an error instead of
                            // being parsed; the test on the first byte also advances i past it.
                            if (!IsNetworkStatusComplete(_rpack.Bytes))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else if (_rpack.Bytes[i++] == 1)
                            {
                                // The cloud status byte 0 to 4 maps to a localized text; any other
                                // value shows the literal Unknown.
                                byte cloudStatus = _rpack.Bytes[i++];
                                switch (cloudStatus)
                                {
                                    case 0:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Offline");
                                        break;
                                    case 1:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                        break;
                                    case 2:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Connecting");
                                        break;
                                    case 3:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Online");
                                        break;
                                    case 4:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Unbound");
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }

                                // Six bytes follow as a hardware address, shown as 12 hex digits
                                // without separators; i is moved past them by hand because the
                                // array is built with i + n rather than i++.
                                byte[] MACbyte = new byte[6] { _rpack.Bytes[i], _rpack.Bytes[i + 1], _rpack.Bytes[i + 2], _rpack.Bytes[i + 3], _rpack.Bytes[i + 4], _rpack.Bytes[i + 5] };

                                string macString = BitConverter.ToString(MACbyte).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macString;

                                i = i + 6;
                                // Four length-prefixed ASCII fields follow, with one state byte
                                // between the second and third: product ID, device name, state,
                                // registration code and IP address; NULs and spaces are stripped
                                // from each text.
                                var productIDlen = _rpack.Bytes[i++];
                                string productID = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, productIDlen) ?? "").Replace("\0", "")
                                  .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = productID;
                                i = i + productIDlen;
                                var deviceNamelen = _rpack.Bytes[i++];
                                string deviceName = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, deviceNamelen) ?? "").Replace("\0", "")
                                 .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = deviceName;

                                i = i + deviceNamelen;

                                var netState = _rpack.Bytes[i++];
                                // The state byte is shown as its decimal value, not mapped to a
                                // resource text.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = netState.ToString();

                                var regcodelen = _rpack.Bytes[i++];
                                string regcode = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, regcodelen) ?? "").Replace("\0", "")
                                 .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = regcode;

                                i = i + regcodelen;

                                var ipAddresslen = _rpack.Bytes[i++];
                                string ipAddress = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, ipAddresslen) ?? "").Replace("\0", "")
                                 .Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ipAddress;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // A first byte other than 1 is a refusal. First byte 0 means
                                // unsupported, anything else is an error.
                                if (_rpack.Bytes[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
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
                case 102:
                    if (_rpack.Bytes != null)
                    {
                        // Decimal case 102 (0x66), product ID: first byte 1 means success and the
                        // second byte is the ID length.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int i = 0;
                            // The guard also rejects a success body whose stated length exceeds
                            // the bytes present, e.g. 1, 4 needs at least six bytes; a refusal
                            // body passes with just two bytes.
                            if (_rpack.Bytes.Length < 2 || (_rpack.Bytes[0] == 1 && _rpack.Bytes.Length - 2 < _rpack.Bytes[1]))
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else if (_rpack.Bytes[i++] == 1)
                            {

                                var productIDlen = _rpack.Bytes[i++];
                                string productID = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, i, productIDlen) ?? "").Replace("\0", "")
                                  .Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = productID;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // When the first byte is not 1, the same byte tells why: 0 means
                                // the function is not supported, and anything else is an error.
                                if (_rpack.Bytes[0] == 0x00)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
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
                case 103:
                    if (_rpack.Bytes != null)
                    {
                        // Decimal case 103 (0x67): bytes 3 and 4 form a big-endian sub-command and
                        // byte 5 a status, so bodies under six bytes are rejected.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            if (_rpack.Bytes.Length < 6)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowErr = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            else if (_rpack.Bytes[5] == 0x00)
                            {
                                // Status 0 dispatches on the sub-command, e.g. 0x0F 0x04 gives
                                // 0x0F04; status 1 flashes unsupported and any other status
                                // flashes an error.
                                switch (_rpack.Bytes[3] << 8 | _rpack.Bytes[4])
                                {
                                    case 0x0F03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0x0F04:
                                        //获取上次蓝牙信号值
                                        if (_rpack.Bytes.Length > 8 && _rpack.Bytes[8] > 0)
                                        {
                                            // Byte 8 holds the signal value; a zero or missing
                                            // byte counts as failure and shows an error text
                                            // instead. E.g. 65 is shown as "65 dbm*(-1)".
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0x0F05:
                                        //获取wifi信号值
                                        if (_rpack.Bytes.Length > 8 && _rpack.Bytes[8] > 0)
                                        {
                                            // Same rule for the Wi-Fi signal, written to
                                            // SystemCfgs[11] instead of SystemCfgs[10].
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = _rpack.Bytes[8].ToString() + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("SSID") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    default:
                                        // Any other sub-command with status 0 is treated as an
                                        // error.
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else
                            {
                                if (_rpack.Bytes[5] == 0x01)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowUnSup = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowUnSup = false;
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
                case 128: //0x80
                    if (_rpack.Bytes != null)
                    {
                        // Decimal case 128 (0x80), MCU information: byte 0 picks the clock text (0
                        // external, otherwise internal), byte 1 the health text (0 normal), and
                        // bytes 2 and 3 a 16-bit operating time shown in decimal, e.g. 0x01 0x2C
                        // shows 300.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int i = 0;
                            BmsInstance.MCUFreqClockType = _rpack.Bytes[i++] == 0x00 ? Model.ResourceManager.Current.GetStringResourceByKey("external") : Model.ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[i++] == 0x00 ? Model.ResourceManager.Current.GetStringResourceByKey("normal") : Model.ResourceManager.Current.GetStringResourceByKey("abnormal");
                            ushort operatingTime = ((ushort)((_rpack.Bytes[i++] << 8) + _rpack.Bytes[i++]));
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xff://OTA升级
                    if (_rpack.Bytes != null)
                    {
                        // Only a zero num with a body over 25 bytes starting with 0xE5 is judged:
                        // its first 25 bytes must equal resetReplyPrefix for success, otherwise an
                        // error flashes. Any other reply is accepted silently after RestoreStatus.
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            if (_rpack.Bytes.Length > 25 && _rpack.Bytes[0] == 0xe5)
                            {
                                byte[] resetReplyPrefix = new byte[] { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };

                                var replyPrefix = _rpack.Bytes.Take(25);
                                if (replyPrefix.SequenceEqual(resetReplyPrefix))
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
                default:

                    // Unlisted commands are treated as plain acknowledgements: num 0 flashes
                    // success and anything else an error; a null body does nothing, not even
                    // RestoreStatus.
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


        #endregion


        #region 设置PACK容量信息
        /// <summary>
        /// 设置PACK容量信息
        /// </summary>
        /// <param name="Instance">指定实例对象</param>
        public override Interface.SendPack SetPACKCapacityInfo(Model.BMS Instance)
        {
            // Builds the 0xA7 frame that writes the three capacity settings, reversing the 0xA6
            // scaling: each SetValue is cast to int, divided by 10 and sent as a big-endian 16-bit
            // pair, so only the low 16 bits of the divided value fit. E.g. 50000 becomes 5000,
            // sent as 0x13 0x88.
            Interface.SendPack pack = new Interface.SendPack();
            var payload = new byte[6];
            payload[0] = (byte)((int)Instance.SystemCfgs[5].Configs[0].SetValue / 10 >> 8);
            payload[1] = (byte)((int)Instance.SystemCfgs[5].Configs[0].SetValue / 10);
            payload[2] = (byte)((int)Instance.SystemCfgs[5].Configs[1].SetValue / 10 >> 8);
            payload[3] = (byte)((int)Instance.SystemCfgs[5].Configs[1].SetValue / 10);
            payload[4] = (byte)((int)Instance.SystemCfgs[5].Configs[2].SetValue / 10 >> 8);
            payload[5] = (byte)((int)Instance.SystemCfgs[5].Configs[2].SetValue / 10);
            // The same three divided values are appended again through Double2ByteArray, matching
            // the 4-byte fields the 0xA6 decoder reads after the 16-bit ones.
            payload = payload.Concat(GlobalMaster.Double2ByteArray(Instance.SystemCfgs[5].Configs[0].SetValue/10)).Concat(GlobalMaster.Double2ByteArray(Instance.SystemCfgs[5].Configs[1].SetValue/10)).Concat(GlobalMaster.Double2ByteArray(Instance.SystemCfgs[5].Configs[2].SetValue/10)).ToArray();
            byte cmdcode = 0xA7;
            // The frame bytes come from GenCommand with the given instance's address and code
            // 0xA7; Cmd keeps the code alongside the bytes.
            pack.Command = GenCommand(payload, Instance.Adr, cmdcode);
            pack.Cmd = cmdcode;
            return pack;
        }
        #endregion


        #region F1命令
        /// <summary>
        /// 固定充电电压设置
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public override object C_0xF1H(object data)
        {
            // Builds the 0xF1 frame for SystemCfgs[13].Configs[0], the value the 0xF0 decoder
            // stores times 10: it is cast to int, divided by 10, and sent once through
            // Int2ByteArray and once through Double2ByteArray, addressed to BmsInstance rather
            // than to a passed instance.
            Interface.SendPack pack = new Interface.SendPack();

            byte cmdcode = 0xF1;


            var payload = GlobalMaster.Int2ByteArray((int)BmsInstance.SystemCfgs[13].Configs[0].SetValue / 10);


            payload = payload.Concat(GlobalMaster.Double2ByteArray((int)BmsInstance.SystemCfgs[13].Configs[0].SetValue/10)).ToArray();

            pack.Command = GenCommand(payload, BmsInstance.Adr, cmdcode);
            pack.Cmd = cmdcode;

            return pack;
        }
        #endregion


        #region 解析模拟量
        /// <summary>
        /// 解析模拟量
        /// </summary>
        /// <param name="bytes">数据体</param>
        /// <param name="adr">地址</param>
        /// <param name="infoLen">信息长度</param>
        public PACKAnalog PACKAnalog(byte[] bytes, byte adr, int infoLen)
        {
            // Decodes a 0x42 analog body into a PACKAnalog holding one pack record. Two header
            // bytes are dropped, then fields are read big-endian at a running offset; a read past
            // the end of the buffer is caught and gives null, as does a cell count over 32.
            try
            {
                var result = new PACKAnalog();
                result.pkCount = 1;
                int cnt = bytes[1];
                result.packs = new PACKData.PACKAnalogData[result.pkCount];
                var buf = new byte[bytes.Length - 2];
                Array.Copy(bytes, 2, buf, 0, buf.Length);
                // pkCount is fixed at 1, so pksize is the whole remaining body, and j below is 0
                // whatever the address, since i is 0 on the only pass.
                int pksize = buf.Length / result.pkCount;
                int offset = 0;
                for (int i = 0; i < result.pkCount; i++)
                {
                    int j = adr == 0xFF ? i : 0;
                    // With InfoLen of 4 or less nothing is parsed and packs[0] stays null, which
                    // AnalyseData treats as a failed decode.
                    if (infoLen > 4)
                    {
                        try
                        {
                            var batteryNum = buf[offset++];
                            // More than 32 cells rejects the whole body rather than truncating it.
                            if (batteryNum > 32)
                            {
                                return null;
                            }
                            result.packs[j] = new PACKData.PACKAnalogData();
                            result.packs[j].BatteryNum = batteryNum;
                            result.packs[j].SingleBatteryVoltages = new double[batteryNum];
                            for (int k = 0; k < batteryNum; k++)
                            {
                                // Cell voltages are kept as raw 16-bit integers, e.g. 0x0C 0xE4
                                // gives 3300; AnalyseData scales only the pack totals.
                                UInt16 vol = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                                result.packs[j].SingleBatteryVoltages[k] = vol;
                            }
                            var temperatureNum = buf[offset++];
                            result.packs[j].TemperatureNum = temperatureNum;
                            result.packs[j].Temperatures = new UInt16[temperatureNum];
                            for (int k = 0; k < temperatureNum; k++)
                            {
                                UInt16 temperature = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                                result.packs[j].Temperatures[k] = temperature;
                            }
                            // Current is signed through the Int16 cast while voltage and
                            // capacities are unsigned; capacity raws are multiplied by 10, e.g.
                            // 0x01 0xF4 gives 5000.
                            var packCurrent = (Int16)((buf[offset++] << 8) + buf[offset++]);
                            result.packs[j].PackCurrent = packCurrent;
                            UInt16 packAllVoltage = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                            result.packs[j].PackAllVoltage = packAllVoltage;
                            int packRemainingCapacity = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                            packRemainingCapacity *= 10;
                            result.packs[j].PackRemainingCapacity = packRemainingCapacity;
                            // One byte between the remaining and full capacities is skipped.
                            offset += 1;
                            int packFullyCapacity = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                            packFullyCapacity *= 10;
                            result.packs[j].PackFullyCapacity = packFullyCapacity;
                            var cycles = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                            result.packs[j].Cycles = cycles;
                            double packDesignCapacity = (buf[offset++] << 8) + buf[offset++];
                            packDesignCapacity *= 10;
                            result.packs[j].PackDesignCapacity = packDesignCapacity;
                            // The SOC byte is capped at 100; values cannot fall below 0 since it
                            // is a byte.
                            var chargeMaskTemp = buf[offset++];
                            if (chargeMaskTemp > 100)
                            {
                                chargeMaskTemp = 100;
                            }
                            var soc = chargeMaskTemp;
                            result.packs[j].SOC = soc;
                            // The charge and discharge totals and the SOH byte are each read only
                            // if enough bytes remain, but every field after them is read
                            // unconditionally, so a body that ends here makes the next read throw
                            // and the method return null.
                            if ((buf.Count() >= (offset + 4))) //SOH
                            {
                                var totalCHGCapacity = (UInt32)((buf[offset++] << 24) + (buf[offset++] << 16) + (buf[offset++] << 8) + buf[offset++]);
                                result.packs[j].TotalCHGCapacity = totalCHGCapacity;
                            }
                            if ((buf.Count() >= (offset + 4))) //SOH
                            {
                                var totalDSGCapacity = (UInt32)((buf[offset++] << 24) + (buf[offset++] << 16) + (buf[offset++] << 8) + buf[offset++]);
                                result.packs[j].TotalDSGCapacity = totalDSGCapacity;
                            }
                            if (buf.Count() >= (offset + 1)) //SOH
                            {
                                double soh = 0.00;
                                byte sohByte = buf[offset++];
                                // The SOH byte is always consumed, but its value is used only when
                                // the design capacity is nonzero; otherwise SOH stays 0.
                                if (packDesignCapacity != 0)
                                {
                                    soh = sohByte;
                                }
                                result.packs[j].SOH = soh;
                            }

                            UInt16 independentVoltage = (UInt16)((buf[offset++] << 8) + buf[offset++]);
                            result.packs[j].IndependentVoltage = independentVoltage;
                            Int16 independentCurrent = (Int16)((buf[offset++] << 8) + buf[offset++]);
                            result.packs[j].IndependentCurrent = independentCurrent;

                            // Pack-set totals are 32-bit big-endian values multiplied by 10.
                            var allRemainingCapacity = (UInt32)((buf[offset++] << 24) + (buf[offset++] << 16) + (buf[offset++] << 8) + buf[offset++]);
                            allRemainingCapacity = allRemainingCapacity * 10;
                            result.packs[j].AllRemainingCapacity = allRemainingCapacity;

                            var allFullyCapacity = (UInt32)((buf[offset++] << 24) + (buf[offset++] << 16) + (buf[offset++] << 8) + buf[offset++]);
                            allFullyCapacity = allFullyCapacity * 10;
                            result.packs[j].AllFullyCapacity = allFullyCapacity;

                            //剩余容量

                            result.packs[j].PackRemainingCapacity = GlobalMaster.ByteArray2Double(new byte[] { buf[offset++], buf[offset++], buf[offset++], buf[offset++] }) * 10;

                            //满充容量
                            result.packs[j].PackFullyCapacity = GlobalMaster.ByteArray2Double(new byte[] { buf[offset++], buf[offset++], buf[offset++], buf[offset++] }) * 10;
                            //设计容量
                            result.packs[j].PackDesignCapacity = GlobalMaster.ByteArray2Double(new byte[] { buf[offset++], buf[offset++], buf[offset++], buf[offset++] }) * 10;

                            result.packs[j].PackCurrent = packCurrent << 8 + buf[offset++];
                            // An extra byte supplies bits 16 to 23 of the independent voltage
                            // above the 16-bit value read earlier, e.g. 0x01 with 0x86A0 gives
                            // 0x186A0 (100000).
                            result.packs[j].IndependentVoltage = (buf[offset++] << 16) | independentVoltage;

                            // Both currents are finally taken from two 4-byte values through
                            // ByteArray2Double, replacing the 16-bit readings; these are the
                            // values AnalyseData divides by 100.
                            result.packs[j].PackCurrent = GlobalMaster.ByteArray2Double(new byte[] { buf[offset++], buf[offset++], buf[offset++], buf[offset++] });
                            result.packs[j].IndependentCurrent = GlobalMaster.ByteArray2Double(new byte[] { buf[offset++], buf[offset++], buf[offset++], buf[offset++] });
                        }
                        catch (Exception)
                        {
                            return null;
                        }
                    }
                    // With j fixed at 0 this padding loop never runs, and offset is not read after
                    // it.
                    while (offset < pksize * j)
                    {
                        offset++;
                    }
                }
                return result;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Checks that a 0x64 body is long enough for the success layout parsed in AnalyseData; a
        /// refusal body, whose first byte is not 1, only needs two bytes. Index 8 is the first
        /// length prefix: after the flag, the cloud status and six address bytes.
        /// </summary>
        private static bool IsNetworkStatusComplete(byte[] cfgs)
        {
            if (cfgs.Length < 2) return false;
            if (cfgs[0] != 1) return true;
            int i = 8;
            // Walks the four length-prefixed fields, skipping the state byte after the second;
            // e.g. lengths 3, 4, 5 and 7 move i to 12, then 18 (17 plus the state byte), then 24
            // and 32, so the body needs at least 32 bytes.
            for (int field = 0; field < 4; field++)
            {
                // Each prefix byte must itself lie inside the body before it is read, so a body
                // cut off right after a field fails here instead of throwing.
                if (i >= cfgs.Length) return false;
                i += cfgs[i] + 1;
                if (field == 1) i++;
            }
            return i <= cfgs.Length;
        }


    }
}
