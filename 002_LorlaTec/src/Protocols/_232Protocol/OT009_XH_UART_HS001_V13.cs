/*
 * Decodes one reply frame from a battery management board, chosen by its command byte, and writes
 * the decoded values into the shared BmsInstance model that the monitoring and settings views
 * read. AnalyseData is the only entry point: most cases first check that a payload is present,
 * then read big-endian fields at a running index, scale them, and store them in MonitoringData,
 * FormCfg1/FormCfg2, BmsCfgs, SystemCfgs, the protocol lists or DMParameter. Bound collections are
 * rebuilt through DispatcherHelper on the UI thread, while ShowSuccess, ShowErr and ShowUnSup are
 * pulsed on pool threads for one or two seconds. Parameter read and write replies advance the
 * ReadStatu text through a fixed (n/15) sequence. A 0x42 reply must come before 0x44, because 0x44
 * only applies alarms whose counts match the cell and temperature lists that 0x42 builds.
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
using Panuon.UI.Silver;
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
    /// 232协议-UH01_V13(RS232->485)
    /// </summary>
    public partial class OT009_XH_UART_HS001_V13 : RS232Protocal
    {
        /// <summary>
        /// Index in BmsCfgs / SystemCfgs of the pages the replies fill: the pages V12 and the sibling protocols
        /// fill from the same replies (0xD9 page 0, 0xAF page 1, 0xDB/0xE3/0xE5 page 2, 0xA0/0xB6 page 3;
        /// 0xED page 3, 0xA6 page 5, 0x64 page 8, 0x66 page 9, 0x67 pages 10 and 11).
        /// </summary>
        private static class SysBmsCfg
        {
            /// <summary>
            /// Slot numbers inside each page, as the cases below fill them: Charing uses Configs
            /// 0-2 from 0xD9 and 3-4 from 0xE3. Feeding uses Configs 0-2 from 0xAF. Balance1 uses
            /// Configs 0-2 from 0xDB, 3-4 from 0xE3 and 5 from 0xE5. Load uses Configs 0-1 from
            /// 0xB6 and 2-3 from 0xA0. Changing a value here moves every case that casts it to a
            /// different BmsCfgs page.
            /// </summary>
            public enum PACKFormConfigType
            {
                Charing = 0,
                Feeding = 1,
                Balance1 = 2,
                Load = 3,
            }

            /// <summary>
            /// These values index SystemCfgs, not BmsCfgs. Soc and Load are both 3, but they never
            /// refer to the same entry, because each enum is only used with its own array. Values
            /// 4, 6 and 7 are not used by this protocol. Each NetworkStatus, BlueToothName and
            /// WIFIName page is addressed by fixed Configs slots in the 0x64 and 0x67 cases.
            /// </summary>
            public enum SystemConfigType
            {
                Soc = 3,
                AH = 5,
                NetworkStatus = 8,
                DmAddress = 9,
                BlueToothName = 10,
                WIFIName = 11,
            }
        }

        /// <summary>
        /// Handles exactly one received frame and returns nothing. _rpack.cmd picks the case,
        /// _rpack.Bytes carries the payload, and _rpack.num is treated as a result code: in most
        /// cases any non-zero value pulses ShowErr. Payload fields are read with unchecked array
        /// indexing, so a short payload throws out of this method. The exceptions are 0x44 and
        /// 0xA1, whose try blocks turn a failure into errIndex++ or the end of record reading.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            var _cmd = _rpack.cmd;
            // Each case that reaches data either calls GlobalMaster.RestoreStatus or, for 0x63,
            // 0x64, 0x66, 0x67, 0x68 and 0x80, resets the TaskManager counters for the selected
            // pack directly. A frame with null Bytes falls through its case without touching any
            // state.
            switch (_cmd)
            {
                // The 0x63 reply is the only case that does not look at Bytes at all. A result
                // code of exactly 9 is handled as a warning; every other value, including other
                // non-zero codes, follows the success path.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            // TaskManager's per-pack arrays are indexed with
                            // SerialConnectViewModel.SelectPack as it stands, without the "- 1"
                            // that the MonitoringData accesses below use with
                            // BmsInstance.SelectPack.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            // Notice.Show creates UI elements, so it is marshalled to the
                            // dispatcher. CheckBeginInvokeOnUI runs the action at once when the
                            // caller is already on the UI thread; otherwise it queues the action
                            // and returns.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Notice.Show(GlobalMaster.GetStringResourceByKey("YouNeedToDial0"), Model.ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                            });
                        }
                        else
                        {
                            // On this branch, RestoreStatus replaces the direct TaskManager resets
                            // used in the num == 9 branch above.
                            GlobalMaster.RestoreStatus();
                            // ShowSuccess is raised for one second on a pool thread, so the
                            // receive path is not blocked by the Sleep. The same raise, sleep and
                            // clear pattern is used for ShowErr (two seconds) and ShowUnSup
                            // throughout this method.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // A payload of fewer than 20 bytes is ignored completely: RestoreStatus is not
                // called, and OldProtocol keeps its previous text.
                case 0x00:
                    {
                        if (_rpack.Bytes != null)
                        {
                            if (_rpack.Bytes.Length >= 20)
                            {
                                GlobalMaster.RestoreStatus();
                                // The whole payload is decoded as ASCII. Then every NUL and every
                                // space is removed, including inner spaces, so the bytes "V1 2"
                                // followed by two NULs become "V12". Bytes above 0x7F decode as
                                // '?' under ASCII.
                                BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0","").Replace(" ","");
                            }
                        }
                    }
                    break;
                // InitPACKS is given only the first payload byte. An empty but non-null payload
                // throws here before RestoreStatus runs.
                case 0x90:
                    {
                        if (_rpack.Bytes != null)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                    }
                    break;
                // Analog reply: the decoded pack values are copied into the MonitoringData entry
                // for the currently selected pack. A frame is rejected by the voltage plausibility
                // check below or when decoding yields no pack. Rejected frames only bump errIndex,
                // so the screen keeps showing the previous values.
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog receives the raw payload, the frame address and InfoLen.
                            // The branch below relies only on the returned object being non-null
                            // and on its packs[0] entry.
                            var analog = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (analog != null && analog.packs[0] != null)
                            {
                                // The sum covers every element of SingleBatteryVoltages, in raw
                                // units, and is compared against PackAllVoltage in the same raw
                                // units.
                                double sum = 0;
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var vol in analog.packs[0].SingleBatteryVoltages)
                                {
                                    sum += vol;
                                }
                                // The total must lie within 80% to 120% of PackAllVoltage. For
                                // example, a PackAllVoltage of 52000 allows sums from 41600 to
                                // 62400: sixteen cells of 3250 (sum 52000) pass, while a frame
                                // whose cells sum to 30000 is dropped.
                                if (sum < (analog.packs[0].PackAllVoltage * 0.8) || sum > (analog.packs[0].PackAllVoltage * 1.2))
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                    // This return leaves AnalyseData entirely. It skips the
                                    // CurrentAdr-dependent updates, the UI rebuilds and
                                    // RestoreStatus, so the previous monitoring values stay in
                                    // place.
                                    return;
                                }
                                // BmsInstance.SelectPack is 1-based: pack 1 maps to
                                // MonitoringData[0], and a SelectPack of 0 would throw. Voltage is
                                // scaled by 1/1000 and current by 1/100, so a raw 52340 becomes
                                // 52.34 and a raw current of -1250 becomes -12.5.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = (double)analog.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = (double)analog.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same 1/1000 and
                                // 1/100 scales as the pack totals above. The capacity and SOC/SOH
                                // fields are copied unscaled.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = (double)analog.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = (double)analog.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;
                                // The cell list is only rebuilt when the frame reports at least
                                // one cell. With BatteryNum 0, the old list and the max/min
                                // statistics are left as they were.
                                if (analog.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is cleared and refilled inside a dispatcher
                                    // action, so the bound view sees the changes on the UI thread.
                                    // The lambda captures analog and reads BmsInstance.SelectPack
                                    // when it runs, not when it is queued.
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // A non-empty list means an earlier 0x44 may have set
                                        // per-cell Alarm and IsBalanced. Those flags are saved
                                        // before Clear so that a plain voltage refresh does not
                                        // wipe them.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // The saved flags are kept by position: entry i of
                                            // alarmsingle and isbanlaced belongs to cell i + 1 of
                                            // the old list.
                                            var alarmsingle = new ObservableCollection<PACKData.AlarmEnum>();
                                            var isbanlaced = new ObservableCollection<bool>();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                alarmsingle.Add(item.Alarm);
                                                isbanlaced.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                // Saved flags are reused only when the new cell
                                                // count is not larger than the old one; otherwise
                                                // every cell gets alarm 0 and not balanced. For
                                                // example, 16 old cells and 16 new ones keep their
                                                // flags, while 16 old and 17 new reset all of them.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                    analog.packs[0].BatteryNum <= alarmsingle.Count ? alarmsingle[i] : (PACKData.AlarmEnum)0, analog.packs[0].BatteryNum <= isbanlaced.Count ? isbanlaced[i] : false));
                                            }
                                        }
                                        else
                                        {
                                            // First fill after the list was empty: the
                                            // two-argument constructor is used, so no alarm or
                                            // balance state is assumed.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    }));
                                    // These statistics are written on the receive thread straight
                                    // away, while the list rebuild above may still be waiting in
                                    // the dispatcher queue. Max and Min scan the whole
                                    // SingleBatteryVoltages array, not just the first BatteryNum
                                    // elements.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first match, and the + 1 makes the
                                    // index 1-based like the cell numbers. For [3300, 3350, 3350,
                                    // 3280], the maximum is 3350 at cell 2, the minimum is 3280 at
                                    // cell 4, and the difference is 70.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                // Temperatures are rebuilt under the same dispatcher pattern. By
                                // position, the last two sensors are the MOS and the environment
                                // readings, and all earlier ones are numbered probes.
                                if (analog.packs[0].TemperatureNum > 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
                                    {
                                        // Saved temperature alarms are reused per index whenever
                                        // that index existed before. This is looser than the cell
                                        // case, which requires the whole new count to fit.
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            var alarmt = new ObservableCollection<PACKData.AlarmEnum>();
                                            foreach (var tem in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                alarmt.Add(tem.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                // For TemperatureNum 6: indexes 0-3 are labelled
                                                // TemperatureHeader1 to TemperatureHeader4, index 4
                                                // is MOS and index 5 is the environment sensor. With
                                                // TemperatureNum 1, index 0 falls into the last
                                                // branch and is labelled as environment only.
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    // A raw value is tenths of a degree offset by 2730,
                                                    // rounded to one decimal: a raw 2981 gives (2981 -
                                                    // 2730) × 0.1 = 25.1, and a raw 2630 gives -10.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730) * (double)0.1, 1),
                                                    i < alarmt.Count() ? alarmt[i] : (PACKData.AlarmEnum)0));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730) * (double)0.1, 1),
                                                    i < alarmt.Count() ? alarmt[i] : (PACKData.AlarmEnum)0));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730) * (double)0.1, 1),
                                                    i < alarmt.Count() ? alarmt[i] : (PACKData.AlarmEnum)0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // First fill, with no earlier alarms to keep. The
                                            // labels and the conversion match the branch above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730) * (double)0.1, 1)));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730) * (double)0.1, 1)));
                                                }
                                                else if (i == analog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(Model.ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round(((double)analog.packs[0].Temperatures[i] - 2730) * (double)0.1, 1)));
                                                }
                                            }
                                        }
                                    }));
                                }
                                // CurrentMonitoringData refers to the same entry just updated. The
                                // UI lists inside it may still be rebuilt later by the queued
                                // dispatcher actions.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // This branch handles a null result or a null first pack from
                                // PACKAnalog. The discard is logged only when the Log setting is
                                // on, and errIndex is counted either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                    }
                    break;
                // Alarm/status reply. It maps per-cell and per-sensor alarms onto the lists built
                // by 0x42, turns status bytes into PackStates flags, and builds the fault,
                // protection and warning texts for the selected pack.
                case 0x44:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Any exception inside, such as a short payload or a states array
                            // shorter than the cell list, is caught below. It is logged when Log
                            // is on and counted in errIndex, and RestoreStatus is skipped.
                            try
                            {
                                var analog = (PACKAlarms)new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (analog == null || analog.packs[0] == null)
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                    {
                                        LogHelper.WriteLog("解析44命令失败,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex++;
                                }
                                else
                                {
                                    // VAlarm receives the PACKAllVoltage alarm field of the first
                                    // pack unchanged.
                                    BmsInstance.VAlarm = analog.packs[0].PACKAllVoltage;
                                    // BalancedStatus2Array is given both equalisation words in
                                    // order. The result is read by cell index in the loop below,
                                    // so it must have at least as many entries as there are cells.
                                    var states = BalancedStatus2Array(new[] { analog.packs[0].EqualisationStates1, analog.packs[0].EqualisationStates2 });
                                    // Alarms are only applied when the alarm count equals the
                                    // current cell list count. If 0x42 has not yet filled the
                                    // list, or the cell count changed, this frame's cell alarms
                                    // are ignored.
                                    if (analog.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == analog.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < analog.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = analog.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = states[i];
                                        }
                                    }
                                    // The same count rule applies to temperature sensors, which
                                    // must match the Temperatures list built by 0x42.
                                    if (analog.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == analog.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < analog.packs[0].TemperatureAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = analog.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    // Bit meanings as read here: ProtectStates2 bit 7 = fully
                                    // charged; ProtectStates3 bit 0 = Bluetooth, bit 1 = WiFi;
                                    // InstructionsStates bit 0 = limit, bit 1 = charge MOS, bit 2
                                    // = discharge MOS, bit 5 = AC in, bit 7 = heater.
                                    BmsInstance.PackStates.FullyCharge = (analog.packs[0].ProtectStates2 & 0x80) == 0x80;
                                    BmsInstance.PackStates.BTStatus = (analog.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (analog.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    // For example, InstructionsStates 0x26 (bits 1, 2 and 5) gives
                                    // charge MOS on, discharge MOS on and AC in, with the heater
                                    // and the limit off.
                                    BmsInstance.PackStates.UpdateChargeMOSState((analog.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((analog.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((analog.packs[0].InstructionsStates & 0x80) == 0x80);
                                    // ACin and Limit are assigned as properties, while the MOS and
                                    // heater states go through Update methods on PackStates.
                                    BmsInstance.PackStates.ACin = (analog.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (analog.packs[0].InstructionsStates & 0x01) == 0x01;
                                    BmsInstance.PackStates.UpdateSystemLockEnable((analog.packs[0].ControlStates & 0x40) == 0x40);
                                    // The current direction comes from SelectCurrent stored by the
                                    // last 0x42, not from this frame. A current of exactly 0
                                    // leaves both flags false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    // The LED alarm and limit enables are inverted: a set bit
                                    // means disabled. ControlStates 0x21 gives LED alarm disabled,
                                    // limit enabled and beep enabled. Bit 6 (system lock) and bit
                                    // 0 (beep) are not inverted.
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((analog.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((analog.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((analog.packs[0].ControlStates & 0x01) == 0x01);
                                    // The text arrays are per pack and indexed SelectPack - 1. The
                                    // three Current* properties below copy the selected pack's
                                    // entries so the view can bind to one value.
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(analog.packs[0].ErrStates, analog.packs[0].ErrStates2);
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(analog.packs[0].ProtectStates1, analog.packs[0].ProtectStates2, analog.packs[0].InstructionsStates, analog.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(analog.packs[0].AlarmStates1, analog.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // One-shot read: only the first 0x44 handled while
                                    // DefaultStatus is true sets config "0x99_0809", from
                                    // ControlStates bit 3 inverted. Later frames leave that config
                                    // alone until DefaultStatus is true again.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((analog.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                            }
                            catch (Exception es)
                            {
                                // Only this catch logs the exception text. The null-result branch
                                // above logs a fixed message.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃，" + es);
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }

                        }
                    }
                    break;
                // Software version reply. Exactly the first 20 bytes are decoded, so a payload
                // shorter than 20 bytes throws after RestoreStatus has already run.
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Trailing NULs and every space are removed, so the bytes "1.0 3"
                            // followed by NUL padding give "1.03".
                            var ss = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = ss;
                        }
                    }
                    break;
                // Version reply split from the end: the last 10 bytes are the hardware version,
                // and everything before them is the pack software version. A 30-byte payload
                // splits as 20 + 10. A payload under 10 bytes makes pLen negative and GetString
                // throws.
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // pLen is both the length of the first string and the start offset of
                            // the hardware field.
                            var pLen = _rpack.Bytes.Length - 10;
                            var ss = Encoding.ASCII.GetString(_rpack.Bytes, 0, pLen).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = ss;
                            var ss1 = Encoding.ASCII.GetString(_rpack.Bytes, pLen, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = ss1;
                        }
                    }
                    break;
                // BMS/pack information reply. The first two payload bytes are skipped; the next 20
                // characters are BMS info, and any characters after those are pack info.
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count is derived from InfoLen rather than from
                            // Bytes.Length: InfoLen 84 gives (84 - 4) / 2 = 40 characters, 20 for
                            // each part, while InfoLen 44 gives 20, so there is no pack info.
                            var infoLength = (_rpack.InfoLen - 4) / 2;
                            var hasPackInfo = false;
                            // packInfoLength is negative when fewer than 20 characters arrive.
                            // Math.Max keeps the array size at 0 in that case.
                            var packInfoLength = infoLength - 20;
                            var packInfoBytes = new byte[Math.Max(packInfoLength, 0)];
                            var bmsInfo = string.Empty;
                            var packInfo = string.Empty;
                            // Skip(2) copies the payload without its first two bytes, so index i
                            // in the loop is byte i + 2 of the payload.
                            var infoBytes = _rpack.Bytes.Skip(2).ToArray();
                            for (int i = 0; i < infoLength; i++)
                            {
                                if (i <= 19)
                                {
                                    // The whole buffer is decoded on every iteration and one
                                    // character is taken. If InfoLen implies more characters than
                                    // the payload holds, Substring throws.
                                    var character = Encoding.ASCII.GetString(infoBytes).Substring(i, 1);
                                    bmsInfo += character;
                                }
                                else
                                {
                                    hasPackInfo = true;
                                    if ((i - 20) < packInfoLength)
                                    {
                                        var character = Encoding.ASCII.GetString(infoBytes).Substring(i, 1);
                                        packInfo += character;
                                    }
                                }
                            }
                            // The cleanup removes NULs and every space, as in the version replies
                            // above.
                            bmsInfo = bmsInfo.Replace("\0", "").Replace(" ", "");
                            // PACKInfo is only replaced when at least 21 characters arrived.
                            // Otherwise it keeps its earlier value, while BMSInfo is always
                            // replaced.
                            if (hasPackInfo)
                            {
                                packInfo = packInfo.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packInfo;
                            }
                            BmsInstance.BMSInfo = bmsInfo;
                        }
                    }
                    break;
                // Stored board record reply, one record per frame. An empty payload, a null
                // payload or any decoding exception sets IsReadBoardRecords to false, which ends
                // the record read-out.
                case 0XA1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload marks the end of the stored records. The break leaves
                        // the switch before any parsing.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        // The layout parsed below is: six time bytes, a cell count and 2-byte
                        // cells, a sensor count and 2-byte temperatures, a 4-byte current, 2-byte
                        // total voltage, remaining and full capacity, then alarm bytes.
                        try
                        {
                            var data = _rpack.Bytes;
                            // PackNo is fixed at 1 for every record.
                            var analog = new SinglePackData()
                            {
                                PackNo = 1
                            };
                            var index = 0;
                            var str = string.Empty;
                            // The year byte is an offset from 2000. The other time fields are
                            // written without zero padding, unlike 0xB1, so hour 9 and minute 5
                            // appear as "9:5".
                            str += data[index++] + 2000;
                            str += "-";
                            str += data[index++];
                            str += "-";
                            str += data[index++];
                            str += " ";
                            str += data[index++];
                            str += ":";
                            str += data[index++];
                            str += ":";
                            str += data[index++];
                            analog.DataTime = str;
                            // Index is the 1-based position the record will take once the Add on
                            // the UI thread below has run.
                            analog.Index = BmsInstance.BoardData.Count() + 1;
                            // This cell count byte decides how many 2-byte voltages follow. A
                            // count of 0 leaves the list empty, and the Max call below then throws
                            // into the catch.
                            var cells = data[index++];
                            for (int i = 0; i < cells; i++)
                            {
                                // Two bytes big-endian: 0x0C 0xE4 gives 3300. The cast to ushort
                                // keeps the value in the range 0 to 65535.
                                analog.SingleBMSVoltages.Add((ushort)((data[index++] << 8) + data[index++]));
                            }
                            // The temperature count byte follows the last cell voltage.
                            var temp = data[index++];
                            for (int i = 0; i < temp; i++)
                            {
                                // Each temperature is tenths of a degree offset by 2730: 0x0B 0xA6
                                // = 2982 gives (2982 - 2730) / 10 = 25.2.
                                double t = ((ushort)((data[index++] << 8) + data[index++]) - 2730) / 10d;
                                analog.Temperatures.Add(t);
                            }
                            // Four bytes form a signed 32-bit value, so discharge comes out
                            // negative: 0xFF 0xFF 0xFB 0x2E = -1234 gives -12.34.
                            analog.Current = ((double)(data[index++] << 24 | data[index++] << 16 | data[index++] << 8 | data[index++]) / 100);
                            // The total voltage is unsigned 2-byte millivolts-scale: 0xCC 0x6C =
                            // 52332 gives 52.332.
                            analog.TotalVoltage = ((ushort)((data[index++] << 8) + data[index++])) / 1000.0;
                            // Capacities are sent divided by 10: 0x01 0xF4 = 500 is stored as
                            // 5000. The full capacity on the next line uses the same scale.
                            analog.RemainingCapacity = ((ushort)((data[index++] << 8) + data[index++])) * 10;
                            analog.FullCapacity = ((ushort)((data[index++] << 8) + data[index++])) * 10;
                            // SOC is derived from the two capacities, not read from the frame. It
                            // is rounded to a whole number and clamped to 0-100, so a computed 104
                            // is stored as 100.
                            double soc = Math.Round(analog.RemainingCapacity / analog.FullCapacity * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            analog.SOC = soc;
                            // Five alarm bytes are always present and read unconditionally. The
                            // optional ones follow.
                            var alarm1 = data[index++];
                            var alarm2 = data[index++];
                            var alarm3 = data[index++];
                            var alarm4 = data[index++];
                            var alarm5 = data[index++];
                            // Each optional byte is read only if one remains (data.Count() >=
                            // index + 1 is the same as index < length). Missing bytes stay 0, so
                            // shorter records still parse.
                            byte alarm6 = 0;
                            if ((data.Count()) >= (index + 1))
                            {
                                alarm6 = data[index++];
                            }
                            // Two bytes are stepped over without being read or bounds-checked. If
                            // index passes the end here, alarm7 to alarm10 all stay 0.
                            index += 1;
                            index += 1;
                            byte alarm7 = 0;
                            if ((data.Count()) >= (index + 1))
                            {
                                alarm7 = data[index++];
                            }
                            byte alarm8 = 0;
                            if ((data.Count()) >= (index + 1))
                            {
                                alarm8 = data[index++];
                            }
                            byte alarm9 = 0;
                            if ((data.Count()) >= (index + 1))
                            {
                                alarm9 = data[index++];
                            }
                            byte alarm10 = 0;
                            if ((data.Count()) >= (index + 1))
                            {
                                alarm10 = data[index++];
                            }
                            // The statistics are computed over the decoded cells only, in raw
                            // units: 3300, 3350 and 3280 give max 3350, min 3280 and difference
                            // 70.
                            analog.SingleMaxVoltage = analog.SingleBMSVoltages.Max();
                            analog.SingleMinVoltage = analog.SingleBMSVoltages.Min();
                            analog.SingleVoltageDiff = analog.SingleMaxVoltage - analog.SingleMinVoltage;
                            // The record variants use different byte groups than 0x44: bytes 3, 7
                            // and 8 build the fault text; 1, 2 and 6 the protection text; 4 and 5
                            // the warning text; and 9 and 10 the record reason.
                            analog.ErrMsg = GetFaultStr(alarm3, alarm7, alarm8);
                            analog.ProtectMsg = GetProtectStr(alarm1, alarm2, alarm6);
                            analog.WarnningMsg = GetAlarmStr(alarm4, alarm5);
                            analog.RecordReason = GetStatusStr(alarm9, alarm10);
                            // The column-generation message carries this record's cell and sensor
                            // counts. It is sent for every record until isGenedSaveRecordsCloumn
                            // is true, which is not set in this method.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(analog.SingleBMSVoltages.Count(), analog.Temperatures.Count()), "GenBoardColumn");
                            }
                            // The record is added on the UI thread because BoardData is bound to
                            // the view. ScrollLast1 is sent after the Add, in the same dispatcher
                            // action.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(analog);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // The exception itself is discarded; the only effect is ending the
                            // read-out, so a damaged record stops the sequence instead of being
                            // counted in errIndex.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }
                    break;
                // BMS clock reply: six bytes, year offset from 2000, then month, day, hour, minute
                // and second. There is no length check, so fewer than six bytes throws.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        var index = 0;
                        var str = string.Empty;
                        str += data[index++] + 2000;
                        str += "-";
                        // "D2" pads to two digits, so month 3 and minute 5 appear as "03" and
                        // "05", unlike the unpadded record time in 0xA1.
                        str += data[index++].ToString("D2");
                        str += "-";
                        str += data[index++].ToString("D2");
                        str += " ";
                        str += data[index++].ToString("D2");
                        str += ":";
                        str += data[index++].ToString("D2");
                        str += ":";
                        str += data[index++].ToString("D2");
                        BmsInstance.BMSTime = str;
                        // A success pulse follows every clock read; the result code is not checked
                        // here.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Start of the parameter write/read pairs. Write acknowledgements set "Writing
                // (n/15)" and read replies set "Reading (n/15)". The steps run D0/D1 1, D2/D3 2,
                // D6/D7 3, D4/D5 4, D8/D9 5, DA/DB 6, E2/E3 7, AE/AF 8, DC/DD 9, DE/DF 10, E4/E5
                // 11, B5/B6 12, A8/A0 13, E0/E1 14, and E6/E7 finishes.
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // A non-zero result code hides the executing indicator and shows
                            // ShowErr for two seconds, but ReadStatu still advances. In the read
                            // cases the payload is still decoded.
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
                            // The step text is built from a resource string plus a fixed suffix,
                            // so the step numbers live only in these literals.
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                        }
                    }
                    break;
                case 0xD1:
                    {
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
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // D1 layout: an enable byte (non-zero = enabled), three 2-byte values
                            // (warning, protect, recovery) scaled by 1/1000 to three decimals,
                            // then a delay byte × 100.
                            BmsInstance.FormCfg1[0].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // A warning of 0x0E 0x10 = 3600 is shown as "3.600". The value is
                            // passed as formatted text, not as a number.
                            BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round((double)warnning / 1000, 3)).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // Only this case wraps the protect value in Math.Abs. The other
                            // FormCfg1 read cases pass it through Round alone.
                            BmsInstance.FormCfg1[0].SetProtectValue((Math.Abs(Math.Round((double)protect / 1000, 3))).ToString("F3"));
                            var protectRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round((double)protectRecovery / 1000, 3)).ToString("F3"));
                            var protectDelay = (byte)bytes[index++];
                            // The delay byte is multiplied by 100: a byte of 20 is shown as
                            // "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectDelay * 100).ToString());
                        }
                    }
                    break;
                case 0xD2:
                    {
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
                    }
                    break;
                case 0xD3:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // Same layout as 0xD1, written to FormCfg1 entry 1.
                            BmsInstance.FormCfg1[1].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round((double)warnning / 1000, 3)).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectValue((Math.Round((double)protect / 1000, 3)).ToString("F3"));
                            var protectRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round((double)protectRecovery / 1000, 3)).ToString("F3"));
                            var protectDelay = (byte)bytes[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectDelay * 100).ToString());
                        }
                    }
                    break;
                case 0xD4:
                    {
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
                    }
                    break;
                case 0xD5:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // Same layout again, written to FormCfg1 entry 2. This is step 4,
                            // while 0xD7 fills entry 3 at step 3, so the entry order does not
                            // follow the step order.
                            BmsInstance.FormCfg1[2].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round((double)warnning / 1000, 3)).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectValue((Math.Round((double)protect / 1000, 3)).ToString("F3"));
                            var protectRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round((double)protectRecovery / 1000, 3)).ToString("F3"));
                            var protectDelay = (byte)bytes[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectDelay * 100).ToString());
                        }
                    }
                    break;
                case 0xD6:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                        }
                    }
                    break;
                case 0xD7:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // Same FormCfg1 layout, entry 3.
                            BmsInstance.FormCfg1[3].IsEnable = bytes[index++] != 0;
                            var warnning = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round((double)warnning / 1000, 3)).ToString("F3"));
                            var protect = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectValue((Math.Round((double)protect / 1000, 3)).ToString("F3"));
                            var protectRecovery = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round((double)protectRecovery / 1000, 3)).ToString("F3"));
                            var protectDelay = (byte)bytes[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectDelay * 100).ToString());
                        }
                    }
                    break;
                case 0xD8:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                        }
                    }
                    break;
                case 0xD9:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // D9 fills the Charing page: an enable byte, two unsigned 2-byte
                            // values stored raw in Configs 0 and 1, then a byte × 100 in Configs
                            // 2.
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Charing].IsEnable = bytes[index++] != 0;
                            var chargingCurrent = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // Configs[0] and Configs[1] receive the raw ushort with no scaling,
                            // unlike the /1000 voltage fields in the FormCfg1 cases.
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Charing].Configs[0].SetValue(chargingCurrent);
                            var jzxdl = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Charing].Configs[1].SetValue(jzxdl);
                            var cs = (byte)bytes[index++];
                            // A byte of 5 is stored as 500.
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Charing].Configs[2].SetValue(cs * 100);
                        }
                    }
                    break;
                case 0xDA:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                        }
                    }
                    break;
                case 0xDB:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // DB fills the Balance1 page. Its 2-byte values are read as signed and
                            // stored as magnitudes.
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].IsEnable = bytes[index++] != 0;
                            // Casting to short makes 0xFF 0x38 equal -200, and Math.Abs stores
                            // 200.
                            var lxzxqdl = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].Configs[0].SetValue(Math.Abs(lxzxqdl));
                            var lxzlzxzdl = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].Configs[1].SetValue(Math.Abs(lxzlzxzdl));
                            var rl = (byte)bytes[index++];
                            // The third value uses a factor of 500: a byte of 4 is stored as 2000.
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].Configs[2].SetValue(rl * 500);
                        }
                    }
                    break;
                case 0xDC:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                        }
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // DD fills two FormCfg2 entries from one frame: one enable byte and three
                        // 2-byte temperatures for entry 0, then three more temperatures for entry
                        // 2 with no enable byte of their own.
                        BmsInstance.FormCfg2[0].IsEnable = bytes[index++] != 0;
                        var wdgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        // Temperatures arrive in tenths of a kelvin-style offset: 0x0B 0xB8 = 3000
                        // gives 300.0 - 273 = "27.00", and a raw 2630 gives "-10.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round((double)wdgj / 10, 2) - 273).ToString("F2"));
                        var wdbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round((double)wdbh / 10, 2) - 273).ToString("F2"));
                        var wdhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round((double)wdhg / 10, 2) - 273).ToString("F2"));
                        // Entry 2 has no enable byte in the frame, so it copies entry 0's flag.
                        // The two can only be enabled together.
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var fdqgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round((double)fdqgj / 10, 2) - 273).ToString("F2"));
                        var fdqbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round((double)fdqbh / 10, 2) - 273).ToString("F2"));
                        var fdqhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round((double)fdqhg / 10, 2) - 273).ToString("F2"));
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;
                case 0xDF:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // DF repeats the DD layout for FormCfg2 entries 1 and 3.
                            BmsInstance.FormCfg2[1].IsEnable = bytes[index++] != 0;
                            var wdgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round((double)wdgj / 10, 2) - 273).ToString("F2"));
                            var wdbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round((double)wdbh / 10, 2) - 273).ToString("F2"));
                            var wdhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round((double)wdhg / 10, 2) - 273).ToString("F2"));
                            // Entry 3 mirrors entry 1's enable flag, just as entry 2 mirrors entry
                            // 0.
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            var fdqgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round((double)fdqgj / 10, 2) - 273).ToString("F2"));
                            var fdqbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round((double)fdqbh / 10, 2) - 273).ToString("F2"));
                            var fdqhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round((double)fdqhg / 10, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                case 0xE2:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                        }
                    }
                    break;
                case 0xE3:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // E3 has no enable byte. It holds a signed 2-byte value and a byte for
                            // Balance1 Configs 3 and 4, then the same pair for Charing Configs 3
                            // and 4.
                            var lxzycqdl = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].Configs[3].SetValue(Math.Abs(lxzycqdl));
                            var lxzycqsc = (byte)bytes[index++];
                            // The time bytes are multiplied by 50: a byte of 6 is stored as 300.
                            // The Charing value two lines below uses the same factor.
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].Configs[4].SetValue(lxzycqsc * 50);
                            var jzycqdl = (short)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Charing].Configs[3].SetValue(Math.Abs(jzycqdl));
                            var jzycqsc = (byte)bytes[index++];
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Charing].Configs[4].SetValue(jzycqsc * 50);
                        }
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // E5 carries a single byte, read without advancing index, × 25 into
                        // Balance1 Configs 5: a byte of 8 gives 200.
                        var lycs = (byte)bytes[index];
                        BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Balance1].Configs[5].SetValue(lycs * 25);
                    }
                    break;
                case 0xA8:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                        }
                    }
                    break;
                // The 0xA0 read reply belongs to step 13. Its write acknowledgement is 0xA8, not
                // 0xA1, which is the board record reply.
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // Load Configs 2 receives the first value divided by 1000 as a double:
                        // 0x0C 0x80 = 3200 gives 3.2. Configs 3 gets the second value raw.
                        var lxyjgzyxdz = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Load].Configs[2].SetValue(lxyjgzyxdz / (double)1000);
                        var lxyfzyxfx = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Load].Configs[3].SetValue(lxyfzyxfx);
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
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
                        BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        var bytes = _rpack.Bytes;
                        var index = 0;
                        // B6 fills Load Configs 0 (scaled by 1/1000, so 2800 gives 2.8) and
                        // Configs 1 (raw).
                        var qsjcdyyxdz = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Load].Configs[0].SetValue((double)(qsjcdyyxdz / 1000.0));
                        var xxyzyxfx = (ushort)((bytes[index++] << 8) + bytes[index++]);
                        BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Load].Configs[1].SetValue(xxyzyxfx);
                    }
                    break;
                case 0xAE:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                        }
                    }
                    break;
                case 0xAF:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // AF fills the Feeding page: Configs 0 scaled by 1/1000, Configs 1 as
                            // a raw 2-byte value, and Configs 2 as a raw byte.
                            var feqdzsgdjdz = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Feeding].Configs[0].SetValue((double)(feqdzsgdjdz / 1000.0));
                            var feqdzsgdjykdl = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Feeding].Configs[1].SetValue(feqdzsgdjykdl);
                            // Unlike the byte fields in D9 and DB, this byte is stored with no
                            // multiplier.
                            var feqdzsgdjyksj = (byte)bytes[index++];
                            BmsInstance.BmsCfgs[(int)SysBmsCfg.PACKFormConfigType.Feeding].Configs[2].SetValue(feqdzsgdjyksj);
                        }
                    }
                    break;
                case 0xE0:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                        }
                    }
                    break;
                case 0xE1:
                    {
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
                            BmsInstance.ReadStatu = Model.ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // E1 fills FormCfg2 entry 4 alone: an enable byte and three
                            // temperatures with the same -273 conversion, with no mirrored partner
                            // entry.
                            BmsInstance.FormCfg2[4].IsEnable = bytes[index++] != 0;
                            var wdgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round((double)wdgj / 10, 2) - 273).ToString("F2"));
                            var wdbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round((double)wdbh / 10, 2) - 273).ToString("F2"));
                            var wdhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round((double)wdhg / 10, 2) - 273).ToString("F2"));
                        }
                    }
                    break;
                // E6 acknowledges the last write. ShowExecuting is cleared even on success, and
                // ReadStatu is emptied instead of showing a step.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This case and 0xE7 end the sequence, so they clear the executing
                        // indicator regardless of the result code.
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
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;
                // E7 is the last read. It fills FormCfg2 entry 6 first and then entry 5, the
                // reverse of DD and DF, where the lower entry comes first.
                case 0xE7:
                    {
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
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // ReadStatu has already been cleared above, so the progress text
                            // disappears before these last values are applied.
                            BmsInstance.FormCfg2[6].IsEnable = bytes[index++] != 0;
                            var wdgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round((double)wdgj / 10, 2) - 273).ToString("F2"));
                            var wdbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round((double)wdbh / 10, 2) - 273).ToString("F2"));
                            var wdhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round((double)wdhg / 10, 2) - 273).ToString("F2"));
                            // Entry 5 has no enable byte in the frame and copies entry 6's flag.
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            var fdqgj = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round((double)fdqgj / 10, 2) - 273).ToString("F2"));
                            var fdqbh = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round((double)fdqbh / 10, 2) - 273).ToString("F2"));
                            var fdqhg = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round((double)fdqhg / 10, 2) - 273).ToString("F2"));
                        }
                    }
                    break;

                // A6 fills the AH system page: remaining, full and design capacity, each sent
                // divided by 10.
                case 0xA6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // A raw value of 0x00 0x64 = 100 is stored as 1000. The two following
                            // fields use the same ×10 scale.
                            var remainingCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            // SystemCfgs entries are set through a SetValue property, while
                            // BmsCfgs entries above use a SetValue method.
                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.AH].Configs[0].SetValue = remainingCapacity * 10;
                            var fullCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.AH].Configs[1].SetValue = fullCapacity * 10;
                            var designCapacity = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.AH].Configs[2].SetValue = designCapacity * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // ED writes the raw 2-byte value into Soc Configs 0, followed by a success pulse.
                case 0xED:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var s = (ushort)((bytes[index++] << 8) + bytes[index++]);
                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.Soc].Configs[0].SetValue = s;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // EB reports the active protocol settings as raw numbers, as opposed to 0x62,
                // which converts serials into list positions.
                case 0xEB:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // Only a payload of exactly three bytes is accepted: CAN protocol,
                            // RS485 protocol, then mode.
                            if (bytes.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = bytes[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = bytes[index++];
                                BmsInstance.ProtocolSetting.Mode = bytes[index++];
                            }
                            else
                            {
                                // With any other length, all three settings are set to -1.
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }

                        }
                    }
                    break;
                // 0x60 lists the available protocols: a CAN count followed by that many serial
                // bytes, then an RS485 count followed by its serials. For example, 02 05 07 01 03
                // gives CAN serials 5 and 7 and RS485 serial 3.
                case 0x60:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // The lists are appended to and never cleared here, so a repeated 0x60
                            // reply adds a second copy of every entry. The Add calls also run on
                            // the receive thread.
                            var cancount = bytes[index++];
                            BmsInstance.CANProtocolNumber = cancount;
                            // Each ProtocolItem is built from its serial byte alone. Names arrive
                            // later through 0x61.
                            for (int i = 0; i < cancount; i += 1)
                            {
                                BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[index++]));
                            }
                            var rs485count = bytes[index++];
                            BmsInstance.RS485ProtocolNumber = rs485count;
                            for (int i = 0; i < rs485count; i += 1)
                            {
                                BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[index++]));
                            }
                        }
                    }
                    break;
                // 0x61 supplies names for the protocols listed by 0x60. Each entry is a serial
                // byte followed by a NUL-terminated name. For example, 05 'A' 'B' 00 names serial
                // 5 "AB".
                case 0x61:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // The payload's first byte is the entry count.
                            var count = bytes[index++];
                            // PACKCOMMAND holds bytes of the request: byte 0 selects the name
                            // encoding, byte 1 the list, and byte 2 the expected count.
                            var type = _rpack.PACKCOMMAND[0] == 0;
                            // If the count in the reply differs from the requested one, the whole
                            // frame is ignored and the names stay as they were.
                            if (count == _rpack.PACKCOMMAND[2])
                            {
                                // A value of 0x01 in PACKCOMMAND[1] selects the RS485 list; any
                                // other value selects CAN.
                                var datacollection = _rpack.PACKCOMMAND[1] == 0x01 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < count; i += 1)
                                {
                                    var aa = bytes[index++];
                                    var theres = string.Empty;
                                    if (type)
                                    {
                                        // ASCII names are read one byte at a time up to the NUL,
                                        // or up to the end of the payload if no NUL follows.
                                        while (index < bytes.Length)
                                        {
                                            var t = Encoding.ASCII.GetString(bytes, index++, 1);
                                            if (t == "\0")
                                            {
                                                break;
                                            }
                                            theres += t;
                                        }
                                    }
                                    else
                                    {
                                        // Non-ASCII names are collected as raw bytes up to the
                                        // terminating 0, and then decoded as a whole.
                                        var bytelist = new List<byte>();
                                        while (index < bytes.Length)
                                        {
                                            var t = bytes[index++];
                                            if (t == 0)
                                            {
                                                break;
                                            }
                                            bytelist.Add(t);
                                        }
                                        // The hex text starts with "E" when the first byte is 0xE0
                                        // to 0xEF, a UTF-8 three-byte lead. Such names are decoded
                                        // as UTF-8, and all others as GB2312. An empty name gives
                                        // "" under either branch.
                                        if ((BitConverter.ToString(bytelist.ToArray())).Replace("-", "").StartsWith("E"))
                                        {
                                            theres = Encoding.UTF8.GetString(bytelist.ToArray());
                                        }
                                        else
                                        {
                                            theres = Encoding.GetEncoding("GB2312").GetString(bytelist.ToArray());
                                        }
                                    }
                                    // Only the first entry with a matching serial is renamed. A
                                    // serial not present in the list is skipped silently.
                                    var sd = datacollection.Where(n => n.ProtocolSerial == aa).FirstOrDefault();
                                    if (sd != null)
                                    {
                                        sd.ProtocolName = theres;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // 0x62 reports the selected protocols by serial: byte 0 is the CAN serial and byte
                // 1 the RS485 serial. Each is converted into its position in the lists built by
                // 0x60.
                case 0x62:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            var len = bytes.Length;
                            // Any length other than 2 sets both protocols to -1. Mode is set to -2
                            // in both branches.
                            if (len == 2)
                            {
                                byte canNameId = bytes[index++];
                                // If the list is null, the lifted comparison with null is false
                                // and the loop is skipped. For CAN serials [5, 7], a received 7
                                // sets CanProtocol to 1. When no serial matches, the previous
                                // value stays.
                                for (int i = 0; i < (BmsInstance.CANProtocolList?.Count()); i += 1)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == canNameId)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte RS485NameId = bytes[index++];
                                for (int i = 0; i < (BmsInstance.RS485ProtocolList?.Count()); i += 1)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == RS485NameId)
                                    {
                                        BmsInstance.ProtocolSetting.RS485Protocol = i;
                                        break;
                                    }
                                }
                                // The -2 mode distinguishes a 0x62 result from 0xEB, which stores
                                // -1 or the received mode byte.
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -2;
                            }
                        }
                    }
                    break;
                // Network status reply. Instead of RestoreStatus, it clears the selected pack's
                // communication counter and sets Analysed. A non-zero result code only shows an
                // error.
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The same two TaskManager writes start the 0x66, 0x67, 0x68 and 0x80
                            // cases, always indexed by SerialConnectViewModel.SelectPack.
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
                                var bytes = _rpack.Bytes;
                                var index = 0;
                                // The first byte 1 means status data follows. Otherwise the first
                                // byte 0 means the feature is unsupported, and any other value is
                                // an error.
                                if (bytes[index++] == 1)
                                {
                                    // The network state code is mapped to resource texts 0 to 4.
                                    // Any other code shows the literal "Unknown".
                                    var wlzt = bytes[index++];
                                    switch (wlzt)
                                    {
                                        case 0:
                                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Offline");
                                            break;
                                        case 1:
                                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                            break;
                                        case 2:
                                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Connecting");
                                            break;
                                        case 3:
                                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Online");
                                            break;
                                        case 4:
                                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[0].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("Unbound");
                                            break;
                                        default:
                                            BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[0].SetStrValue = "Unknown";
                                            break;
                                    }
                                    // The six MAC bytes are taken from the current index and shown
                                    // as hex without separators: 0A 1B 2C 3D 4E 5F gives
                                    // "0A1B2C3D4E5F".
                                    var mac = new byte[6];
                                    Array.Copy(_rpack.Bytes, index, mac, 0, 6);
                                    var macStr = BitConverter.ToString(mac).Replace("-", "");
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[1].SetStrValue = macStr;
                                    index += 6;
                                    // After the MAC come length-prefixed ASCII fields: a length
                                    // byte, then that many characters, with NULs and spaces
                                    // removed. A length of 0 gives an empty string. The agreement
                                    // byte two fields later is a single byte shown in decimal.
                                    var vlen = bytes[index++];
                                    var vno = (Encoding.ASCII.GetString(_rpack.Bytes, index, vlen).Replace("\0", "").Replace(" ", ""));
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[2].SetStrValue = vno;
                                    index += vlen;
                                    var alen = bytes[index++];
                                    var ano = (Encoding.ASCII.GetString(_rpack.Bytes, index, alen).Replace("\0", "").Replace(" ", ""));
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[3].SetStrValue = ano;
                                    index += alen;
                                    // The agreement byte has no length prefix. It sits between the
                                    // second and third length-prefixed strings, and the offsets
                                    // after it depend on reading exactly one byte here.
                                    var agremen = bytes[index++];
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[4].SetStrValue = agremen.ToString();
                                    var hwlen = bytes[index++];
                                    var hwno = (Encoding.ASCII.GetString(_rpack.Bytes, index, hwlen).Replace("\0", "").Replace(" ", ""));
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[5].SetStrValue = hwno;
                                    index += hwlen;
                                    var slen = bytes[index++];
                                    var sno = (Encoding.ASCII.GetString(_rpack.Bytes, index, slen).Replace("\0", "").Replace(" ", ""));
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.NetworkStatus].Configs[6].SetStrValue = sno;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    if (bytes[0] == 0)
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
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                }
                            }
                        }
                    }
                    break;
                // 0x66 returns the DM address as one length-prefixed ASCII string, using the same
                // first-byte rule as 0x64: 1 = data, 0 = unsupported, anything else = error.
                case 0x66:
                    {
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

                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                var index = 0;
                                // Only a first byte of 1 carries data; the length byte and the
                                // string follow directly.
                                if (bytes[index++] == 1)
                                {
                                    var alen = bytes[index++];
                                    var ano = (Encoding.ASCII.GetString(_rpack.Bytes, index, alen).Replace("\0", "").Replace(" ", ""));
                                    BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.DmAddress].Configs[0].SetStrValue = ano;
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                }
                                else
                                {
                                    if (bytes[0] == 0)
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
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                }
                            }
                        }
                    }
                    break;
                // 0x67 result frame: byte 5 is the outcome (0 done, 1 unsupported, other values
                // error), and bytes 3-4 hold the big-endian subtype that says what was done.
                case 0x67:
                    {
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

                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                // Bytes 3, 4, 5 and 8 are read by fixed position, so a payload
                                // shorter than nine bytes throws on the subtypes that read byte 8.
                                if (bytes[5] == 0)
                                {
                                    // 0x0F03 only acknowledges success. 0x0F04 and 0x0F05 also
                                    // carry a signal value in byte 8 for the Bluetooth and WiFi
                                    // pages. Any other subtype shows an error.
                                    var newType = (bytes[3] << 8) + bytes[4];
                                    switch (newType)
                                    {
                                        case 0x0F03:
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                System.Threading.Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                            break;
                                        case 0x0F04:
                                            // A non-zero byte 8 is shown as a negated dBm figure,
                                            // so 65 is displayed as "65 dbm*(-1)". A value of 0
                                            // writes the name plus the error text into the same
                                            // slot.
                                            if (bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.BlueToothName].Configs[1].SetStrValue = (bytes[8]).ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.BlueToothName].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("BlueToothName") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        case 0x0F05:
                                            if (bytes[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.WIFIName].Configs[1].SetStrValue = (bytes[8]).ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[(int)SysBmsCfg.SystemConfigType.WIFIName].Configs[1].SetStrValue = Model.ResourceManager.Current.GetStringResourceByKey("SSID") + Model.ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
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
                                else if (bytes[5] == 1)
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
                // 0x68 is a pass-through reply from the DM module. Byte 4 is the result, bytes 5-6
                // the data length, bytes 2-3 the parameter id, and the data starts at byte 7. The
                // catch only rethrows, so exceptions still leave this method.
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            // Besides the usual counter resets, this case also sets IsPassThrough
                            // and clears the timeout count.
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            var bytes = _rpack.Bytes;
                            // vf1 decides the success or failure notice shown below, for every
                            // parameter id, including ids the switch does not handle.
                            var vf1 = bytes[4];
                            var info = string.Empty;
                            // len is only used by the string parameters. The fixed-size fields
                            // (IP, port, counters) ignore it.
                            var len = (bytes[5] << 8) | bytes[6];
                            // The id is combined big-endian and compared against decimal case
                            // labels. An id matching no label changes no DMParameter field, but
                            // the notice is still shown.
                            switch ((bytes[2] << 8) | bytes[3])
                            {
                                case 1280:
                                    // Id 1280 is a block of status flags at bytes 7 to 18, each
                                    // tested for 1. Byte 13 is not read. Byte 8 is the signal
                                    // value, shown in decimal.
                                    BmsInstance.DMParameter.GpsSignal = bytes[7] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Valid") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = bytes[8].ToString();
                                    BmsInstance.DMParameter.SimCard = bytes[9] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Valid") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = bytes[10] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Successful") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = bytes[11] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Successful") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = bytes[12] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    // NetWork and SimStatus use the Yes text for 1, but their
                                    // fallbacks differ: DM_None for NetWork and DM_No for
                                    // SimStatus, ModuleSwitch and the other Yes/No flags.
                                    BmsInstance.DMParameter.NetWork = bytes[14] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = bytes[15] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : Model.ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = bytes[16] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : Model.ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = bytes[17] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = bytes[18] == 1 ? Model.ResourceManager.Current.GetStringResourceByKey("DM_Yes") : Model.ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;
                                case 1282:
                                    // The address is a fixed 40-byte field at byte 7 and the port
                                    // a 6-byte field at byte 47. Unlike the other strings in this
                                    // method, padding NULs are not removed before they are joined
                                    // with ":".
                                    string ip = Encoding.ASCII.GetString(bytes, 7, 40) ?? "";
                                    string port = Encoding.ASCII.GetString(bytes, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                    break;
                                case 1283:
                                    // Two bytes big-endian: 0x00 0x0C gives 12. Id 1285 below uses
                                    // the same form.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (bytes[7] << 8) | bytes[8];
                                    break;
                                case 1285:
                                    BmsInstance.DMParameter.ReadMileage = (bytes[7] << 8) | bytes[8];
                                    break;
                                case 1286:
                                    // Variable strings use the header length: with len 20, bytes 7
                                    // to 26 are decoded as ASCII. A len larger than the remaining
                                    // payload throws.
                                    BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    break;
                                case 1287:
                                    BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    break;
                                case 1289:
                                    BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    break;
                                case 1291:
                                    BmsInstance.DMParameter.ReadLoggingTime = bytes[7];
                                    break;
                                case 1292:
                                    BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    break;
                                case 1295:
                                    string ip2 = Encoding.ASCII.GetString(bytes, 7, 40) ?? "";
                                    string port2 = Encoding.ASCII.GetString(bytes, 47, 6) ?? "";
                                    BmsInstance.DMParameter.ReadOtherIp = ip2 + ":" + port2;
                                    break;
                                case 1297:
                                    // Two 4-byte big-endian values: bytes 7-10 are the overall
                                    // reporting frequency and bytes 11-14 the per-cell one. 00 00
                                    // 00 3C gives 60.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (bytes[7] << 24) + (bytes[8] << 16) + (bytes[9] << 8) + bytes[10];
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (bytes[11] << 24) + (bytes[12] << 16) + (bytes[13] << 8) + bytes[14];
                                    break;
                                case 1299:
                                    BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    break;
                                case 1408:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    break;
                                case 1409:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(bytes, 7, len) ?? "";
                                    // For the firmware-upgrade id only, the result code is turned
                                    // into detail text for the failure notice. For all other ids,
                                    // info stays empty.
                                    switch (vf1)
                                    {
                                        case 0x00:
                                            info = Model.ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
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
                            }

                            // The notice depends only on vf1, so a failure on any id other than
                            // 1409 shows the failed text with no detail.
                            if (vf1 == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), Model.ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(Model.ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, Model.ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Warning);
                                });
                            }
                            // The executing indicator is cleared after every 0x68 frame with a
                            // payload, whatever the result.
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                // 0x80 reports MCU details: a clock-source byte, an abnormal-status byte and a
                // 2-byte operating time. It uses the same result-code handling as 0x64.
                case 0x80:
                    {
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
                            }
                            else
                            {
                                var bytes = _rpack.Bytes;
                                var index = 0;
                                // Byte value 0x00 means external clock and normal status. Any
                                // other value means internal clock or abnormal status.
                                BmsInstance.MCUFreqClockType = (bytes[index++] == 0x00) ? Model.ResourceManager.Current.GetStringResourceByKey("external") : Model.ResourceManager.Current.GetStringResourceByKey("internal");
                                BmsInstance.AbnormalStatusOfMCU = (bytes[index++] == 0x00) ? Model.ResourceManager.Current.GetStringResourceByKey("normal") : Model.ResourceManager.Current.GetStringResourceByKey("abnormal");
                                // The operating time is two bytes big-endian, shown in decimal:
                                // 0x01 0x2C gives "300".
                                var time = (ushort)((bytes[index++] << 8) + bytes[index++]);
                                BmsInstance.InternalMCUOperatingTime = time.ToString();
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
                // 0xFF is only handled when the result code is non-zero. A zero code leaves the
                // frame unhandled, without even RestoreStatus.
                case 0xFF:
                    {
                        if (_rpack.Bytes != null && _rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            var bytes = _rpack.Bytes;
                            var index = 0;
                            // The first byte must be 0xE5 to continue. Any other first byte shows
                            // an error.
                            if (bytes[index++] == 0xE5)
                            {
                                // With the leading 0xE5 but 25 bytes or fewer, nothing is shown
                                // beyond RestoreStatus.
                                if (bytes.Length > 25)
                                {
                                    byte[] array = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                    // The first 25 bytes are compared byte for byte with the fixed
                                    // array. An exact match counts as success, and any difference
                                    // shows an error.
                                    if (bytes.Take(25).SequenceEqual(array))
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

                // Any other command with a payload only reports its result code: non-zero pulses
                // ShowErr and zero pulses ShowSuccess. Both paths call RestoreStatus first, and a
                // null payload does nothing.
                default:
                    {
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
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                        }
                    }
                    break;
            }
        }
    }
}
