/*
 * Decodes reply packets from a battery management system on the RS485 link. It switches on the
 * command byte and writes the decoded values into the shared BmsInstance model, the TaskManager
 * polling counters and the UI feedback flags. The live monitoring replies (0x42 analog, 0x44
 * alarms) update the entry for the currently selected pack, and 0x44 relies on the cell and
 * temperature lists that 0x42 built. Changes to observable collections are queued to the UI thread
 * through DispatcherHelper, while scalar properties are set on the calling thread. The R3
 * read-test branches walk a numbered 1 to 15 progress sequence. Most branches call
 * GlobalMaster.RestoreStatus and flash ShowSuccess or ShowErr from a background task.
 */
using Aspose.Cells;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Linq.Expressions;
using Microsoft.CSharp.RuntimeBinder;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using LorlaTec.Model.Setting;
using LorlaTec.Protocols;
using LorlaTec.Service;
using LorlaTec.Abstract;
using UnitsNet;
using UnitsNet.Units;
using LorlaTec.ViewModel.Monitoring;
using System.Windows.Controls;
using Microsoft.Win32;

namespace LorlaTec.Protocols._485Protocol
{
    public partial class EM_PACE_RS485_NS_V16 : RS485Protocal
    {
        /// <summary>
        /// Entry point for one received packet. _rpack.cmd selects the decoder, and _rpack.Bytes
        /// holds the payload. Nearly every branch does nothing when Bytes is null; 0xA1 is the
        /// exception and uses null to end board-record reading. In most branches _rpack.num != 0
        /// only raises the error flash, and parsing of the payload still goes ahead. MonitoringData
        /// and the per-pack state arrays are indexed with BmsInstance.SelectPack - 1, so SelectPack
        /// is treated as 1-based.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            switch (_rpack.cmd)
            {
                // Protocol version reply. Only payloads of 20 bytes or more are accepted, and
                // shorter ones are ignored without logging. The whole buffer is decoded as ASCII,
                // then NUL padding and spaces are stripped before the text is stored in
                // OldProtocol.
                case 0x00://协议版本解析
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length))?.Replace("\0", "");
                        BmsInstance.OldProtocol = BmsInstance.OldProtocol?.Replace(" ", "");
                    }
                    break;
                // Pack count reply. The first payload byte is the number of packs handed to
                // InitPACKS. A zero count leaves the pack list and the polling counters untouched.
                case 0x90://获取当前从机机号解析
                    if (_rpack.Bytes != null)
                    {
                        if (_rpack.Bytes[0] > 0)
                        {
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            // The TaskManager per-pack arrays are indexed by
                            // SerialConnectViewModel.SelectPack, not by BmsInstance.SelectPack - 1
                            // as MonitoringData is. Resetting the communication and timeout
                            // counters here and setting Analysed tells the poller that this pack
                            // answered.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                        }
                    }

                    break;
                // Analog reply. PACKAnalog decodes the payload into packs; only packs[0] is read,
                // and it is copied into the selected pack's MonitoringData entry. The first
                // PACKCOMMAND byte being 0xFF, the address, InfoLen and IsTN are passed through
                // unchanged.
                case 0x42://模拟量解析
                    if (_rpack.Bytes != null)
                    {
                        var analog = PACKAnalog(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen, true, BmsInstance.IsTN);
                        if (analog != null && analog.packs[0] != null)
                        {
                            // Sums the individual cell values so the frame can be sanity-checked
                            // against the reported pack total before anything is published.
                            double sum = 0;
                            foreach (var item in analog.packs[0].SingleBatteryVoltages)
                            {
                                sum += item;
                            }
                            // Rejects the frame when the cell sum falls outside 80 to 120 percent
                            // of PackAllVoltage. For example, with a PackAllVoltage of 52000, 16
                            // cells at 3250 each sum to 52000 and pass, while any sum below 41600
                            // or above 62400 is discarded.
                            if (sum < analog.packs[0].PackAllVoltage * 0.8 || sum > analog.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // Returns from AnalyseData directly, so a rejected frame leaves
                                // MonitoringData, CurrentMonitoringData and RestoreStatus
                                // untouched; only errIndex records the failure.
                                return;
                            }
                            // Raw integers are scaled on the way in: total voltage by 1/1000 and
                            // both currents by 1/100. For example, a PackCurrent of -1250 becomes
                            // -12.5. SOH, SOC, cycles and both capacities are copied unscaled.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analog.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analog.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analog.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analog.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analog.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analog.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analog.packs[0].PackFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].LoadCurrent = analog.packs[0].LoadCurrent / 100d;
                            if (analog.packs[0].BatteryNum > 0)
                            {

                                // The cell list is rebuilt inside a queued UI-thread action. That
                                // action reads BmsInstance.SelectPack when it runs, so it targets
                                // whichever pack is selected at that moment. The max, min and
                                // difference fields below are set immediately on this thread and
                                // can land before the list is rebuilt.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        // Snapshots the alarm and balance flags that the last 0x44
                                        // reply wrote onto the existing cell rows. Without this,
                                        // clearing and rebuilding the list would reset them until
                                        // the next 0x44 arrives.
                                        ObservableCollection<PACKData.AlarmEnum> ss = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> bb = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            ss.Add(item.Alarm);
                                            bb.Add(item.IsBalanced);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the new cell count is
                                        // not larger than the old row count. If it is larger,
                                        // every new row starts with alarm 0 and not balanced. For
                                        // example, 16 old rows and 16 new cells carry over, while
                                        // 15 old rows and 16 new cells do not.
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                            Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i],
                                                analog.packs[0].BatteryNum <= ss.Count ? ss[i] : 0,
                                                analog.packs[0].BatteryNum <= bb.Count ? bb[i] : false, false));
                                        }
                                    }
                                    else
                                    {
                                        // On the first frame there are no rows to carry flags
                                        // from, so rows are built with voltage only, numbered from
                                        // 1.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analog.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.
                                            Add(new Model.Monitoring.SingleBatteryVoltage(i + 1, analog.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });


                                // Max and min come from the raw cell array. The reported indices
                                // are 1-based positions of the first matching cell: for voltages
                                // {3300, 3350, 3350}, MaxSingleIndex is 2, not 3.
                                // VoltageDifference is max minus min, in the same raw units.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analog.packs[0].SingleBatteryVoltages.Min();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt the same way as the cells. Each raw value
                            // becomes (raw - 2730) * 0.1 rounded to one decimal; for example, 2980
                            // gives 25.0 and 2630 gives -10.0.
                            if (analog.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        // Only alarm states are carried over for temperatures.
                                        // Unlike the cell rule, the check runs per index, so the
                                        // first ss.Count rows keep their alarm even when the
                                        // sensor count grows.
                                        ObservableCollection<PACKData.AlarmEnum> ss = new ObservableCollection<PACKData.AlarmEnum>();

                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            ss.Add(item.Alarm);
                                        }

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        // The last two channels are labelled as the MOS and
                                        // environment sensors, and the earlier ones get the
                                        // numbered header. With TemperatureNum 6, indices 0 to 3
                                        // become header 1 to 4, index 4 becomes MOS and index 5
                                        // becomes ENV. With TemperatureNum 1, the single channel
                                        // is labelled ENV.
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ss.Count() ? ss[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ss.Count() ? ss[i] : 0));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < ss.Count() ? ss[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analog.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analog.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                    Math.Round((analog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is pointed at the same object as the selected
                            // pack's entry, so views bound to it see the updates made above.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog returns null or packs[0] is null. The frame
                            // is dropped and errIndex is counted, with no RestoreStatus call.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Alarm and status reply. Everything runs inside a try block, so any exception
                // during decoding or applying is logged when logging is on, counted in errIndex,
                // and the rest of the update is skipped.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            var alarm = new PACKAlarms(_rpack.Bytes, _rpack.PACKCOMMAND[0] == 0xFF, _rpack.adr, _rpack.InfoLen, true);
                            if (alarm != null && alarm.packs[0] != null)
                            {
                                // VAlarm is taken from the pack-total alarm field before the
                                // per-cell work.
                                BmsInstance.VAlarm = alarm.packs[0].PACKAllVoltage;
                                // The balance bits come from two places depending on the row count
                                // that 0x42 built. Up to 16 cells, they are unpacked from the two
                                // equalisation bytes by BalancedStatus2Array. Above 16 cells, they
                                // come from BalanceStatus_20S, whose elements are nullable and are
                                // read through .Value.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count <= 16)
                                {
                                    bool[] BalancedStatusToArray = BalancedStatus2Array(new[] { alarm.packs[0].EqualisationStates1, alarm.packs[0].EqualisationStates2 });
                                    // Per-cell alarms are applied only when the alarm array length
                                    // equals the number of rows built from 0x42. On a mismatch,
                                    // for example before the first analog reply, the cell alarms
                                    // are skipped with no error.
                                    if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = BalancedStatusToArray[i];
                                        }
                                    }
                                }
                                else
                                {
                                    var BalancedStatusToArray = alarm.packs[0].BalanceStatus_20S.ToArray();
                                    if (alarm.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarm.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarm.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarm.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = BalancedStatusToArray[i].Value;
                                        }
                                    }
                                }
                                // Temperature alarms follow the same length-match rule against the
                                // Temperatures rows.
                                if (alarm.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarm.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarm.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarm.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Status bits are decoded by mask. ProtectStates2 bit 7 is
                                // FullyCharge. In InstructionsStates, bit 1 is the charge MOS, bit
                                // 2 the discharge MOS, bit 7 the heater, bit 5 ACin and bit 0
                                // Limit. For example, InstructionsStates 0x06 sets both MOS states
                                // on and the rest off.
                                BmsInstance.PackStates.FullyCharge = (alarm.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.UpdateChargeMOSState((alarm.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarm.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarm.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = ((alarm.packs[0].InstructionsStates & 0x20) == 0x20);
                                BmsInstance.PackStates.Limit = ((alarm.packs[0].InstructionsStates & 0x01) == 0x01);
                                // Charge and discharge current flags use the sign of SelectCurrent
                                // stored by the last 0x42 reply, not anything in this packet. A
                                // current of exactly 0 clears both.
                                BmsInstance.PackStates.NomalChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0);
                                BmsInstance.PackStates.NomalDisChargeCurrent = (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0);
                                // In ControlStates the LED alarm and limit enables are active when
                                // their bit is clear (bit 5 and bit 4), while the beep enable is
                                // active when bit 0 is set.
                                BmsInstance.PackStates.UpdateLEDAlarmEnable((alarm.packs[0].ControlStates & 0x20) != 0x20);
                                BmsInstance.PackStates.UpdateLimitEnable((alarm.packs[0].ControlStates & 0x10) != 0x10);
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarm.packs[0].ControlStates & 0x01) == 0x01);
                                // Fault, protection and warning texts are stored per pack, then
                                // copied to the Current* properties for the selected pack.
                                // Instruction bits are passed to GetProtectStr alongside the two
                                // protection bytes.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarm.packs[0].ErrStates);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarm.packs[0].ProtectStates1, alarm.packs[0].ProtectStates2, alarm.packs[0].InstructionsStates);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarm.packs[0].AlarmStates1, alarm.packs[0].AlarmStates2);
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // The fire-extinguisher, voltage-difference charge and
                                // communication charge controls are shown only for packs with more
                                // than 16 cells. FireEx is enabled when ControlStates bit 6 is
                                // clear; the other two read EqualisationStates1 bits 1 and 0. At
                                // 16 cells or fewer the controls are hidden and their enable
                                // states are left as they were.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 16)
                                {
                                    BmsInstance.PackStates.ShowFireEx = true;
                                    BmsInstance.PackStates.UpdateFireExEnable((alarm.packs[0].ControlStates & 0x40) != 0x40);
                                    BmsInstance.PackStates.ShowVolDiffCHG = true;
                                    BmsInstance.PackStates.UpdateVolDiffCHGEnable((alarm.packs[0].EqualisationStates1 & 0x02) == 0x02);
                                    BmsInstance.PackStates.ShowCommCHG = true;
                                    BmsInstance.PackStates.UpdateCommCHGEnable((alarm.packs[0].EqualisationStates1 & 0x01) == 0x01);
                                }
                                else
                                {
                                    BmsInstance.PackStates.ShowFireEx = false;
                                    BmsInstance.PackStates.ShowVolDiffCHG = false;
                                    BmsInstance.PackStates.ShowCommCHG = false;
                                }
                                // Turns the communication module flags in DMPara into localized
                                // texts. GPS and SIM use Valid or None; network registration and
                                // TCP use Successful or None; server timeout uses Yes or None.
                                BmsInstance.DMParameter.GpsSignal = (alarm.packs[0].DMPara.HasGps_bit0 == true ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None"));
                                BmsInstance.DMParameter.SimCard = (alarm.packs[0].DMPara.HasSim_bit1 == true ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None"));
                                BmsInstance.DMParameter.NetworkReg = (alarm.packs[0].DMPara.IsNetActived_bit2 == true ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None"));
                                BmsInstance.DMParameter.Tcp = (alarm.packs[0].DMPara.IsTCPconnected_bit3 == true ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None"));
                                BmsInstance.DMParameter.ServerTimeOut = (alarm.packs[0].DMPara.IsResponseTimeOut_bit4 == true ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None"));
                                // The network field shows NetFlag_bit6 only when a SIM is
                                // reported; otherwise it falls back to the None text.
                                BmsInstance.DMParameter.NetWork = (alarm.packs[0].DMPara.HasSim_bit1 == true ? alarm.packs[0].DMPara.NetFlag_bit6 : ResourceManager.Current.GetStringResourceByKey("DM_None"));
                                BmsInstance.DMParameter.ModuleStatus = (alarm.packs[0].DMPara.IsModelRestart_bit7 == true ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal"));
                                BmsInstance.DMParameter.Signal = alarm.packs[0].DMPara.Signal.ToString();
                                // TypeStr is a literal, not a resource string. GPS_Status2 bit 2
                                // set gives "Debug", otherwise "Normal".
                                BmsInstance.DMParameter.TypeStr = ((alarm.packs[0].DMPara.GPS_Status2 & 0x04) == 0x04 ? "Debug" : "Normal");//测试模式
                                BmsInstance.DMParameter.GpsStatus = ((alarm.packs[0].DMPara.GPS_Status1 & 0x01) == 0x01 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No"));
                                BmsInstance.DMParameter.SimStatus = ((alarm.packs[0].DMPara.GPS_Status1 & 0x02) == 0x02 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No"));
                                BmsInstance.DMParameter.ModuleSwitch = ((alarm.packs[0].DMPara.GPS_Status1 & 0x04) == 0x04 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No"));
                                // The upgrade result checks the fail bit (GPS_Status2 bit 1)
                                // before the success bit (bit 0). A value of 0x03 therefore reads
                                // as failed.
                                if ((alarm.packs[0].DMPara.GPS_Status2 & 0x02) == 0x02)
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_Fail");
                                }
                                else if ((alarm.packs[0].DMPara.GPS_Status2 & 0x01) == 0x01)
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_Successful");
                                }
                                else
                                {
                                    BmsInstance.DMParameter.ModuleUpgrade = ResourceManager.Current.GetStringResourceByKey("DM_None");
                                }
                                // PASS when the signal value is at least PassCondition. For
                                // example, Signal 18 against PassCondition 15 passes, and 14 gives
                                // NG.
                                BmsInstance.DMParameter.Result = (alarm.packs[0].DMPara.Signal >= BmsInstance.DMParameter.PassCondition ? "PASS" : "NG");
                                // One-time initialisation: on the first 0x44 after DefaultStatus
                                // is set, the "0x99_0809" system config takes the inverse of
                                // ControlStates bit 3. DefaultStatus is then cleared so later
                                // replies do not overwrite the user's value.
                                if (DefaultStatus == true)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarm.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;//启动时默认去获取一次模块权限值
                                }
                                // A successful alarm decode resets the same polling counters as
                                // 0x90, marking the pack as responsive.
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<ViewModel.Monitoring.SerialConnectViewModel>().SelectPack] = 0;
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
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // Software version reply. Exactly the first 20 bytes are decoded as ASCII whatever
                // the payload length, then NULs and spaces are removed.
                case 0xC1://版本号解析
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        string temp = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20))?.Replace("\0", "");
                        temp = temp?.Replace(" ", "");
                        BmsInstance.SoftWareVersion = temp;
                    }
                    break;
                // Serial number reply. The character count is half of InfoLen. The first 20
                // characters become BMSInfo, and up to PackLen characters after them become
                // PACKInfo. For example, InfoLen 80 gives 40 characters, split as 20 and 20.
                // InfoLen 40 gives 20 characters, so PACKInfo is left unchanged.
                case 0xC2://NS序列号获取解析
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int Num = _rpack.InfoLen / 2;
                        byte[] Bmss = new byte[20];
                        bool IsContine = false;
                        // Math.Max keeps PackLen from going negative when fewer than 20 characters
                        // are reported, so the packs buffer is created with length 0 instead of
                        // throwing.
                        int PackLen = Math.Max(Num - 20, 0);
                        byte[] packs = new byte[PackLen];

                        string temp = string.Empty;
                        string temp2 = string.Empty;
                        for (int i = 0; i < Num; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded again for every character and one
                                // character is taken at position i. The result matches reading the
                                // string once, just with repeated decoding.
                                string temp1 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                temp += temp1;
                            }
                            else
                            {
                                IsContine = true;
                                if (i - 20 < PackLen)
                                {
                                    string temp1 = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    temp2 += temp1;
                                }
                            }
                        }
                        temp = temp?.Replace("\0", "");
                        temp = temp?.Replace(" ", "");
                        // PACKInfo is overwritten only when the reply contained characters beyond
                        // the first 20; BMSInfo is always replaced.
                        if (IsContine == true)
                        {
                            temp2 = temp2?.Replace("\0", "");
                            temp2 = temp2?.Replace(" ", "");
                            BmsInstance.PACKInfo = temp2;
                        }
                        BmsInstance.BMSInfo = temp;

                    }
                    break;
                // Board record reply, one stored history record per packet. An empty payload means
                // no more records and stops reading. A null payload also stops reading and tells
                // TaskManager to continue polling.
                case 0xA1://电池板温度电压解析
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.Bytes.Length == 0)
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        else
                        {
                            try
                            {
                                var bdata = _rpack.Bytes;
                                SinglePackData bmsdata = new SinglePackData();
                                // Each record is tagged with the currently selected pack. Its
                                // Index is the row count at parse time plus one, taken before the
                                // row is queued to the UI thread.
                                bmsdata.PackNo = BmsInstance.SelectPack;
                                int index = 0;
                                string dateTime = string.Empty;
                                // The first six bytes are year-offset-from-2000, month, day, hour,
                                // minute and second, written without zero padding. For example,
                                // bytes 24, 3, 5, 8, 7, 9 give "2024-3-5 8:7:9".
                                dateTime += (bdata[index++] + 2000);
                                dateTime += "-";
                                dateTime += bdata[index++];
                                dateTime += "-";
                                dateTime += bdata[index++];
                                dateTime += " ";
                                dateTime += bdata[index++];
                                dateTime += ":";
                                dateTime += bdata[index++];
                                dateTime += ":";
                                dateTime += bdata[index++];
                                bmsdata.DataTime = dateTime;
                                bmsdata.Index = BmsInstance.BoardData.Count() + 1;
                                // A count byte precedes the cell voltages. Each voltage is a
                                // big-endian 16-bit value; C# evaluates operands left to right, so
                                // the first index++ reads the high byte. For example, 0x0C 0xE4
                                // gives 3300.
                                int bms = bdata[index++];
                                for (var i = 0; i < bms; ++i)
                                {
                                    bmsdata.SingleBMSVoltages.Add((ushort)((bdata[index++] << 8) + bdata[index++]));
                                }
                                int bmsTemp = bdata[index++];
                                for (var i = 0; i < bmsTemp; ++i)
                                {
                                    // Temperatures are big-endian words converted as (raw - 2730)
                                    // / 10. For example, 0x0B 0x9A (2970) gives 24.0.
                                    double per = ((ushort)((bdata[index++] << 8) + bdata[index++]) - 2730) / 10.0;
                                    bmsdata.Temperatures.Add(per);
                                }
                                // Current is read as a signed 16-bit value over 100. For example,
                                // 0xFF 0x38 is -200, which gives -2.00; total voltage is unsigned
                                // over 1000.
                                bmsdata.Current = ((short)((bdata[index++] << 8) + bdata[index++]) / 100.0);
                                bmsdata.TotalVoltage = (((ushort)((bdata[index++] << 8) + bdata[index++])) / 1000.0);
                                // Remaining and full capacity are unsigned words multiplied by 10.
                                bmsdata.RemainingCapacity = ((ushort)((bdata[index++] << 8) + bdata[index++]) * 10);
                                bmsdata.FullCapacity = ((ushort)((bdata[index++] << 8) + bdata[index++]) * 10);
                                // SOC is derived from the two capacities rather than read from the
                                // record, rounded to a whole percent and clamped to the range 0 to
                                // 100.
                                double res = Math.Round(bmsdata.RemainingCapacity / bmsdata.FullCapacity * 100, 0);
                                if (res > 100)
                                {
                                    res = 100;
                                }

                                if (res < 0)
                                {
                                    res = 0;
                                }
                                bmsdata.SOC = res;
                                // Two protection bytes, two alarm bytes and one fault byte follow
                                // in that order. They are turned into text below, with 0 passed as
                                // the instruction byte to GetProtectStr.
                                var status1 = bdata[index++];
                                var status2 = bdata[index++];
                                var alarm1 = bdata[index++];
                                var alarm2 = bdata[index++];
                                var errstatus = bdata[index++];
                                // One extra byte is consumed only when it is present. Its presence
                                // shifts where the three trailing bytes below are read from.
                                if (bdata.Count() >= index + 1)
                                {
                                    var a123 = bdata[index++];
                                }
                                // Max, min and spread are computed from the voltage list. An empty
                                // list, when the count byte is 0, makes Max throw, which the catch
                                // below turns into the end of reading.
                                bmsdata.SingleMaxVoltage = bmsdata.SingleBMSVoltages.Max();
                                bmsdata.SingleMinVoltage = bmsdata.SingleBMSVoltages.Min();
                                bmsdata.SingleVoltageDiff = bmsdata.SingleMaxVoltage - bmsdata.SingleMinVoltage;
                                bmsdata.ErrMsg = GetFaultStr(errstatus);
                                bmsdata.ProtectMsg = GetProtectStr(status1, status2, 0);
                                bmsdata.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                                // These three trailing bytes are read but not stored. A payload
                                // that ends here raises an index exception and stops record
                                // reading through the catch.
                                var high = bdata[index++];
                                var low = bdata[index++];
                                var volStatus = bdata[index++];
                                // While the record columns have not been generated, the voltage
                                // and temperature counts of this record are broadcast on the
                                // "GenBoardColumn" token so the view can build matching columns.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    //先把动态行数和列数发送出去
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(bmsdata.SingleBMSVoltages.Count(), bmsdata.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is appended on the UI thread because BoardData is a
                                // bound collection, and a "ScrollLast1" message follows so the
                                // list scrolls to the newest record.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(bmsdata);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception ex)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                    }
                    else
                    {
                        // A null payload is treated as the end of the transfer. Reading stops and
                        // polling is resumed with ContinuePolling(true).
                        TaskManager taskManager = BootStrapper.Resolve<TaskManager>();
                        BmsInstance.IsReadBoardRecords = false;
                        taskManager.ContinuePolling(true);
                    }
                    break;
                // BMS clock reply. The six bytes are formatted with two-digit padding, unlike the
                // board records. For example, 24, 3, 5, 8, 7, 9 gives "2024-03-05 08:07:09".
                case 0xB1://板历史记录-读取测试-获取BMS时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;

                        string time = string.Empty;
                        time += (data[0] + 2000);
                        time += "-";
                        time += (data[1].ToString("D2"));
                        time += "-";
                        time += (data[2].ToString("D2"));
                        time += " ";
                        time += (data[3].ToString("D2"));
                        time += ":";
                        time += (data[4].ToString("D2"));
                        time += ":";
                        time += (data[5].ToString("D2"));
                        BmsInstance.BMSTime = time;
                        // The success flag is raised for one second from a thread-pool task, so
                        // the property changes happen off the UI thread.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                #region R3命令解析

                // The R3 read test alternates write acknowledgements and read replies. A write
                // acknowledgement only flashes the error on a nonzero num and advances the
                // progress text; this one marks step 1 of 15.
                case 0xD0://读取测试 所有	开启关闭解析及修改界面信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // A nonzero num clears ShowExecuting and shows the error flag for two
                        // seconds. The progress text below is still updated, so the sequence
                        // display keeps moving.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(1/15)";//写入数据
                    }
                    break;
                // Read reply for step 1 fills FormCfg1[0]. The layout is an enable byte, three
                // big-endian words (warning, protection, recovery) and a delay byte.
                case 0xD1://读取测试-解析01-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[0].IsEnable = data[index++] != 0x00;
                        // Words are shown in thousandths with three decimals. For example, 0x0E
                        // 0x10 (3600) is displayed as "3.600".
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                        var temp3 = data[index++];
                        // The delay byte is multiplied by 100. For example, 10 becomes "1000".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((temp3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2 of 15; its reply 0xD3 fills FormCfg1[1].
                case 0xD2://读取测试-发送02-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";//正在写入数据
                    }
                    break;
                // Step 2 read reply, with the same layout and scaling as 0xD1, applied to
                // FormCfg1[1].
                case 0xD3://读取测试-解析02-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[1].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                        var temp3 = data[index++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((temp3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement shown as step 4 of 15. The progress numbers follow the
                // order of the sequence, not the order of the command codes, and 0xD6 is step 3.
                case 0xD4://读取测试-发送04-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";//正在写入数据
                    }
                    break;
                // Step 4 read reply, with the 0xD1 layout, filling FormCfg1[2].
                case 0xD5://读取测试-解析04-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[2].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                        var temp3 = data[index++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((temp3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement shown as step 3 of 15; its reply 0xD7 fills FormCfg1[3].
                case 0xD6://读取测试-发送03-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";//正在写入数据
                    }
                    break;
                // Step 3 read reply, with the 0xD1 layout, filling FormCfg1[3].
                case 0xD7://读取测试-解析03-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg1[3].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(temp / 1000.0, 3).ToString("F3"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(temp1 / 1000.0, 3).ToString("F3"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(temp2 / 1000.0, 3).ToString("F3"));
                        var temp3 = data[index++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((temp3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5 of 15.
                case 0xD8://读取测试-发送05-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";//正在写入数据
                    }
                    break;
                // Step 5 read reply fills BmsCfgs[0]. Unlike the FormCfg1 replies, the recovery
                // value comes first and then the protection value, and both are passed to SetValue
                // unscaled; only the delay byte is multiplied by 100.
                case 0xD9://读取测试-解析05-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = data[index++] != 0x00;
                        var CellChargeVoltageRecover = (ushort)((data[index++] << 8) + data[index++]);//充电电压恢复值
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(CellChargeVoltageRecover);
                        var CellChargeVoltageProt = (ushort)((data[index++] << 8) + data[index++]);//充电电压保护值
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(CellChargeVoltageProt);
                        var CellChargeVoltageDelay = data[index++];//充电电压持续时间
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(CellChargeVoltageDelay * 100);

                    }
                    break;
                // Write acknowledgement for step 6 of 15.
                case 0xDA://读取测试-发送06-开启关闭解析及修改界面信息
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


                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";//正在写入数据

                    }
                    break;
                // Step 6 read reply fills BmsCfgs[2]. The two words are read as signed 16-bit
                // values and stored as absolute values; the delay byte is multiplied by 100.
                case 0xDB://读取测试-解析06-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = data[index++] != 0;
                        // The cast to short reinterprets the word as signed. For example, 0xFF
                        // 0x9C is -100, and Math.Abs stores 100.
                        short CellDischargeVoltageRecover = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(CellDischargeVoltageRecover));
                        short CellDischargeVoltageProt = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(CellDischargeVoltageProt));
                        byte CellDischargeVoltageDelay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(CellDischargeVoltageDelay * 100);
                    }
                    break;
                // Write acknowledgement for step 9 of 15, the first temperature configuration.
                case 0xDC://读取测试-发送温度配置1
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";//正在写入数据
                    }
                    break;
                // Step 9 read reply. One enable byte is followed by two groups of three words
                // (warning, protection, recovery). The first group fills FormCfg2[0] and the
                // second FormCfg2[2], and FormCfg2[2] takes its enable from FormCfg2[0] because
                // the reply carries only one enable byte.
                case 0xDD://读取测试-解析温度配置1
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[0].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        // Temperature words are tenths of a kelvin-like scale shifted by 273. For
                        // example, 3231 becomes 323.1 - 273 = 50.1, displayed as "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        var temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                        var temp4 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                        var temp5 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10 of 15, the second temperature configuration.
                case 0xDE://读取测试-发送温度配置2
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";//正在写入数据
                    }
                    break;
                // Step 10 read reply, with the 0xDD layout, filling FormCfg2[1] and FormCfg2[3].
                // FormCfg2[3] copies the enable flag of FormCfg2[1].
                case 0xDF://读取测试-解析温度配置2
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[1].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        var temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                        var temp4 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                        var temp5 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7 of 15.
                case 0xE2://(系统)读取测试-发送07-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";//正在写入数据
                    }
                    break;
                // Step 7 read reply. A signed word is stored as an absolute value in
                // BmsCfgs[2].Configs[3], and a delay byte multiplied by 25 goes into Configs[4].
                // For example, 8 becomes 200.
                case 0xE3://读取测试-解析07-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        short DischargeCurrent = (short)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(DischargeCurrent));
                        byte DischargeCurrentDelay = data[index++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(DischargeCurrentDelay * 25);
                    }
                    break;
                // Write acknowledgement for step 11 of 15.
                case 0xE4://读取测试-发送08-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";//正在写入数据
                    }
                    break;
                // Step 11 read reply. Only the first byte is used: it is multiplied by 25 and
                // stored in BmsCfgs[2].Configs[5].
                case 0xE5://读取测试-解析08-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        byte HardwareDisChargeCurrentDelay = data[index];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(HardwareDisChargeCurrentDelay * 25);
                    }
                    break;
                // Write acknowledgement for step 13 of 15.
                case 0xA8://读取测试-发送09-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";//正在写入数据
                    }
                    break;
                // Step 13 read reply fills BmsCfgs[3] Configs[2] and [3]. The first word is
                // divided by 1000 and the second is stored raw. For example, 0x01 0xF4 (500)
                // becomes 0.5.
                case 0xA0://读取测试-解析09-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        ushort HardwareOCProtVoltage = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(HardwareOCProtVoltage / 1000.0);
                        ushort HardwareOCProtCurrent = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(HardwareOCProtCurrent);
                    }
                    break;
                // Write acknowledgement for step 12 of 15.
                case 0xB5://读取测试-发送0A-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";//正在写入数据
                    }
                    break;
                // Step 12 read reply, with the same two-word layout as 0xA0, filling BmsCfgs[3]
                // Configs[0] and [1].
                case 0xB6://读取测试-解析0A-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        ushort HardwareSCProtVoltage = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(HardwareSCProtVoltage / 1000.0);
                        ushort HardwareSCProtCurrent = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(HardwareSCProtCurrent);
                    }
                    break;
                // Write acknowledgement for step 8 of 15.
                case 0xAE://读取测试-发送0B-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";//正在写入数据
                    }
                    break;
                // Step 8 read reply fills BmsCfgs[1]. The voltage word is divided by 1000, the
                // current word is stored raw, and the delay byte is stored as-is, without the ×100
                // or ×25 scaling used by the other delay fields.
                case 0xAF://读取测试-解析0B-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        ushort HardwareDisChargeVoltage = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(HardwareDisChargeVoltage / 1000.0);
                        ushort HardwareDisChargeCurrent = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(HardwareDisChargeCurrent);
                        byte HardwareDisChargeCurrentDelay = data[index++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(HardwareDisChargeCurrentDelay);
                    }
                    break;
                // Write acknowledgement for step 14 of 15.
                case 0xE0://读取测试-发送0C-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";//正在写入数据
                    }
                    break;
                // Step 14 read reply: one enable byte and three temperature words for FormCfg2[4],
                // with the 0xDD scaling.
                case 0xE1://读取测试-解析0C-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";//正在读取数据
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[4].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Final write acknowledgement. Unlike the earlier steps, ShowExecuting is cleared
                // here whatever num is, and the progress text is emptied to mark completion.
                case 0xE6://读取测试-发送10-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = "";//读取完成		

                    }
                    break;
                // Final read reply. It also clears ShowExecuting and the progress text. The first
                // group of words fills FormCfg2[6] and the second FormCfg2[5], which copies
                // FormCfg2[6]'s enable flag.
                case 0xE7://读取测试-解析10-开启关闭解析及修改界面信息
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
                        BmsInstance.ReadStatu = "";//读取完成
                        var data = _rpack.Bytes;
                        int index = 0;
                        BmsInstance.FormCfg2[6].IsEnable = data[index++] != 0x00;
                        var temp = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp / 10.0, 2) - 273).ToString("F2"));
                        var temp1 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        var temp2 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        var temp3 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                        var temp4 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                        var temp5 = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                #endregion
                #region 版本R4及以上
                // Reply for three configuration words, each multiplied by 10 before being assigned
                // to SystemCfgs[5]. For example, 5 becomes 50. SystemCfgs entries are set through
                // property assignment, unlike the SetValue method calls on BmsCfgs.
                case 0xA6://R3-R4、R4 串补，文件传输相关配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        ushort overVoltageDiffAdj = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = overVoltageDiffAdj * 10;

                        ushort autoBalancingDiffAdj = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = autoBalancingDiffAdj * 10;

                        ushort pwmAdjThresh = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = pwmAdjThresh * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Host address reply. A single big-endian word is stored unscaled in
                // SystemCfgs[3].
                case 0xED://R3-R4 主机地址
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        int index = 0;
                        ushort HostAddress = (ushort)((data[index++] << 8) + data[index++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = HostAddress;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Pack communication settings reply. Exactly three bytes give the CAN protocol,
                // the RS485 protocol and the mode. Any other length sets all three to -1.
                case 0xEB://R3-R4 Pack通讯方式配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        int index = 0;
                        if (datas.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = datas[index++];
                            BmsInstance.ProtocolSetting.RS485Protocol = datas[index++];
                            BmsInstance.ProtocolSetting.Mode = datas[index++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }

                    }
                    break;
                #endregion
                #region 市电模块相关
                // Mains module reply with a fixed 46-byte layout: a 40-byte ASCII serial number
                // followed by a 6-byte ASCII version, both with NULs removed. The fields are
                // updated only when the serial is non-empty, but the success flash is shown either
                // way. Any other length shows the error flash.
                case 0xCD://200113 市电-市电参数配置设置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        if (datas.Length == 46)
                        {
                            var sn = System.Text.Encoding.ASCII.GetString(datas, 0, 40)?.Replace("\0", "");
                            var softver = System.Text.Encoding.ASCII.GetString(datas, 40, 6)?.Replace("\0", "");
                            if (!string.IsNullOrEmpty(sn))
                            {
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = sn;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = softver;
                            }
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;

                // Three-byte reply whose last byte must be 0. The first two bytes form the mode
                // word stored in SystemCfgs[10]. A wrong length or a nonzero last byte shows the
                // error flash.
                case 0xF5://200113 市电-读取当前离并机模式
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        if (datas.Length == 3 && datas[2] == 0)
                        {
                            ushort mode_param = (ushort)((datas[0] << 8) + datas[1]);
                            BmsInstance.SystemCfgs[10].Configs[0].SetValue = mode_param;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // Seven-byte reply whose last byte must be 0. Three big-endian words (sharing
                // parameter, charge limit, discharge limit) go unscaled into SystemCfgs[9] Configs
                // 0 to 2.
                case 0xF7://200113 市电- 设置充放电均流
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        if (datas.Length == 7 && datas[6] == 0)
                        {
                            ushort share_parameter = (ushort)((datas[0] << 8) + datas[1]);
                            ushort charge_current_limit = (ushort)((datas[2] << 8) + datas[3]);
                            ushort discharge_current_limit = (ushort)((datas[4] << 8) + datas[5]);
                            BmsInstance.SystemCfgs[9].Configs[0].SetValue = share_parameter;
                            BmsInstance.SystemCfgs[9].Configs[1].SetValue = charge_current_limit;
                            BmsInstance.SystemCfgs[9].Configs[2].SetValue = discharge_current_limit;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // Three-byte reply with a trailing zero byte, like 0xF5. The word is stored in
                // SystemCfgs[11].
                case 0xF9://200113 市电- 设置日志上送时间
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        if (datas.Length == 3 && datas[2] == 0)
                        {
                            ushort log_upload = (ushort)((datas[0] << 8) + datas[1]);
                            BmsInstance.SystemCfgs[11].Configs[0].SetValue = log_upload;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // Uses the same 46-byte serial and version layout and the same SystemCfgs[8]
                // targets as 0xCD.
                case 251://200113  市电- 设置保存配置
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var datas = _rpack.Bytes;
                        if (datas.Length == 46)
                        {
                            var sn = System.Text.Encoding.ASCII.GetString(datas, 0, 40)?.Replace("\0", "");
                            var softver = System.Text.Encoding.ASCII.GetString(datas, 40, 6)?.Replace("\0", "");
                            if (!string.IsNullOrEmpty(sn))
                            {
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = sn;
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = softver;
                            }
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                // MCU board reply. The fields are read only when the first byte is 0x01: 10 ASCII
                // characters from offset 1 and 32 from offset 11, with NULs and spaces removed. A
                // shorter payload makes GetString throw, and nothing here catches it.
                case 252://读取MCU 板信息
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var data = _rpack.Bytes;
                        if (data[0] == 0x01)
                        {
                            var mcu_num = System.Text.Encoding.ASCII.GetString(data, 1, 10)?.Replace("\0", "")?.Replace(" ", "");

                            var mcu_sn = System.Text.Encoding.ASCII.GetString(data, 11, 32)?.Replace("\0", "")?.Replace(" ", "");
                            BmsInstance.SystemCfgs[12].Configs[0].SetStrValue = mcu_num;
                            BmsInstance.SystemCfgs[12].Configs[1].SetStrValue = mcu_sn;
                        }
                    }
                    break;
                // System control reply. Unlike most branches, this one is skipped entirely when
                // num is 0.
                case 0xFF:// 系统控制设置
                    if (_rpack.Bytes != null && _rpack.num != 0)
                    {
                        GlobalMaster.RestoreStatus();

                        var data = _rpack.Bytes;

                        byte[] test = new[] { (byte)0xE5, (byte)0xA4, (byte)0x8D, (byte)0xE4, (byte)0xBD, (byte)0x8D, (byte)0xE5, (byte)0xAF, (byte)0x84, (byte)0xE5, (byte)0xAD, (byte)0x98, (byte)0xE5, (byte)0x99, (byte)0xA8, (byte)0xE7, (byte)0x9A, (byte)0x84, (byte)0xE5, (byte)0x80, (byte)0xBC, (byte)0xE6, (byte)0x98, (byte)0xAF, (byte)0x3A };//复位寄存器的值是:

                        // The first 25 bytes are compared with a fixed byte table. A match shows
                        // the error flash; anything else shows the success flash.
                        if (data.Length > 25 && data.Take(25).SequenceEqual(test))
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
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }

                        // A four-byte payload holds a command word and a data word for
                        // SystemCfgs[13]. Any other length shows a further error flash, so a
                        // payload that is neither four bytes nor a match for the byte table
                        // triggers both a success flash and an error flash.
                        if (data.Length == 4)
                        {
                            ushort SystemCommad = (ushort)((data[0] << 8) + data[1]);
                            ushort SystemData = (ushort)((data[2] << 8) + data[3]);
                            BmsInstance.SystemCfgs[13].Configs[0].SetValue = SystemCommad;
                            BmsInstance.SystemCfgs[13].Configs[1].SetValue = SystemData;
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
                                Thread.Sleep(1000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                #endregion
                // Any other command is treated as a plain acknowledgement. A nonzero num shows the
                // error flag for two seconds, and zero shows success for one second, with
                // RestoreStatus in both cases.
                default:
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
