/*
 * Decodes serial replies from a battery management board into shared application state, and
 * supplies the row layouts that the settings screens use. AnalyseData switches on the reply
 * command byte and reads big-endian fields from the payload, at fixed offsets or behind length
 * prefixes. It writes the results into BmsInstance collections such as MonitoringData, FormCfg1,
 * FormCfg2, BmsCfgs and SystemCfgs. The Gen overrides set the order of those rows, and the read
 * replies address them by position, so both sides must change together. Status flags are pulsed on
 * background tasks, while bound collections are rebuilt through the UI dispatcher.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Service;
using LorlaTec.ViewModel;
using LorlaTec.ViewModel.Monitoring;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using LorlaTec.Abstract;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.Interface.PACKData;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// OT053_LSCXX协议解析/组包
    /// 串口
    /// 关于校准此次开发主要是从HS001协议开发，所以校准参考的是HS001文本，但是部分字段有不同
    /// </summary>
    public partial class OT053_LS_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// 电压行：0xD1 为 CellOverVol，0xD3 为 ChargeOverCurr，0xD5 为 DisChargeOverCurr，0xD7 为 VolDiff。
        /// </summary>
        public override ObservableCollection<BMSFormConfig1> GenFormConfig1()
        {
            // The four tuples set the row order of the voltage form. AnalyseData fills FormCfg1[0]
            // from the 0xD1 reply, [1] from 0xD3, [2] from 0xD5 and [3] from 0xD7. If FormCfg1 is
            // built from this list, moving a tuple here would show decoded values under the wrong
            // caption. Each tuple pairs a localized caption from Text with a flag, and the flag is
            // false for all four voltage rows.
            return VoltageRows((Text("DT_OVERCHARGE_GUARD"), false), (Text("CHGOC"), false), (Text("DSGOC"), false), (Text("VolDiffProtect"), false));
        }

        /// <summary>
        /// 温度行：0xDD 为 ChargeHighTemp、ChargeLowTemp，0xDF 为 DisChargeHighTemp、DisChargeLowTemp，0xE1 为
        /// EnvHighTemp，0xE7 为 EnvLowTemp、HeatingTemp（未给高低，检查同 base）。
        /// </summary>
        public override ObservableCollection<BMSFormConfig2> GenFormConfig2()
        {
            // AnalyseData writes FormCfg2 at indexes 4, 5 and 6. The 0xE1 reply fills [4] with the
            // environment-high values, and 0xE7 fills [6] with environment low and [5] with
            // heating. That matches the order of these three tuples only when
            // ChargeDischargeTemperatureRows places four charge and discharge rows at [0] to [3]
            // ahead of them, which is what the 0xDD and 0xDF handlers assume. The heating and
            // environment-low tuples carry true, and the environment-high tuple carries false.
            return ChargeDischargeTemperatureRows(true, (Text("ENVIR_HIGH_TEMP_GUARD"), false), (Text("MO_Heating"), true),
                (Text("ENVIR_LOW_TEMP_GUARD"), true));
        }

        /// <summary>
        /// 参数页：0xE3 应答带回的充电过流2与其延时接在充电过流组（BmsCfgs[0] 的 3、4 项）。
        /// </summary>
        public override ObservableCollection<BMSSettingPack> GenSettingPack()
        {
            // The base list passes through WithChargeCurrentProtect2 so that the charge
            // over-current group has entries at Configs[3] and Configs[4]. The 0xE3 handler writes
            // the absolute value of a signed 16-bit current into BmsCfgs[0].Configs[3], and a byte
            // times 25 into BmsCfgs[0].Configs[4]. Without those extra entries, both SetValue
            // calls would index past the group's list.
            return WithChargeCurrentProtect2(base.GenSettingPack());
        }

        /// <summary>
        /// 系统设定页：B35 模块的 8~12 页（SystemCfgs[8]~[12]，同 HS001 各版本），按名称读写的五个循环次数与其个数（SysConfig_CircleTimes 加 1~5、Infolen）。
        /// </summary>
        public override ObservableCollection<SystemSettingPack> GenSystemSettingPack()
        {
            // These pages receive the module replies by fixed position: 0x64 fills
            // SystemCfgs[8].Configs[0] to [6], and 0x66 fills SystemCfgs[9].Configs[0]. The 0x67
            // reply writes Configs[1] of SystemCfgs[10] for Bluetooth and of SystemCfgs[11] for
            // WiFi. If WithB35Pages appends after the base pages, the base list must yield eight
            // pages for these indexes to line up.
            var packs = WithB35Pages(base.GenSystemSettingPack());
            // The cycle-time page is appended last, with six rows whose keys are
            // SysConfig_CircleTimes followed by Infolen, 1, 2, 3, 4 or 5. The row "3", for
            // example, gets the key SysConfig_CircleTimes3 and a caption of
            // Text("SysConfig_CircleTimes") followed by 3, while the Infolen row gets its own
            // caption. The 0x7B handler finds these rows with GlobalMaster.GetSystemConfig by
            // exactly these keys, so renaming a key here breaks that lookup.
            packs.Add(SystemPage(Text("SysConfig_CircleTimes"), new[] { "Infolen", "1", "2", "3", "4", "5" }
                .Select(row => SystemRow("SysConfig_CircleTimes" + row, row == "Infolen" ? Text("Infolen") : Text("SysConfig_CircleTimes") + row)).ToArray()));
            return packs;
        }


        /// <summary>
        /// Dispatches on the reply's command byte; most cases act only on a non-null payload and
        /// call GlobalMaster.RestoreStatus before decoding. In the parameter transfer, each pair of
        /// codes is a write acknowledgement and a read reply for one step, and ReadStatu shows that
        /// step as n/15. The steps are: D0/D1 1, D2/D3 2, D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3
        /// 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5 11, B5/B6 12, A8/A0 13 and E0/E1 14. E6/E7 end the
        /// sequence by clearing ReadStatu.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {

            var cmdreturn = _rpack.cmd;
            switch (cmdreturn)
            {
                // On 0x63, a result code of 9 takes the warning path. That path resets the
                // selected pack's communication and time-out counters in TaskManager, marks the
                // reply as analysed and posts a warning notice to the UI thread. Any other result
                // code restores the status and flashes the success flag for one second.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        // TaskManager's per-pack arrays are indexed by
                        // SerialConnectViewModel.SelectPack as it stands, whereas MonitoringData
                        // below is indexed by BmsInstance.SelectPack minus one.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3,
                           MessageBoxIcon.Warning);
                        });

                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The success flag is raised, held for one second by Thread.Sleep on a
                        // thread-pool task, then lowered, so the handler returns without waiting
                        // for the pulse. The same pattern with two seconds is used for ShowErr and
                        // ShowUnSup throughout this method.
                        Task.Factory.StartNew(() =>
                       {
                           BmsInstance.ShowSuccess = true;
                           Thread.Sleep(1000);
                           BmsInstance.ShowSuccess = false;
                       });
                    }
                    break;
                // On 0x00, payloads shorter than 20 bytes are ignored, which leaves OldProtocol
                // unchanged and the status not restored. Otherwise the whole payload is read as
                // ASCII with NUL and space characters removed, so text padded as "AB 12" plus
                // trailing NULs becomes "AB12".
                case 0x00:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length)?.Replace("\0", "").Replace(" ", "");
                        }
                    }
                    break;
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        // On 0x90, the first payload byte is handed to InitPACKS before the status
                        // is restored. The handler expects at least one byte, since only a null
                        // payload is filtered out.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        
                        // On 0x42, PACKAnalog parses the analog frame using the address and
                        // information length from the header, and only packs[0] is used
                        // afterwards. A null result or a null first pack goes to the else branch
                        // at the end of this case, which logs and counts an error instead of
                        // storing anything.
                        var analogpacks = PACKAnalog(_rpack.Bytes,_rpack.adr,_rpack.InfoLen);
                        if(analogpacks != null && analogpacks.packs[0] != null) 
                        {
                            double NumBatteryVal = 0.0;
                            // The current address is stored before the plausibility check, so a
                            // frame rejected below still changes CurrentAdr.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double batt in analogpacks.packs[0].SingleBatteryVoltages){
                                NumBatteryVal += batt;
                            }
                            
                            // The sum of the cell voltages must lie within 80% to 120% of the
                            // reported pack voltage, both in the frame's raw units. With a pack
                            // voltage of 52000, the accepted sum runs from 41600 to 62400. Outside
                            // that window the frame is dropped: it is logged when the Log setting
                            // is on, errIndex is incremented, and the method returns before
                            // RestoreStatus or any store.
                            if (NumBatteryVal < (analogpacks.packs[0].PackAllVoltage * 0.8) ||
                            NumBatteryVal > (analogpacks.packs[0].PackAllVoltage * 1.2))
                            {
                                if ((bool)BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            #region 储存数据
                            // Raw values are scaled as they are stored. Pack and independent
                            // voltages are divided by 1000, so 52000 becomes 52.0, and currents by
                            // 100, so -1250 becomes -12.5. SelectPack is treated as one-based:
                            // index SelectPack - 1 picks the entry, and a SelectPack of 0 would
                            // point before the list.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogpacks.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogpacks.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogpacks.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogpacks.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogpacks.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogpacks.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogpacks.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogpacks.packs[0].IndependentVoltage / 1000.0;
                            // The cast to double makes this division fractional, so a raw 1250
                            // gives 12.5 rather than being truncated.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)analogpacks.packs[0].IndependentCurrent / 100;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analogpacks.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analogpacks.packs[0].AllRemainingCapacity;

                            // The cell list is rebuilt only when the frame reports cells. The
                            // rebuild is queued with CheckBeginInvokeOnUI and may run after this
                            // method returns. The maximum, minimum and difference lines after this
                            // block run at once on the calling thread, and they read the frame's
                            // array rather than the rebuilt list.
                            if (analogpacks.packs[0].BatteryNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        ObservableCollection<bool> balanced = new ObservableCollection<bool>();
                                        // The old entries hold the alarm and balance flags written
                                        // by the 0x44 handler, so those flags are copied out
                                        // before Clear and reapplied by position. They are reused
                                        // only when the old list had at least as many entries as
                                        // the new cell count. With 16 old entries and 15 new
                                        // cells, the first 15 flags are kept; with 8 old entries
                                        // and 16 new cells, every flag resets to 0 and false.
                                        foreach (var s1 in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(s1.Alarm);
                                            balanced.Add(s1.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogpacks.packs[0].BatteryNum; i++)
                                        {

                                            // Cells are numbered from 1, and the frame's
                                            // SingleBatteryVoltages array must hold at least
                                            // BatteryNum values or this indexer throws inside the
                                            // dispatcher callback.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analogpacks.packs[0].SingleBatteryVoltages[i], alarms.Count >= analogpacks.packs[0].BatteryNum ? alarms[i] : 0, balanced.Count >= analogpacks.packs[0].BatteryNum ? balanced[i] : false, false));
                                        }

                                    }
                                    else
                                    {
                                        // With an empty list there is nothing to carry over, so
                                        // entries are created from only the cell number and the
                                        // voltage.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogpacks.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analogpacks.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });


                                // The extremes come straight from the frame's array. Array.IndexOf
                                // returns the first match, so on a tie the lowest-numbered cell is
                                // reported, and adding 1 converts to the cell numbering used
                                // above. For voltages 3300, 3310 and 3290, the maximum is 3310 at
                                // cell 2, the minimum is 3290 at cell 3, and the difference is 20.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogpacks.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogpacks.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogpacks.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogpacks.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperature entries are rebuilt the same way, except that the last
                            // two readings are labelled as the MOS sensor and the environment
                            // sensor, and the rest are numbered probes. Raw values are tenths of a
                            // kelvin offset by 2730, so a raw 2980 gives (2980 - 2730) × 0.1 =
                            // 25.0, rounded to one decimal.
                            if (analogpacks.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<AlarmEnum> alarms = new ObservableCollection<AlarmEnum>();
                                        foreach (var s1 in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            // Unlike the cell case, a previous alarm is reused
                                            // wherever that index existed before. With 4 old
                                            // entries and 6 new readings, the first 4 keep their
                                            // alarms and the last 2 start at 0.
                                            alarms.Add(s1.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogpacks.packs[0].TemperatureNum; i++)
                                        {
                                            // With TemperatureNum 6, indexes 0 to 3 become probes
                                            // 1 to 4, index 4 the MOS reading and index 5 the
                                            // environment reading. With a count of 1, the first
                                            // two conditions fail, so the single reading lands in
                                            // the environment branch.
                                            if (i < analogpacks.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((((analogpacks.packs[0].Temperatures[i]) - 2730) * 0.1), 1), (i < alarms.Count() ? alarms[i] : 0)));
                                            else if (i == analogpacks.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((((analogpacks.packs[0].Temperatures[i]) - 2730) * 0.1), 1), (i < alarms.Count() ? alarms[i] : 0)));
                                            else if (i == analogpacks.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((((analogpacks.packs[0].Temperatures[i]) - 2730) * 0.1), 1), (i < alarms.Count() ? alarms[i] : 0)));

                                        }
                                    }
                                    else
                                    {
                                        // No earlier alarms exist here, so entries are created
                                        // with only label and temperature, using the same
                                        // labelling and conversion as above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogpacks.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogpacks.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((((analogpacks.packs[0].Temperatures[i]) - 2730) * 0.1), 1)));
                                            else if (i == analogpacks.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((((analogpacks.packs[0].Temperatures[i]) - 2730) * 0.1), 1)));
                                            else if (i == analogpacks.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((((analogpacks.packs[0].Temperatures[i]) - 2730) * 0.1), 1)));

                                        }
                                    }
                                });

                            }
                            #endregion
                            // Only after the stores is the pack's entry published as
                            // CurrentMonitoringData and the status restored. The dispatcher work
                            // queued above may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }else{
                            // This branch is reached when PACKAnalog returns null or no first
                            // pack. The frame is logged when logging is on and counted in
                            // errIndex, and unlike the voltage check, this path falls through to
                            // break.
                            if ((bool)BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                        
                    }
                    break;
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // On 0x44, the whole alarm decode runs inside try, so a frame that
                            // throws while parsing or indexing is logged and counted in errIndex
                            // rather than propagating.
                            var alarmpacks = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarmpacks == null || alarmpacks.packs[0] == null)
                            {
                                if ((bool)BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                return;
                            }
                            #region 储存数据
                            BmsInstance.VAlarm = alarmpacks.packs[0].PACKAllVoltage;

                            // BalancedStatus2Array expands the two equalisation bytes into
                            // per-cell flags, indexed like the cell alarms.
                            var balanced = BalancedStatus2Array(new byte[] { alarmpacks.packs[0].EqualisationStates1, alarmpacks.packs[0].EqualisationStates2 });

                            // Alarms and balance flags are applied only when the alarm count
                            // equals the size of the cell list built by 0x42. An alarm frame that
                            // arrives before the first analog frame, or one whose count differs,
                            // leaves the entries untouched. The next 0x42 rebuild carries these
                            // values forward.
                            if (alarmpacks.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmpacks.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < alarmpacks.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmpacks.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanced[i];
                                }
                            }
                            // Temperature alarms follow the same count rule against the
                            // temperature list, which includes the MOS and environment entries.
                            if (alarmpacks.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmpacks.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < alarmpacks.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmpacks.packs[0].TemperatureAlarms[i];

                                }
                            }

                            #endregion


                            #region 设置状态信息


                            // These are bit tests on the status bytes. ProtectStates2 bit 7 is
                            // full charge, and ProtectStates3 bits 0 and 1 are Bluetooth and WiFi.
                            // InstructionsStates bits 1, 2 and 7 drive the charge MOS, discharge
                            // MOS and heater enable, bit 5 is AC input, and bit 0 is the limit
                            // state.
                            BmsInstance.PackStates.FullyCharge = ((alarmpacks.packs[0].ProtectStates2 & 0x80) == 0x80);
                            BmsInstance.PackStates.BTStatus = ((alarmpacks.packs[0].ProtectStates3 & 0x01) == 0x01);
                            BmsInstance.PackStates.WIFIStatus = ((alarmpacks.packs[0].ProtectStates3 & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateChargeMOSState(((alarmpacks.packs[0].InstructionsStates & 0x02) == 0x02));
                            BmsInstance.PackStates.UpdateDisChargeMOSState(((alarmpacks.packs[0].InstructionsStates & 0x04) == 0x04));
                            BmsInstance.PackStates.UpdateHeaterEnable(((alarmpacks.packs[0].InstructionsStates & 0x80) == 0x80));
                            BmsInstance.PackStates.ACin = ((alarmpacks.packs[0].InstructionsStates & 0x20) == 0x20);
                            BmsInstance.PackStates.Limit = ((alarmpacks.packs[0].InstructionsStates & 0x01) == 0x01);
                            // ControlStates bit 6 is the system lock and bit 0 is the beep alarm.
                            // Bits 5 and 4 are inverted: a set bit means the LED alarm or the
                            // limit is disabled. ControlStates 0x21, for example, disables the LED
                            // alarm, keeps the limit enabled and enables the beep.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarmpacks.packs[0].ControlStates & 0x40) == 0x40);
                            // Charge and discharge direction come from the sign of SelectCurrent
                            // stored by the last 0x42 frame, not from this alarm frame. A current
                            // of zero sets both flags false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarmpacks.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarmpacks.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmpacks.packs[0].ControlStates & 0x01) == 0x01);

                            // Fault, protection and warning texts are built from the raw state
                            // bytes and kept per pack at SelectPack - 1. They are then copied to
                            // the Current properties.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmpacks.packs[0].ErrStates, alarmpacks.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmpacks.packs[0].ProtectStates1, alarmpacks.packs[0].ProtectStates2, alarmpacks.packs[0].InstructionsStates, alarmpacks.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmpacks.packs[0].AlarmStates1, alarmpacks.packs[0].AlarmStates2);
                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // This is a one-shot step. While DefaultStatus is set, the next alarm
                            // frame loads system config 0x99_0809 from the inverted ControlStates
                            // bit 3 and then clears the flag, so later frames leave that config
                            // alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmpacks.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            #endregion

                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ex)
                        {
                            if ((bool)BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // On 0xc1, the software version is read from the first 20 payload bytes as ASCII
                // with NULs and spaces removed. A payload shorter than 20 bytes makes GetString
                // throw.
                case 0xc1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var ret = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ret;
                    }
                    break;
                case 0xc6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // On 0xc6, the last 10 bytes hold the hardware version and everything
                        // before them holds the software version. A 30-byte payload splits into 20
                        // and 10. A payload under 10 bytes gives a negative length, and GetString
                        // throws.
                        int length = _rpack.Bytes.Length - 10;
                        string ret = Encoding.ASCII.GetString(_rpack.Bytes, 0, length)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = ret;
                        string hardwareVersion = Encoding.ASCII.GetString(_rpack.Bytes, length, 10)?.Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;
                case 0xc2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // On 0xc2, the character count is (InfoLen - 4) / 2. The first 20
                        // characters form the BMS text, and the rest, up to len - 20, form the
                        // PACK text. With an InfoLen of 88, len is 42, so 20 characters go to
                        // BMSInfo and 22 to PACKInfo. The loop also stops at the end of the
                        // payload.
                        int len = (_rpack.InfoLen - 4) / 2;
                        byte[] data = new byte[20];
                        bool flag = false;
                        int weiLen = Math.Max(0, len - 20);
                        byte[] weidata = new byte[weiLen];
                        string dataBMSStr = "";
                        string weidataStr = "";
                        // The first two payload bytes are skipped before character positions are
                        // counted.
                        byte[] dataBytes = _rpack.Bytes.Skip(2).ToArray();
                        for (int j = 0; j < len && j < dataBytes.Length; j++)
                        {
                            if (j <= 19)
                            {
                                // ASCII decoding maps each byte to one character, so Substring(j,
                                // 1) is the character for byte j; the whole array is decoded again
                                // on each pass.
                                string str = Encoding.ASCII.GetString(dataBytes).Substring(j, 1);
                                dataBMSStr = dataBMSStr + str;
                            }
                            else
                            {
                                flag = true;
                                if (j - 20 < weiLen)
                                {
                                    string str2 = Encoding.ASCII.GetString(dataBytes).Substring(j, 1);
                                    weidataStr = weidataStr + str2;
                                }
                            }
                        }
                        dataBMSStr = dataBMSStr?.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when more than 20 characters were present, so
                        // shorter replies leave the previous PACKInfo in place, while BMSInfo is
                        // replaced on every reply with a payload.
                        if (flag)
                        {
                            weidataStr = weidataStr?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = weidataStr;

                        }
                        BmsInstance.BMSInfo = dataBMSStr;
                    }
                    break;
                case 0xa1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // On 0xa1, each reply carries one stored record, and an empty payload
                        // marks the end by clearing IsReadBoardRecords. A null payload also clears
                        // it. So does any exception while parsing, which is how a truncated record
                        // ends the read.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            var analogpacks = _rpack.Bytes;
                            SinglePackData data = new SinglePackData();
                            data.PackNo = 1;
                            int index = 0;//为了计算数据域长度，提高后期解析速度
                            string timestring = string.Empty;
                            // The record starts with six time bytes: the year as an offset from
                            // 2000, then month, day, hour, minute and second. They are written
                            // without zero padding, unlike in the 0xB1 handler.
                            timestring += (analogpacks[index++] + 2000).ToString();
                            timestring += "-";
                            timestring += analogpacks[index++].ToString();
                            timestring += "-";
                            timestring += analogpacks[index++].ToString();
                            timestring += " ";
                            timestring += analogpacks[index++].ToString();
                            timestring += ":";
                            timestring += analogpacks[index++].ToString();
                            timestring += ":";
                            timestring += analogpacks[index++].ToString();
                            data.DataTime = timestring;
                            // Index numbers records from 1 using the BoardData count at decode
                            // time; the record itself is added later on the UI dispatcher.
                            data.Index = BmsInstance.BoardData.Count + 1;
                            //01N、03N
                            int cellsLen = analogpacks[index++];
                            for (int i = 0; i < cellsLen; i++)
                                data.SingleBMSVoltages.Add((UInt16)((analogpacks[index++] << 8) + analogpacks[index++]));
                            //04N
                            int temLen = analogpacks[index++];
                            for (int i = 0; i < temLen; i++)//温度K数据传送必然成倍
                            {
                                var tmpTem = ((UInt16)((analogpacks[index++] << 8) + analogpacks[index++]) - 2730) / 10.0;
                                data.Temperatures.Add(tmpTem);
                            }
                            // Current is a signed 16-bit value in hundredths, so bytes 0xFF 0x38
                            // give -200, or -2.00. Total voltage is divided by 1000, and both
                            // capacities are multiplied by 10.
                            data.Current = ((Int16)((analogpacks[index++] << 8) | analogpacks[index++])) / 100.0;
                            data.TotalVoltage = ((UInt16)((analogpacks[index++] << 8) + analogpacks[index++])) / 1000.0;
                            data.RemainingCapacity = ((UInt16)((analogpacks[index++] << 8) + analogpacks[index++])) * 10;
                            data.FullCapacity = ((UInt16)((analogpacks[index++] << 8) + analogpacks[index++])) * 10;
                            // SOC is derived rather than read: remaining over full capacity as a
                            // percentage, rounded, then clamped to 0..100. Raw capacities 450 and
                            // 1000 become 4500 and 10000, which gives 45. A full capacity of zero
                            // with a nonzero remaining value divides to infinity, which the upper
                            // clamp turns into 100.
                            double socval = Math.Round(data.RemainingCapacity / (double)data.FullCapacity * 100);
                            if (socval > 100)
                                socval = 100;
                            if (socval < 0)
                                socval = 0;
                            data.SOC = socval;
                            // Five state bytes follow and are required; reading past the end here
                            // throws, which ends the record read.
                            byte state1 = analogpacks[index++];
                            byte state2 = analogpacks[index++];
                            byte alo = analogpacks[index++];
                            byte check = analogpacks[index++];
                            byte cmd = analogpacks[index++];
                            byte end = 0;
                            // From here on, each field is read only if the payload reaches it, and
                            // otherwise stays 0. The two bytes after end are skipped without being
                            // read, and the index moves past them even when they are absent.
                            if (analogpacks.Count() >= (index + 1))
                            { end = analogpacks[index++]; }
                            index++; index++;
                            byte fan = 0;
                            if (analogpacks.Count() >= (index + 1))
                            { fan = analogpacks[index++]; }
                            byte checkmethod = 0;
                            if (analogpacks.Count() >= (index + 1))
                            { checkmethod = analogpacks[index++]; }
                            byte enablemethod = 0;
                            if (analogpacks.Count() >= (index + 1))
                            { enablemethod = analogpacks[index++]; }
                            byte reason = 0;
                            if (analogpacks.Count() >= (index + 1))
                            { reason = analogpacks[index++]; }
                            // A record with a cell count of zero makes Max throw, and the catch
                            // treats that as the end of the records.
                            data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                            data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                            data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                            // The fault text comes from alo, fan and checkmethod, and the
                            // protection text from state1, state2 and end. The warnings come from
                            // check and cmd, and the record reason from enablemethod and reason.
                            data.ErrMsg = GetFaultStr(alo, fan, checkmethod);
                            data.ProtectMsg = GetProtectStr(state1, state2, end);
                            data.WarnningMsg = GetAlarmStr(check, cmd);
                            data.RecordReason = GetStatusStr(enablemethod, reason);
                            // Until the flag is set, each record sends GenBoardColumn with its
                            // cell and temperature counts so that the record grid can create
                            // matching columns.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added and the grid is told to scroll to the last row,
                            // both through the UI dispatcher.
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
                    }
                    break;
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var analogpacks = _rpack.Bytes;
                        int index = 0;//为了计算数据域长度，提高后期解析速度
                        string timestring = string.Empty;
                        // On 0xB1, the device clock comes as six bytes with the year as an offset
                        // from 2000. The other parts are zero-padded with D2, so a minute byte of
                        // 7 prints as 07. The result goes to BMSTime, and a success pulse follows.
                        timestring += (analogpacks[index++] + 2000).ToString();
                        timestring += "-";
                        timestring += analogpacks[index++].ToString("D2");
                        timestring += "-";
                        timestring += analogpacks[index++].ToString("D2");
                        timestring += " ";
                        timestring += analogpacks[index++].ToString("D2");
                        timestring += ":";
                        timestring += analogpacks[index++].ToString("D2");
                        timestring += ":";
                        timestring += analogpacks[index++].ToString("D2");
                        BmsInstance.BMSTime = timestring;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;

                        });
                    }
                    break;
                // The write acknowledgements all follow this pattern: restore the status, and on a
                // nonzero result code clear ShowExecuting and show the error flag for two seconds.
                // ReadStatu advances in either case, so the progress text moves on after a failed
                // step too.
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        // Read replies set the progress text and then decode the payload, even
                        // when the result code reports an error.
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xD1 layout is one enable byte, three big-endian 16-bit values in
                        // thousandths and one delay byte, eight bytes in total. A raw 3650 shows
                        // as 3.650 with three decimals. The delay byte counts units of 100, so 20
                        // becomes 2000.
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 CellHighVol = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(CellHighVol / 1000.0, 3).ToString("F3")));

                        UInt16 CellOverVol = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(CellOverVol / 1000.0, 3).ToString("F3")));

                        UInt16 CellOverREL = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(CellOverREL / 1000.0, 3).ToString("F3")));

                        byte CellOverDelay = data[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((CellOverDelay * 100).ToString());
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xD3 reply uses the same eight-byte layout as 0xD1 and fills
                        // FormCfg1[1]. Its three 16-bit values are also divided by 1000 and shown
                        // with three decimals, so 5000 appears as 5.000.
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 ChargeOverCurr = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(ChargeOverCurr / 1000.0, 3).ToString("F3")));

                        UInt16 ChargeOverCurrTime = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(ChargeOverCurrTime / 1000.0, 3).ToString("F3")));

                        UInt16 ChargeOvercurr = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(ChargeOvercurr / 1000.0, 3).ToString("F3")));

                        byte CumChargeOverDelay = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((CumChargeOverDelay * 100).ToString());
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(4/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xD5 reply repeats the 0xD1 layout for FormCfg1[2].
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 DisChargeOverCurr = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(DisChargeOverCurr / 1000.0, 3).ToString("F3")));

                        UInt16 DisChargeOverCurr_Delay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(DisChargeOverCurr_Delay / 1000.0, 3).ToString("F3")));

                        UInt16 DisChargeOverCurr_REL = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(DisChargeOverCurr_REL / 1000.0, 3).ToString("F3")));

                        byte DisChargeOverCurr_Delay_Delay = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((DisChargeOverCurr_Delay_Delay * 100).ToString());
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(3/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xD7 reply fills FormCfg1[3] with the same layout. Its progress step
                        // is 3, ahead of 0xD5 at 4, which matches the write acknowledgements 0xD6
                        // and 0xD4.
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 VolDiff = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(VolDiff / 1000.0, 3).ToString("F3")));

                        UInt16 VolDiff_delay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(VolDiff_delay / 1000.0, 3).ToString("F3")));

                        UInt16 VolDiff_REL = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(VolDiff_REL / 1000.0, 3).ToString("F3")));

                        byte VolDiff_Delay = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((VolDiff_Delay * 100).ToString());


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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(5/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xD9 layout is an enable byte, then two unsigned 16-bit values
                        // stored raw in BmsCfgs[0].Configs[0] and [1], then a delay byte
                        // multiplied by 100, six bytes in total.
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 DisChargeScale = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(DisChargeScale);

                        UInt16 ChargeScale = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue((ChargeScale));

                        byte ChrgDelay = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue((ChrgDelay * 100));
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(6/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] == 0x00 ? false : true;

                        // The 0xDB reply reads its three 16-bit values as signed. Math.Abs drops
                        // the sign, so 0xFF 0x9C, which is -100, is stored as 100. The third value
                        // is multiplied by 100 with its sign kept.
                        Int16 ChargeScale = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(ChargeScale));

                        Int16 DisChargeScale = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(DisChargeScale));

                        Int16 ALOCurrTime = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue((ALOCurrTime * 100));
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(9/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xDD layout is one enable byte and six big-endian 16-bit
                        // temperatures in tenths of a kelvin, thirteen bytes in total. Each value
                        // is divided by 10, rounded to two decimals and reduced by 273, so a raw
                        // 3232 shows as 50.20. The first three go to FormCfg2[0] and the last
                        // three to FormCfg2[2].
                        BmsInstance.FormCfg2[0].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 ChargeHighTempWarnValue = ((UInt16)((data[index++] << 8) + data[index++]));
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(ChargeHighTempWarnValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 ChargeHighTempValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(ChargeHighTempValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 ChargeHighTempRecValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(ChargeHighTempRecValue / 10.0, 2) - 273).ToString("F2"));


                        // The low-temperature row has no enable byte of its own and mirrors the
                        // high-temperature row's flag.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 ChargeLowTempWarnValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(ChargeLowTempWarnValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 ChargeLowTempValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(ChargeLowTempValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 ChargeLowTempRecValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(ChargeLowTempRecValue / 10.0, 2) - 273).ToString("F2"));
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(10/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xDF reply uses the 0xDD layout for the discharge rows: the first
                        // triple goes to FormCfg2[1] and the second to FormCfg2[3], both under one
                        // enable byte.
                        BmsInstance.FormCfg2[1].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 DisHighTempWarnValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(DisHighTempWarnValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 DisChargeHighTempValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(DisChargeHighTempValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 DisChargeHighTempRecValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(DisChargeHighTempRecValue / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 DisChargeLowTempWarnValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(DisChargeLowTempWarnValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 DisChargeLowTempValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(DisChargeLowTempValue / 10.0, 2) - 273).ToString("F2"));

                        UInt16 DisChargeLowTempRecValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(DisChargeLowTempRecValue / 10.0, 2) - 273).ToString("F2"));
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(7/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xE3 reply has no enable byte. A signed 16-bit value goes, as its
                        // absolute value, to BmsCfgs[2].Configs[3], and a byte scaled by 25 goes
                        // to Configs[4]. Another signed 16-bit value goes to
                        // BmsCfgs[0].Configs[3], and a byte scaled by 25 goes to
                        // BmsCfgs[0].Configs[4]. A byte of 3 is stored as 75, and the payload is
                        // six bytes in total.
                        Int16 ALOCurrTime = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(ALOCurrTime));

                        byte SocRelease = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue((SocRelease * 25));

                        Int16 LimitCurr = (Int16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(LimitCurr));

                        byte SocStop = data[index++];
                        BmsInstance.BmsCfgs[0].Configs[4].SetValue((SocStop * 25));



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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(11/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";
                        var data = _rpack.Bytes;
                        int index = 0;
                        // The 0xE5 reply carries a single byte, scaled by 25 into
                        // BmsCfgs[2].Configs[5].
                        byte SocRelease = data[index++];

                        BmsInstance.BmsCfgs[2].Configs[5].SetValue((SocRelease * 25));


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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(13/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        var data = _rpack.Bytes;
                        int index = 0;
                        // The 0xA0 reply fills BmsCfgs[3].Configs[2] and [3] one step after 0xB6
                        // fills Configs[0] and [1] of the same group. It carries a 16-bit value in
                        // thousandths, so 48000 becomes 48.0, and a raw 16-bit delay.
                        UInt16 PackLowPress_Warn = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(PackLowPress_Warn / 1000.0);

                        UInt16 PackLowPress_Delay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue((PackLowPress_Delay));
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(12/15)";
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";
                        var data = _rpack.Bytes;
                        int index = 0;
                        // The 0xB6 reply carries a 16-bit value divided by 1000 and a raw 16-bit
                        // delay, for BmsCfgs[3].Configs[0] and [1].
                        UInt16 PackHighPressureWarningValue = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((PackHighPressureWarningValue / 1000.0));

                        UInt16 PackHighPressureDelay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue((PackHighPressureDelay));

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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(8/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xAF reply carries a 16-bit value in thousandths, a raw 16-bit value
                        // and a raw byte, for BmsCfgs[1].Configs[0] to [2], five bytes in total.
                        UInt16 SinChargeHighVol = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(SinChargeHighVol / 1000.0);

                        UInt16 SinChargeHighVolDleay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(SinChargeHighVolDleay);

                        byte param20 = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(param20);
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(14/15)";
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
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        var data = _rpack.Bytes;
                        int index = 0;

                        // The 0xE1 reply fills FormCfg2[4] from an enable byte and three
                        // temperatures in the 0xDD format, seven bytes in total.
                        BmsInstance.FormCfg2[4].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 EnvHighTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(EnvHighTemp / 10.0, 2) - 273).ToString("F2"));

                        UInt16 EnvHighTempDelay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(EnvHighTempDelay / 10.0, 2) - 273).ToString("F2"));

                        UInt16 EnvHighTempREL = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(EnvHighTempREL / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // On 0xE6, the last write acknowledgement, ShowExecuting is cleared at
                        // once rather than only on failure, and ReadStatu is emptied to end the
                        // progress display.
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
                        // On 0xE7, the last read reply, ShowExecuting is cleared before the error
                        // task starts, so that task only pulses ShowErr. The payload is an enable
                        // byte and six temperatures in the 0xDD format: the first triple goes to
                        // FormCfg2[6] and the second to FormCfg2[5].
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
                        var data = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.FormCfg2[6].IsEnable = data[index++] == 0x00 ? false : true;

                        UInt16 EnvLowTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(EnvLowTemp / 10.0, 2) - 273).ToString("F2"));

                        UInt16 EnvLowTempDelay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(EnvLowTempDelay / 10.0, 2) - 273).ToString("F2"));

                        UInt16 EnvLowTempRel = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(EnvLowTempRel / 10.0, 2) - 273).ToString("F2"));

                        // The heating row shares the environment-low row's enable byte.
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;

                        UInt16 HeatingTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(HeatingTemp / 10.0, 2) - 273).ToString("F2"));

                        UInt16 HeatingTempDelay = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(HeatingTempDelay / 10.0, 2) - 273).ToString("F2"));

                        UInt16 HeatingTempRel = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(HeatingTempRel / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        // The 0xA6 reply carries three big-endian 16-bit values, each multiplied
                        // by 10 and assigned to SystemCfgs[5].Configs[0] to [2] through the
                        // SetValue property, so a raw 35 becomes 350. There is no result-code
                        // check, and the success pulse is shown in every case.
                        UInt16 CellOverTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = (CellOverTemp) * 10;

                        UInt16 CellChargeStartTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = (CellChargeStartTemp) * 10;

                        UInt16 CellHeatingStopTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = (CellHeatingStopTemp) * 10;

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
                        var data = _rpack.Bytes;
                        int index = 0;
                        // The 0xED reply carries one raw 16-bit value for
                        // SystemCfgs[3].Configs[0], followed by a success pulse.
                        UInt16 CORSwitchTemp = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = CORSwitchTemp;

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
                        var data = _rpack.Bytes;
                        int index = 0;
                        // On 0xEB, a payload of exactly three bytes gives the CAN protocol, RS485
                        // protocol and mode. Any other length sets all three to -1 instead.
                        if(data.Length == 3) {
                            BmsInstance.ProtocolSetting.CanProtocol = data[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = data[index++];
                            BmsInstance.ProtocolSetting.Mode = data[index++];
                        }else{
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
                        var data = _rpack.Bytes;
                        int index = 0;
                        // On 0x60, the payload is a CAN count byte and that many serial bytes,
                        // then an RS485 count byte and its serials. ReadFrameByte yields 0 past
                        // the end, so a missing count adds nothing. Bytes 2, 5, 7, 1, 3 give two
                        // CAN entries with 5 and 7, and one RS485 entry with 3. Both lists are
                        // appended to without being cleared here, and the counts are stored as
                        // reported even when fewer entries follow.
                        byte count = ReadFrameByte(data, ref index);
                        BmsInstance.CANProtocolNumber = count;
                        for (int i = 0; i < count; i++) 
                        {
                            if (index >= data.Length)
                                break;
                            BmsInstance.CANProtocolList.Add(new Model.Setting.ProtocolItem(data[index++]));
                        }
                        byte count1 = ReadFrameByte(data, ref index);
                        BmsInstance.RS485ProtocolNumber = count1;
                        for (int i = 0; i < count1 && index < data.Length; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new Model.Setting.ProtocolItem(data[index++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        // On 0x61, the reply is used only when its first byte, the entry count,
                        // equals PACKCOMMAND[2]. A PACKCOMMAND[1] of 1 selects the RS485 list, and
                        // any other value selects the CAN list. A PACKCOMMAND[0] of 0 selects
                        // plain ASCII names.
                        byte number = data[index++];
                        bool isGB = _rpack.PACKCOMMAND[0] == 0;
                        
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            var list = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < number && index < data.Length; i++)
                            {
                            // Each entry is a serial byte followed by a NUL-terminated name; the
                            // name ends at the NUL or at the end of the payload.
                            byte protocolNumber = data[index++];
                            string name = "";
                            if(isGB)
                            {
                            while (index < data.Length)
                            {
                                string s = Encoding.ASCII.GetString(data, index++, 1);
                                if (s == "\0")
                                {
                                    break;
                                }
                                name += s;
                            }
                            }else{
                            List<byte> bytes = new List<byte>();
                            while (index < data.Length)
                            {
                                byte b = data[index++];
                                if (b == 0)
                                {
                                    break;
                                }
                                bytes.Add(b);
                            }
                            // Outside the ASCII case, the encoding is chosen from the first byte.
                            // Hex text starting with E means a first byte from 0xE0 to 0xEF, which
                            // is decoded as UTF-8. Anything else, including an empty name, is
                            // decoded as GB2312.
                            if(BitConverter.ToString(bytes.ToArray()).Replace("-", "").StartsWith("E")) {
                                name = Encoding.UTF8.GetString(bytes.ToArray());
                            }else{
                            name =  Encoding.GetEncoding("GB2312").GetString(bytes.ToArray());
                            }
                            }
                            // The name goes to the first list item with the same serial, and a
                            // serial missing from the list is skipped. The 0x60 reply must
                            // therefore be handled before this one for names to land.
                            var protocol = list.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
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
                        // On 0x62, a payload of exactly two bytes carries the active CAN and RS485
                        // serials, which become positions in the lists loaded by 0x60. With CAN
                        // serials 5 and 7, a byte of 7 sets CanProtocol to 1, and a serial not in
                        // a list leaves that index unchanged. Mode is set to -2 on both paths, and
                        // a wrong length sets the two protocol indexes to -1.
                        if(data.Length == 2) {
                        byte CANIndex = data[index++];
                        for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                        {
                            if (BmsInstance.CANProtocolList[i].ProtocolSerial == CANIndex)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = i;
                                break;
                            }
                        }
                        byte RS485Index = data[index++];
                        for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                        {
                            if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485Index)
                            {
                                BmsInstance.ProtocolSetting.RS485Protocol = i;
                                break;
                            }
                        }
                        BmsInstance.ProtocolSetting.Mode = -2;
                        }else{
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;
                        }
                    }
                    break;
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // The 0x64 reply resets the selected pack's communication counter and
                        // marks the reply analysed, but does not call RestoreStatus. A nonzero
                        // result code shows the error flag and leaves the case.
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
                            
                            break;
                        }
                        var data = _rpack.Bytes;
                        int index = 0;
                        // The first byte says whether the feature is supported. A value of 1
                        // decodes the rest, 0 shows the unsupported flag, and any other value
                        // shows the error flag.
                        var support = data[index++];
                        if (support == 0x01)
                        {
                            // The connection-state byte maps 0 to 4 onto localized texts, and any
                            // other value to Unknown.
                            var packType = ReadFrameByte(data, ref index);
                            switch (packType)
                            {
                                case 0x00:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 0x01:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 0x02:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 0x03:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 0x04:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            // Six MAC bytes follow and are shown as uppercase hex without
                            // separators, so 0x01 0xA2 start the text 01A2. A shorter payload
                            // copies only the bytes that are present, and the rest stay 0. The
                            // index still advances by six.
                            byte[] macBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, index, macBytes, 0, Math.Max(0, Math.Min(6, data.Length - index)));
                            var mac = BitConverter.ToString(macBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = mac;
                            index += 6;
                            // SSID, IP, hardware version and software version are each a length
                            // byte followed by that many ASCII bytes. RSSI sits between IP and
                            // hardware version as a single byte printed in decimal. The index
                            // advances by the declared length even when the payload is shorter.
                            // Past the end, ReadFrameByte gives lengths of 0, so missing trailing
                            // fields come out empty.
                            var ssidLen = ReadFrameByte(data, ref index);
                            string ssid = ReadFrameAscii(_rpack.Bytes, index, ssidLen)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = ssid;
                            index += ssidLen;
                            var ipLen = ReadFrameByte(data, ref index);
                            string ip = ReadFrameAscii(_rpack.Bytes, index, ipLen)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ip;
                            index += ipLen;
                            var rssi = ReadFrameByte(data, ref index);
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = rssi.ToString();
                            var hwVer = ReadFrameByte(data, ref index);
                            string hardwareVer = ReadFrameAscii(_rpack.Bytes, index, hwVer)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = hardwareVer;
                            index += hwVer;
                            var swVer = ReadFrameByte(data, ref index);
                            string softwareVer = ReadFrameAscii(_rpack.Bytes, index, swVer)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = softwareVer;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;

                            });
                        }
                        else if(support == 0x00){
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;

                            });
                        }
                        else{
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });
                        }

                    }
                    break;
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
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
                            
                            break;
                        }
                        var data = _rpack.Bytes;
                        int index = 0;
                        // On 0x66, after the support byte, a length byte and that many ASCII bytes
                        // give the version string shown in SystemCfgs[9].Configs[0].
                        var support = data[index++];
                        if (support == 0x01)
                        {
                            var strLen = ReadFrameByte(data, ref index);
                            string version = ReadFrameAscii(_rpack.Bytes, index, strLen)?.Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = version;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (support == 0x00)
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            
                            break;
                        }
                        var data = _rpack.Bytes;
                        // On 0x67, byte 5 is the result: 0 for success, 1 for unsupported. Bytes 3
                        // and 4 form the big-endian sub-command. The payload must reach byte 5,
                        // and must reach byte 8 for the signal sub-commands.
                        if (data[5] == 0x00)
                        {
                            int cmd = (data[3] << 8) + data[4];
                            
                            switch (cmd) 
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
                                    // Byte 8 is a signal strength printed with a note that it is
                                    // negated, so 65 shows as 65 dbm*(-1). Zero marks the
                                    // Bluetooth row as failed, and the WiFi case below does the
                                    // same for SystemCfgs[11].
                                    if (data[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{data[8]} dbm*(-1)";
                                    
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }else {
                                    
                                    BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("BlueToothName")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                    Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                        
                                    break;
                                case 0x0F05://WIFI
                                        if (data[8] > 0)
                                        {
                                        
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{data[8]} dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }else{
                                    
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = $"{ResourceManager.Current.GetStringResourceByKey("SSID")}{ResourceManager.Current.GetStringResourceByKey("HasErr")}";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                        });
                                        }
                                    break;
                                // Any other sub-command on a success result shows the error flag.
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                break;
                            }
                        }
                        else if(data[5] == 0x01)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                    BmsInstance.ShowUnSup = true;
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowUnSup = false;
                            });

                            break;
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
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // The 0x68 reply also sets IsPassThrough, besides resetting the
                            // selected pack's counters. Byte 4 is the status, bytes 2 and 3 are
                            // the big-endian sub-command, and bytes 5 and 6 are the big-endian
                            // payload length. The payload starts at byte 7.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            var status = data[4];
                            string info = "";
                            int payloadLen = data[5] << 8 | data[6];
                                var cmd = data[2] << 8 | data[3];
                                switch (cmd)
                                {
                                    case 0x0500:
                                        // Sub-command 0x0500 reads flag bytes 7 to 18 and maps
                                        // each to a localized text by comparing it with 1. Byte 13
                                        // is not read.
                                        BmsInstance.DMParameter.GpsSignal = data[7] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.Signal = data[8].ToString();
                                        BmsInstance.DMParameter.SimCard = data[9] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.NetworkReg = data[10] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.Tcp = data[11] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.ServerTimeOut = data[12] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.NetWork = data[14] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                        BmsInstance.DMParameter.ModuleStatus = data[15] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                        BmsInstance.DMParameter.GpsStatus = data[16] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                        BmsInstance.DMParameter.SimStatus = data[17] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        BmsInstance.DMParameter.ModuleSwitch = data[18] == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                        break;
                                    case 0x0502:
                                        // Sub-command 0x0502 joins 40 ASCII bytes and the 6 bytes
                                        // after them with a colon; NUL padding is not stripped
                                        // here, unlike in the length-based fields.
                                        BmsInstance.DMParameter.ReadIp = (Encoding.ASCII.GetString(data, 7, 40) ?? "") + ":" + (Encoding.ASCII.GetString(data, 47, 6) ?? "");
                                        break;
                                    case 0x0503:
                                        BmsInstance.DMParameter.ReadSatelliteNumOfBoard = data[7] << 8 | data[8];
                                        break;
                                    case 0x0505:
                                        BmsInstance.DMParameter.ReadMileage = data[7] << 8 | data[8];
                                        break;
                                    case 0x0506:
                                        // The text sub-commands use the payload length from bytes
                                        // 5 and 6, clamped by ReadFrameAscii to what the frame
                                        // holds.
                                        BmsInstance.DMParameter.ReadICCID = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        break;
                                    case 0x0507:
                                        BmsInstance.DMParameter.ReadGpsService = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        break;
                                    case 0x0509:
                                        BmsInstance.DMParameter.ReadConfigInfo = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        break;
                                    case 0x050B:
                                        BmsInstance.DMParameter.ReadLoggingTime = data[7];
                                        break;
                                    case 0x050C:
                                        BmsInstance.DMParameter.ReadCommandData = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        break;
                                    case 0x050F:
                                        BmsInstance.DMParameter.ReadOtherIp = (Encoding.ASCII.GetString(data, 7, 40) ?? "") + ":" + (Encoding.ASCII.GetString(data, 47, 6) ?? "");
                                        break;
                                    case 0x0511:
                                        // Sub-command 0x0511 holds two big-endian 32-bit values,
                                        // in bytes 7 to 10 and 11 to 14; for example, 0x00 0x00
                                        // 0x01 0x2C gives 300.
                                        BmsInstance.DMParameter.ReadOverallDataReportingFrequency = data[7] << 24 | data[8] << 16 | data[9] << 8 | data[10];
                                        BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = data[11] << 24 | data[12] << 16 | data[13] << 8 | data[14];
                                        break;
                                    case 0x0513:
                                        BmsInstance.DMParameter.ReadAPN = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        break;
                                    case 0x0580:
                                        BmsInstance.DMParameter.ReadBluetoothCommandData = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        break;
                                    case 0x0581:
                                        BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadFrameAscii(data, 7, payloadLen) ?? "";
                                        // Only sub-command 0x0581 turns the status byte into a
                                        // detail text. For the others, info stays empty, and a
                                        // failed status shows the plain failure message.
                                        switch (status)
                                        {
                                            case 0x00:
                                                info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
                                                break;
                                            case 0x01:
                                                info = $"CHKSUM ERROR";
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
                                }
                                // Each decoded pass-through reply ends with a notice posted to the
                                // UI thread, success for status 0 and a warning otherwise, and
                                // then ShowExecuting is cleared.
                                if (status == 0x00)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3,
                                       MessageBoxIcon.Success);
                                    });
                                }
                                else
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info,
                                    ResourceManager.Current.GetStringResourceByKey("Execute"), 3,
                                       MessageBoxIcon.Warning);
                                    });
                                }
                                BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        // The bare throw rethrows with the original stack trace to the caller.
                        throw;
                    }
                    break;
                case 0x69:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var data = _rpack.Bytes;
                            var funCode = data[0];
                            // On 0x69, byte 0 is the function code, and the function length is the
                            // bitwise OR of bytes 1 and 2. The function data is at most that many
                            // bytes from byte 3, since Take stops early if the payload is shorter.
                            int funLen = data[1] | data[2];
                            var funData = data.Skip(3).Take(funLen).ToArray();
                            string info = null;

                        
                        switch (funCode)
                        {
                            case 0x01://读取设备ID
                            case 0x06:
                            case 0x08:
                                break;
                            case 0x02://DID/序列号
                                if (funData != null)
                                {
                                    // Text fields in this switch strip carriage returns, NULs and
                                    // spaces, and most also strip line feeds.
                                    BmsInstance.DMParameter.XcReadDid = (Encoding.ASCII.GetString(funData) ?? "").Replace("\r","").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                }
                                break;
                            case 0x03://读取配网模式网络标志位及wifi名称MAC等
                                // Function 3 reads byte 0 as the network state, mapped to a text.
                                // Byte 1 is the length of the MAC text that starts at byte 2, and
                                // the byte right after the MAC text is the length of the serial
                                // that follows. With a 12-character MAC, the serial length is at
                                // byte 14 and the serial starts at byte 15. An unlisted state
                                // leaves info null.
                                switch (funData[0]) 
                                {
                                    case 0x00:
                                        info = GlobalMaster.GetStringResourceByKey("In distribution mode");
                                        break;
                                    case 0x01:
                                        info = GlobalMaster.GetStringResourceByKey("Wifi is already connected");
                                        break;
                                    case 0x02:
                                        info = GlobalMaster.GetStringResourceByKey("Already connected to the platform");
                                        break;
                                    case 0x03:
                                        info = GlobalMaster.GetStringResourceByKey("Wrong wifi password");
                                        break;
                                    case 0x04:
                                        info = GlobalMaster.GetStringResourceByKey("IConnected to wifi, but no extranet (not connected to the platform)");
                                        break;
                                    case 0x05:
                                        info = GlobalMaster.GetStringResourceByKey("Can't find the wifi of the distribution network");
                                        break;

                                    }
                                    BmsInstance.DMParameter.XcReadNetWorkStatus = info;
                                    var wifiHex = Encoding.ASCII.GetString(funData.Skip(2).Take(funData[1]).ToArray()).Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    // The MAC text is split into pairs joined by colons, so A1B2C3
                                    // becomes A1:B2:C3; a trailing odd character is dropped.
                                    string formattedMAC = string.Join(":", Enumerable.Range(0, wifiHex.Length / 2).Select(i => wifiHex.Substring(i * 2, 2)));
                                    BmsInstance.DMParameter.XcReadMac = formattedMAC;
                                    BmsInstance.DMParameter.XcReadDistributionNetworkSn = (Encoding.ASCII.GetString(funData.Skip(3 + funData[1]).Take(funData[2 + funData[1]]).ToArray()) ?? "").Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x04://软件版本及获取时间
                                    BmsInstance.DMParameter.XcSoftwareVersion = (Encoding.ASCII.GetString(funData) ?? "").Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x05://SSID及密码
                                    // Function 5 reads byte 0 as the SSID length, with the SSID
                                    // from byte 1. The byte right after the SSID is the password
                                    // length, and the password follows. With a 4-byte SSID, the
                                    // password length is at byte 5 and the password starts at byte
                                    // 6.
                                    BmsInstance.DMParameter.XcReadSsid = (Encoding.ASCII.GetString(funData.Skip(1).Take(funData[0]).ToArray()) ?? "").Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    BmsInstance.DMParameter.XcReadPassword = (Encoding.ASCII.GetString(funData.Skip(1 + funData[0] + 1).Take(funData[1 + funData[0]]).ToArray()) ?? "").Replace("\r", "").Replace("\n", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x07://uid/冲压码
                                    BmsInstance.DMParameter.XcReadLicense = (Encoding.ASCII.GetString(funData) ?? "").Replace("\r", "").Replace("\0", "").Replace(" ", "");
                                    break;
                                case 0x30:
                                    // Function 0x30 maps byte 2 of the function data to a
                                    // test-status text stored in XcReadRssi. Codes outside 1 to 7
                                    // store null.
                                    switch (funData[2])
                                    {
                                        case 0x01:
                                            info = GlobalMaster.GetStringResourceByKey("No production test WiFi was found");
                                            break;
                                        case 0x02:
                                            info = GlobalMaster.GetStringResourceByKey("Weak WiFi signal in production testing");
                                            break;
                                        case 0x03:
                                            info = GlobalMaster.GetStringResourceByKey("It has been connected to the bright test WiFi and is connecting to the platform");
                                            break;
                                        case 0x04:
                                            info = GlobalMaster.GetStringResourceByKey("Connection failure to exit the test (no license)");
                                            break;
                                        case 0x05:
                                            info = GlobalMaster.GetStringResourceByKey("It has been connected to the platform and passed the test");
                                            break;
                                        case 0x06:
                                            info = GlobalMaster.GetStringResourceByKey("It has been connected to the platform, and the version needs to be upgraded");
                                            break;
                                        case 0x07:
                                            info = GlobalMaster.GetStringResourceByKey("Upgrading now");
                                            break;
                                    }
                                    BmsInstance.DMParameter.XcReadRssi = info;

                                    break;
                                case 0x31:
                                    // Function 0x31 is a big-endian signed 32-bit value. The array
                                    // is reversed on little-endian machines before BitConverter
                                    // reads it, so 0xFF 0xFF 0xFF 0xC4 gives -60. With more than
                                    // four bytes, the value comes from the last four after the
                                    // reversal.
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        Array.Reverse(funData);
                                    }
                                    int signalValue = BitConverter.ToInt32(funData, 0);
                                    BmsInstance.DMParameter.XcReadRssi = signalValue.ToString();
                                    break;
                        }

                    }
                }
                catch (Exception)
                {
                    throw;
                }
                break;
                case 0x7B://设置上传Circle通信周期信息
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // On 0x7B with a zero result, byte 0 goes to the Infolen row. The next
                            // ten bytes become five two-byte values for rows 1 to 5, converted by
                            // GlobalMaster.ByteArray2Int. The rows are found by the keys built in
                            // GenSystemSettingPack. The message window is shown for success and
                            // failure alike.
                            if (_rpack.num == 0)
                            {
                                var data = _rpack.Bytes;
                                int index = 0;

                                GlobalMaster.GetSystemConfig("SysConfig_CircleTimesInfolen").SetValue = data[index++];
                                GlobalMaster.GetSystemConfig("SysConfig_CircleTimes1").SetValue = GlobalMaster.ByteArray2Int(new byte[] { data[index++], data[index++] });
                                GlobalMaster.GetSystemConfig("SysConfig_CircleTimes2").SetValue = GlobalMaster.ByteArray2Int(new byte[] { data[index++], data[index++] });
                                GlobalMaster.GetSystemConfig("SysConfig_CircleTimes3").SetValue = GlobalMaster.ByteArray2Int(new byte[] { data[index++], data[index++] });
                                GlobalMaster.GetSystemConfig("SysConfig_CircleTimes4").SetValue = GlobalMaster.ByteArray2Int(new byte[] { data[index++], data[index++] });
                                GlobalMaster.GetSystemConfig("SysConfig_CircleTimes5").SetValue = GlobalMaster.ByteArray2Int(new byte[] { data[index++], data[index++] });
                            }
                            GlobalMaster.MessageWindowInfo(_rpack.num == 0);
                        }
                    }
                    catch (Exception)
                    {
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;

                            });

                            break;
                        }
                        var data = _rpack.Bytes;
                        int index = 0;
                        // On 0x80, a byte 0 of 0 means an external clock and any other value an
                        // internal one. A byte 1 of 0 means normal and any other value abnormal.
                        // Bytes 2 and 3 are a big-endian operating time shown as a decimal number.
                        BmsInstance.MCUFreqClockType = data[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = data[index++] == 0x00 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        UInt16 result = (UInt16)((data[index++] << 8) + data[index++]);
                        BmsInstance.InternalMCUOperatingTime = $"{result}";
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        // The 0xFF reply acts only on a nonzero result code; with 0, nothing
                        // happens and the status is not restored. The first byte must be 0xe5, and
                        // a payload longer than 25 bytes is then compared against a fixed 25-byte
                        // prefix: a match shows success and a mismatch shows the error flag. A
                        // payload of 25 bytes or fewer that starts with 0xe5 shows nothing.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();




                            var data = _rpack.Bytes;
                            int index = 0;

                            var header = data[index++];
                            if (header == 0xe5)
                            {
                                if (data.Length > 25)
                                {
                                    byte[] targetBytes = { 0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98, 0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    if (data.Take(25).SequenceEqual(targetBytes))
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
                    break;
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Commands without their own case restore the status, then show the error
                        // flag for a nonzero result code or the success flag otherwise.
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

        /// <summary>
        /// Returns the byte at index and advances the index, or returns 0 without advancing when
        /// index is at or past the end. With a 3-byte array and index 3, it returns 0 and the index
        /// stays 3, so repeated reads past the end keep returning 0.
        /// </summary>
        private static byte ReadFrameByte(byte[] data, ref int index)
        {
            return index < data.Length ? data[index++] : (byte)0;
        }

        /// <summary>
        /// Returns an empty string for a negative index, a length of zero or less, or an index past
        /// the end. Otherwise it decodes at most the bytes that remain, so a length of 10 with 4
        /// bytes left decodes 4.
        /// </summary>
        private static string ReadFrameAscii(byte[] data, int index, int length)
        {
            if (index < 0 || length <= 0 || index >= data.Length)
                return string.Empty;
            return Encoding.ASCII.GetString(data, index, Math.Min(length, data.Length - index));
        }
        
    }
}
