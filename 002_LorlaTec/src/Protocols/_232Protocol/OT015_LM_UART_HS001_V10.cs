/*
 * Decodes reply frames from a battery management board on the serial link and writes the results
 * into the shared BmsInstance model and the UI. AnalyseData switches on the reply's command byte.
 * Monitoring replies (0x42 analog data, 0x44 alarms and states) refresh the selected pack's
 * MonitoringData entry. Threshold replies fill the settings forms and advance a numbered progress
 * text. Module and protocol replies fill SystemCfgs and the protocol lists. The 0x44 handler
 * applies per-cell and per-sensor alarms only when the lists built by an earlier 0x42 reply have
 * matching lengths.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    /// <summary>
    /// OT015N_LM_UART_HS001 v1.0协议
    /// </summary>
    public partial class OT015_LM_UART_HS001_V10 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Commands of the replies: the codes OT039_DORRAZO_UART_HS001_V10 switches on for the same replies
        /// (its cases come in the same order and read and write the same entries).
        /// </summary>
        private enum UARTCMD : byte
        {
            /// <summary>
            /// Each value is a command byte that arrives in RecivePack.cmd. AnalyseData casts the
            /// member to byte before comparing, so the numeric value decides the branch, not the
            /// name. QUERY_PROTOCOL is 0x00, which is also the enum's default value.
            /// </summary>
            SWITCH_PROTOCOL = 0x63,
            QUERY_PROTOCOL = 0x00,
            QUERY_PACK_NUMBER = 0x90,
            QUERY_PACK_ANALOGDATA = 0x42,
            QUERY_PACK_ALARMANDSTATUS = 0x44,
            QUERY_PACK_SOFTWAREVERSION = 0xC1,
            GET_MCU_INFO = 0xC6,
            GET_BMS_INFO = 0xC2,
            GET_RECORD = 0xA1,
            GET_SYSTEMTIME = 0xB1,
            /// <summary>
            /// From here on, the threshold commands come in write/read pairs. In every pair but
            /// SOC, the read code is the write code plus one (0xD0/0xD1, 0xAE/0xAF, 0xB5/0xB6). The
            /// SOC pair uses 0xA8 for writing and 0xA0 for reading.
            /// </summary>
            SET_VOLTAGE_THRESHOLDS = 0xD0,
            GET_VOLTAGE_THRESHOLDS = 0xD1,
            SET_SINGLE_VOLTAGE_THRESHOLDS = 0xD2,
            GET_SINGLE_VOLTAGE_THRESHOLDS = 0xD3,
            SET_BALANCED_THRESHOLDS = 0xD4,
            GET_BALANCED_THRESHOLDS = 0xD5,
            SET_PRECHARGE_THRESHOLDS = 0xD6,
            GET_PRECHARGE_THRESHOLDS = 0xD7,
            SET_CHARGE_CURRENT_THRESHOLDS = 0xD8,
            GET_CHARGE_CURRENT_THRESHOLDS = 0xD9,
            SET_DISCHARGE_CURRENT_THRESHOLDS = 0xDA,
            GET_DISCHARGE_CURRENT_THRESHOLDS = 0xDB,
            SET_SHORT_CIRCUIT_THRESHOLDS = 0xDC,
            GET_SHORT_CIRCUIT_THRESHOLDS = 0xDD,
            SET_OVER_TEMPERATURE_THRESHOLDS = 0xDE,
            GET_OVER_TEMPERATURE_THRESHOLDS = 0xDF,
            SET_TIMING_THRESHOLDS = 0xE2,
            GET_TIMING_THRESHOLDS = 0xE3,
            SET_CURRENT_CORRECTIONS_COEFFICIENT = 0xE4,
            GET_CURRENT_CORRECTIONS_COEFFICIENT = 0xE5,
            SET_SOC_THRESHOLDS = 0xA8,
            GET_SOC_THRESHOLDS = 0xA0,
            SET_CAPACITY_CORRECTIONS = 0xB5,
            GET_CAPACITY_CORRECTIONS = 0xB6,
            SET_VOLTAGE_DIFFERENCE_THRESHOLDS = 0xAE,
            GET_VOLTAGE_DIFFERENCE_THRESHOLDS = 0xAF,
            SET_CHARGE_TEMPERATURE_THRESHOLDS = 0xE0,
            GET_CHARGE_TEMPERATURE_THRESHOLDS = 0xE1,
            SET_DISCHARGE_TEMPERATURE_THRESHOLDS = 0xE6,
            GET_DISCHARGE_TEMPERATURE_THRESHOLDS = 0xE7,
            /// <summary>
            /// These system and module queries fill SystemCfgs slots, the protocol lists and the
            /// protocol setting rather than the threshold forms.
            /// </summary>
            GET_CLIENT_CONNECT_SET = 0xA6,
            GET_MODULE_FULLCHARGE = 0xED,
            GET_CLIENT_STATUS = 0xEB,
            GET_SUP_COMMUNICATION_PROTOCOL = 0x60,
            GET_CAN_232_PROTOCOL_NAME = 0x61,
            GET_CURRENT_PROTOCOL_NAME = 0x62,
            GET_MODULE_INFO = 0x64,
            GET_MODULE_SOFTWAREVERSION = 0x66,
            GET_MODULE_WIFI_STATUS = 0x67,
            DESLAVE_RESET = 0x80,
            /// <summary>
            /// This is a generic acknowledgement. Its branch compares a long payload with a fixed
            /// byte table before flashing success or error.
            /// </summary>
            COMMON_SUCCESS = 0xFF,
            SLEEP_WAIT_TIME = 0xF1,
        }

        /// <summary>
        /// Handles one received frame. _rpack.cmd selects the branch, _rpack.num carries the reply
        /// status and _rpack.Bytes holds the payload. Every branch except the protocol switch does
        /// nothing when Bytes is null. Payload offsets are fixed per command, so a short payload
        /// throws IndexOutOfRangeException. Inside this method, only the 0x44 and record branches
        /// catch exceptions.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte is compared against UARTCMD values cast to byte. A code with no
            // case of its own falls to default, which only flashes success or error from num.
            switch (_rpack.cmd)
            {
                // Protocol switch acknowledgement: status 9 is the only failure handled here.
                // Every other status, nonzero ones included, counts as success. The payload is
                // never read, so a null Bytes does not skip this branch.
                case (byte)UARTCMD.SWITCH_PROTOCOL:
                    if (_rpack.num == 9)
                    {
                        // RestoreStatus runs on both outcomes, before the notice or the success
                        // flash is raised.
                        GlobalMaster.RestoreStatus();
                        // The notice is a UI element, so it goes through CheckBeginInvokeOnUI,
                        // which runs inline on the UI thread and queues the call otherwise. Its
                        // text joins the Toggle and Fault resources, its title is SoftwareSetting,
                        // and 3 is passed through as its numeric argument.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                        });
                        break;
                    }
                    GlobalMaster.RestoreStatus();
                    // ShowSuccess is raised on a thread-pool task, so the one-second Sleep never
                    // blocks frame parsing. Other branches repeat this pattern with ShowErr or
                    // ShowUnSup for two seconds. If a second flash starts inside the window, the
                    // first task's reset clears it early.
                    Task.Factory.StartNew(new Action(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        System.Threading.Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    }));
                    break;

                case (byte)UARTCMD.QUERY_PROTOCOL:
                    // The reply must carry at least 20 bytes; shorter replies are ignored without
                    // calling RestoreStatus. The whole payload, not just 20 bytes, is decoded as
                    // ASCII, and every NUL and space is removed. For example, "AB 12" padded with
                    // NULs becomes "AB12".
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;

                case (byte)UARTCMD.QUERY_PACK_NUMBER:
                    if (_rpack.Bytes != null)
                    {
                        // The first payload byte is the pack count passed to InitPACKS. An empty
                        // payload throws here, before RestoreStatus is reached.
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;

                case (byte)UARTCMD.QUERY_PACK_ANALOGDATA:
                    if (_rpack.Bytes != null)
                    {
                        // PACKAnalog parses the payload for the frame address using InfoLen. Only
                        // packs[0] is used, and its values go into the slot of the currently
                        // selected pack. SelectPack is one-based, so pack 1 is MonitoringData[0],
                        // and it must be at least 1 here. Nothing in this branch catches a parse
                        // exception.
                        PACKAnalog analog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (analog != null && analog.packs[0] != null)
                        {
                            double totalVoltage = 0;
                            // CurrentAdr records the address the latest accepted analog reply came
                            // from.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (double d in analog.packs[0].SingleBatteryVoltages)
                                totalVoltage += d;
                            // Raw fields are scaled to display units: voltages are divided by 1000
                            // and currents by 100. PackAllVoltage 52800 gives 52.8, and
                            // PackCurrent -1500 gives -15.0. The 0x44 branch later reads the sign
                            // of SelectCurrent to set its charge and discharge current flags.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            // Cycles, the capacities, SOH and SOC are copied without scaling. The
                            // independent voltage and current use the same 1000 and 100 divisors
                            // as the pack values.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analog.packs[0].IndependentVoltage / 1000.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analog.packs[0].IndependentCurrent / 100.0;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analog.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analog.packs[0].AllRemainingCapacity;

                            // Cell-dependent values are rebuilt only when the record reports
                            // cells. With zero cells, the previous list, the extremes and the
                            // voltage difference keep their old values.
                            if (analog.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is rebuilt inside a queued UI-thread action,
                                // while the extremes below are assigned right away on this thread.
                                // The extremes can therefore change before the list does.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Before the list is cleared, each cell's Alarm and
                                        // IsBalanced are saved by position. This lets the flags
                                        // written by the last 0x44 reply carry over into the
                                        // rebuilt list.
                                        var preAlarms = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        var preBalanced = new System.Collections.ObjectModel.ObservableCollection<bool>();
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            preAlarms.Add(v.Alarm);
                                            preBalanced.Add(v.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused by index only when the new cell
                                        // count does not exceed the saved count; otherwise every
                                        // cell starts as NORMAL and unbalanced. For example, 16
                                        // saved cells with a 16-cell record keep all their flags,
                                        // but 15 saved cells with a 16-cell record reset all 16.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                                         analog.packs[0].SingleBatteryVoltages[i],
                                                                         analog.packs[0].BatteryNum > preAlarms.Count ? Interface.PACKData.AlarmEnum.NORMAL : preAlarms[i],
                                                                         analog.packs[0].BatteryNum > preBalanced.Count ? false : preBalanced[i]));
                                        }
                                    }
                                    else
                                    {
                                        // With no previous cells, the list is built from voltages
                                        // alone through SingleBatteryVoltage's two-argument
                                        // constructor.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new SingleBatteryVoltage(i + 1,
                                                                         analog.packs[0].SingleBatteryVoltages[i]
                                                                         ));
                                        }
                                    }
                                });

                                // Max and Min scan the raw cell array. IndexOf returns the first
                                // matching position, and adding one gives a one-based cell number.
                                // For voltages {3300, 3350, 3350}, the maximum is 3350 at cell 2,
                                // the minimum is 3300 at cell 1, and the difference is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                // Temperature entries are rebuilt the same way in a queued
                                // UI-thread action, replacing the whole Temperatures list.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var preAlarms = new System.Collections.ObjectModel.ObservableCollection<Interface.PACKData.AlarmEnum>();
                                        foreach (var v in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            // Unlike cells, each sensor keeps its previous alarm
                                            // whenever that index existed before. Growing from 5
                                            // to 6 sensors keeps the first 5 alarms and starts the
                                            // sixth as NORMAL.
                                            preAlarms.Add(v.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            // Labels depend on position. All sensors but the last
                                            // two get numbered TemperatureHeader labels; the
                                            // second-to-last is MOSTemperatureHeader and the last
                                            // is ENVTemperatureHeader. With TemperatureNum 6,
                                            // indexes 0 to 3 become headers 1 to 4, index 4 is MOS
                                            // and index 5 is ENV.
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                // The raw value has 2730 subtracted, is multiplied
                                                // by 0.1 and is rounded to one decimal. A raw 2980
                                                // gives 25.0, and 2700 gives -3.0.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < preAlarms.Count() ? preAlarms[i] : Interface.PACKData.AlarmEnum.NORMAL));
                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < preAlarms.Count() ? preAlarms[i] : Interface.PACKData.AlarmEnum.NORMAL));
                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < preAlarms.Count() ? preAlarms[i] : Interface.PACKData.AlarmEnum.NORMAL));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without previous entries, sensors get only a label and a
                                        // value. The label rule and the 2730 offset conversion are
                                        // the same as above.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 2))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == (analog.packs[0].TemperatureNum - 1))
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the selected pack's entry.
                            // RestoreStatus runs only on this successful path, and the queued UI
                            // actions may still be pending at this point.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // A null packs[0] means the record could not be parsed. The frame is
                            // dropped, a log line is written when SysConfig.Log is on, and
                            // TaskManager's errIndex is incremented instead of calling
                            // RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;

                case (byte)UARTCMD.QUERY_PACK_ALARMANDSTATUS:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            // Parsing and applying the alarm reply happen inside the try. Any
                            // exception, including an out-of-range index from a short payload or a
                            // SelectPack of 0, is logged when enabled and counted in errIndex
                            // rather than leaving this method.
                            PACKAlarms palarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (palarms != null && palarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = palarms.packs[0].PACKAllVoltage;
                                // The two equalisation state bytes are expanded by
                                // BalancedStatus2Array into a boolean array, which the cell loop
                                // below indexes by cell position.
                                bool[] balancedArray = BalancedStatus2Array(new byte[] { palarms.packs[0].EqualisationStates1, palarms.packs[0].EqualisationStates2 });
                                // Cell alarms are applied only when the cell list from the last
                                // 0x42 reply has exactly as many entries as this reply has cell
                                // alarms. Any mismatch, such as a 0x44 arriving before the first
                                // analog reply, skips the whole cell update. balancedArray[i] is
                                // read for each cell, so it must be at least as long as the alarm
                                // array.
                                if (palarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == palarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < palarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = palarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balancedArray[i];
                                    }
                                }

                                // Temperature alarms follow the same rule: they are written only
                                // when the sensor list length equals the number of temperature
                                // alarms.
                                if (palarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == palarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < palarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = palarms.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // ProtectStates2 bit 7 gives FullyCharge, and ProtectStates3 bits
                                // 0 and 1 give BTStatus and WIFIStatus. InstructionsStates bits 1,
                                // 2 and 7 drive the charge MOS, discharge MOS and fan states. For
                                // example, InstructionsStates 0x86 turns on the charge MOS,
                                // discharge MOS and fan, with ACin and Limit off.
                                BmsInstance.PackStates.FullyCharge = (palarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (palarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (palarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((palarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((palarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateFanEnable((palarms.packs[0].InstructionsStates & 0x80) == 0x80);

                                // InstructionsStates bit 5 sets ACin and bit 0 sets Limit.
                                // ControlStates bit 6 drives the system lock state.
                                BmsInstance.PackStates.ACin = (palarms.packs[0].InstructionsStates & 0x20) == 0x20;

                                BmsInstance.PackStates.Limit = (palarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                BmsInstance.PackStates.UpdateSystemLockEnable((palarms.packs[0].ControlStates & 0x40) == 0x40);
                                // These two flags come from the sign of SelectCurrent stored by
                                // the last analog reply, not from this frame. A current of exactly
                                // zero clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                                // ControlStates bits 5 and 4 are inverted: a set bit disables the
                                // LED alarm or the limit. Bit 0 enables the beep alarm directly.
                                // For example, ControlStates 0x21 turns the LED alarm off, leaves
                                // the limit enabled and turns the beep on.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((palarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((palarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((palarms.packs[0].ControlStates & 0x01) == 0x01);

                                // Fault, protection and warning texts are built from the state
                                // bytes and stored in the selected pack's slot. They are then
                                // copied to the Current properties.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(palarms.packs[0].ErrStates, palarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(palarms.packs[0].ProtectStates1, palarms.packs[0].ProtectStates2, palarms.packs[0].InstructionsStates, palarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(palarms.packs[0].AlarmStates1, palarms.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus lets only the first alarm reply after it is set
                                // copy the inverted ControlStates bit 3 into the 0x99_0809 system
                                // setting. Clearing the flag stops later replies from overwriting
                                // that setting.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((palarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }

                                // RestoreStatus runs only after every field above has been applied
                                // without an exception.
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A null packs[0] means the alarm record did not parse. The frame
                                // is dropped with the same logging and errIndex handling as the
                                // analog branch.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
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

                case (byte)UARTCMD.QUERY_PACK_SOFTWAREVERSION:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The software version is read from a fixed 20-byte ASCII field with NULs
                        // and spaces removed. The payload must hold at least 20 bytes, and
                        // RestoreStatus has already run either way.
                        var ver = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = ver;
                    }
                    break;

                case (byte)UARTCMD.GET_MCU_INFO:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload ends with a 10-byte hardware version, and everything before
                        // it is the chip string. A 30-byte payload splits into 20 bytes for
                        // PACESoftWareVersion and 10 for HardwareVersion, so the payload must be
                        // at least 10 bytes long.
                        int ChipInformationLength = _rpack.Bytes.Length - 10;
                        var paceSoftVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, ChipInformationLength) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = paceSoftVersion;
                        var hardwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, ChipInformationLength, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardwareVersion;
                    }
                    break;

                case (byte)UARTCMD.GET_BMS_INFO:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // InfoLen is halved to get the number of characters read. Positions 0 to
                        // 19 form BMSInfo, and later positions form PACKInfo. With InfoLen 80, the
                        // loop reads 40 characters, 20 for each. PACKInfo is replaced only when
                        // more than 20 characters are read; otherwise its previous text stays.
                        int totalLen = _rpack.InfoLen / 2;
                        var BMSInformation = new byte[20];
                        bool hasPackInfo = false;
                        // Only the length of packinfo is used: totalLen minus 20, floored at zero,
                        // bounds how many pack characters are taken.
                        var packinfo = new byte[Math.Max(totalLen - 20, 0)];
                        string strBMS = string.Empty;
                        string strPack = string.Empty;
                        for (int i = 0; i < totalLen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character comes from an ASCII decode of the whole payload,
                                // so Bytes must hold at least totalLen bytes or Substring throws.
                                var x = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                strBMS += x;
                            }
                            else
                            {
                                hasPackInfo = true;
                                if (i - 20 < packinfo.Length)
                                {
                                    var x = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    strPack += x;
                                }
                            }
                        }
                        strBMS = strBMS.Replace("\0", "").Replace(" ", "");
                        if (hasPackInfo)
                        {
                            strPack = strPack.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = strPack;
                        }
                        BmsInstance.BMSInfo = strBMS;
                    }
                    break;

                case (byte)UARTCMD.GET_RECORD:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // An empty payload ends the board-record read: IsReadBoardRecords is
                        // cleared and nothing is added. A null payload and any parse exception end
                        // the read the same way.
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        try
                        {
                            // The record is parsed in sequence, with index advancing after every
                            // byte. Layout: six time bytes, a cell count N followed by N
                            // big-endian words, a sensor count M followed by M words, four words
                            // (current, total voltage, remaining capacity, full capacity), five
                            // state bytes, and an optional command byte. With N 16 and M 4, that
                            // is 61 bytes, or 62 with the command byte.
                            var packdata = _rpack.Bytes;
                            SinglePackData singlePack = new SinglePackData();
                            singlePack.PackNo = 1;
                            int index = 0;
                            string datetime = string.Empty;
                            // The first time byte is added to 2000. Each field is appended as a
                            // plain number without padding, so a month byte of 7 appears as 7,
                            // whereas the system-time branch pads to two digits.
                            datetime += (packdata[index++] + 2000);
                            datetime += "-"; datetime += packdata[index++];
                            datetime += "-"; datetime += packdata[index++];
                            datetime += " "; datetime += packdata[index++];
                            datetime += ":"; datetime += packdata[index++];
                            datetime += ":"; datetime += packdata[index++];
                            singlePack.DataTime = datetime;
                            // Index numbers records from 1, using the count already in BoardData
                            // when this record is parsed.
                            singlePack.Index = BmsInstance.BoardData.Count() + 1;

                            {
                                int len = packdata[index++];
                                for (int i = 0; i < len; i++)
                                {
                                    // Cell voltages are big-endian words stored raw. C# evaluates
                                    // the high byte's index++ before the low byte's, so 0x0C 0xE4
                                    // gives 3300.
                                    singlePack.SingleBMSVoltages.Add((packdata[index++] * 256 + packdata[index++]));
                                }
                            }
                            {
                                int len = packdata[index++];
                                for (int i = 0; i < len; i++)
                                {
                                    // Sensor words have 2730 subtracted and are divided by 10, so
                                    // 2980 gives 25.0. Dividing by 1.0 and rounding to zero places
                                    // leaves the whole-number word unchanged.
                                    var temperature = ((Math.Round((packdata[index++] * 256 + packdata[index++]) / 1.0, 0) - 2730) / 10.0);
                                    singlePack.Temperatures.Add(temperature);
                                }
                            }
                            // Current is the only signed word. The Int16 cast reads values from
                            // 0x8000 up as negative, so 0xFE 0x0C becomes -500, which is -5.0
                            // after dividing by 100.
                            singlePack.Current = (Int16)((packdata[index++] << 8) + packdata[index++]) / 100.0;
                            // Total voltage is in thousandths: 0xCF 0x08 is 52992, giving 52.992.
                            // Both capacity words are multiplied by 10, so 0x03 0xE8 gives 10000.
                            singlePack.TotalVoltage = ((packdata[index++] * 256) + packdata[index++]) / 1000.0;
                            singlePack.RemainingCapacity = ((packdata[index++] * 256) + packdata[index++]) * 10;
                            singlePack.FullCapacity = ((packdata[index++] * 256) + packdata[index++]) * 10;
                            // SOC is remaining capacity over full capacity times 100, rounded and
                            // clamped to the range 0 to 100. A remaining capacity above the full
                            // capacity still shows 100.
                            double soc = Math.Round((singlePack.RemainingCapacity / singlePack.FullCapacity) * 100, 0);
                            if (soc > 100)
                                soc = 100;
                            if (soc < 0)
                                soc = 0;
                            singlePack.SOC = soc;
                            byte protect1, protect2, fault;
                            byte alarm1, alarm2;
                            protect1 = packdata[index++];
                            protect2 = packdata[index++];
                            fault = packdata[index++];
                            alarm1 = packdata[index++];
                            alarm2 = packdata[index++];
                            // The trailing command byte is optional. Records without it pass 0 to
                            // GetProtectStr.
                            byte cmd = 0;
                            if (packdata.Count() >= index + 1)
                            {
                                cmd = packdata[index++];
                            }
                            // The extremes and their difference are taken over this record's own
                            // cell words, independent of the live monitoring data.
                            singlePack.SingleMaxVoltage = singlePack.SingleBMSVoltages.Max();
                            singlePack.SingleMinVoltage = singlePack.SingleBMSVoltages.Min();
                            singlePack.SingleVoltageDiff = singlePack.SingleMaxVoltage - singlePack.SingleMinVoltage;
                            // Only the one fault byte is passed to GetFaultStr, with 0 in place of
                            // the second fault byte that the alarm branch supplies.
                            singlePack.ErrMsg = GetFaultStr(fault, 0);
                            singlePack.ProtectMsg = GetProtectStr(protect1, protect2, cmd);
                            singlePack.WarnningMsg = GetAlarmStr(alarm1, alarm2);

                            // While isGenedSaveRecordsCloumn is false, each record sends its cell
                            // and sensor counts as a DynamicBMSTEM on the GenBoardColumn token
                            // before the record is added.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(singlePack.SingleBMSVoltages.Count(), singlePack.Temperatures.Count()), "GenBoardColumn");
                            }

                            // BoardData changes only on the UI thread. ScrollLast1 is sent after
                            // the Add inside the same action, so listeners receive it once the
                            // record is already in the list.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(singlePack);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });
                        }
                        catch (Exception)
                        {
                            // Any exception while parsing, such as reading past a truncated
                            // payload, stops the record read without adding the partial record.
                            BmsInstance.IsReadBoardRecords = false;
                        }
                    }
                    else
                    {
                        BmsInstance.IsReadBoardRecords = false;
                    }

                    break;

                case (byte)UARTCMD.GET_SYSTEMTIME:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var timeArr = _rpack.Bytes;
                        string strsystime = string.Empty;
                        // System time uses the same six-byte order as records but pads month, day,
                        // hour, minute and second with D2. A minute byte of 5 shows as 05. The
                        // payload needs at least six bytes.
                        strsystime += (timeArr[0] + 2000);
                        strsystime += "-"; strsystime += timeArr[1].ToString("D2");
                        strsystime += "-"; strsystime += timeArr[2].ToString("D2");
                        strsystime += " "; strsystime += timeArr[3].ToString("D2");
                        strsystime += ":"; strsystime += timeArr[4].ToString("D2");
                        strsystime += ":"; strsystime += timeArr[5].ToString("D2");
                        BmsInstance.BMSTime = strsystime;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                #region 设置命令
                // Write acknowledgements carry no data. A nonzero num clears the executing
                // indicator and flashes the error, and ReadStatu then shows the write step
                // regardless of status. Step numbers follow the write sequence, not the case
                // order: voltage 1, single voltage 2, precharge 3, balanced 4, charge current 5,
                // discharge current 6, timing 7, voltage difference 8, short circuit 9, over
                // temperature 10, current correction 11, capacity 12, SOC 13, charge temperature
                // 14.
                case (byte)UARTCMD.SET_VOLTAGE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // The flash task clears ShowExecuting first, so the error replaces the
                            // executing indicator rather than showing alongside it.
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_VOLTAGE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // In read replies, a nonzero num flashes the error, but the payload is
                        // still parsed and written into the form afterwards.
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        //数据下标值
                        var Data = _rpack.Bytes;
                        // FormCfg1 read replies share one layout: an enable byte where any nonzero
                        // value enables, three big-endian words for warning, protection and
                        // recovery, and a delay byte. Words are shown in thousandths with three
                        // decimals, so 0x0E 0x10 gives "3.600". The delay byte is multiplied by
                        // 100, so 5 gives "500". The payload needs eight bytes.
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(protectReturnValue / 1000.0, 3).ToString("F3"));
                        var protectDelay = Data[index++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((protectDelay * 100).ToString());
                    }
                    break;

                case (byte)UARTCMD.SET_SINGLE_VOLTAGE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_SINGLE_VOLTAGE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // This reply has the same eight-byte layout and scaling as the voltage
                        // reply, written into FormCfg1[1].
                        BmsInstance.FormCfg1[1].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(protectReturnValue / 1000.0, 3).ToString("F3"));
                        var protectDelay = Data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((protectDelay * 100).ToString());
                    }
                    break;

                case (byte)UARTCMD.SET_BALANCED_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_BALANCED_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // The balanced reply fills FormCfg1[2] and the precharge reply fills
                        // FormCfg1[3], although balanced is progress step 4 and precharge is step
                        // 3.
                        BmsInstance.FormCfg1[2].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(protectReturnValue / 1000.0, 3).ToString("F3"));
                        var protectDelay = Data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectDelay * 100).ToString());
                    }
                    break;

                case (byte)UARTCMD.SET_PRECHARGE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_PRECHARGE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warnningValue / 1000.0, 3).ToString("F3"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectValue / 1000.0, 3).ToString("F3"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(protectReturnValue / 1000.0, 3).ToString("F3"));
                        var protectDelay = Data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((protectDelay * 100).ToString());
                    }
                    break;

                case (byte)UARTCMD.SET_CHARGE_CURRENT_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_CHARGE_CURRENT_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // Charge-current words go into BmsCfgs[0] as unscaled unsigned values,
                        // unlike the FormCfg1 thresholds. Only the delay byte is scaled, by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warnningValue);
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protectValue);
                        var protectDelay = Data[index++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(protectDelay * 100);
                    }
                    break;

                case (byte)UARTCMD.SET_DISCHARGE_CURRENT_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_DISCHARGE_CURRENT_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        BmsInstance.BmsCfgs[2].IsEnable = Data[index++] == 0x00 ? false : true;
                        // Discharge-current words are cast to Int16 and stored as absolute values.
                        // 0xFF 0x38 reads as -200 and is stored as 200, the same as a positive
                        // 200.
                        var warnningValue = (Int16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warnningValue));
                        var protectValue = (Int16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protectValue));
                        var protectDelay = Data[index++];
                        // This reply fills BmsCfgs[2] slots 0 to 2. The timing and
                        // current-correction replies fill slots 3 to 5 of the same entry.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(protectDelay * 100);
                    }
                    break;

                case (byte)UARTCMD.SET_SHORT_CIRCUIT_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_SHORT_CIRCUIT_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // One enable byte and six words fill two forms. The first three words go
                        // to FormCfg2[0] and the next three to FormCfg2[2], which copies the
                        // enable flag. Each word is divided by 10, rounded to two decimals and
                        // reduced by 273, so 0x0C 0x1C (3100) shows as "37.00". The payload needs
                        // 13 bytes.
                        BmsInstance.FormCfg2[0].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(protectReturnValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var warnningValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(warnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(protectReturnValue1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case (byte)UARTCMD.SET_OVER_TEMPERATURE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_OVER_TEMPERATURE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // This reply uses the same two-form layout and 273 offset conversion,
                        // filling FormCfg2[1] and then FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(protectReturnValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var warnningValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(warnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(protectReturnValue1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case (byte)UARTCMD.SET_TIMING_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_TIMING_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        //短路保护延迟时间
                        var protectValue = (Int16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protectValue));
                        ///短路保护倍率
                        var num = Data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(num * 25);
                    }
                    break;

                case (byte)UARTCMD.SET_CURRENT_CORRECTIONS_COEFFICIENT:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_CURRENT_CORRECTIONS_COEFFICIENT:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // Only the first payload byte is read; scaled by 25, it goes into
                        // BmsCfgs[2].Configs[5]. index is not advanced because nothing follows.
                        var num = Data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(num * 25);
                    }
                    break;

                case (byte)UARTCMD.SET_SOC_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_SOC_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // The first word, in thousandths (0x03 0xE8 gives 1.0), goes into slot 2
                        // and the second raw word into slot 3 of BmsCfgs[3]. The capacity reply
                        // uses slots 0 and 1 of the same entry.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((UInt16)((Data[index++] << 8) + Data[index++]) / 1000.0);

                        BmsInstance.BmsCfgs[3].Configs[3].SetValue((UInt16)((Data[index++] << 8) + Data[index++]));
                    }
                    break;

                case (byte)UARTCMD.SET_CAPACITY_CORRECTIONS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_CAPACITY_CORRECTIONS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // The capacity reply fills BmsCfgs[3] slots 0 and 1 with the same layout
                        // as the SOC reply: a word in thousandths, then a raw word.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((UInt16)((Data[index++] << 8) + Data[index++]) / 1000.0);

                        BmsInstance.BmsCfgs[3].Configs[1].SetValue((UInt16)((Data[index++] << 8) + Data[index++]));
                    }
                    break;

                case (byte)UARTCMD.SET_VOLTAGE_DIFFERENCE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_VOLTAGE_DIFFERENCE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // A word in thousandths, a raw word and a raw byte fill BmsCfgs[1] slots 0
                        // to 2. This reply has no enable byte, so its first word starts at offset
                        // 0.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((UInt16)((Data[index++] << 8) + Data[index++]) / 1000.0);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue((UInt16)((Data[index++] << 8) + Data[index++]));
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(Data[index++]);
                    }
                    break;

                case (byte)UARTCMD.SET_CHARGE_TEMPERATURE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
                    }
                    break;

                case (byte)UARTCMD.GET_CHARGE_TEMPERATURE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // Charge temperature fills a single form, FormCfg2[4], with the same
                        // enable byte and 273 offset conversion as the two-form replies; it needs
                        // seven bytes.
                        BmsInstance.FormCfg2[4].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(protectReturnValue / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                case (byte)UARTCMD.SET_DISCHARGE_TEMPERATURE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Discharge temperature is the last step of the sequence. ShowExecuting is
                        // cleared and ReadStatu is emptied whatever num is, which ends the
                        // progress text instead of showing a step number.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                    }
                    break;

                case (byte)UARTCMD.GET_DISCHARGE_TEMPERATURE_THRESHOLDS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // ShowExecuting is cleared before the status check, so the error task
                        // below has no need to clear it again.
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                        BmsInstance.ReadStatu = string.Empty;
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // The order is reversed from the other two-form replies: the first three
                        // words fill FormCfg2[6] and the next three fill FormCfg2[5], which copies
                        // the enable flag from FormCfg2[6].
                        BmsInstance.FormCfg2[6].IsEnable = Data[index++] == 0x00 ? false : true;
                        var warnningValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(warnningValue / 10.0, 2) - 273).ToString("F2"));
                        var protectValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(protectValue / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(protectReturnValue / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var warnningValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(warnningValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(protectValue1 / 10.0, 2) - 273).ToString("F2"));
                        var protectReturnValue1 = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(protectReturnValue1 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;

                #endregion
                #region 系统设置

                case (byte)UARTCMD.GET_CLIENT_CONNECT_SET:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // Three big-endian words, each multiplied by 10, go into SystemCfgs[5]
                        // slots 0 to 2 through the SetValue property; 0x00 0x1E gives 300. The
                        // payload needs six bytes.
                        var OverwStatus = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = OverwStatus * 10;
                        var OverWaitTime = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = OverWaitTime * 10;
                        var OverCurrtTime = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = OverCurrtTime * 10;

                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                case (byte)UARTCMD.GET_MODULE_FULLCHARGE:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // A single raw big-endian word goes into SystemCfgs[3].Configs[0], so the
                        // payload needs two bytes.
                        var sv = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = sv;
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                case (byte)UARTCMD.GET_CLIENT_STATUS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // Only a payload of exactly three bytes is read as CAN protocol, RS485
                        // protocol and mode. Any other length sets all three to -1.
                        if (Data.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = Data[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = Data[index++];
                            BmsInstance.ProtocolSetting.Mode = Data[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;

                case (byte)UARTCMD.GET_SUP_COMMUNICATION_PROTOCOL:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //数据下标值
                        var Data = _rpack.Bytes;

                        int index = 0;
                        // Two counted lists follow each other: a CAN count with that many serial
                        // bytes, then an RS485 count with its serials. Payload 02 05 07 01 03
                        // gives CAN serials 5 and 7 and RS485 serial 3. Items are appended to the
                        // existing lists; this branch does not clear them.
                        byte cc = Data[index++];
                        BmsInstance.CANProtocolNumber = cc;
                        for (int i = 0; i < cc; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(Data[index++]));
                        }

                        byte rr = Data[index++];
                        BmsInstance.RS485ProtocolNumber = rr;
                        for (int i = 0; i < rr; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(Data[index++]));
                        }
                    }
                    break;

                case (byte)UARTCMD.GET_CAN_232_PROTOCOL_NAME:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //数据下标值
                        var Data = _rpack.Bytes;

                        int index = 0;
                        string str = string.Empty;

                        // The first byte is the number of name entries. The reply is applied only
                        // when it equals PACKCOMMAND[2]; otherwise it is ignored after
                        // RestoreStatus.
                        byte cnt = Data[index++];
                        // PACKCOMMAND[0] equal to 0 selects plain ASCII names. PACKCOMMAND[1]
                        // equal to 1 targets the RS485 list, and any other value targets the CAN
                        // list.
                        bool isBop = _rpack.PACKCOMMAND[0] == 0;

                        if (cnt == _rpack.PACKCOMMAND[2])
                        {
                            var pList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;

                            for (int i = 0; i < cnt; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name.
                                // The loops also stop at the payload end, so the last name may
                                // omit its terminator.
                                byte protocolNumber = Data[index++];
                                string protocolName = "";
                                if (isBop)
                                {
                                    // In ASCII mode, names are built one decoded character at a
                                    // time until the first NUL, which is consumed but not added.
                                    while (index < Data.Length)
                                    {
                                        string charStr = System.Text.Encoding.ASCII.GetString(Data, index++, 1);
                                        if (charStr == "\0")
                                            break;
                                        protocolName += charStr;
                                    }
                                }
                                else
                                {
                                    List<byte> byteTempList = new List<byte>();
                                    while (index < Data.Length)
                                    {
                                        byte desByte = Data[index++];
                                        if (desByte == 0x00)
                                            break;
                                        byteTempList.Add(desByte);
                                    }
                                    // 处理UTF8  很小概率被误判  16进制的{E}字符串形式是(1110 0001) 后面跟着的10000001 10000001 这里的这个10000001也是高位标识十六进制字节，是UTF8的后续1~3个字节标识码
                                    if (BitConverter.ToString(byteTempList.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        protocolName = Encoding.UTF8.GetString(byteTempList.ToArray());
                                    }
                                    else
                                    {
                                        protocolName = Encoding.GetEncoding("GB2312").GetString(byteTempList.ToArray());
                                    }
                                }

                                // Names are matched to list items by ProtocolSerial, and an entry
                                // whose serial is not in the list is skipped. Names therefore land
                                // only after the supported-protocol reply has filled the lists.
                                var pro = pList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (pro != null)
                                {
                                    pro.ProtocolName = protocolName;
                                }
                            }
                        }
                    }
                    break;

                case (byte)UARTCMD.GET_CURRENT_PROTOCOL_NAME:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();

                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;
                        // A two-byte reply carries the current CAN and RS485 serials, which are
                        // turned into list positions by scanning each list. A serial that is not
                        // found leaves the previous position unchanged. With CAN serials {5, 7}, a
                        // byte of 7 selects position 1.
                        if (Data.Length == 2)
                        {
                            byte cp = Data[index++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == cp)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }

                            byte rsp = Data[index++];

                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rsp)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            BmsInstance.ProtocolSetting.Mode = -2;// 不显示模式
                        }
                        else
                        {
                            // Any length other than two clears both positions to -1, and Mode is
                            // still set to -2.
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -2;// 不显示模式
                        }
                    }
                    break;

                case (byte)UARTCMD.GET_MODULE_INFO:
                    if (_rpack.Bytes != null)
                    {
                        // Module replies skip RestoreStatus. Instead, they clear the selected
                        // pack's entry in TaskManager.communication and set Analysed. A nonzero
                        // num flashes the error and returns from AnalyseData without reading the
                        // payload.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // The first byte is a result code: 0x01 parses the module record, 0x00
                        // flashes the unsupported indicator, and any other value flashes the
                        // error.
                        if (Data[index++] == 0x01)
                        {
                            // 0x01成功 0x00失败
                            byte netStatus = Data[index++];
                            // Network status values 0 to 4 map to resource texts. Any other value
                            // shows the literal text Unknown.
                            switch (netStatus)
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
                            // The next six bytes are shown as uppercase hex pairs without
                            // separators, giving twelve characters. index is then moved past them
                            // by hand because Array.Copy does not advance it.
                            byte[] MacArr = new byte[6];
                            Array.Copy(_rpack.Bytes, index, MacArr, 0, 6);
                            string MacStr = BitConverter.ToString(MacArr).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = MacStr;
                            index = index + 6;

                            // The rest is a chain of length-prefixed ASCII fields: software,
                            // hardware, protocol and communication protocol, with one module byte
                            // between hardware and protocol. Each length moves index past its
                            // field, so a wrong length shifts every later field.
                            byte softVerLen = Data[index++];
                            var SoftWareVerStr = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, softVerLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = SoftWareVerStr;
                            index = index + softVerLen;

                            byte hardVerLen = Data[index++];
                            var HardWareVerStr = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, hardVerLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = HardWareVerStr;
                            index = index + hardVerLen;

                            // The module byte is shown as its decimal value, so 0x0A appears as
                            // 10.
                            byte moduleValue = Data[index++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = moduleValue.ToString();

                            byte proLen = Data[index++];
                            var ProStr = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, proLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ProStr;
                            index = index + proLen;

                            byte comProLen = Data[index++];
                            var ComunicationProStr = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, comProLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = ComunicationProStr;

                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        else if (Data[0] == 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            }));
                        }
                        else
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                    }
                    break;

                case (byte)UARTCMD.GET_MODULE_SOFTWAREVERSION:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // This reply uses the same result code convention as the module info
                        // reply. On 0x01, a length byte and that many ASCII bytes give the module
                        // software version stored in SystemCfgs[9].
                        if (Data[index++] == 0x01)
                        {
                            // 0x01成功 0x00失败
                            byte verLen = Data[index++];
                            var SoftWareVerStr = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, index, verLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = SoftWareVerStr;
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            }));
                        }
                        else if (Data[0] == 0x00)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            }));
                        }
                        else
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                    }
                    break;

                case (byte)UARTCMD.GET_MODULE_WIFI_STATUS:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        var Data = _rpack.Bytes;
                        // This reply is read at fixed offsets. Byte 5 is the result: 0 is handled,
                        // 1 is unsupported, and anything else is an error. Bytes 3 and 4 form a
                        // big-endian subcommand word, and byte 8 carries a value, so the 0x0F04
                        // and 0x0F05 cases need at least nine bytes.
                        if (Data[5] == 0x00)
                        {
                            // The subcommand word is built big-endian: bytes 0x0F and 0x04 give
                            // 0x0F04.
                            var tt = (Data[3] << 8) + Data[4];
                            switch (tt)
                            {
                                case 0x0F03:
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                    break;
                                case 0x0F04:
                                    // A positive byte 8 is shown as that number followed by
                                    // dbm*(-1), so 65 reads as 65 dbm*(-1). Zero shows the
                                    // BlueToothName and HasErr texts and flashes the error.
                                    if (Data[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = (Data[8] + " dbm*(-1)");
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                    }
                                    break;
                                case 0x0F05:
                                    // Subcommand 0x0F05 handles the same value for SystemCfgs[11],
                                    // falling back to the SSID and HasErr texts when byte 8 is
                                    // zero.
                                    if (Data[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = (Data[8] + " dbm*(-1)");
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            System.Threading.Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        }));
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(new Action(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        }));
                                    }
                                    break;
                                // Any other subcommand word flashes the error without changing any
                                // setting.
                                default:
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                    break;
                            }
                        }
                        else if (Data[5] == 0x01)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            }));
                        }
                        else
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                        }
                    }
                    break;

                case (byte)UARTCMD.DESLAVE_RESET:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)
                        {
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            return;
                        }
                        //数据下标值
                        var Data = _rpack.Bytes;
                        int index = 0;

                        // Two flag bytes map 0 to the external and normal texts and any other
                        // value to internal and abnormal. A big-endian word then becomes a decimal
                        // string, so 0x01 0x2C gives "300".
                        BmsInstance.MCUFreqClockType = Data[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = Data[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        var innerMCUTime = (UInt16)((Data[index++] << 8) + Data[index++]);
                        BmsInstance.InternalMCUOperatingTime = innerMCUTime.ToString();
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;

                case (byte)UARTCMD.COMMON_SUCCESS:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The payload is checked only on status 0 when it is longer than 25 bytes
                        // and starts with 0xE5. If its first 25 bytes equal the fixed table,
                        // success flashes; otherwise the error flashes. Other payloads only call
                        // RestoreStatus.
                        if (_rpack.num == 0)
                        {
                            var Data = _rpack.Bytes;
                            if (Data.Length > 25 && Data[0] == 0xE5)
                            {
                                var pp = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (Data.Take(25).SequenceEqual(pp))
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        System.Threading.Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    }));
                                }
                                else
                                {
                                    Task.Factory.StartNew(new Action(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    }));
                                }

                                break;
                            }
                        }
                    }
                    break;

                #endregion

                case (byte)UARTCMD.SLEEP_WAIT_TIME:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var Data = _rpack.Bytes;
                            // Two big-endian words in tenths fill SystemCfgs[13] slots 0 and 1;
                            // 0x00 0x64 gives 10.0. OR and addition give the same value here
                            // because the shifted high byte never overlaps the low byte. A nonzero
                            // num leaves both slots unchanged.
                            BmsInstance.SystemCfgs[13].Configs[0].SetValue = ((Data[0] << 8) | Data[1]) * 0.1;
                            BmsInstance.SystemCfgs[13].Configs[1].SetValue = ((Data[2] << 8) | Data[3]) * 0.1;
                            break;
                        }
                    }
                    break;

                // Replies with no case of their own only report status. A nonzero num flashes the
                // error and zero flashes success, both after RestoreStatus. A null payload does
                // neither.
                default:
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(new Action(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            }));
                            break;
                        }
                        GlobalMaster.RestoreStatus();
                        Task.Factory.StartNew(new Action(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        }));
                    }
                    break;
            }
        }
    }
}
