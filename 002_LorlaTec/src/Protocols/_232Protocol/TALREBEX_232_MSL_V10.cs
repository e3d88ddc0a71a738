/*
 * Decodes reply packets from a battery management unit and stores the results in the shared
 * BmsInstance model that the monitoring and settings views read. Each packet arrives already split
 * into a RecivePack. AnalyseData switches on the command byte, and most branches call
 * GlobalMaster.RestoreStatus and then read big-endian fields from Bytes with a running index.
 * Changes to UI-bound collections go through the dispatcher, while success, error and unsupported
 * flags are raised on pool tasks and cleared after a sleep. Parameter reads and writes form a
 * numbered sequence reported through ReadStatu, and rejected 0x42 or 0x44 payloads increment
 * TaskManager.errIndex.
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
using LorlaTec.ViewModel;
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
    public partial class TALREBEX_232_MSL_V10 : RS232Protocal
    {
        /// <summary>
        /// Handles one received packet, using cmd, num, adr, InfoLen, Bytes and PACKCOMMAND from
        /// it. Many branches treat num as a result code: zero leads to the normal handling and any
        /// other value to the error banner. Most branches do nothing when Bytes is null. Reads into
        /// Bytes are mostly unchecked against its length. A payload shorter than a branch's layout
        /// therefore throws out of this method, unless that branch has its own try block, as 0x44
        /// and 0xA1 do.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // Reply to 0x63. A result code of 9 is reported as a fault notice and returns
                // early, and any other code counts as success. Both paths call RestoreStatus
                // first. This branch never looks at Bytes, so it also runs when the payload is
                // null.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // Notice.Show touches UI elements, so it is queued on the dispatcher
                        // thread instead of being called from the receiving thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                        return;
                    }
                    GlobalMaster.RestoreStatus();
                    // The success banner is a fire-and-forget pool task. It sets ShowSuccess,
                    // sleeps one second on the pool thread and clears it again, so AnalyseData
                    // itself returns at once. The same pattern, with two seconds, is used for the
                    // error and unsupported banners throughout.
                    Task.Factory.StartNew(() =>
                    {
                        BmsInstance.ShowSuccess = true;
                        Thread.Sleep(1000);
                        BmsInstance.ShowSuccess = false;
                    });
                    break;
                // The reply to 0x00 is accepted only with at least 20 payload bytes. The whole
                // payload, not just the first 20 bytes, is decoded as ASCII, with NUL and space
                // characters removed. A shorter or null payload leaves OldProtocol unchanged and
                // skips RestoreStatus.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Reply to 0x90. The first payload byte goes to InitPACKS, then the selected
                // pack's communication counter and TimeOutTimes entry are zeroed and Analysed is
                // set. These two arrays are indexed directly by SerialConnectViewModel.SelectPack,
                // while MonitoringData below is indexed by BmsInstance.SelectPack - 1. This branch
                // does not call RestoreStatus.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                    }
                    break;
                // Reply to 0x42, the live analog values. PACKAnalog parses the payload for address
                // adr with length InfoLen. The packet is rejected, and errIndex incremented, when
                // its first pack is null or when its cell voltages do not add up to the reported
                // pack voltage within a margin. Accepted values go into the MonitoringData slot
                // for BmsInstance.SelectPack, which is 1-based, so SelectPack 1 writes element 0.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        PACKAnalog data = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        if (data == null || data.packs[0] == null)
                        {
                            // Rejected packets are written to the log only when logging is
                            // switched on in the system config, but errIndex is incremented either
                            // way, and the return skips RestoreStatus.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//选中日志记录开关
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        double allVoltage = 0;
                        // CurrentAdr is updated before the voltage check, so it changes even when
                        // the check below drops the packet.
                        BmsInstance.CurrentAdr = _rpack.adr;
                        foreach (double aaa in data.packs[0].SingleBatteryVoltages)
                        {
                            allVoltage += aaa;
                        }
                        // Plausibility check: the sum of the cell voltages must lie within 80 to
                        // 120 percent of PackAllVoltage, with both bounds allowed. For a
                        // PackAllVoltage of 52000 the sum must fall between 41600 and 62400. A sum
                        // of 30000 would be dropped.
                        if (allVoltage < (data.packs[0].PackAllVoltage * 0.8) || allVoltage > (data.packs[0].PackAllVoltage * 1.2))
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//选中日志记录开关
                            {
                                LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                            return;
                        }
                        // Total and independent voltages are divided by 1000 and currents by 100.
                        // A PackAllVoltage of 52000 is stored as 52.0, and a PackCurrent of -250
                        // as -2.5. SOH, SOC, cycles and all capacities are stored as received.
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = data.packs[0].PackAllVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = data.packs[0].PackCurrent / 100.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = data.packs[0].SOH;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = data.packs[0].SOC;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = data.packs[0].Cycles;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = data.packs[0].PackRemainingCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = data.packs[0].PackFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = data.packs[0].IndependentVoltage / 1000.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = data.packs[0].IndependentCurrent / 100.0;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = data.packs[0].AllFullyCapacity;
                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = data.packs[0].AllRemainingCapacity;
                        // The cell rows and the max/min figures are refreshed only when the pack
                        // reports at least one cell. With zero cells the previous rows and figures
                        // stay as they were.
                        if (data.packs[0].BatteryNum > 0)
                        {
                            // SingleBatteries is an ObservableCollection bound to the view, so it
                            // is rebuilt on the dispatcher thread. The lambda captures this
                            // packet's data and reads it whenever the dispatcher gets to it.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // Alarm and balance flags come from the separate 0x44 reply, so
                                // they are copied out before the rows are cleared. They are put
                                // back by position only when the old list had at least as many
                                // rows as the new cell count. With 16 old rows and 16 new cells
                                // the flags are kept. With 8 old rows and 16 new cells every row
                                // starts with alarm 0 and unbalanced.
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    ObservableCollection<bool> balance = new ObservableCollection<bool>();
                                    ObservableCollection<bool> activebalance = new ObservableCollection<bool>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                    {
                                        alarms.Add(item.Alarm);
                                        balance.Add(item.IsBalanced);
                                        activebalance.Add(item.IsActiveBalanced);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                    {
                                        // Cell numbers are 1-based (i + 1). The final argument is
                                        // the literal false, so active-balance state starts
                                        // cleared on every rebuild until the next 0x44 reply sets
                                        // it.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i],
                                       (data.packs[0].BatteryNum <= alarms.Count) ? alarms[i] : 0,
                                        (data.packs[0].BatteryNum <= balance.Count) ? (balance[i]) : false, false
                                        ));
                                    }
                                }
                                else
                                {
                                    // First fill for this slot: there are no earlier rows to carry
                                    // flags from, so the constructor's defaults are used.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                    for (int i = 0; i < data.packs[0].BatteryNum; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, data.packs[0].SingleBatteryVoltages[i]));
                                    }
                                }
                            });
                            // The max, min and difference are computed from this packet's array on
                            // the current thread, not from the UI collection. They are therefore
                            // up to date before the dispatcher has rebuilt the rows. Array.IndexOf
                            // returns the first match, and + 1 makes it a cell number. For
                            // voltages {3300, 3350, 3350} the max index is 2, the min index 1 and
                            // the difference 50.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Max();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = data.packs[0].SingleBatteryVoltages.Min();
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(data.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                        }
                        // Temperature rows are rebuilt the same way, on the dispatcher and keeping
                        // old alarms by position. The last two probes get fixed labels and the
                        // others are numbered. With TemperatureNum 6 the rows are
                        // TemperatureHeader1 to TemperatureHeader4, then the MOS row, then the ENV
                        // row. With TemperatureNum 1 the single row is labelled ENV.
                        if (data.packs[0].TemperatureNum > 0)
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                {
                                    ObservableCollection<PACKData.AlarmEnum> alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                    foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                    {
                                        alarms.Add(item.Alarm);
                                    }
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                    {
                                        // Each raw reading has 2730 subtracted, is scaled by 0.1
                                        // and is rounded to one decimal. A raw 2980 becomes 25.0
                                        // and a raw 2700 becomes -3.0. An old alarm is reused only
                                        // for an index the old list had, and later rows get alarm
                                        // 0.
                                        if (i < data.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                               Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                               (i < alarms.Count) ? alarms[i] : 0));
                                        }
                                        else if (i == data.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                               Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                               (i < alarms.Count) ? alarms[i] : 0));
                                        }
                                        else if (i == data.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                (i < alarms.Count) ? alarms[i] : 0));
                                        }
                                    }
                                }
                                else
                                {
                                    // No earlier rows exist, so the same labelling and conversion
                                    // are used with the constructor's default alarm state.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                    for (int i = 0; i < data.packs[0].TemperatureNum; i++)
                                    {
                                        if (i < data.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                               Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == data.packs[0].TemperatureNum - 2)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                               Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                        else if (i == data.packs[0].TemperatureNum - 1)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                Math.Round((data.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                        }
                                    }
                                }
                            });
                        }
                        // CurrentMonitoringData is pointed at the selected slot after all scalar
                        // fields are written, though the row collections may still be waiting on
                        // the dispatcher. RestoreStatus is reached only on this accepted path.
                        BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Reply to 0x44, the alarm and status flags. All parsing sits in a try block, and
                // any exception is logged when logging is on and counted in errIndex, like a
                // rejected payload. The break inside the try block leaves the whole switch.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms data = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (data == null || data.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//选中日志记录开关
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                break;
                            }
                            BmsInstance.VAlarm = data.packs[0].PACKAllVoltage;
                            // BalancedStatus2Array turns each pair of status fields into a
                            // per-cell boolean array. One array comes from the passive
                            // equalisation pair and one from the active pair, and both are indexed
                            // by cell position below.
                            bool[] EqualisationStates = BalancedStatus2Array(new[] { data.packs[0].EqualisationStates1, data.packs[0].EqualisationStates2 });
                            bool[] ActiveEqualisationStates = BalancedStatus2Array(new[] { data.packs[0].ActiveEqualisationStates1, data.packs[0].ActiveEqualisationStates2 });
                            // Per-cell alarms and balance flags are applied only when the row
                            // count currently in SingleBatteries equals the number of alarms in
                            // this packet. A 0x44 reply that arrives before the first 0x42 rows
                            // exist, or after the cell count changed, leaves the rows untouched.
                            // Temperature alarms follow the same rule with the Temperatures rows.
                            if (data.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == data.packs[0].SingleBatteryAlarms.Length)
                            {
                                for (int i = 0; i < data.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = data.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = EqualisationStates[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsActiveBalanced = ActiveEqualisationStates[i];
                                }
                            }
                            if (data.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == data.packs[0].TemperatureAlarms.Length)
                            {
                                for (int i = 0; i < data.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = data.packs[0].TemperatureAlarms[i];
                                }
                            }
                            // ProtectStates2 bit 0x80 gives FullyCharge. ProtectStates3 bits 0x01
                            // and 0x02 give BTStatus and WIFIStatus, so a value of 0x03 sets both
                            // and 0x02 sets only WIFIStatus.
                            BmsInstance.PackStates.FullyCharge = (data.packs[0].ProtectStates2 & 0x80) == 0x80;

                            BmsInstance.PackStates.BTStatus = (data.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (data.packs[0].ProtectStates3 & 0x02) == 0x02;

                            // InstructionsStates bits: 0x02 is the charge MOS, 0x04 the discharge
                            // MOS, 0x80 the heater, 0x20 ACin and 0x01 Limit. A value of 0x06
                            // reports both MOS states on with heater, ACin and Limit off.
                            BmsInstance.PackStates.UpdateChargeMOSState((data.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((data.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((data.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (data.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (data.packs[0].InstructionsStates & 0x01) == 0x01;

                            // ControlStates bit 0x40 drives the system lock and bit 0x01 the beep
                            // alarm. Bits 0x20 and 0x10 are inverted, so a set bit turns the LED
                            // alarm or the limit option off. With ControlStates 0x21 the LED alarm
                            // is off, limit on and beep on.
                            BmsInstance.PackStates.UpdateSystemLockEnable((data.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge direction comes from the current stored by
                            // the last accepted 0x42 reply, not from this packet. A positive
                            // current means charging, a negative one discharging, and zero clears
                            // both.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;

                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((data.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((data.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((data.packs[0].ControlStates & 0x01) == 0x01);

                            // The per-pack text arrays are indexed by SelectPack - 1, and the
                            // Current* properties are copied from them right after so the view
                            // follows the selected pack. GetProtectStr receives ProtectStates1,
                            // ProtectStates2, InstructionsStates and ProtectStates3, in that
                            // order.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(data.packs[0].ErrStates, data.packs[0].ErrStates2, data.packs[0].ErrStates3);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(data.packs[0].ProtectStates1, data.packs[0].ProtectStates2, data.packs[0].InstructionsStates, data.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(data.packs[0].AlarmStates1, data.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                            // DefaultStatus makes this a one-shot. Only the first 0x44 reply after
                            // the flag is set copies the inverse of ControlStates bit 0x08 into
                            // the "0x99_0809" system config. The flag is then cleared, so later
                            // replies leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((data.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            GlobalMaster.RestoreStatus();
                        }
                        catch (Exception ddd)
                        {
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)//选中日志记录开关
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ddd);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                // Reply to 0xC1. The first 20 payload bytes are decoded as ASCII with NULs and
                // spaces removed, and become SoftWareVersion. A payload shorter than 20 bytes
                // makes GetString throw.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var sofVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = sofVersion;
                    }
                    break;
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Reply to 0xC6. The payload is split at its last 10 bytes: everything
                        // before them is the pack software version and the last 10 bytes are the
                        // hardware version. A 30-byte payload gives bytes 0 to 19 and 20 to 29.
                        // The payload needs at least 10 bytes.
                        int packinfolen = _rpack.Bytes.Length - 10;
                        var softwareVersion = (Encoding.ASCII.GetString(_rpack.Bytes, 0, packinfolen) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = softwareVersion;
                        var hardVersion = (Encoding.ASCII.GetString(_rpack.Bytes, packinfolen, 10) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.HardwareVersion = hardVersion;
                    }
                    break;
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Reply to 0xC2, where the info length is half of InfoLen. The first 20
                        // characters become BMSInfo and any later characters become PACKInfo. With
                        // InfoLen 80 these are characters 0 to 19 and 20 to 39. With InfoLen 40 or
                        // less there is no suffix, and PACKInfo keeps its previous value.
                        int packinfolen = _rpack.InfoLen / 2;
                        byte[] infoPrefix = new byte[20];
                        bool hasSuffix = false;
                        int suffixLen = Math.Max(packinfolen - 20, 0);
                        byte[] infoSuffix = new byte[suffixLen];
                        string packinfoPrefix = string.Empty;
                        string packinfoSuffix = string.Empty;
                        for (int i = 0; i < packinfolen; i++)
                        {
                            if (i <= 19)
                            {
                                // Each character comes from decoding the whole payload as ASCII
                                // and taking index i, so Bytes must hold at least packinfolen
                                // bytes.
                                var bbb = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                packinfoPrefix += bbb;
                            }
                            else
                            {
                                hasSuffix = true;
                                if (i - 20 < suffixLen)
                                {
                                    var bbb = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    packinfoSuffix += bbb;
                                }
                            }
                        }
                        // NULs and spaces are stripped only after slicing, so padding inside
                        // either half does not move the 20-character split.
                        packinfoPrefix = packinfoPrefix.Replace("\0",  "").Replace(" ", "");
                        if (hasSuffix)
                        {
                            packinfoSuffix = packinfoSuffix.Replace("\0",  "").Replace(" ", "");
                            BmsInstance.PACKInfo = packinfoSuffix;
                        }

                        BmsInstance.BMSInfo = packinfoPrefix;
                    }
                    break;
                // Reply to 0xA1, one stored history record per packet. An empty payload marks the
                // end of the records and clears IsReadBoardRecords. A null payload or any parse
                // exception clears it in the same way.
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
                            byte[] sbs = _rpack.Bytes;
                            SinglePackData aa = new SinglePackData();
                            aa.PackNo = 1;
                            int j = 0;
                            string aaMea = string.Empty;
                            // The timestamp takes six bytes: a year counted from 2000, then month,
                            // day, hour, minute and second. Each number is printed without zero
                            // padding, so a minute byte of 5 prints as 5, not 05 as in the 0xB1
                            // reply.
                            aaMea += (sbs[j++] + 2000).ToString();
                            aaMea += "-";
                            aaMea += sbs[j++].ToString();
                            aaMea += "-";
                            aaMea += sbs[j++].ToString();
                            aaMea += " ";
                            aaMea += sbs[j++].ToString();
                            aaMea += ":";
                            aaMea += sbs[j++].ToString();
                            aaMea += ":";
                            aaMea += sbs[j++].ToString();
                            aa.DataTime = aaMea;
                            // Index numbers this record one past the rows BoardData held when the
                            // packet was parsed.
                            aa.Index = BmsInstance.BoardData.Count() + 1;
                            // A count byte comes before the cell voltages, and each voltage is two
                            // bytes, big-endian, so 0x0C 0xE4 gives 3300. Temperatures follow with
                            // their own count byte and are converted as (raw - 2730) / 10, so 2980
                            // gives 25.
                            var singleCellCount = sbs[j++];
                            for (int i = 0; i < singleCellCount; i++)
                            {
                                aa.SingleBMSVoltages.Add((sbs[j++] << 8) + sbs[j++]);
                            }
                            var TemperatrueCount = sbs[j++];
                            for (int i = 0; i < TemperatrueCount; i++)
                            {
                                ushort value = (ushort)((sbs[j++] << 8) + sbs[j++]);
                                var c = (double)(value - 2730) / 10.0;
                                aa.Temperatures.Add(c);
                            }
                            // Current is read as a signed 16-bit value before dividing by 100, so
                            // 0xFF 0x38 gives -200 and then -2.0. Total voltage is unsigned and
                            // divided by 1000. Both capacities are multiplied by 10.
                            aa.Current = ((short)((sbs[j++] << 8) + sbs[j++])) / 100.0;
                            aa.TotalVoltage = ((sbs[j++] << 8) + sbs[j++]) / 1000.0;
                            aa.RemainingCapacity = ((sbs[j++] << 8) + sbs[j++]) * 10;
                            aa.FullCapacity = ((sbs[j++] << 8) + sbs[j++]) * 10;
                            // SOC is the remaining-to-full ratio as a percentage rounded to a
                            // whole number, then clamped into 0 to 100.
                            var soc = Math.Round((aa.RemainingCapacity / aa.FullCapacity) * 100, 0);
                            if (soc > 100)
                            {
                                soc = 100;
                            }
                            if (soc < 0)
                            {
                                soc = 0;
                            }
                            aa.SOC = soc;

                            // Five status bytes always follow: protect1, protect2, fault1, alarm1
                            // and alarm2. After them each byte is read only if the payload still
                            // has it, and stays 0 otherwise. The two bytes after protect3 are
                            // stepped over without being used.
                            byte protect1 = sbs[j++];
                            byte protect2 = sbs[j++];
                            byte fault1 = sbs[j++];
                            byte alarm1 = sbs[j++];
                            byte alarm2 = sbs[j++];
                            byte protect3 = 0;
                            // sbs.Count() >= j + 1 holds exactly when index j is still inside the
                            // payload.
                            if (sbs.Count() >= j + 1)
                            {
                                protect3 = sbs[j++];
                            }
                            j++; j++;
                            byte fault2 = 0;
                            if (sbs.Count() >= j + 1)
                            {
                                fault2 = sbs[j++];
                            }
                            byte fault3 = 0;
                            if (sbs.Count() >= j + 1)
                            {
                                fault3 = sbs[j++];
                            }
                            byte status1 = 0;
                            if (sbs.Count() >= j + 1)
                            {
                                status1 = sbs[j++];
                            }
                            byte status2 = 0;
                            if (sbs.Count() >= j + 1)
                            {
                                status2 = sbs[j++];
                            }
                            // Max and Min need at least one cell. A record with a cell count of 0
                            // throws here and ends the read through the catch below.
                            aa.SingleMaxVoltage = aa.SingleBMSVoltages.Max();
                            aa.SingleMinVoltage = aa.SingleBMSVoltages.Min();
                            aa.SingleVoltageDiff = aa.SingleMaxVoltage - aa.SingleMinVoltage;
                            aa.ErrMsg = GetFaultStr(fault1, fault2, fault3);
                            // Here GetProtectStr receives protect3 as its third argument and null
                            // as its fourth.
                            aa.ProtectMsg = GetProtectStr(protect1, protect2, protect3, null);
                            aa.WarnningMsg = GetAlarmStr(alarm1, alarm2);
                            aa.RecordReason = GetStatusStr(status1, status2);
                            // The history grid's columns are built from the first record parsed
                            // while isGenedSaveRecordsCloumn is false. The GenBoardColumn message
                            // carries that record's cell and temperature counts.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(aa.SingleBMSVoltages.Count(), aa.Temperatures.Count()), "GenBoardColumn");
                            }
                            // BoardData is bound to the view, so the record is added on the
                            // dispatcher. ScrollLast1 is sent from the same callback, which
                            // guarantees the new row exists when the scroll request goes out.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(aa);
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
                // Reply to 0xB1, the unit's clock. It uses six bytes: a year counted from 2000,
                // then month, day, hour, minute and second. Every field after the year is padded
                // to two digits with "D2", so a month byte of 3 prints as 03. It also raises the
                // success banner.
                case 0xB1:
                    if (_rpack.Bytes != null)//时间
                    {
                        GlobalMaster.RestoreStatus();
                        var aas = _rpack.Bytes;
                        string ttt = string.Empty;
                        ttt += (aas[0] + 2000).ToString();
                        ttt += "-";
                        ttt += aas[1].ToString("D2");
                        ttt += "-";
                        ttt += aas[2].ToString("D2");
                        ttt += " ";
                        ttt += aas[3].ToString("D2");
                        ttt += ":";
                        ttt += aas[4].ToString("D2");
                        ttt += ":";
                        ttt += aas[5].ToString("D2");
                        BmsInstance.BMSTime = ttt;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xD0 starts the parameter sequence, whose replies are 0xD0 to 0xE7 plus 0xA0,
                // 0xA8, 0xAE, 0xAF, 0xB5 and 0xB6. A write reply only sets "Writing(n/15)". A read
                // reply parses its block and sets "Reading(n/15)". A nonzero result code shows the
                // error banner for two seconds. The status text is still advanced and read replies
                // still parse their payload.
                case 0xD0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)
                        {
                            // ShowExecuting is cleared inside the task, right before the error
                            // flag is raised, so the busy indicator and the error banner are not
                            // both set.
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
                // Reply to 0xD1, step 1 of the sequence (0xD0 is its write). The steps do not
                // follow command order: 0xD2/0xD3 is step 2, 0xD6/0xD7 step 3, 0xD4/0xD5 step 4,
                // 0xD8/0xD9 step 5, 0xDA/0xDB step 6, 0xE2/0xE3 step 7, 0xAE/0xAF step 8 and
                // 0xDC/0xDD step 9. Then 0xDE/0xDF is step 10, 0xE4/0xE5 step 11, 0xB5/0xB6 step
                // 12, 0xA8/0xA0 step 13 and 0xE0/0xE1 step 14. 0xE6/0xE7 closes the sequence.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(1/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // The nine-byte layout is an enable byte (nonzero means enabled), then
                        // big-endian 16-bit warning, protection and recovery values, then a delay
                        // byte. Each 16-bit value is divided by 1000 and shown with three
                        // decimals, so 0x0E 0x42 gives 3650 and "3.650". The delay byte is
                        // multiplied by 100, so 20 gives "2000". These fill FormCfg1[0].
                        BmsInstance.FormCfg1[0].IsEnable = datag1[indexG1++] != 0;
                        ushort g1AlarmDianya = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(g1AlarmDianya / 1000.0, 3).ToString("F3"));
                        ushort g1ProtectDianya = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(g1ProtectDianya / 1000.0, 3).ToString("F3"));
                        ushort g1RecoverDianya = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(g1RecoverDianya / 1000.0, 3).ToString("F3"));
                        byte g1ProtectTime = datag1[indexG1++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((g1ProtectTime * 100) + "");
                    }
                    break;
                // Write reply for step 2, whose read is 0xD3.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(2/15)";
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
                        // Step 2 read: same nine-byte layout and scaling as 0xD1, written to
                        // FormCfg1[1].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        BmsInstance.FormCfg1[1].IsEnable = datag1[indexG1++] != 0;
                        ushort soc = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(soc / 1000.0, 3).ToString("F3"));
                        ushort socP = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(socP / 1000.0, 3).ToString("F3"));
                        ushort socRecover = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(socRecover / 1000.0, 3).ToString("F3"));
                        byte socProtecttime = datag1[indexG1++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((socProtecttime * 100) + "");
                    }
                    break;
                // Write reply for step 4, whose read is 0xD5.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(4/15)";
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
                        // Step 4 read: same layout and scaling as 0xD1, written to FormCfg1[2].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(4/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        BmsInstance.FormCfg1[2].IsEnable = datag1[indexG1++] != 0;
                        ushort acin = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(acin / 1000.0, 3).ToString("F3"));
                        ushort acinP = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(acinP / 1000.0, 3).ToString("F3"));
                        ushort acinRecover = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(acinRecover / 1000.0, 3).ToString("F3"));
                        byte protectTime = datag1[indexG1++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((protectTime * 100) + "");
                    }
                    break;
                // Write reply for step 3, whose read is 0xD7.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(3/15)";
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
                        // Step 3 read: same layout and scaling as 0xD1, written to FormCfg1[3].
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        BmsInstance.FormCfg1[3].IsEnable = datag1[indexG1++] != 0;
                        ushort charge = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(charge / 1000.0, 3).ToString("F3"));
                        ushort chargeP = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(chargeP / 1000.0, 3).ToString("F3"));
                        ushort chargeR = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(chargeR / 1000.0, 3).ToString("F3"));
                        byte chargeT = datag1[indexG1++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((chargeT * 100) + "");
                    }
                    break;
                // Write reply for step 5, whose read is 0xD9.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(5/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(5/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Step 5 read. An enable byte comes first, then two big-endian 16-bit
                        // values stored unscaled in BmsCfgs[0].Configs[0] and Configs[1]. A final
                        // byte multiplied by 100 goes to Configs[2], so 30 gives 3000.
                        BmsInstance.BmsCfgs[0].IsEnable = datag1[indexG1++] != 0;
                        ushort lowBalanceV = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(lowBalanceV);
                        ushort lowBalanceSpacev = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(lowBalanceSpacev);
                        byte balanceMaxTime = datag1[indexG1++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(balanceMaxTime * 100);
                    }
                    break;
                // Write reply for step 6, whose read is 0xDB.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(6/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(6/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Step 6 read. The two 16-bit values are signed and stored as absolute
                        // values, so 0xFF 0x38 (-200) and 0x00 0xC8 (200) both store 200. The time
                        // byte is multiplied by 100. These fill BmsCfgs[2].Configs[0] to
                        // Configs[2].
                        BmsInstance.BmsCfgs[2].IsEnable = datag1[indexG1++] != 0;
                        short commandCha = (short)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(commandCha));
                        short commandDis = (short)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(commandDis));
                        byte commandTime = datag1[indexG1++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(commandTime * 100);
                    }
                    break;
                // Write reply for step 9, whose read is 0xDD.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(9/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(9/15)";
                        byte[] datag1e24 = _rpack.Bytes;
                        int indexg1e24 = 0;
                        // Step 9 read. One enable byte serves both FormCfg2[0] and FormCfg2[2],
                        // and six 16-bit temperatures follow, three for each group. Each is
                        // divided by 10, rounded to two decimals, has 273 subtracted and is
                        // printed with two decimals. So 3231 gives 323.1 - 273, shown as "50.10",
                        // and 2630 gives "-10.00".
                        BmsInstance.FormCfg2[0].IsEnable = datag1e24[indexg1e24++] != 0;
                        ushort mosAlarmt = (ushort)((datag1e24[indexg1e24++] << 8) + datag1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(mosAlarmt / 10.0, 2) - 273).ToString("F2"));
                        ushort mosProtectt = (ushort)((datag1e24[indexg1e24++] << 8) + datag1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(mosProtectt / 10.0, 2) - 273).ToString("F2"));
                        ushort mosRecoverT = (ushort)((datag1e24[indexg1e24++] << 8) + datag1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(mosRecoverT / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort envAlarmt = (ushort)((datag1e24[indexg1e24++] << 8) + datag1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(envAlarmt / 10.0, 2) - 273).ToString("F2"));
                        ushort envProtectt = (ushort)((datag1e24[indexg1e24++] << 8) + datag1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(envProtectt / 10.0, 2) - 273).ToString("F2"));
                        ushort mnevRecoverT = (ushort)((datag1e24[indexg1e24++] << 8) + datag1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(mnevRecoverT / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write reply for step 10, whose read is 0xDF.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(10/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(10/15)";
                        byte[] mosg1e24 = _rpack.Bytes;
                        int indexg1e24 = 0;
                        // Step 10 read: same layout and temperature conversion as 0xDD. The first
                        // three values go to FormCfg2[1], and the last three to FormCfg2[3], which
                        // also copies FormCfg2[1]'s enable flag.
                        BmsInstance.FormCfg2[1].IsEnable = mosg1e24[indexg1e24++] != 0;
                        ushort mosAlarm = (ushort)((mosg1e24[indexg1e24++] << 8) + mosg1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(mosAlarm / 10.0, 2) - 273).ToString("F2"));
                        ushort mosProtect = (ushort)((mosg1e24[indexg1e24++] << 8) + mosg1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(mosProtect / 10.0, 2) - 273).ToString("F2"));
                        ushort mosRecover = (ushort)((mosg1e24[indexg1e24++] << 8) + mosg1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(mosRecover / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort envAlarm = (ushort)((mosg1e24[indexg1e24++] << 8) + mosg1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(envAlarm / 10.0, 2) - 273).ToString("F2"));
                        ushort envProtect = (ushort)((mosg1e24[indexg1e24++] << 8) + mosg1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(envProtect / 10.0, 2) - 273).ToString("F2"));
                        ushort envRecover = (ushort)((mosg1e24[indexg1e24++] << 8) + mosg1e24[indexg1e24++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(envRecover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                // Write reply for step 7, whose read is 0xE3.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(7/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(7/15)";
                        byte[] datag1es24 = _rpack.Bytes;
                        int indexg1e24 = 0;
                        // Step 7 read, with no enable byte. A signed 16-bit value is stored as its
                        // absolute value in BmsCfgs[2].Configs[3]. A time byte multiplied by 25,
                        // not 100, goes to Configs[4], so a byte of 8 gives 200.
                        short commandCha2 = (short)((datag1es24[indexg1e24++] << 8) + datag1es24[indexg1e24++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(commandCha2));
                        byte commandTime2 = datag1es24[indexg1e24++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(commandTime2 * 25);
                    }
                    break;
                // Write reply for step 11, whose read is 0xE5.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(11/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(11/15)";
                        byte[] datag1e24 = _rpack.Bytes;
                        int indexg1e24 = 0;
                        // Step 11 read. Only the first payload byte is used, multiplied by 25, so
                        // 4 stores 100 in BmsCfgs[2].Configs[5].
                        byte recoverDelayFromCom = datag1e24[indexg1e24];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(recoverDelayFromCom * 25);
                    }
                    break;
                // Write reply for step 13, whose read is 0xA0.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(13/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Step 13 read, with no enable byte. A 16-bit value is divided by 1000 and
                        // passed as a double, so 3400 gives 3.4, into BmsCfgs[3].Configs[2]. A raw
                        // 16-bit value goes to Configs[3].
                        ushort Vreset = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(Vreset / 1000.0);
                        ushort RFonResetTime = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(RFonResetTime);
                    }
                    break;
                // Write reply for step 12, whose read is 0xB6.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(12/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Step 12 read: same two-value layout as 0xA0, filling
                        // BmsCfgs[3].Configs[0] with the value over 1000 and Configs[1] with the
                        // raw value.
                        ushort Vprotect = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(Vprotect / 1000.0);
                        ushort ProtectOnTime = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(ProtectOnTime);
                    }
                    break;
                // Write reply for step 8, whose read is 0xAF.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(8/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Step 8 read. A 16-bit value over 1000 goes to BmsCfgs[1].Configs[0] and
                        // a raw 16-bit value to Configs[1]. The final byte is stored unscaled in
                        // Configs[2], unlike the time bytes multiplied by 100 in the 0xD1 to 0xDB
                        // replies.
                        ushort VunderProtect = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(VunderProtect / 1000.0);
                        ushort ProtectOnTimeU = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(ProtectOnTimeU);
                        byte UnderProtectTime = datag1[indexG1++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(UnderProtectTime);
                    }
                    break;
                // Write reply for step 14, whose read is 0xE1.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(14/15)";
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(14/15)";
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Step 14 read: one group, FormCfg2[4], with an enable byte and three
                        // temperatures converted as in 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = datag1[indexG1++] != 0;
                        ushort env1Alarm = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(env1Alarm / 10.0, 2) - 273).ToString("F2"));
                        ushort env1Protect = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(env1Protect / 10.0, 2) - 273).ToString("F2"));
                        ushort env11Recover = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(env11Recover / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // 0xE6 is the final write reply. ShowExecuting is cleared at once whatever
                        // the result code, and ReadStatu is emptied instead of getting a step
                        // label.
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
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        // 0xE7 is the final read reply and also empties ReadStatu.
                        BmsInstance.ReadStatu = string.Empty;
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // FormCfg2[6] is filled first, and FormCfg2[5] then takes FormCfg2[6]'s
                        // enable flag along with the last three temperatures. All use the 0xDD
                        // conversion.
                        BmsInstance.FormCfg2[6].IsEnable = datag1[indexG1++] != 0;
                        ushort AlarmEnvT = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(AlarmEnvT / 10.0, 2) - 273).ToString("F2"));
                        ushort ProtectEnvT = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(ProtectEnvT / 10.0, 2) - 273).ToString("F2"));
                        ushort RecoverEnvT = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(RecoverEnvT / 10.0, 2) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort AlarmEnvHighT = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(AlarmEnvHighT / 10.0, 2) - 273).ToString("F2"));
                        ushort ProtectEnvHighT = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(ProtectEnvHighT / 10.0, 2) - 273).ToString("F2"));
                        ushort RecoverEnvHighT = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(RecoverEnvHighT / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0xA6: three big-endian 16-bit delays, each multiplied by 10,
                        // into SystemCfgs[5].Configs[0] to Configs[2]. So 0x00 0x32 gives 500. No
                        // result code is checked here, so the success banner shows whenever a
                        // payload arrives.
                        ushort chargeDelay = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = chargeDelay * 10;
                        ushort dischargeDelay = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = dischargeDelay * 10;
                        ushort ShutDelay = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = ShutDelay * 10;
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
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0xED: one raw 16-bit value into SystemCfgs[3].Configs[0],
                        // followed by the success banner.
                        ushort batte = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = batte;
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
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0xEB. Only a payload of exactly three bytes is taken, read as
                        // the CAN protocol, the RS485 protocol and the mode. Any other length sets
                        // all three to -1.
                        if (datag1.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = datag1[indexG1++];
                            BmsInstance.ProtocolSetting.RS485Protocol = datag1[indexG1++];
                            BmsInstance.ProtocolSetting.Mode = datag1[indexG1++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0xF0: one raw 16-bit value into SystemCfgs[1].Configs[3]. No
                        // banner is shown.
                        ushort TMOSBackLightPower = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.SystemCfgs[1].Configs[3].SetValue = TMOSBackLightPower;
                    }
                    break;
                case 0xF2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0xF2: one raw 16-bit value into SystemCfgs[0].Configs[2]. No
                        // banner is shown.
                        ushort TMOSBackLightPower = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.SystemCfgs[0].Configs[2].SetValue = TMOSBackLightPower;
                    }
                    break;
                case 0xF4:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        // Reply to 0xF4. The whole payload is decoded as ASCII, and NULs and
                        // spaces are removed before the text is stored.
                        string msg = Encoding.ASCII.GetString(datag1);
                        msg = msg.Replace("\0", "").Replace(" ", "");
                        BmsInstance.SystemCfgs[7].Configs[2].SetStrValue = msg;
                    }
                    break;
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0x60: a count byte and that many protocol serial bytes for CAN,
                        // then the same for RS485. The payload 02 01 05 01 03 adds CAN serials 1
                        // and 5 and RS485 serial 3. Items are appended to whatever the two lists
                        // already hold, and their names are filled by the 0x61 reply.
                        byte CANProtocolNumber = datag1[indexG1++];
                        BmsInstance.CANProtocolNumber = CANProtocolNumber;
                        for (int i = 0; i < CANProtocolNumber; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(datag1[indexG1++]));
                        }
                        byte RS485ProtocolNumber = datag1[indexG1++];
                        BmsInstance.RS485ProtocolNumber = RS485ProtocolNumber;
                        for (int i = 0; i < RS485ProtocolNumber; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(datag1[indexG1++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0x61, the protocol names. It is used only when its count byte
                        // equals PACKCOMMAND[2]. PACKCOMMAND[1] of 1 selects the RS485 list and
                        // any other value the CAN list. PACKCOMMAND[0] of 0 selects the
                        // byte-by-byte ASCII path.
                        byte number = datag1[indexG1++];
                        bool isBDZL = _rpack.PACKCOMMAND[0] == 0;
                        if (number == _rpack.PACKCOMMAND[2])
                        {
                            var li = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < number; i++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name. A
                                // serial with no matching list item is skipped, but its name bytes
                                // are still consumed, so later entries stay aligned.
                                byte number1 = datag1[indexG1++];
                                string msg1 = "";
                                if (isBDZL)
                                {
                                    // Stops at the first NUL or at the end of the payload. The NUL
                                    // itself is consumed, so the next entry's serial byte is read
                                    // right after it.
                                    while (indexG1 < datag1.Length)
                                    {
                                        string c = Encoding.ASCII.GetString(datag1, indexG1++, 1);
                                        if (c == "\0")
                                            break;
                                        msg1 += c;
                                    }
                                }
                                else
                                {
                                    // 读取直到遇到 0x00 或数组结尾
                                    List<byte> rawBytes = new List<byte>();
                                    // Collects the raw name bytes up to the first NUL or the end
                                    // of the payload, consuming the NUL, so the bytes can be
                                    // decoded in one call.
                                    while (indexG1 < datag1.Length)
                                    {
                                        byte b = datag1[indexG1++];
                                        if (b == 0x00)
                                            break;
                                        rawBytes.Add(b);
                                    }

                                    // 自动检测编码（E4 代表 UTF-8，B7BF 代表 GB2312）
                                    if (BitConverter.ToString(rawBytes.ToArray()).Replace("-", "").StartsWith("E"))
                                    {
                                        // 合并所有非 0x00 的字节解码
                                        msg1 = Encoding.UTF8.GetString(rawBytes.ToArray());
                                    }
                                    else
                                    {
                                        // Reached when the first name byte is outside 0xE0 to
                                        // 0xEF, because the hex test only looks at the leading hex
                                        // digit. An empty name gives an empty hex string, lands
                                        // here and decodes to an empty string.
                                        msg1 = Encoding.GetEncoding("GB2312").GetString(rawBytes.ToArray());
                                    }
                                }
                                // Matches on ProtocolSerial and takes the first item with that
                                // serial.
                                var protocolItem = li.FirstOrDefault(n => n.ProtocolSerial == number1);
                                if (protocolItem != null)
                                {
                                    protocolItem.ProtocolName = msg1;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0x62, the current protocol selection, accepted only as exactly
                        // two bytes: a CAN serial and an RS485 serial. Each serial becomes the
                        // position of the first list item with that serial. CAN serial 5 with list
                        // serials [1, 5] stores 1, and a serial missing from the list leaves that
                        // setting unchanged. Mode is set to -2 in both branches, and other lengths
                        // also set both protocols to -1.
                        if (datag1.Length == 2)
                        {
                            byte canProtocol = datag1[indexG1++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == canProtocol)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte r485Protocol = datag1[indexG1++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == r485Protocol)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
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
                case 0x64://内部GSM模块
                    if (_rpack.Bytes != null)
                    {
                        // 0x64, and the 0x66, 0x67, 0x80 and 0x6B replies after it, reset the
                        // selected pack's communication counter and set Analysed before checking
                        // anything. None of them call RestoreStatus. A nonzero result code shows
                        // the error banner and returns without parsing.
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
                            return;
                        }
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // A first byte of 0x01 means a full status follows. Otherwise the same
                        // byte tells "unsupported" (0x00) apart from an error.
                        byte query = datag1[indexG1++];
                        if (query == 0x01)
                        {
                            // Status values 0 to 4 map to localized texts, and any other value
                            // stores the literal "Unknown".
                            byte gprsStatus = datag1[indexG1++];
                            switch (gprsStatus)
                            {
                                case 0:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                    break;
                                case 1:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                    break;
                                case 2:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                    break;
                                case 3:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                    break;
                                case 4:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                    break;
                                default:
                                    BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                    break;
                            }
                            // Six device ID bytes are printed as uppercase hex without separators,
                            // so bytes 01 AB start the text as "01AB". Length-prefixed ASCII
                            // fields for ICCID and IMEI follow, then a CSQ byte printed as a
                            // decimal number, then length-prefixed IMSI and software version. Each
                            // length byte moves indexG1 past its field, so every later field
                            // depends on the earlier lengths.
                            byte[] deviceIdBytes = new byte[6];
                            Array.Copy(_rpack.Bytes, indexG1, deviceIdBytes, 0, 6);
                            string deviceId = BitConverter.ToString(deviceIdBytes).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = deviceId;
                            indexG1 += 6;
                            byte iccidLen = datag1[indexG1++];
                            // ICCID, IMEI and IMSI are trimmed at both ends after NUL removal,
                            // while the software version below has every space removed.
                            string iccidString = (Encoding.ASCII.GetString(_rpack.Bytes, indexG1, iccidLen) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = iccidString;
                            indexG1 += iccidLen;
                            byte imeiLen = datag1[indexG1++];
                            string imeiString = (Encoding.ASCII.GetString(_rpack.Bytes, indexG1, imeiLen) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = imeiString;
                            indexG1 += imeiLen;
                            byte csq = datag1[indexG1++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue =Convert.ToInt16(csq).ToString();
                            byte imsiLen = datag1[indexG1++];
                            string imsiString = (Encoding.ASCII.GetString(_rpack.Bytes, indexG1, imsiLen) ?? "").Replace("\0", "").Trim();
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = imsiString;
                            indexG1 += imsiLen;
                            byte softwareVersionLen = datag1[indexG1++];
                            string softwareVersionString = (Encoding.ASCII.GetString(_rpack.Bytes, indexG1, softwareVersionLen) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = softwareVersionString;

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (query == 0x00)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0x66:// 外置WIFI模块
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
                            return;
                        }
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0x66. A query flag of 1 is followed by a length byte and that
                        // many ASCII bytes, stored in SystemCfgs[9].Configs[0]. A flag of 0 shows
                        // the unsupported banner and any other value the error banner.
                        byte query = datag1[indexG1++];
                        if (query == 0x01)
                        {
                            byte csq = datag1[indexG1++];
                            string csq1 = (Encoding.ASCII.GetString(_rpack.Bytes, indexG1, csq) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = csq1;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (query == 0x00)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowUnSup = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowUnSup = false;
                            });
                        }
                        else
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                    }
                    break;
                case 0x67:// 蓝牙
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
                            return;
                        }
                        byte[] datag1 = _rpack.Bytes;
                        // Reply to 0x67, read at fixed positions. Byte 5 is the outcome: 0
                        // succeeds, 1 means unsupported and anything else is an error. Bytes 3 and
                        // 4 form a big-endian type, and byte 8 holds the signal value for types
                        // 0x0F04 and 0x0F05, so those need at least nine payload bytes.
                        if (datag1[5] == 0)//开关查询
                        {
                            var ty = (datag1[3] << 8) + datag1[4];
                            switch (ty)
                            {
                                // Type 0x0F03 carries no value and only raises the success banner.
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04:
                                    if (datag1[8] > 0)
                                    {
                                        // The signal is stored as the raw byte followed by "
                                        // dbm*(-1)", so 65 gives "65 dbm*(-1)". Type 0x0F04 writes
                                        // SystemCfgs[10] and type 0x0F05 writes SystemCfgs[11].
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = datag1[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else//rssi信号值为0代表该蓝牙未开放
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                case 0x0F05:
                                    if (datag1[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = datag1[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                    }
                                    break;
                                default:
                                    // Any other type value is reported with the error banner.
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
                            }
                        }
                        else if (datag1[5] == 1) //无效指令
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
                case 0x80://MCU信息读取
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
                            return;
                        }
                        byte[] datag1 = _rpack.Bytes;
                        int indexG1 = 0;
                        // Reply to 0x80. Byte 0 of 0x00 shows "external" and any other value
                        // "internal". Byte 1 of 0x00 shows "normal", otherwise "abnormal". Bytes 2
                        // and 3 form a big-endian 16-bit time stored as decimal text, so 0x01 0x2C
                        // gives "300".
                        BmsInstance.MCUFreqClockType =
                        datag1[indexG1++] == 0x00 ?
                        ResourceManager.Current.GetStringResourceByKey("external")
                        : ResourceManager.Current.GetStringResourceByKey("internal");

                        BmsInstance.AbnormalStatusOfMCU =
                        datag1[indexG1++] == 0x00 ?
                        ResourceManager.Current.GetStringResourceByKey("normal")
                        : ResourceManager.Current.GetStringResourceByKey("abnormal");

                        ushort time = (ushort)((datag1[indexG1++] << 8) + datag1[indexG1++]);
                        BmsInstance.InternalMCUOperatingTime = time.ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0x6B://MCU看门狗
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
                            return;
                        }
                        byte[] datag1 = _rpack.Bytes;
                        // Reply to 0x6B. A first byte of zero sets SystemCfgs[13].Configs[0]
                        // false, and any nonzero value sets it true.
                        if (datag1[0] == 0)
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].BValue = false;
                        }
                        else
                        {
                            BmsInstance.SystemCfgs[13].Configs[0].BValue = true;
                        }
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Catches every command byte not matched by another label. Its position before
                // case 0xFF does not matter, since C# matches case labels by value. A nonzero
                // result code shows the error banner and zero the success banner. A null payload
                // does nothing.
                default://非APP发送命令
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
                            return;
                        }
                        GlobalMaster.RestoreStatus();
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
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] databytes = _rpack.Bytes;
                            // Reply to 0xFF with result code 0. Only payloads longer than 25 bytes
                            // whose first byte is 0xE5 are judged. Their first 25 bytes are
                            // compared with the fixed searchKey sequence, giving the success
                            // banner on a match and the error banner otherwise. Other payloads, or
                            // a nonzero result code, raise no banner after RestoreStatus.
                            if (databytes.Length > 25 && databytes[0] == 0xE5)
                            {
                                byte[] searchKey = { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (databytes.Take(25).SequenceEqual(searchKey))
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

            }
        }

    }
}
