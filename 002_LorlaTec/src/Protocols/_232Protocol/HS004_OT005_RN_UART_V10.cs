/*
 * Decodes reply frames from a battery management unit and writes the results into shared state.
 * AnalyseData switches on the command byte, reads the payload in Bytes as big-endian fields,
 * scales them, and stores them in BmsInstance monitoring data, status flags, parameter forms,
 * system settings or protocol lists. Most branches call GlobalMaster.RestoreStatus; the 0x64 to
 * 0x5E group instead clears the TaskManager communication counter for the selected pack and sets
 * Analysed. Feedback comes from pool tasks that raise ShowSuccess, ShowErr or ShowUnSup for one or
 * two seconds. Bound collections are rebuilt on the UI thread, and 0x44 alarms are applied to
 * cells only when the lists built by 0x42 have the same length.
 */
#region 引用

using System;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using log4net;
using LorlaTec.Abstract;
using LorlaTec.Common;
using LorlaTec.Interface;
using LorlaTec.Model;
using LorlaTec.Model.Monitoring;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using System.IO.Ports;
using System.Threading;
using LorlaTec.Model.Setting;
using System.Text;
using Panuon.UI.Silver;
using LorlaTec.Service;
using LorlaTec.ViewModel.Monitoring;
using System.Threading.Tasks;

// ReSharper disable InconsistentNaming

