/*
 * Decodes reply frames from a battery management board on a serial link and turns each payload
 * into state on the shared BmsInstance. That state covers live pack readings, alarm and protection
 * flags, version and name strings, stored history records, threshold settings, protocol lists and
 * wireless module details. AnalyseData switches on the reply command byte, reads big-endian 16-bit
 * fields through a running offset, scales them and stores them. Changes to bound collections go to
 * the UI thread through DispatcherHelper, while scalar properties are set on the calling thread.
 * Some replies read lists filled by earlier ones: 0x44 needs the lists built by 0x42, and 0x61 and
 * 0x62 need the lists built by 0x60.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json.Linq;
using LorlaTec.Abstract;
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
using System.Threading.Tasks;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT010_BK_UART_HS001_V10 : RS232Protocal
    {
        /// <summary>
        /// Dispatches one received frame by _rpack.cmd. Almost every branch does nothing when Bytes
        /// is null. _rpack.num acts as a result code: in most setting branches a nonzero value
        /// triggers the ShowErr pulse, and 0x63 treats 9 as a fault. Live data is indexed with
        /// SelectPack - 1, so SelectPack is 1-based and must lie within MonitoringData. Only the
        /// 0x44 and 0xA1 branches catch exceptions. An index past the end of a short payload
        /// anywhere else propagates to the caller.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // Branches report completion in one of two ways. Most call GlobalMaster.RestoreStatus.
            // The 0x64, 0x66, 0x67, 0x68, 0x80 and 0xF0 branches instead zero the TaskManager
            // communication entry and set Analysed. No branch does both, so a new case has to pick
            // the path its caller waits for.
            switch (_rpack.cmd)
            {
                // For this reply, num 9 is treated as a fault and shown as a notice popup. Every
                // other num is treated as success. RestoreStatus runs in both paths before any
                // feedback is shown.
                case 0x63:
                    {
                        if (_rpack.num == 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // The popup is created through CheckBeginInvokeOnUI because WPF
                            // windows and notices must be built on the UI thread. The message
                            // joins the localized texts for the "Toggle" and "Fault" keys, and the
                            // title comes from the "SoftwareSetting" key.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                Panuon.UI.Silver.Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, Panuon.UI.Silver.MessageBoxIcon.Error);
                            });
                        }
                        else
                        {
                            GlobalMaster.RestoreStatus();
                            // The success pulse runs on a thread-pool task. ShowSuccess stays true
                            // for 1000 ms and is then cleared, so a bound indicator flashes once
                            // without blocking the receive path. The same pattern is used below
                            // for ShowErr and ShowUnSup, with a 2000 ms hold.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0x00:
                    {
                        // Payloads shorter than 20 bytes are ignored, and RestoreStatus is not
                        // called for them.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole buffer is decoded, not just its first 20 bytes. The result
                            // is stripped of NUL and space characters, and spaces inside the text
                            // are removed as well as padding, so "AB 12\0\0" becomes "AB12". The
                            // same stripping is used for every ASCII field in this method.
                            BmsInstance.OldProtocol = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                case 0x90://获取模块数
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Bytes[0] goes to InitPACKS as the count, so an empty payload throws
                            // here. InitPACKS runs before RestoreStatus, so an exception inside it
                            // leaves RestoreStatus uncalled.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                        break;
                    }
                case 0x42:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog decodes the raw payload using the reply address and
                            // InfoLen. Only its first pack entry, packs[0], is read in this
                            // branch.
                            PACKAnalog pACKAnalog = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // A null first entry sends the reply to the error path below: it is
                            // optionally logged and counted in errIndex.
                            if (pACKAnalog != null && pACKAnalog.packs[0] != null)
                            {
                                double cellVoltageSum = 0;
                                {
                                    // The replying address is recorded before any values are
                                    // stored, so CurrentAdr is set even if a later line throws.
                                    BmsInstance.CurrentAdr = _rpack.adr;
                                    foreach (double sbv in pACKAnalog.packs[0].SingleBatteryVoltages)
                                    {
                                        cellVoltageSum += sbv;
                                    }
                                    // Raw values are scaled. Total and independent voltages are
                                    // divided by 1000 and currents by 100, so a raw voltage of
                                    // 53250 becomes 53.25 and a raw current of -1500 becomes
                                    // -15.00. SOH, SOC, cycles and capacities are copied unscaled.
                                    // The sign of SelectCurrent is read later by the 0x44 branch
                                    // to set the charge and discharge flags.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = pACKAnalog.packs[0].PackAllVoltage / 1000d;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = pACKAnalog.packs[0].PackCurrent / 100d;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = pACKAnalog.packs[0].SOH;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = pACKAnalog.packs[0].SOC;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = pACKAnalog.packs[0].Cycles;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = pACKAnalog.packs[0].PackRemainingCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = pACKAnalog.packs[0].PackFullyCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = pACKAnalog.packs[0].IndependentVoltage / 1000d;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = pACKAnalog.packs[0].IndependentCurrent / 100d;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = pACKAnalog.packs[0].AllFullyCapacity;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = pACKAnalog.packs[0].AllRemainingCapacity;
                                }
                                //单体电压
                                {
                                    // The cell list and its min/max summary are rebuilt only when
                                    // BatteryNum is positive. A reply with zero cells leaves the
                                    // previous list and summary values as they were.
                                    if (pACKAnalog.packs[0].BatteryNum > 0)
                                    {
                                        // The collection is rebuilt inside CheckBeginInvokeOnUI
                                        // because it is bound to the view. The lambda reads
                                        // SelectPack when it runs, which can be later than when it
                                        // was queued.
                                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                        {
                                            // When cells already exist, their alarm and balance
                                            // states are saved first so the rebuild does not lose
                                            // what the last 0x44 reply set.
                                            if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                            {
                                                ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();
                                                ObservableCollection<bool> balanceds = new ObservableCollection<bool>();
                                                foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                                {
                                                    oldAlarms.Add(item.Alarm);
                                                    balanceds.Add(item.IsBalanced);
                                                }
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < pACKAnalog.packs[0].BatteryNum; i++)
                                                {
                                                    // Cell numbers are 1-based (i + 1). Saved states are
                                                    // reused only when the new cell count is not larger
                                                    // than the old list. For example, 16 old cells and
                                                    // 15 new ones keep the first 15 states, but 16 old
                                                    // and 17 new reset every cell to alarm 0 and not
                                                    // balanced. The next matching 0x44 reply overwrites
                                                    // these states.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[0].SingleBatteryVoltages[i], pACKAnalog.packs[0].BatteryNum <= oldAlarms.Count ? oldAlarms[i] : 0, pACKAnalog.packs[0].BatteryNum <= balanceds.Count ? balanceds[i] : false));
                                                }
                                            }
                                            else
                                            {
                                                // With an empty list, cells are created with the
                                                // two-argument constructor, which takes only the
                                                // number and voltage.
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                                for (int i = 0; i < pACKAnalog.packs[0].BatteryNum; i++)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(i + 1, pACKAnalog.packs[0].SingleBatteryVoltages[i]));
                                                }
                                            }
                                        });
                                        // Max and min are computed from the decoded array on the
                                        // calling thread, independent of the queued rebuild. These
                                        // summary values can therefore be updated before the view
                                        // shows the new cell list.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Max();

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = pACKAnalog.packs[0].SingleBatteryVoltages.Min();

                                        // Array.IndexOf returns the first matching position, and
                                        // adding 1 makes it a cell number. For voltages 3300,
                                        // 3350, 3350 the maximum 3350 is first found at index 1,
                                        // so MaxSingleIndex is 2.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;

                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(pACKAnalog.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;

                                        // The difference stays in the raw cell-voltage units
                                        // because it is not divided here. For 3350 and 3300 it is
                                        // 50.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                    }
                                }
                                //温度
                                if (pACKAnalog.packs[0].TemperatureNum > 0)
                                {
                                    // Temperatures are rebuilt on the UI thread in the same way as
                                    // cells, but only when TemperatureNum is positive. A zero
                                    // count keeps the old entries.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            // Unlike cells, alarms are kept per index whenever i
                                            // is below the old count. Going from 6 to 7 sensors
                                            // keeps the first 6 alarms and gives the new entry
                                            // alarm 0.
                                            ObservableCollection<PACKData.AlarmEnum> oldAlarms = new ObservableCollection<PACKData.AlarmEnum>();

                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                            {
                                                oldAlarms.Add(item.Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // The last two entries get the MOS and environment
                                            // labels. Earlier entries get the localized header
                                            // plus a 1-based number. With TemperatureNum 6,
                                            // entries 0 to 3 become header1 to header4, entry 4 is
                                            // MOS and entry 5 is environment. With TemperatureNum
                                            // 1, only the environment entry is made.
                                            for (int i = 0; i < pACKAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    // Each reading is converted as (raw - 2730) * 0.1
                                                    // and rounded to one decimal. Raw 2980 gives 25.0
                                                    // and raw 2630 gives -10.0.
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1), i < oldAlarms.Count() ? oldAlarms[i] : 0));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            // This is the same labelling as above, but it uses the
                                            // constructor without an alarm because there are no
                                            // previous entries to carry over.
                                            for (int i = 0; i < pACKAnalog.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == pACKAnalog.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((pACKAnalog.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry
                                // after its scalar fields are set. The queued list rebuilds may
                                // still be waiting on the UI thread at this point.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Logging happens only when the system config enables it. errIndex
                                // counts every rejected frame whether or not it is logged.
                                // RestoreStatus is not called on this path.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        break;
                    }
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        // The whole alarm decode is inside try. A malformed payload, or an index
                        // past the end of a list, is therefore logged and counted in errIndex
                        // instead of propagating out of AnalyseData.
                        try
                        {
                            // PACKAlarms decodes the payload in the same way as PACKAnalog, and
                            // only packs[0] is used.
                            PACKAlarms packAlarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (packAlarms != null && packAlarms.packs[0] != null)
                            {
                                BmsInstance.VAlarm = packAlarms.packs[0].PACKAllVoltage;
                                // The two equalisation bytes are expanded into one balance flag
                                // per cell by BalancedStatus2Array. The flags are then read by
                                // cell index in the loop below.
                                bool[] balanceds = BalancedStatus2Array(new byte[] { packAlarms.packs[0].EqualisationStates1, packAlarms.packs[0].EqualisationStates2 });
                                // Alarms are copied only when the cell list built by the last 0x42
                                // reply has exactly as many entries as the alarm array. Any
                                // mismatch leaves every cell alarm and balance flag untouched. The
                                // balanceds array is read with the same index, so it must hold at
                                // least that many flags.
                                if (packAlarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == packAlarms.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = packAlarms.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = balanceds[i];
                                    }
                                }
                                // The same exact-count rule applies to temperatures. The alarm
                                // array order must match the list order, including the trailing
                                // MOS and environment entries.
                                if (packAlarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == packAlarms.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < packAlarms.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = packAlarms.packs[0].TemperatureAlarms[i];
                                    }
                                }
                                // Each flag is one bit tested with a mask. For example,
                                // InstructionsStates 0x26 sets the charge MOS (0x02), the
                                // discharge MOS (0x04) and ACin (0x20) to on, and leaves the
                                // heater (0x80) and Limit (0x01) off.
                                BmsInstance.PackStates.FullyCharge = (packAlarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                                BmsInstance.PackStates.BTStatus = (packAlarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                                BmsInstance.PackStates.WIFIStatus = (packAlarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                                BmsInstance.PackStates.UpdateChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((packAlarms.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((packAlarms.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (packAlarms.packs[0].InstructionsStates & 0x20) == 0x20;
                                BmsInstance.PackStates.Limit = (packAlarms.packs[0].InstructionsStates & 0x01) == 0x01;
                                // The ControlStates bits 0x20 and 0x10 are inverted: a set bit
                                // disables the LED alarm or the limit option. ControlStates 0x41
                                // therefore gives system lock on, LED alarm enabled, limit enabled
                                // and beep enabled.
                                BmsInstance.PackStates.UpdateSystemLockEnable((packAlarms.packs[0].ControlStates & 0x40) == 0x40);
                                // Charge and discharge direction come from the sign of the current
                                // stored by the last 0x42 reply, not from this payload. A current
                                // of exactly zero clears both flags.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0 ? true : false;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0 ? true : false;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((packAlarms.packs[0].ControlStates & 0x20) == 0x20));
                                BmsInstance.PackStates.UpdateLimitEnable(!((packAlarms.packs[0].ControlStates & 0x10) == 0x10));
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((packAlarms.packs[0].ControlStates & 0x01) == 0x01);

                                // The fault, protection and warning texts are built from the
                                // status bytes and stored per pack at SelectPack - 1. They are
                                // then copied to the Current properties that the view shows. Here
                                // GetProtectStr receives four bytes, while the history branch
                                // passes three.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(packAlarms.packs[0].ErrStates, packAlarms.packs[0].ErrStates2);
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(packAlarms.packs[0].ProtectStates1, packAlarms.packs[0].ProtectStates2, packAlarms.packs[0].InstructionsStates, packAlarms.packs[0].ProtectStates3);
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(packAlarms.packs[0].AlarmStates1, packAlarms.packs[0].AlarmStates2);

                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                                // DefaultStatus acts as a one-shot flag. After it is set, the
                                // first successful alarm reply copies the inverted 0x08 bit of
                                // ControlStates into the system config entry with that key, and
                                // then clears the flag so later replies do not overwrite user
                                // changes.
                                if (DefaultStatus)
                                {
                                    GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((packAlarms.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                                // RestoreStatus is called only when the decode succeeds. Both
                                // failure paths count the frame in errIndex instead.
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
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                // ex is never null inside a catch, so ex?.ToString() always
                                // appends the full exception text.
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex?.ToString());
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                case 0xC1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The version is read from a fixed 20-byte field. A payload shorter
                            // than 20 bytes makes GetString throw out of this branch after
                            // RestoreStatus has already run.
                            string softwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = softwareVersion;
                        }
                        break;
                    }
                case 0xC6:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes hold the hardware version and everything before
                            // them holds the software version. A 30-byte payload gives bytes 0 to
                            // 19 for software and 20 to 29 for hardware. Fewer than 10 bytes give
                            // a negative length, and GetString throws.
                            int softwareVersionLength = _rpack.Bytes.Length - 10;
                            string softwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, 0, softwareVersionLength) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = softwareVersion;
                            string hardwareVersion = (System.Text.Encoding.ASCII.GetString(_rpack.Bytes, softwareVersionLength, 10) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = hardwareVersion;
                        }
                        break;
                    }
                case 0xC2:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The character count is half of InfoLen. The first 20 characters form
                            // the BMS name and any remaining characters form the pack name.
                            // InfoLen 80 gives 40 characters, split 20 and 20. InfoLen 40 gives 20
                            // characters, so havePACKName stays false and PACKInfo keeps its
                            // previous value.
                            int byteCount = _rpack.InfoLen / 2;
                            bool havePACKName = false;
                            int packNameLen = byteCount - 20;
                            byte[] packBytes = new byte[Math.Max(packNameLen, 0)];
                            string bmsNameStr = string.Empty;
                            string packNameStr = string.Empty;
                            for (int i = 0; i < byteCount; i++)
                            {
                                if (i <= 19)
                                {
                                    // Each pass decodes the whole buffer as ASCII and takes the
                                    // single character at position i. The buffer therefore has to
                                    // hold at least byteCount bytes, or Substring throws.
                                    string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    bmsNameStr += character;
                                }
                                else
                                {
                                    havePACKName = true;
                                    if (i - 20 < packNameLen)
                                    {
                                        string character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        packNameStr += character;
                                    }
                                }
                            }

                            // The BMS name is always replaced, while the pack name is written only
                            // when the reply reached past the 20th character.
                            bmsNameStr = bmsNameStr.Replace("\0", "").Replace(" ", "");
                            if (havePACKName)
                            {
                                packNameStr = packNameStr.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = packNameStr;
                            }
                            BmsInstance.BMSInfo = bmsNameStr;
                        }
                        break;
                    }
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload marks the end of the stored history. Clearing
                            // IsReadBoardRecords stops the reading loop, and the break leaves the
                            // switch before the parse below.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                SinglePackData data = new SinglePackData();
                                // Each history record is tagged as pack 1, whatever address it
                                // came from.
                                data.PackNo = 1;
                                int ptr = 0;
                                string timeStr = string.Empty;
                                // Six time bytes follow in order: year offset by 2000, then month,
                                // day, hour, minute and second. They are joined without zero
                                // padding, so a month byte of 3 is written as 3, not 03, unlike
                                // the 0xB1 branch.
                                timeStr += _rpack.Bytes[ptr++] + 2000;
                                timeStr += "-";
                                timeStr += _rpack.Bytes[ptr++];
                                timeStr += "-";
                                timeStr += _rpack.Bytes[ptr++];
                                timeStr += " ";
                                timeStr += _rpack.Bytes[ptr++];
                                timeStr += ":";
                                timeStr += _rpack.Bytes[ptr++];
                                timeStr += ":";
                                timeStr += _rpack.Bytes[ptr++];
                                data.DataTime = timeStr;
                                // Index is the 1-based position the record will take, computed
                                // from the count at decode time. The actual add is queued to the
                                // UI thread further down.
                                data.Index = BmsInstance.BoardData.Count + 1;


                                // The cell block is a count byte followed by that many big-endian
                                // pairs. C# evaluates the two ptr++ reads left to right, so the
                                // high byte is read first: 0x0C then 0xE4 gives 3300.
                                int count = _rpack.Bytes[ptr++];
                                for (int j = 0; j < count; j++)
                                {
                                    data.SingleBMSVoltages.Add((UInt16)(_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]);
                                }
                                count = _rpack.Bytes[ptr++];
                                for (int i = 0; i < count; i++)
                                {
                                    // Temperatures use the 2730 offset and a factor of 1/10
                                    // without rounding, so raw 2980 gives 25.0.
                                    double temperature = (((UInt16)(_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) - 2730) / 10.00;
                                    data.Temperatures.Add(temperature);
                                }
                                // The Int16 cast keeps the sign of the current: 0xFF 0x9C is -100,
                                // which becomes -1.00. The other fields are unsigned.
                                data.Current = (Int16)((_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) / 100.00;
                                data.TotalVoltage = ((UInt16)(_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) / 1000.00;
                                // Both capacities are stored as ten times their raw value, so raw
                                // 1000 becomes 10000. The same factor on both leaves their ratio
                                // unchanged for SOC.
                                data.RemainingCapacity = ((UInt16)(_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) * 10;
                                data.FullCapacity = ((UInt16)(_rpack.Bytes[ptr++] << 8) + _rpack.Bytes[ptr++]) * 10;
                                // SOC is the remaining-to-full ratio as a rounded percentage,
                                // clamped into 0 to 100 so that odd record values cannot show
                                // outside that range.
                                double soc = Math.Round((data.RemainingCapacity / data.FullCapacity) * 100d);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                data.SOC = soc;
                                // Five status bytes follow in a fixed order: two protection bytes,
                                // one fault byte and two warning bytes.
                                byte protectStates1 = _rpack.Bytes[ptr++];
                                byte protectStates2 = _rpack.Bytes[ptr++];
                                byte faultStates = _rpack.Bytes[ptr++];
                                byte alarmStates1 = _rpack.Bytes[ptr++];
                                byte alarmStates2 = _rpack.Bytes[ptr++];
                                byte instructionStates = 0;
                                // The last protection byte is optional. When the record ends after
                                // alarmStates2, instructionStates stays 0.
                                if (_rpack.Bytes.Count() >= ptr + 1)
                                {
                                    instructionStates = _rpack.Bytes[ptr++];
                                }
                                // A record with zero cells makes Max throw. The catch below then
                                // ends record reading, just as it does for a truncated record.
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                // History records carry one fault byte, so 0 is passed for the
                                // second one.
                                data.ErrMsg = GetFaultStr(faultStates, 0);
                                data.ProtectMsg = GetProtectStr(protectStates1, protectStates2, instructionStates);
                                data.WarnningMsg = GetAlarmStr(alarmStates1, alarmStates2);

                                // While the record columns have not been generated, each record
                                // asks the view to build columns sized by its cell and temperature
                                // counts.
                                if (BmsInstance.isGenedSaveRecordsCloumn == false)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The record is added on the UI thread because BoardData is bound
                                // to the view. ScrollLast1 is sent after the add so the list
                                // scrolls to the newest row.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(data);
                                    Messenger.Default.Send<object>(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception, such as an index past the end of a short record,
                                // ends history reading rather than skipping just the bad record.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            // A null payload also ends history reading. Unlike the empty-payload
                            // case, RestoreStatus is not called here.
                            BmsInstance.IsReadBoardRecords = false;
                            break;
                        }
                        break;
                    }
                case 0xB1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            string timeStr = string.Empty;

                            // The clock reply uses the same six-byte layout as history records,
                            // but pads every field after the year to two digits with "D2", so 3
                            // becomes 03.
                            timeStr += _rpack.Bytes[0] + 2000;
                            timeStr += "-";
                            timeStr += _rpack.Bytes[1].ToString("D2");
                            timeStr += "-";
                            timeStr += _rpack.Bytes[2].ToString("D2");
                            timeStr += " ";
                            timeStr += _rpack.Bytes[3].ToString("D2");
                            timeStr += ":";
                            timeStr += _rpack.Bytes[4].ToString("D2");
                            timeStr += ":";
                            timeStr += _rpack.Bytes[5].ToString("D2");
                            BmsInstance.BMSTime = timeStr;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xD0:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // This is a write acknowledgement. A nonzero num clears ShowExecuting
                            // and flashes ShowErr, but the progress text below is still advanced,
                            // so the sequence display moves on either way.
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
                            // ReadStatu shows the localized Writing or Reading text with the step
                            // out of 15. The step labels do not follow the command codes: 0xD6 and
                            // 0xD7 report 3/15, while 0xD4 and 0xD5 report 4/15.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(1/15)";
                        }
                        break;
                    }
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            // Read replies are parsed even when num is nonzero. The error pulse
                            // and the field updates both happen for the same frame.
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(1/15)";
                            int offset = 0;
                            // The layout is an enable byte, then warning, protection and recovery
                            // values as big-endian thousandths, then a delay byte. A nonzero
                            // enable byte counts as enabled.
                            BmsInstance.FormCfg1[0].IsEnable = _rpack.Bytes[offset++] != 0;
                            UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            // Values are rounded and formatted as strings with three decimals, so
                            // raw 3600 becomes "3.600".
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                            UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                            byte delay = _rpack.Bytes[offset++];
                            // The delay byte is multiplied by 100 before display, so 20 becomes
                            // "2000".
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue("" + (delay * 100));
                        }
                        break;
                    }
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(2/15)";
                        }
                        break;
                    }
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(2/15)";
                            int offset = 0;
                            // This uses the same layout as 0xD1, but fills the second row of
                            // FormCfg1.
                            BmsInstance.FormCfg1[1].IsEnable = _rpack.Bytes[offset++] != 0;
                            UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                            UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                            UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));

                            byte delay = _rpack.Bytes[offset++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue("" + (delay * 100));
                        }
                        break;
                    }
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Writing")}(4/15)";
                        }
                        break;
                    }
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
                        int offset = 0;
                        // This uses the same layout as 0xD1, but fills the third row of FormCfg1.
                        BmsInstance.FormCfg1[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue("" + (delay * 100));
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(3/15)";
                        int offset = 0;
                        // This uses the same layout as 0xD1, but fills the fourth row of FormCfg1.
                        BmsInstance.FormCfg1[3].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(warning / 1000.0, 3).ToString("F3"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protect / 1000.0, 3).ToString("F3"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recovery / 1000.0, 3).ToString("F3"));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue("" + (delay * 100));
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(5/15)";

                        int offset = 0;
                        // This threshold group has no recovery field. The warning and protection
                        // values are stored as raw numbers without scaling, and only the delay is
                        // multiplied by 100.
                        BmsInstance.BmsCfgs[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(warning);
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(protect);
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(delay * 100);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(6/15)";

                        int offset = 0;
                        // This group fills BmsCfgs[2], and 0xE3 and 0xE5 later fill its entries 3
                        // to 5.
                        BmsInstance.BmsCfgs[2].IsEnable = _rpack.Bytes[offset++] != 0;
                        // These fields are signed, and only their magnitude is kept: 0xFF 0x38 is
                        // -200, which is stored as 200.
                        short warning = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(warning));
                        short protect = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(protect));
                        byte delay = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(delay * 100);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(9/15)";
                        int offset = 0;
                        // One enable byte serves two rows: the charge thresholds go to FormCfg2[0]
                        // and the discharge thresholds to FormCfg2[2], and both rows receive the
                        // same IsEnable.
                        BmsInstance.FormCfg2[0].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 chargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // Temperatures are divided by 10 and rounded to two decimals before 273 is
                        // subtracted, then formatted with two decimals. Raw 3230 gives "50.00" and
                        // raw 2630 gives "-10.00".
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 dischargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(10/15)";
                        int offset = 0;
                        // This uses the same layout as 0xDD, but the charge values go to
                        // FormCfg2[1] and the discharge values to FormCfg2[3].
                        BmsInstance.FormCfg2[1].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 chargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(chargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(chargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 chargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(chargeRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 dischargeWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(dischargeWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(dischargeProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 dischargeRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(dischargeRecovery / 10.0, 2) - 273).ToString("F2"));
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(7/15)";

                        int offset = 0;
                        // This reply has no enable byte. The payload starts directly with a signed
                        // protection value, whose magnitude is kept, followed by a delay byte.
                        short protect2 = (short)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(protect2));
                        byte delay2 = _rpack.Bytes[offset++];
                        // This delay uses a factor of 25 instead of 100, so a byte of 8 becomes
                        // 200.
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(delay2 * 25);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(11/15)";

                        int offset = 0;
                        // Only one byte is read, and offset is not advanced after it. The value is
                        // multiplied by 25 into the last entry of this group.
                        byte shortCircuitDelay = _rpack.Bytes[offset];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(shortCircuitDelay * 25);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(13/15)";
                        int offset = 0;
                        UInt16 sleepVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // The sleep voltage is stored as a number in thousandths, so raw 2800
                        // becomes 2.8. The delay is stored unscaled.
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue(sleepVoltage / 1000.0);
                        UInt16 sleepDelay = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(sleepDelay);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(12/15)";

                        int offset = 0;
                        UInt16 balanceVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // The balance start voltage is scaled by 1/1000, while the balance
                        // difference stays in raw units.
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue(balanceVoltage / 1000.0);
                        UInt16 balanceVoltageDiff = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(balanceVoltageDiff);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(8/15)";

                        int offset = 0;
                        UInt16 cutOffVoltage = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        // This group fills BmsCfgs[1]. The cut-off voltage is scaled by 1/1000,
                        // the current is stored raw, and the low-capacity warning is a single
                        // byte.
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue(cutOffVoltage / 1000.0);
                        UInt16 cutOffCurrent = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(cutOffCurrent);
                        byte lowWarning = _rpack.Bytes[offset++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(lowWarning);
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
                                System.Threading.Thread.Sleep(2000);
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        BmsInstance.ReadStatu = $"{ResourceManager.Current.GetStringResourceByKey("Reading")}(14/15)";
                        int offset = 0;
                        // This row has a single set of thresholds in FormCfg2[4] and uses the same
                        // temperature conversion as 0xDD.
                        BmsInstance.FormCfg2[4].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 warning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(warning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 protect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(protect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 recovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(recovery / 10.0, 2) - 273).ToString("F2"));
                    }
                    break;
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // This is the last write step, so ShowExecuting is cleared regardless of
                        // num. ReadStatu is then emptied to remove the progress text.
                        BmsInstance.ShowExecuting = false;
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

                        BmsInstance.ReadStatu = string.Empty;

                    }
                    break;
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        // ShowExecuting was already cleared above, so the error pulse only toggles
                        // ShowErr.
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
                        int offset = 0;
                        // One enable byte serves two rows: the high-temperature thresholds go to
                        // FormCfg2[6] and the low-temperature thresholds to FormCfg2[5].
                        BmsInstance.FormCfg2[6].IsEnable = _rpack.Bytes[offset++] != 0;
                        UInt16 highWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(highWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 highProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(highProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 highRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(highRecovery / 10.0, 2) - 273).ToString("F2"));

                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 lowWarning = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(lowWarning / 10.0, 2) - 273).ToString("F2"));
                        UInt16 lowProtect = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(lowProtect / 10.0, 2) - 273).ToString("F2"));
                        UInt16 lowRecovery = (UInt16)((_rpack.Bytes[offset++] << 8) + _rpack.Bytes[offset++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(lowRecovery / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;

                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Three big-endian values are multiplied by 10, so 0x01 0x2C is 300, which
                        // becomes 3000. SystemCfgs entries take SetValue as an assignable member,
                        // unlike the SetValue method calls on BmsCfgs.
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = ((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]) * 10;
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = ((_rpack.Bytes[2] << 8) + _rpack.Bytes[3]) * 10;
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = ((_rpack.Bytes[4] << 8) + _rpack.Bytes[5]) * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // The first two bytes are stored as one unscaled big-endian value, and any
                        // later bytes are ignored.
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = ((_rpack.Bytes[0] << 8) + _rpack.Bytes[1]); //充电电流门限
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        // Exactly three bytes are accepted. Any other length sets all three
                        // settings to -1.
                        if (_rpack.Bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = _rpack.Bytes[0];
                            BmsInstance.ProtocolSetting.RS485Protocol = _rpack.Bytes[1];
                            BmsInstance.ProtocolSetting.Mode = _rpack.Bytes[2];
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
                        int idx = 0;
                        // The layout is a CAN count, that many serial bytes, an RS485 count, then
                        // that many serial bytes. Bytes 2, 1, 3, 1, 5 give CAN serials 1 and 3 and
                        // RS485 serial 5. Add appends, and the lists are not cleared here.
                        var canCount = _rpack.Bytes[idx++];
                        BmsInstance.CANProtocolNumber = canCount;
                        for (int i = 0; i < canCount; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(_rpack.Bytes[idx++]));
                        }
                        var rs485Count = _rpack.Bytes[idx++];
                        BmsInstance.RS485ProtocolNumber = rs485Count;
                        for (int i = 0; i < rs485Count; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(_rpack.Bytes[idx++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int idx = 0;
                        var currentCount = _rpack.Bytes[idx++];
                        // The request bytes echoed in PACKCOMMAND choose the decoding. Byte 0
                        // equal to 0 means ASCII names, byte 1 equal to 1 selects the RS485 list
                        // and any other value selects the CAN list, and byte 2 is the expected
                        // entry count.
                        var isAscii = _rpack.PACKCOMMAND[0] == 0;
                        // If the count in the reply differs from the one requested, the whole
                        // reply is ignored and no names change.
                        if (currentCount == _rpack.PACKCOMMAND[2])
                        {
                            var protocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < currentCount; i++)
                            {
                                var protocolNumber = _rpack.Bytes[idx++];
                                string name = "";
                                // Each name is read up to a NUL byte or the end of the buffer. The
                                // next protocol number starts right after that NUL.
                                if (isAscii)
                                {
                                    while (idx < _rpack.Bytes.Length)
                                    {
                                        var character = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx++, 1);
                                        if (character == "\0")
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            name += character;
                                        }
                                    }
                                }
                                else
                                {
                                    List<byte> nameBytes = new List<byte>();
                                    while (idx < _rpack.Bytes.Length)
                                    {
                                        var character = _rpack.Bytes[idx++];
                                        if (character == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            nameBytes.Add(character);
                                        }
                                    }
                                    // The bytes are turned into a hex string only to test the
                                    // first nibble. A first byte from 0xE0 to 0xEF, such as 0xE4,
                                    // is decoded as UTF-8, and anything else, such as 0xB2, as
                                    // GB2312. An empty name gives an empty hex string and an empty
                                    // result.
                                    string hexString = BitConverter.ToString(nameBytes.ToArray()).Replace("-", "");
                                    if (hexString.StartsWith("E"))
                                    {
                                        name = System.Text.Encoding.UTF8.GetString(nameBytes.ToArray());
                                    }
                                    else
                                    {
                                        name = System.Text.Encoding.GetEncoding("GB2312").GetString(nameBytes.ToArray());
                                    }
                                }
                                // A serial with no entry is skipped. The protocol lists
                                // from the 0x60 reply must already contain every serial
                                // named here for its name to show.
                                var item = protocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                if (item != null)
                                {
                                    item.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int idx = 0;
                        // A two-byte reply holds the CAN serial and then the RS485 serial, and
                        // each is mapped to its index in the lists from 0x60. A serial with no
                        // match leaves the previous index in place. Mode is set to -2 in both
                        // branches, while 0xEB uses -1.
                        if (_rpack.Bytes.Length == 2)
                        {
                            var can = _rpack.Bytes[idx++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var rs485 = _rpack.Bytes[idx++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == rs485)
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

                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        // This branch, like the other module queries below, zeroes the
                        // communication entry indexed by SerialConnectViewModel.SelectPack, not by
                        // BmsInstance.SelectPack, and sets Analysed. It does not call
                        // RestoreStatus.
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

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
                            int idx = 0;
                            var moduleCount = _rpack.Bytes[idx++];
                            // A module count of exactly 1 leads to the full field parse. Any other
                            // count is handled as unsupported or as an error below.
                            if (moduleCount == 1)//有设备
                            {
                                var state = _rpack.Bytes[idx++];
                                // The state byte maps to one of five localized texts. Any other
                                // value is shown as the literal "Unknown", which is not localized.
                                switch (state)
                                {
                                    case 0:   // 离线
                                        {
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Offline");
                                            break;
                                        }

                                    case 1:  // 配网
                                        {
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("DistributionNetwork");
                                            break;
                                        }
                                    case 2:  // 连接中
                                        {
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Connecting");
                                            break;
                                        }
                                    case 3:  // 已上线
                                        {
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Online");
                                            break;
                                        }
                                    case 4:  // 未绑定
                                        {
                                            BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey("Unbound");
                                            break;
                                        }
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                byte[] macBytes = new byte[6];
                                Array.Copy(_rpack.Bytes, idx, macBytes, 0, 6);
                                // Six bytes are shown as a hex string with no separators.
                                string macAddress = BitConverter.ToString(macBytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macAddress;
                                idx += 6;
                                // Each following text field is a length byte and then that many
                                // ASCII bytes. A length of 5 reads the next 5 bytes, and idx moves
                                // past them to the next length byte.
                                var cloudLen = _rpack.Bytes[idx++]; //云端地址长度
                                string cloud = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx, cloudLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = cloud;
                                idx += cloudLen;

                                var ssidLen = _rpack.Bytes[idx++];
                                string ssid = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx, ssidLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = ssid;
                                idx += ssidLen;

                                var signal = _rpack.Bytes[idx++];
                                // The signal value is a single byte shown as a decimal string
                                // without scaling.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = signal.ToString();

                                var reportLength = _rpack.Bytes[idx++];
                                string report = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx, reportLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = report;
                                idx += reportLength;

                                var strengthLength = _rpack.Bytes[idx++];
                                // This is the last field, so idx is not advanced after it. A
                                // length that runs past the buffer makes GetString throw.
                                string strength = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx, strengthLength).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = strength;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                // With no module present, a count of 0 means the feature is
                                // unsupported. Any other value is shown as an error.
                                if (moduleCount == 0)//不支持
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
                                        System.Threading.Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                }
                            }
                        }
                    }
                    break;
                case 0x66://读取SSID
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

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
                            int idx = 0;
                            // The state byte decides the result: 1 means a length-prefixed name
                            // follows, 0 means unsupported, and any other value is shown as an
                            // error.
                            var state = _rpack.Bytes[idx++];
                            if (state == 1)//可读取wifi名字
                            {
                                var wifiLen = _rpack.Bytes[idx++];
                                string wifiString = System.Text.Encoding.ASCII.GetString(_rpack.Bytes, idx, wifiLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = wifiString;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    System.Threading.Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else if (state == 0)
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x67://读取信号强度
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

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
                            // The sub-command is the big-endian value at bytes 3 and 4, so 0x0F
                            // then 0x04 gives 0x0F04. Byte 5 is a status where 0 means the value
                            // in byte 8 is valid.
                            int subCommand = (_rpack.Bytes[3] << 8) + _rpack.Bytes[4];
                            if (_rpack.Bytes[5] == 0)
                            {
                                switch (subCommand)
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
                                        {
                                            var signal = _rpack.Bytes[8];
                                            if (signal > 0)
                                            {
                                                // A positive byte is shown with the " dbm*(-1)"
                                                // suffix, so 65 becomes "65 dbm*(-1)". A zero byte
                                                // shows a localized error text instead. Sub-command
                                                // 0x0F04 writes SystemCfgs[10], and 0x0F05 writes
                                                // SystemCfgs[11].
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = signal.ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr");

                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    System.Threading.Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        }
                                    case 0x0F05:
                                        {
                                            var signal = _rpack.Bytes[8];
                                            if (signal > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = signal.ToString() + " dbm*(-1)";
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowSuccess = true;
                                                    System.Threading.Thread.Sleep(1000);
                                                    BmsInstance.ShowSuccess = false;
                                                });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr");
                                                Task.Factory.StartNew(() =>
                                                {
                                                    BmsInstance.ShowErr = true;
                                                    System.Threading.Thread.Sleep(2000);
                                                    BmsInstance.ShowErr = false;
                                                });
                                            }
                                            break;
                                        }
                                    default:
                                        // Any sub-command other than the three handled above
                                        // counts as an error even when the status is 0.
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowErr = true;
                                            System.Threading.Thread.Sleep(2000);
                                            BmsInstance.ShowErr = false;
                                        });
                                        break;
                                }
                            }
                            else if (_rpack.Bytes[5] == 1)
                            {
                                // Status 1 means unsupported, and any other nonzero status is
                                // shown as an error.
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
                                    System.Threading.Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                        }
                    }
                    break;
                case 0x68:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        // Only a value of exactly 1 counts as enabled. This branch does not check
                        // num, so it flashes success for every non-null reply.
                        BmsInstance.SystemCfgs[13].Configs[0].BValue = _rpack.Bytes[0] == 1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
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
                                System.Threading.Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                        }
                        else
                        {
                            int idx = 0;
                            // A 0 byte means the external clock or normal status, and any other
                            // value means internal or abnormal. The operating time is a big-endian
                            // count shown as a decimal string.
                            BmsInstance.MCUFreqClockType = _rpack.Bytes[idx++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = _rpack.Bytes[idx++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 operatingTime = (UInt16)((_rpack.Bytes[idx++] << 8) + _rpack.Bytes[idx++]);
                            BmsInstance.InternalMCUOperatingTime = operatingTime.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                System.Threading.Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                case 0xF0:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;

                        // The bitwise OR gives the same value as the + used elsewhere, because the
                        // low byte never reaches bit 8. 0x01 and 0xF4 give 500, which is scaled by
                        // 0.1 to 50.0. num is not checked here.
                        BmsInstance.SystemCfgs[13].Configs[1].SetValue = ((_rpack.Bytes[0] << 8 | _rpack.Bytes[1]) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[2].SetValue = (_rpack.Bytes[2] << 8 | _rpack.Bytes[3]) * 0.1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            System.Threading.Thread.Sleep(1000);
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
                            // Only replies with num 0, more than 25 bytes and a first byte of 0xE5
                            // give any feedback. All other replies of this kind show nothing after
                            // RestoreStatus.
                            if (_rpack.Bytes.Length > 0x19 && _rpack.Bytes[0] == 0xe5)
                            {
                                byte[] successPrefix = new byte[]
                                {
                                    0xe5,
                                    0xa4,
                                    0x8d,
                                    0xe4,
                                    0xbd,
                                    0x8d,
                                    0xe5,
                                    0xaf,
                                    0x84,
                                    0xe5,
                                    0xad,
                                    0x98,
                                    0xe5,
                                    0x99,
                                    0xa8,
                                    0xe7,
                                    0x9a,
                                    0x84,
                                    0xe5,
                                    0x80,
                                    0xbc,
                                    0xe6,
                                    0x98,
                                    0xaf,
                                    0x3a,
                                };
                                // The first 25 (0x19) bytes must match the fixed prefix exactly
                                // for success. A mismatch flashes ShowErr.
                                if (_rpack.Bytes.Take(0x19).SequenceEqual(successPrefix))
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
                default:
                    if (_rpack.Bytes != null)
                    {
                        // Any command not listed above is treated as a plain acknowledgement: a
                        // nonzero num flashes ShowErr and zero flashes ShowSuccess, with
                        // RestoreStatus called first in both cases.
                        if (_rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                System.Threading.Thread.Sleep(2000);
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
                    break;
            }
        }
    }
}