#endregion

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS004_OT005_RN_UART_V10 : RS232Protocal
    {
        #region 公共方法

        /// <summary>
        ///     根据获取的命令值来调用对应的数据解析方法
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            // The command byte alone selects the branch. Each case reads its own payload layout
            // from Bytes. A command with no case of its own falls to the default branch, which
            // looks only at num to report success or failure.
            byte mycmd = _rpack.cmd;
            switch (mycmd)
            {
                // num is read as a result code here. A value of 9 shows a warning toast, and any
                // other value flashes ShowSuccess for one second. This branch never reads the
                // payload, so unlike most other cases it does not require Bytes to be non-null.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        // Status is restored before the toast is queued, so the caller's busy
                        // state ends even if the toast is shown later.
                        GlobalMaster.RestoreStatus();
                        // Notice.Show touches the view, so it is marshalled to the UI thread. The
                        // title and text come from resource lookups, and the call passes a
                        // duration argument of 3 and a warning icon.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey("Toggle", "Fault"),
                                ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Warning);
                        });

                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();

                        // The flag is raised, held for one second and cleared on a pool thread, so
                        // the one-second sleep never blocks the thread that parses frames. If two
                        // replies arrive close together, the first task's reset clears the flag
                        // while the second task is still holding it.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // A payload shorter than 20 bytes, or a null one, is ignored and status is not
                // restored. Otherwise every byte is read as ASCII and all NULs and spaces are
                // removed anywhere in the text, so a padded value such as "AB 12" followed by NULs
                // is stored as "AB12".
                case 0x00:
                    //解析获取30协议值数据
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.OldProtocol = (Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length) ?? "").Replace("\0", "").Replace(" ", "");
                    }
                    break;
                // Only a null payload is skipped. The first byte is read unconditionally and
                // passed to InitPACKS as the pack count, so the payload must hold at least one
                // byte.
                case 0x90:
                    //解析获取并机数量
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // Live pack data. PACKAnalog parses the payload using the frame address and
                // InfoLen. The first parsed pack is then copied into the monitoring slot of the
                // currently selected pack, not into a slot chosen by the frame address.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        //解析接收到的数据-电池包数据
                        PACKAnalog packs = new PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // After new, packs itself cannot be null, so the real test is whether the
                        // parser produced a first pack record. When it did not, the frame is
                        // counted in TaskManager.errIndex and optionally logged, and nothing below
                        // runs.
                        if (packs != null && packs.packs[0] != null)
                        {
                            // Every write below goes to MonitoringData[SelectPack - 1]. SelectPack
                            // is therefore 1-based and must lie between 1 and the length of
                            // MonitoringData. The frame address is kept only in CurrentAdr.
                            BmsInstance.CurrentAdr = _rpack.adr;
                            // Raw integers are turned into display units by division. Total
                            // voltage is divided by 1000 and current by 100, so a raw voltage of
                            // 52000 reads 52.0 and a raw current of 1250 reads 12.5. SOH, SOC and
                            // cycles are copied without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = packs.packs[0].PackAllVoltage / 1000.0; //总压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = packs.packs[0].PackCurrent / 100.0; //电流
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = packs.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = packs.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = packs.packs[0].Cycles;
                            // The remaining and full capacities are copied as the parser delivers
                            // them, with no scaling, unlike the voltage and current above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = packs.packs[0].PackRemainingCapacity; //剩余容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = packs.packs[0].PackFullyCapacity; //满容量
                            // Independent-module voltage and current use the same divisors as the
                            // pack totals, 1000 and 100, so raw 26500 and 500 read as 26.5 and
                            // 5.0.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = packs.packs[0].IndependentVoltage / 1000.0; //独立模组总压
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = packs.packs[0].IndependentCurrent / 100.0; //独立模组电流
                            // The all-pack capacity totals also come from the first pack record of
                            // this frame and are stored without scaling.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = packs.packs[0].AllFullyCapacity; //所有PACK满容量
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = packs.packs[0].AllRemainingCapacity; //所有PACK剩余容量

                            // Cells are processed only when the record reports at least one. With
                            // a count of zero, the cell list, the extremes, their indices and the
                            // difference all keep their previous values. This guard also keeps Max
                            // and Min below from running on an empty count.
                            if (packs.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is a bound ObservableCollection, so it is
                                // rebuilt on the UI thread. The lambda captures the local packs,
                                // so it still sees this frame's values even if it runs after
                                // AnalyseData has returned and later frames have arrived.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, each one's Alarm and IsBalanced
                                    // are saved before the list is cleared. A new voltage frame
                                    // then keeps the flags that the 0x44 branch set, because the
                                    // rebuild replaces the cell objects and would otherwise lose
                                    // them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> SingleAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        ObservableCollection<bool> SingleBalanced = new ObservableCollection<bool>();

                                        // Flags are saved in list order, so index i of SingleAlarm
                                        // and SingleBalanced belongs to cell number i + 1.
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            SingleAlarm.Add(item.Alarm);
                                            SingleBalanced.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Saved flags are reused only when the new cell count is
                                        // no greater than the saved count, and then every cell
                                        // takes its flag by index. If the count grew, for example
                                        // from 16 saved cells to 18 new ones, all 18 cells get
                                        // Normal and not balanced instead of a mix of old and new
                                        // flags.
                                        for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                        {
                                            // Cells are numbered from 1. The voltage is passed raw
                                            // from the frame, unscaled, and the fifth argument is
                                            // always false in this path.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                                                                                i + 1,
                                                                                                                packs.packs[0].SingleBatteryVoltages[i],
                                                                                                                (PACKData.AlarmEnum)((packs.packs[0].BatteryNum <= SingleAlarm.Count) ? SingleAlarm[i] : PACKData.AlarmEnum.Normal),
                                                                                                                (packs.packs[0].BatteryNum <= SingleBalanced.Count) ? SingleBalanced[i] : false,
                                                                                                                false));

                                        }
                                    }
                                    else
                                    {
                                        // With no earlier cells there are no flags to carry over.
                                        // Each cell is built from its 1-based number and raw
                                        // voltage only, and takes whatever the two-argument
                                        // constructor sets for the rest.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < packs.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new SingleBatteryVoltage(
                                                                                                                i + 1,
                                                                                                                packs.packs[0].SingleBatteryVoltages[i]));

                                        }
                                    }
                                });

                                // The extremes are computed on the parsing thread from the frame's
                                // own array, not from the UI list, so they are correct even while
                                // the queued rebuild above has not yet run.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage =
                                    packs.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage =
                                    packs.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so when several cells
                                // share the extreme, the lowest-numbered one is reported. Adding 1
                                // gives the cell number. For example, voltages {3300, 3350, 3350}
                                // give MaxSingleIndex 2 and MinSingleIndex 1.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex =
                                    Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex =
                                    Array.IndexOf(packs.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                // The difference stays in the raw cell-voltage units, because the
                                // extremes are not divided. For a maximum of 3350 and a minimum of
                                // 3300 it is 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference =
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage -
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }

                            // Temperatures follow the cell pattern: they are rebuilt on the UI
                            // thread, earlier alarm flags are kept, and the whole block is skipped
                            // when the record reports no sensors.
                            if (packs.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Unlike the cell branch, a saved alarm is reused for every
                                    // index that existed before, whatever the new count. Growing
                                    // from 6 to 8 sensors keeps the alarms of the first 6 and
                                    // gives Normal to the 2 new entries.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        ObservableCollection<PACKData.AlarmEnum> TemAlarm = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            TemAlarm.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        // Each raw value r is shown as Math.Round((r - 2730) *
                                        // 0.1, 1). So r = 2980 gives 25.0 and r = 2700 gives -3.0.
                                        for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings get the MOS and environment
                                            // labels, and all earlier ones get the numbered
                                            // TemperatureHeader label. With TemperatureNum 6,
                                            // indices 0 to 3 become header 1 to 4, index 4 the MOS
                                            // entry and index 5 the environment entry. With a
                                            // count of 1, the single reading is labelled
                                            // environment.
                                            if (i < packs.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((i < TemAlarm.Count) ? TemAlarm[i] : PACKData.AlarmEnum.Normal)));
                                            else if (i == packs.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((i < TemAlarm.Count) ? TemAlarm[i] : PACKData.AlarmEnum.Normal)));
                                            else if (i == packs.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1), (PACKData.AlarmEnum)((i < TemAlarm.Count) ? TemAlarm[i] : PACKData.AlarmEnum.Normal)));
                                        }
                                    }
                                    else
                                    {
                                        // Without earlier entries, the same labels and conversion
                                        // are used but no alarm is passed, so each entry takes the
                                        // alarm state set by the two-argument constructor.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();

                                        for (int i = 0; i < packs.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < packs.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(), Math.Round((packs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            else if (i == packs.packs[0].TemperatureNum - 2)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));
                                            else if (i == packs.packs[0].TemperatureNum - 1)
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new TemperatureInfo(ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"), Math.Round((packs.packs[0].Temperatures[i] - 2730.0) * 0.1, 1)));

                                        }
                                    }
                                });
                            }
                            // CurrentMonitoringData is pointed at the selected slot after all
                            // scalar fields are written. The cell and temperature lists inside
                            // that slot may still be waiting for their UI-thread rebuild.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];

                            // Status is restored only after a successful parse. A failed 0x42
                            // frame leaves the status as it is and counts the frame in errIndex.
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {

                            // The log line is written only when the Log switch in the resolved
                            // ConfigManager is on. errIndex is incremented whether or not logging
                            // is on.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog($"解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }

                    }
                    break;
                // Alarm and state frame. The whole branch runs inside try/catch, so an index or
                // parse exception from a short or malformed payload is logged when logging is on
                // and counted in errIndex instead of leaving AnalyseData.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {

                            //解析接收到的数据-电池包数据
                            PACKAlarms alarms = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // alarms cannot be null after new, so the real test is whether
                            // PACKAlarms produced a first pack record.
                            if (alarms == null || alarms.packs[0] == null)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog($"解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                                // This break leaves the switch from inside the try block, so none
                                // of the state updates below run and status is not restored.
                                break;
                            }
                            BmsInstance.VAlarm = alarms.packs[0].PACKAllVoltage;//总压保护

                            //均衡
                            var balance = new byte[]
                            {
                                            alarms.packs[0].EqualisationStates1 ,alarms.packs[0].EqualisationStates2
                            };
                            // The two balance bytes are passed to BalancedStatus2Array. Its result
                            // is indexed by cell position in the loop below, so it needs at least
                            // as many entries as there are cell alarms.
                            var arr = BalancedStatus2Array(balance);
                            // Cell alarms and balance flags are applied only when SingleBatteries
                            // already holds exactly as many cells as this frame reports. If 0x42
                            // has not built the list yet, or its queued rebuild has not run, or
                            // the counts differ, this step is skipped and the rest of the frame is
                            // still processed.
                            if (alarms.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarms.packs[0].SingleBatteryAlarms.Length)
                                for (int i = 0; i < alarms.packs[0].SingleBatteryAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm =
                                        alarms.packs[0].SingleBatteryAlarms[i];
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced =
                                        arr[i];
                                }

                            // Temperature alarms follow the same rule. They are copied only when
                            // the Temperatures list has the same length as the alarm array, index
                            // by index, so the MOS and environment entries receive the last two
                            // alarms.
                            if (alarms.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarms.packs[0].TemperatureAlarms.Length)
                                for (int i = 0; i < alarms.packs[0].TemperatureAlarms.Length; i++)
                                {
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm =
                                        alarms.packs[0].TemperatureAlarms[i];
                                }

                            //BMS状态
                            BmsInstance.PackStates.FullyCharge = (alarms.packs[0].ProtectStates2 & 0x80) == 0x80;
                            // Each PackStates flag is a single bit tested with a mask.
                            // ProtectStates2 bit 7 (0x80) sets FullyCharge, and ProtectStates3
                            // bits 0 and 1 set the Bluetooth and WiFi status. For example,
                            // ProtectStates3 = 0x03 sets both of those to true.
                            BmsInstance.PackStates.BTStatus = (alarms.packs[0].ProtectStates3 & 0x01) == 0x01;
                            BmsInstance.PackStates.WIFIStatus = (alarms.packs[0].ProtectStates3 & 0x02) == 0x02;
                            // InstructionsStates packs several switches: bit 1 (0x02) charge MOS,
                            // bit 2 (0x04) discharge MOS, bit 7 (0x80) heater, bit 5 (0x20) ACin
                            // and bit 0 (0x01) Limit. A value of 0x26 turns on charge MOS,
                            // discharge MOS and ACin and leaves the heater and Limit off.
                            BmsInstance.PackStates.UpdateChargeMOSState((alarms.packs[0].InstructionsStates & 0x02) == 0x02);
                            BmsInstance.PackStates.UpdateDisChargeMOSState((alarms.packs[0].InstructionsStates & 0x04) == 0x04);
                            BmsInstance.PackStates.UpdateHeaterEnable((alarms.packs[0].InstructionsStates & 0x80) == 0x80);
                            BmsInstance.PackStates.ACin = (alarms.packs[0].InstructionsStates & 0x20) == 0x20;
                            BmsInstance.PackStates.Limit = (alarms.packs[0].InstructionsStates & 0x01) == 0x01;
                            // ControlStates bit 6 (0x40) drives the system lock enable.
                            BmsInstance.PackStates.UpdateSystemLockEnable((alarms.packs[0].ControlStates & 0x40) == 0x40);
                            // The charge and discharge flags come from the sign of the current
                            // stored by the last 0x42 frame, not from this frame. A current of
                            // exactly 0 leaves both false.
                            BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                            BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                            // The LED alarm and limit enables are inverted: a set bit 5 (0x20) or
                            // bit 4 (0x10) means disabled. So ControlStates 0x30 disables both and
                            // 0x00 enables both. The beep enable on bit 0 is not inverted.
                            BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarms.packs[0].ControlStates & 0x20) == 0x20));
                            BmsInstance.PackStates.UpdateLimitEnable(!((alarms.packs[0].ControlStates & 0x10) == 0x10));
                            BmsInstance.PackStates.UpdateBeepAlarmEnable((alarms.packs[0].ControlStates & 0x01) == 0x01);

                            // The status texts are built by GetFaultStr, GetProtectStr and
                            // GetAlarmStr from the raw status bytes and stored per pack at
                            // SelectPack - 1. The three Current properties below are then pointed
                            // at the selected pack's texts.
                            BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarms.packs[0].ErrStates, alarms.packs[0].ErrStates2);
                            BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarms.packs[0].ProtectStates1, alarms.packs[0].ProtectStates2, alarms.packs[0].InstructionsStates, alarms.packs[0].ProtectStates3);
                            BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarms.packs[0].AlarmStates1, alarms.packs[0].AlarmStates2);

                            BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                            BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];

                            // DefaultStatus makes this a one-time seeding. The first 0x44 frame
                            // that sees it set copies the inverted ControlStates bit 3 into system
                            // config 0x99_0809, so a set 0x08 bit means false. The flag is then
                            // cleared, and later frames leave that config alone.
                            if (DefaultStatus)
                            {
                                GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarms.packs[0].ControlStates & 0x08) == 0x08);
                                DefaultStatus = false;
                            }
                            // Status is restored only after every state update above has
                            // succeeded. An exception on any earlier line skips it.
                            GlobalMaster.RestoreStatus();

                        }
                        catch (Exception ex)
                        {

                            // Any exception from the alarm parse lands here. Partial updates made
                            // before the exception stay in place, and the frame is counted in
                            // errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                            {
                                LogHelper.WriteLog($"解析44命令失败,丢弃，{ex}");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }

                    break;
                // Exactly 20 ASCII bytes are read from the start, whatever the payload length, so
                // the payload must hold at least 20 bytes or GetString throws. NULs and spaces are
                // stripped before the text is stored.
                case 0xC1:
                    //返回电池包硬件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, 20) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = str;
                    }
                    break;
                // The last 10 payload bytes are the hardware text, and everything before them is
                // the software text. A 30-byte payload gives 20 bytes of software text and 10 of
                // hardware text. The payload must hold at least 10 bytes.
                case 0xC6:
                    //返回PACE和电池包BMS软件版本号
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int n = _rpack.Bytes.Length - 10;
                        var str = (Encoding.ASCII.GetString(_rpack.Bytes, 0, n) ?? "").Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = str;
                        var hardv = (Encoding.ASCII.GetString(_rpack.Bytes, n, 10) ?? "").Replace("\0", "").Replace(" ", ""); ;
                        BmsInstance.HardwareVersion = hardv;

                    }
                    break;
                // The character count is InfoLen / 2. The first 20 characters form BMSInfo and any
                // after them form PACKInfo. For InfoLen 60, n is 30, giving 20 characters of
                // BMSInfo and 10 of PACKInfo.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var n = _rpack.InfoLen / 2;
                        var f = false;
                        var n2 = n - 20;
                        var str = string.Empty;
                        var str2 = string.Empty;
                        // For InfoLen 30, n is 15, so all 15 characters go to BMSInfo and f stays
                        // false.
                        for (int i = 0; i < n; i++)
                        {
                            if (i <= 19)
                            {
                                // The whole payload is decoded again on every pass and one
                                // character is taken at position i. The decoded text must
                                // therefore be at least n characters long, or Substring throws.
                                var tp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                str += tp;
                            }
                            else
                            {
                                f = true;
                                if (i - 20 < n2)
                                {
                                    var temp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    str2 += temp;
                                }
                            }
                        }
                        str = str.Replace("\0", "").Replace(" ", "");
                        // PACKInfo is replaced only when the payload ran past 20 characters. With
                        // n at 20 or less the previous PACKInfo stays, while BMSInfo is always
                        // replaced.
                        if (f)
                        {
                            str2 = str2.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = str2;
                        }
                        BmsInstance.BMSInfo = str;
                    }
                    break;
                // Stored record reader. Each reply carries one record. An empty payload ends the
                // reading by clearing IsReadBoardRecords, and a null payload or any exception
                // while parsing clears it as well, so the first bad record stops the sequence.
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
                            var data = _rpack.Bytes;
                            // Each record is stored as pack 1, whichever pack is selected.
                            SinglePackData sinData = new SinglePackData { PackNo = 1 };
                            int index = 0;
                            int temp;
                            var tstr = string.Empty;

                            // The first six bytes hold the year as an offset from 2000, then
                            // month, day, hour, minute and second. Unlike the 0xB1 branch, the
                            // parts after the year are not padded to two digits, so a single-digit
                            // minute is written as one digit.
                            tstr += (data[index++] + 2000);
                            tstr += "-";
                            tstr += (data[index++]);
                            tstr += "-";
                            tstr += (data[index++]);
                            tstr += " ";
                            tstr += (data[index++]);
                            tstr += ":";
                            tstr += (data[index++]);
                            tstr += ":";
                            tstr += (data[index++]);
                            sinData.DataTime = tstr;
                            // Index is one more than the number of records already in BoardData
                            // when this frame is parsed. The add itself happens later on the UI
                            // thread.
                            sinData.Index = BmsInstance.BoardData.Count() + 1;
                            //Voltage
                            {
                                double t;
                                // The voltage block is one count byte followed by that many
                                // big-endian 16-bit values, stored raw. A count of 16 uses 33
                                // bytes.
                                temp = data[index++];
                                for (int i = 0; i < temp; i++)
                                {
                                    // C# evaluates operands left to right, so the first index++
                                    // reads the high byte and the second reads the low byte. Bytes
                                    // 0x0C, 0xE4 give 3300.
                                    t = (ushort)((data[index++] << 8) + data[index++]);
                                    sinData.SingleBMSVoltages.Add(t);

                                }
                            }
                            //Temperature
                            {
                                double t;
                                // The temperature block is also a count byte followed by 16-bit
                                // values, each converted as (raw - 2730) / 10.0. Bytes 0x0B, 0xA4
                                // (2980) give 25.0.
                                temp = data[index++];
                                for (int i = 0; i < temp; i++)
                                {
                                    t = ((ushort)((data[index++] << 8) + data[index++]) - 2730) / 10.0;
                                    sinData.Temperatures.Add(t);
                                }
                            }
                            // Current is reinterpreted as a signed 16-bit value before dividing by
                            // 100, so bytes 0xFB, 0x1E (-1250) give -12.5. The unchecked cast
                            // keeps values above 0x7FFF from throwing in a checked build.
                            sinData.Current = unchecked((short)((data[index++] << 8) + data[index++])) / 100.0;
                            // Total voltage is unsigned and divided by 1000, so bytes 0xCB, 0x20
                            // (52000) give 52.0.
                            sinData.TotalVoltage = (ushort)((data[index++] << 8) + data[index++]) / 1000.0;
                            // Both capacities are multiplied by 10, so a raw 500 is stored as
                            // 5000.
                            sinData.RemainingCapacity = (ushort)((data[index++] << 8) + data[index++]) * 10;
                            sinData.FullCapacity = (ushort)((data[index++] << 8) + data[index++]) * 10;
                            // SOC is remaining over full capacity as a percentage, rounded to a
                            // whole number. The two lines below clamp it to the range 0 to 100.
                            double soc = Math.Round((sinData.RemainingCapacity / sinData.FullCapacity) * 100.0, 0);
                            if (soc > 100) { soc = 100; }
                            if (soc < 0) { soc = 0; }
                            sinData.SOC = soc;
                            // Five status bytes follow in a fixed order. They are passed to the
                            // same text builders as the live 0x44 frame, but with fewer arguments:
                            // one byte for the fault text, two bytes plus the optional trailing
                            // byte for the protection text, and two bytes for the warning text.
                            var alarmbms = data[index++];
                            var alarmpack = data[index++];
                            var bms = data[index++];
                            var can = data[index++];
                            var chk = data[index++];
                            var cmd = (byte)0;
                            // The trailing byte is read only when the payload has at least one
                            // more byte after the five status bytes. Otherwise 0 goes to
                            // GetProtectStr.
                            if (data.Count() >= index + 1)
                            {
                                cmd = data[index++];
                            }
                            // Max and Min throw on an empty sequence, so a record with a voltage
                            // count of 0 ends in the catch block and stops the reading.
                            sinData.SingleMaxVoltage = sinData.SingleBMSVoltages.Max();
                            sinData.SingleMinVoltage = sinData.SingleBMSVoltages.Min();
                            sinData.SingleVoltageDiff = sinData.SingleMaxVoltage - sinData.SingleMinVoltage;
                            sinData.ErrMsg = GetFaultStr(bms);
                            sinData.ProtectMsg = GetProtectStr(alarmbms, alarmpack, cmd);
                            sinData.WarnningMsg = GetAlarmStr(can, chk);
                            // Until the column flag is set, each record sends its voltage and
                            // temperature counts under the GenBoardColumn token so that the view
                            // can build matching columns. This branch only reads the flag and
                            // never sets it.
                            if (!BmsInstance.isGenedSaveRecordsCloumn)
                            {
                                Messenger.Default.Send(new DynamicBMSTEM(sinData.SingleBMSVoltages.Count(), sinData.Temperatures.Count()), "GenBoardColumn");
                            }

                            // The add and the scroll request run on the UI thread because
                            // BoardData is bound to the view. The ScrollLast1 message carries an
                            // empty object, so receivers react to the token alone.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                BmsInstance.BoardData.Add(sinData);
                                Messenger.Default.Send(new object(), "ScrollLast1");
                            });


                        }
                        catch (Exception)
                        {
                            // Any parse error, including a payload shorter than its own counts
                            // promise, ends the record reading.
                            BmsInstance.IsReadBoardRecords = false;
                        }

                    }
                    else
                    {
                        // A null payload also ends the reading. Status is not restored in this
                        // path.
                        BmsInstance.IsReadBoardRecords = false;
                        break;
                    }
                    break;
                // Device clock reply. It uses the same six-byte layout as the 0xA1 record header,
                // but every part after the year is padded to two digits with D2, so a minute of 5
                // is shown as "05". The payload must hold at least six bytes.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var hex = _rpack.Bytes;
                        var tstr = string.Empty;
                        tstr += (hex[0] + 2000);
                        tstr += "-";
                        tstr += hex[1].ToString("D2");
                        tstr += "-";
                        tstr += hex[2].ToString("D2");
                        tstr += " ";
                        tstr += hex[3].ToString("D2");
                        tstr += ":";
                        tstr += hex[4].ToString("D2");
                        tstr += ":";
                        tstr += hex[5].ToString("D2");

                        BmsInstance.BMSTime = tstr;
                        // Success is flashed for one second once BMSTime is set, in the same way
                        // as the other read replies that end with a success flash.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgements such as 0xD0 all follow one pattern. Status is restored;
                // a non-zero num counts as a rejected write, which clears ShowExecuting and shows
                // ShowErr for two seconds; ReadStatu is always set to the writing text with a step
                // out of 15. The payload itself is not read.
                case 0xD0://写电池保护及告警参数1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        // The step number is fixed per command, not derived from the command code:
                        // 0xD0 is step 1, 0xD4 step 4 and 0xD6 step 3. The shown text is the
                        // Writing resource followed by "(1/15)".
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 1 + "/15)";
                    }
                    break;
                // Read replies run the same num check as the writes, then decode the payload
                // whatever num says. In this layout that is an enable byte, three big-endian
                // 16-bit thresholds and one delay byte, eight bytes in all.
                case 0xD1://读电池保护及告警参数1
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        // ReadStatu shows the Reading resource with the same fixed step out of 15
                        // that the matching write command uses.
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 1 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        // Any non-zero first byte enables the form, so 0x01 and 0xFF both mean
                        // enabled.
                        BmsInstance.FormCfg1[0].IsEnable = bytes[j++] != 0;
                        //单颗电池过压预警值
                        ushort tempt = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        // Thresholds are divided by 1000 and formatted with three decimals, so a
                        // raw 3650 is shown as "3.650".
                        BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(tempt / 1000.0, 3).ToString("F3"));

                        //单颗电池过压保护值
                        ushort protectvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(protectvalue * 1.0 / 1000, 3).ToString("F3"));
                        //单颗电池过压恢复值
                        ushort recoveryvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(recoveryvalue * 1.0 / 1000, 3).ToString("F3"));
                        var delayvalue = bytes[j++];
                        // The delay byte is multiplied by 100 and shown as an integer string, so a
                        // byte of 5 reads "500".
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((delayvalue * 100).ToString());

                    }
                    break;
                // Write acknowledgement for step 2 of 15. It uses the same num check and error
                // flash as 0xD0.
                case 0xD2://写电池保护及告警值参数2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 2 + "/15)";
                    }
                    break;
                // Same eight-byte layout and scaling as 0xD1, written into FormCfg1[1] instead of
                // FormCfg1[0].
                case 0xD3://读电池保护及告警参数2
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 2 + "/15)";

                        var bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[1].IsEnable = bytes[j++] != 0;
                        //单颗电池过压预警值
                        ushort tempt = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tempt / 1000.0, 3).ToString("F3"));

                        //单颗电池过压保护值
                        ushort protectvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(protectvalue * 1.0 / 1000, 3).ToString("F3"));
                        //单颗电池过压恢复值
                        ushort recoveryvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(recoveryvalue * 1.0 / 1000, 3).ToString("F3"));
                        var delayvalue = bytes[j++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((delayvalue * 100).ToString());
                    }
                    break;
                // Write acknowledgement reported as step 4 of 15, even though the following
                // command 0xD6 is reported as step 3.
                case 0xD4://写电池保护及告警参数3
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 4 + "/15)";
                    }
                    break;
                // Same eight-byte layout and scaling as 0xD1, written into FormCfg1[2] and
                // reported as step 4 of 15.
                case 0xD5://读电池保护及告警参数3
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 4 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;

                        BmsInstance.FormCfg1[2].IsEnable = bytes[j++] != 0;
                        //单颗电池欠压预警值
                        ushort tempt = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(tempt / 1000.0, 3).ToString("F3"));
                        //单颗电池欠压保护值
                        ushort protectvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(protectvalue * 1.0 / 1000, 3).ToString("F3"));
                        //单颗电池欠压恢复值
                        ushort recoveryvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(recoveryvalue * 1.0 / 1000, 3).ToString("F3"));
                        var delayvalue = bytes[j++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((delayvalue * 100).ToString());

                    }
                    break;
                // Write acknowledgement reported as step 3 of 15.
                case 0xD6://写电池保护及告警参数4
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 3 + "/15)";
                    }
                    break;
                // Same eight-byte layout as 0xD1, written into FormCfg1[3]. These values are also
                // divided by 1000 and shown with three decimals, so a raw 2000 reads "2.000".
                case 0xD7://读电池保护及告警参数4
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 3 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg1[3].IsEnable = bytes[j++] != 0;
                        //ACIN电流预警值
                        ushort tempt = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(tempt / 1000.0, 3).ToString("F3"));
                        //ACIN电流保护值
                        ushort protectvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(protectvalue * 1.0 / 1000, 3).ToString("F3"));
                        //ACIN电流恢复值
                        ushort recoveryvalue = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(recoveryvalue * 1.0 / 1000, 3).ToString("F3"));
                        var delayvalue = bytes[j++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((delayvalue * 100).ToString());

                    }
                    break;
                // Write acknowledgement for step 5 of 15.
                case 0xD8://写电池保护及告警参数5
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 5 + "/15)";
                    }
                    break;
                // A different layout into BmsCfgs[0]: an enable byte, two 16-bit values passed to
                // SetValue unscaled, then a delay byte multiplied by 100, six bytes in all. A
                // delay byte of 3 becomes 300.
                case 0xD9://读电池保护及告警参数5
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 5 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        //是否启用
                        BmsInstance.BmsCfgs[0].IsEnable = bytes[j++] != 0;
                        //系统欠压保护值
                        ushort val1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(val1);
                        //系统压差保护值
                        ushort val2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(val2);
                        //保护恢复延时
                        byte val3 = bytes[j++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(val3 * 100);

                    }
                    break;
                // Write acknowledgement for step 6 of 15.
                case 0xDA://写电池保护及告警参数6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 6 + "/15)";
                    }
                    break;
                // Into BmsCfgs[2], with an enable byte, two signed 16-bit limits and a delay byte.
                // The limits are stored as magnitudes, so bytes 0xFF, 0x9C (-100) and 0x00, 0x64
                // (100) both give 100.
                case 0xDB://读电池保护及告警参数6
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 6 + "/15)";

                        var bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = bytes[j++] != 0;
                        //充电电流超限预警值
                        short empt = (short)((bytes[j++] << 8) + bytes[j++]);
                        // Math.Abs on a short throws OverflowException for 0x8000 (-32768),
                        // because that value has no positive short counterpart. Such a reply
                        // therefore stops the parse at this point.
                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(empt));
                        //放电电流超限预警值
                        short dempt = (short)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(dempt));
                        //保护恢复延时
                        byte val3 = bytes[j++];
                        // The delay byte is multiplied by 100 into Configs[2], in the same way as
                        // in the 0xD9 layout.
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(val3 * 100);
                    }
                    break;
                // Write acknowledgement for step 9 of 15.
                case 0xDC://写电池保护及告警参数7
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 9 + "/15)";
                    }
                    break;
                // Temperature thresholds for FormCfg2[0] and FormCfg2[2]: an enable byte and six
                // 16-bit values, 13 bytes in all. Each value is divided by 10, rounded to two
                // places and reduced by 273, so a raw 3230 shows as "50.00".
                case 0xDD://读电池保护及告警参数7
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 9 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;

                        BmsInstance.FormCfg2[0].IsEnable = bytes[j++] != 0;
                        //单PACK本体温度预警发射功率设置项
                        ushort temp1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度保护发射功率设置项
                        ushort temp2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度恢复发射功率设置项
                        ushort temp3 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度预警发射功率设置项
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        ushort temp4 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度保护发射功率设置项
                        ushort temp5 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度恢复发射功率设置项
                        ushort temp6 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(temp6 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // Write acknowledgement for step 10 of 15.
                case 0xDE://写电池保护及告警参数8
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 10 + "/15)";
                    }
                    break;
                // Same 13-byte layout and conversion as 0xDD, written into FormCfg2[1] and
                // FormCfg2[3]. The second group again copies the first group's enable flag.
                case 0xDF://读电池保护及告警参数8
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 10 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;


                        BmsInstance.FormCfg2[1].IsEnable = bytes[j++] != 0;
                        //单PACK本体温度预警发射功率设置项
                        ushort temp1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度保护发射功率设置项
                        ushort temp2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度恢复发射功率设置项
                        ushort temp3 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度预警发射功率设置项
                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        ushort temp4 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度保护发射功率设置项
                        ushort temp5 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度恢复发射功率设置项
                        ushort temp6 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(temp6 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // Write acknowledgement for step 7 of 15.
                case 0xE2://写电池保护及告警参数9
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 7 + "/15)";
                    }
                    break;
                // Three bytes into BmsCfgs[2]: a signed 16-bit value stored as its magnitude in
                // Configs[3], then a byte multiplied by 25 in Configs[4], so a byte of 4 becomes
                // 100.
                case 0xE3://读电池保护及告警参数9
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 7 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        //过流恢复延时
                        short temp = (short)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(temp));
                        //充电超时时长
                        byte val = bytes[j++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(val * 25);


                    }
                    break;
                // Write acknowledgement for step 11 of 15.
                case 0xE4://写电池保护及告警参数10
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 11 + "/15)";
                    }
                    break;
                // Only bytes[0] is read. It is multiplied by 25 into BmsCfgs[2].Configs[5], so a
                // byte of 6 becomes 150.
                case 0xE5://读电池保护及告警参数10
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 11 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        byte val = bytes[j];
                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(val * 25);

                    }
                    break;
                // Write acknowledgement for step 13 of 15.
                case 0xA8://写电池保护及告警参数11
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 13 + "/15)";
                    }
                    break;
                // Two 16-bit values into BmsCfgs[3], with no enable byte. Configs[2] gets the
                // first value divided by 1000 and Configs[3] gets the second value raw, so bytes
                // 0x0B, 0xB8 (3000) give 3.0 for Configs[2].
                case 0xA0://读电池保护及告警参数11
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 13 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        ushort tempt1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[2].SetValue((tempt1 / 1000.0));
                        ushort tempt2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[3].SetValue(tempt2);

                    }
                    break;
                // Write acknowledgement for step 12 of 15.
                case 0xB5://写电池保护及告警参数12
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 12 + "/15)";
                    }
                    break;
                // Same four-byte layout as 0xA0, but written into Configs[0] and Configs[1] of
                // BmsCfgs[3]. The first value is divided by 1000 and the second is stored raw.
                case 0xB6://读电池保护及告警参数12
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 12 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        ushort tempt1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[0].SetValue((tempt1 / 1000.0));
                        ushort tempt2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[3].Configs[1].SetValue(tempt2);

                    }
                    break;
                // Write acknowledgement for step 8 of 15.
                case 0xAE://写电池保护及告警参数13
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 8 + "/15)";
                    }
                    break;
                // Five bytes into BmsCfgs[1]: a 16-bit value divided by 1000, a raw 16-bit value,
                // and a raw single byte. Bytes 0x0C, 0xE4 give 3.3 for Configs[0].
                case 0xAF://读电池保护及告警参数13
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 8 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        ushort tempt1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[0].SetValue((tempt1 / 1000.0));
                        ushort tempt2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.BmsCfgs[1].Configs[1].SetValue(tempt2);
                        byte tempt3 = bytes[j++];
                        BmsInstance.BmsCfgs[1].Configs[2].SetValue(tempt3);
                    }
                    break;
                // Write acknowledgement for step 14 of 15.
                case 0xE0://写电池保护及告警参数14
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Writing") + "(" + 14 + "/15)";
                    }
                    break;
                // Seven bytes into FormCfg2[4]: an enable byte and three 16-bit thresholds, each
                // converted as value / 10 - 273. Unlike 0xDD there is no second group.
                case 0xE1://读电池保护及告警参数14
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowExecuting = false;
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });

                        }
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(" + 14 + "/15)";
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        BmsInstance.FormCfg2[4].IsEnable = bytes[j++] != 0;
                        //单PACK本体温度预警发射功率设置项
                        ushort temp1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度保护发射功率设置项
                        ushort temp2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度恢复发射功率设置项
                        ushort temp3 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // Final write step. ShowExecuting is cleared here whatever num says, and ReadStatu
                // is emptied instead of showing a step count, which ends the progress text.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)//写失败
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
                // Final read step. It clears ShowExecuting and ReadStatu like 0xE6, then decodes
                // the same 13-byte layout as 0xDD into FormCfg2[6] and FormCfg2[5]. The group
                // order is reversed: [6] is read first and [5] copies its enable flag.
                case 0xE7:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        BmsInstance.ShowExecuting = false;
                        if (_rpack.num != 0)//写失败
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
                        int j = 0;
                        BmsInstance.FormCfg2[6].IsEnable = bytes[j++] != 0;
                        //单PACK本体温度预警发射功率设置项
                        ushort temp1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(temp1 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度保护发射功率设置项
                        ushort temp2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(temp2 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK本体温度恢复发射功率设置项
                        ushort temp3 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(temp3 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度预警发射功率设置项
                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        ushort temp4 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(temp4 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度保护发射功率设置项
                        ushort temp5 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(temp5 / 10.0, 2) - 273).ToString("F2"));
                        //单PACK环境温度恢复发射功率设置项
                        ushort temp6 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(temp6 / 10.0, 2) - 273).ToString("F2"));

                    }
                    break;
                // Three 16-bit values, each multiplied by 10, are assigned to the SetValue
                // property of SystemCfgs[5]. Bytes 0x01, 0xF4 (500) become 5000. A one-second
                // success flash follows.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        ushort temp1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = temp1 * 10;
                        ushort temp2 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = temp2 * 10;
                        ushort temp3 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = temp3 * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // One raw 16-bit value goes into SystemCfgs[3].Configs[0], followed by a success
                // flash. Any bytes after the first two are ignored.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {

                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        ushort temp1 = (ushort)((bytes[j++] << 8) + bytes[j++]);
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = temp1;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // A reply of exactly three bytes sets the CAN protocol, the RS485 protocol and the
                // mode, in that order. Any other length sets all three to -1. No success or error
                // flash is shown either way.
                case 0xEB:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int n = 0;
                        if (bytes.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = bytes[n++];
                            BmsInstance.ProtocolSetting.RS485Protocol = bytes[n++];
                            BmsInstance.ProtocolSetting.Mode = bytes[n++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // Protocol lists: one count byte, then that many serial bytes for CAN, then a
                // count byte and serials for RS485. Entries are appended, not replaced, so a
                // second reply adds duplicates. Counts of 2 and 3 use 1 + 2 + 1 + 3 = 7 bytes.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        byte temp1 = bytes[j++];
                        BmsInstance.CANProtocolNumber = temp1;
                        for (int i = 0; i < temp1; i++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(bytes[j++]));
                        }
                        byte temp2 = bytes[j++];
                        BmsInstance.RS485ProtocolNumber = temp2;
                        for (int i = 0; i < temp2; i++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(bytes[j++]));
                        }
                    }
                    break;
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        byte temp1 = bytes[j++];
                        // The bytes of PACKCOMMAND steer the decoding. Byte 0 equal to 0 selects
                        // the byte-by-byte ASCII path, byte 1 equal to 1 selects the RS485 list
                        // (any other value selects CAN), and byte 2 must equal the count in the
                        // reply.
                        var isGBK = (_rpack.PACKCOMMAND[0] == 0);

                        // Names are applied only when the reply's count equals PACKCOMMAND[2].
                        // Otherwise the reply is dropped, after status has already been restored.
                        if (temp1 == _rpack.PACKCOMMAND[2])
                        {
                            var protocols = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int i = 0; i < temp1; i++)
                            {
                                // Each entry is a serial byte followed by a name ending in NUL.
                                // The scan also stops at the end of the payload, so a name without
                                // a terminator takes the rest of the bytes.
                                byte t = bytes[j++];
                                var ss = "";
                                if (isGBK)
                                {
                                    while (j < bytes.Length)
                                    {
                                        // In the ASCII path each byte is decoded on its own and
                                        // appended until a NUL is reached. The NUL itself is
                                        // consumed, so j then points at the next serial byte.
                                        string ls = Encoding.ASCII.GetString(bytes, j++, 1);
                                        if (ls == "\0")
                                        {
                                            break;
                                        }
                                        ss += ls;
                                    }
                                }
                                else
                                {
                                    var ut = new List<byte>();
                                    while (j < bytes.Length)
                                    {
                                        var tt = bytes[j++];
                                        if (tt == 0)
                                            break;
                                        ut.Add(tt);
                                    }
                                    // In the other path, the name bytes are turned into hex text
                                    // and tested for a leading "E", which means a first byte from
                                    // 0xE0 to 0xEF, the lead bytes of three-byte UTF-8 sequences.
                                    // Those names are decoded as UTF-8 and all others as GB2312.
                                    // An empty name gives "" either way.
                                    var hex = BitConverter.ToString(ut.ToArray()).Replace("-", "");
                                    if (hex.StartsWith("E"))
                                    {
                                        ss = Encoding.UTF8.GetString(ut.ToArray());
                                    }
                                    else
                                    {
                                        ss = Encoding.GetEncoding("GB2312").GetString(ut.ToArray());
                                    }

                                }
                                // The name goes to the entry whose ProtocolSerial equals the
                                // serial byte. A serial with no matching entry is passed over, and
                                // its name bytes have still been consumed.
                                var s1 = protocols.FirstOrDefault(n => n.ProtocolSerial == t);
                                if (s1 != null)
                                    s1.ProtocolName = ss;
                            }
                        }

                    }
                    break;
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bytes = _rpack.Bytes;
                        int j = 0;
                        // A two-byte reply holds the selected CAN serial and the selected RS485
                        // serial. Each is turned into the list index of its matching entry, so
                        // with CAN serials {3, 7, 9} a serial of 7 sets CanProtocol to 1. A serial
                        // with no match leaves the previous index.
                        if (bytes.Length == 2)
                        {
                            byte temp1 = bytes[j++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == temp1)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            byte temp2 = bytes[j++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == temp2)
                                {
                                    BmsInstance.ProtocolSetting.RS485Protocol = i;
                                    break;
                                }
                            }
                            // Mode is set to -2 in both outcomes of this branch, which tells it
                            // apart from the -1 that 0xEB writes.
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
                // From here to 0x5E the branches do not call RestoreStatus. Instead they clear the
                // communication counter of the pack selected in SerialConnectViewModel, not
                // BmsInstance.SelectPack, and set TaskManager.Analysed.
                case 0x64:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            // This break leaves the whole switch, so a reply with a non-zero num
                            // is never parsed.
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        int n = 0;
                        // The first byte is a support flag. 1 means the data follows, 0 flashes
                        // ShowUnSup for two seconds, and any other value flashes ShowErr.
                        if (bytes[n++] == 1)
                        {
                            var status = bytes[n++];

                            // Status codes 0 to 4 map to localized resource strings. Any other
                            // code shows the literal "Unknown", which is not localized.
                            switch (status)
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
                            //MAC 地址
                            var mac = new byte[6];
                            // The six bytes after the status are shown as twelve uppercase hex
                            // digits with the separators removed.
                            Array.Copy(_rpack.Bytes, n, mac, 0, 6);
                            var macstr = BitConverter.ToString(mac).Replace("-", "");
                            BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = macstr;
                            n += 6;
                            //WIFI SSID
                            var len1 = bytes[n++];
                            // The rest is a chain of length-prefixed ASCII strings with one plain
                            // byte between the second and third. Each offset depends on the
                            // lengths before it, so one wrong length shifts every later field. A
                            // length of 0 gives an empty string and leaves n unchanged.
                            var val1 = (Encoding.ASCII.GetString(_rpack.Bytes, n, len1) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = val1;
                            n += len1;
                            var len2 = bytes[n++];
                            var val2 = (Encoding.ASCII.GetString(_rpack.Bytes, n, len2) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = val2;
                            n += len2;
                            // This single byte is shown as its decimal value, so 0x0A reads "10".
                            var val3 = bytes[n++];
                            BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = val3.ToString();
                            var len3 = bytes[n++];
                            var val4 = (Encoding.ASCII.GetString(_rpack.Bytes, n, len3) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = val4;
                            n += len3;
                            var len4 = bytes[n++];
                            var val5 = (Encoding.ASCII.GetString(_rpack.Bytes, n, len4) ?? "").Replace("\0", "").Replace(" ", "");
                            // The last string is not followed by an advance of n, so any bytes
                            // after it are ignored.
                            BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = val5;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (bytes[0] == 0)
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
                // Uses the same support-flag rule as 0x64, followed by one length-prefixed ASCII
                // string that is stored in SystemCfgs[9].Configs[0] with NULs and spaces removed.
                case 0x66:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        int n = 0;
                        if (bytes[n++] == 1)
                        {
                            var len1 = bytes[n++];
                            var val1 = (Encoding.ASCII.GetString(_rpack.Bytes, n, len1) ?? "").Replace("\0", "").Replace(" ", "");
                            BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = val1;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else if (bytes[0] == 0)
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
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }

                        // This reply is read at fixed offsets. bytes[5] is the result code (0
                        // success, 1 unsupported, anything else error). bytes[3] and bytes[4] form
                        // a big-endian code that picks the branch. bytes[8] holds the reading for
                        // 0x0F04 and 0x0F05. The payload must hold at least nine bytes.
                        var bytes = _rpack.Bytes;
                        if (bytes[5] == 0)
                            switch ((bytes[3] << 8) + bytes[4])
                            {
                                // Code 0x0F03 carries no value and only flashes success.
                                case 0x0F03:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowSuccess = true;
                                        Thread.Sleep(1000);
                                        BmsInstance.ShowSuccess = false;
                                    });
                                    break;
                                case 0x0F04:
                                    // A positive bytes[8] is shown with a " dbm*(-1)" suffix, so
                                    // 65 reads "65 dbm*(-1)". Zero is treated as a failed reading:
                                    // the text is replaced with the Bluetooth-name error label and
                                    // ShowErr is flashed.
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                    }
                                    else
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
                                    // Same rule as 0x0F04, written into SystemCfgs[11], with the
                                    // SSID label in the error text.
                                    if (bytes[8] > 0)
                                    {
                                        BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = bytes[8] + " dbm*(-1)";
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
                                // Any other code with a success result is still reported as an
                                // error.
                                default:
                                    Task.Factory.StartNew(() =>
                                    {
                                        BmsInstance.ShowErr = true;
                                        Thread.Sleep(2000);
                                        BmsInstance.ShowErr = false;
                                    });
                                    break;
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
                    break;
                // Four-byte report. It holds a clock-source flag (0 external, anything else
                // internal), a state flag (0 normal, anything else abnormal), and a big-endian
                // 16-bit operating time shown as a decimal string, so bytes 0x01, 0x2C give "300".
                case 0x80:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        if (_rpack.num != 0)//写失败
                        {
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowErr = true;
                                Thread.Sleep(2000);
                                BmsInstance.ShowErr = false;
                            });
                            break;
                        }
                        var bytes = _rpack.Bytes;
                        int n = 0;
                        BmsInstance.MCUFreqClockType = (bytes[n++] == 0) ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                        BmsInstance.AbnormalStatusOfMCU = (bytes[n++] == 0) ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                        ushort t = (ushort)((bytes[n++] << 8) + bytes[n++]);
                        BmsInstance.InternalMCUOperatingTime = (t).ToString();
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // Only bytes[0] is used. It is passed with eight localized alarm labels, in the
                // order listed, to GlobalMaster.StatusInfo, and the result becomes
                // SystemLockAllStatus. This branch shows no flash.
                case 0x5A:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        var bytes = _rpack.Bytes;
                        var faultstr = new[]
                        {
                            GlobalMaster.GetStringResourceByKey("OVW"),
                            GlobalMaster.GetStringResourceByKey("UVW"),
                            GlobalMaster.GetStringResourceByKey("ChargingOverCurrentAlarm"),
                            GlobalMaster.GetStringResourceByKey("DischargingOverCurrentAlarm"),
                            GlobalMaster.GetStringResourceByKey("ChargingHighTemperatureAlarm"),
                            GlobalMaster.GetStringResourceByKey("DischargingHighTemperatureAlarm"),
                            GlobalMaster.GetStringResourceByKey("ChargingLowTemperatureAlarm"),
                            GlobalMaster.GetStringResourceByKey("DischargingLowTemperatureAlarm"),
                        };
                        BmsInstance.SystemLockAllStatus = GlobalMaster.StatusInfo(bytes[0], faultstr);

                    }
                    break;
                case 0x5D:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        var bytes = _rpack.Bytes;
                        // Sixteen big-endian signed 16-bit values at fixed offsets 0 to 31 fill
                        // Configs[0] to Configs[15], so the payload must hold 32 bytes. Most are
                        // stored as magnitudes, some scaled by 0.1, so bytes 0xFF, 0x38 (-200)
                        // give 20.0 for Configs[1].
                        BmsInstance.SystemCfgs[13].Configs[0].SetValue = Math.Abs(unchecked((short)((bytes[0] << 8) | bytes[1])));
                        BmsInstance.SystemCfgs[13].Configs[1].SetValue = Math.Abs(unchecked((short)((bytes[2] << 8) | bytes[3])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[2].SetValue = Math.Abs(unchecked((short)((bytes[4] << 8) | bytes[5])));
                        BmsInstance.SystemCfgs[13].Configs[3].SetValue = Math.Abs(unchecked((short)((bytes[6] << 8) | bytes[7])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[4].SetValue = Math.Abs(unchecked((short)((bytes[8] << 8) | bytes[9])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[5].SetValue = Math.Abs(unchecked((short)((bytes[10] << 8) | bytes[11])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[6].SetValue = Math.Abs(unchecked((short)((bytes[12] << 8) | bytes[13])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[7].SetValue = Math.Abs(unchecked((short)((bytes[14] << 8) | bytes[15])) * 0.1);
                        // Configs[8], [10], [12] and [14] keep their sign. They subtract 2730
                        // before scaling by 0.1, like the live temperatures, so a raw 2930 gives
                        // 20.0 and a raw 2630 gives -10.0.
                        BmsInstance.SystemCfgs[13].Configs[8].SetValue = (unchecked((short)((bytes[16] << 8) | bytes[17])) - 2730) * 0.1;
                        BmsInstance.SystemCfgs[13].Configs[9].SetValue = Math.Abs(unchecked((short)((bytes[18] << 8) | bytes[19])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[10].SetValue = (unchecked((short)((bytes[20] << 8) | bytes[21])) - 2730) * 0.1;
                        BmsInstance.SystemCfgs[13].Configs[11].SetValue = Math.Abs(unchecked((short)((bytes[22] << 8) | bytes[23])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[12].SetValue = (unchecked((short)((bytes[24] << 8) | bytes[25])) - 2730) * 0.1;
                        BmsInstance.SystemCfgs[13].Configs[13].SetValue = Math.Abs(unchecked((short)((bytes[26] << 8) | bytes[27])) * 0.1);
                        BmsInstance.SystemCfgs[13].Configs[14].SetValue = (unchecked((short)((bytes[28] << 8) | bytes[29])) - 2730) * 0.1;
                        BmsInstance.SystemCfgs[13].Configs[15].SetValue = Math.Abs(unchecked((short)((bytes[30] << 8) | bytes[31])) * 0.1);
                    }
                    break;
                case 0x5E:
                    if (_rpack.Bytes != null)
                    {
                        BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                        BootStrapper.Resolve<TaskManager>().Analysed = true;
                        var bytes = _rpack.Bytes;
                        // A first byte of 0x03 selects the lock-state reply. bytes[1] maps 0 to
                        // "Off" and 1 or 3 to "On". A value of 2, any other value, or any other
                        // first byte leaves SystemLockStatus unchanged.
                        if (!(bytes is null))
                        {
                            if (bytes[0] == 0x03)
                                switch (bytes[1])
                                {
                                    case 0: BmsInstance.SystemLockStatus = "Off"; break;
                                    case 1: BmsInstance.SystemLockStatus = "On"; break;
                                    case 2: break;
                                    case 3: BmsInstance.SystemLockStatus = "On"; break;
                                }
                        }
                    }
                    break;
                // A reply counts here only when num is 0, the payload is longer than 25 bytes and
                // its first byte is 0xE5. The first 25 bytes are then compared with a fixed
                // prefix: a match flashes success and a mismatch flashes an error. Replies failing
                // the outer tests only restore status.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            var bytes = _rpack.Bytes;
                            if (bytes.Length > 25 && bytes[0] == 0xE5)
                            {
                                // SequenceEqual compares this array with exactly the first 25
                                // payload bytes, so a match requires it to hold 25 entries.
                                byte[] shouldbe = new byte[] { 229, 164, 141, 228, 189, 141, 229, 175, 132, 229, 173, 152, 229, 153, 168, 231, 154, 132, 229, 128, 188, 230, 152, 175, 58, };
                                if (bytes.Take(25).SequenceEqual(shouldbe))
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
                // Any command without its own case is treated as a plain acknowledgement. A
                // non-zero num flashes ShowErr for two seconds and zero flashes ShowSuccess for
                // one second. A null payload is ignored entirely and status is not restored.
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
        #endregion
    }
}
