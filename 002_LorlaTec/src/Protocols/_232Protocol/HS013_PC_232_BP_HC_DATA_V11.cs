/*
 * Decodes each reply packet received over RS-232 and turns it into updates of the shared
 * BmsInstance state and short-lived UI flags, choosing the decoding by the packet's command byte.
 * AnalyseData is the single entry point: it reads payload fields at fixed offsets, mostly
 * big-endian 16- or 32-bit integers scaled by 10, 100 or 1000, and writes them into the selected
 * pack's monitoring slot, the configuration forms or the protocol lists. The cell, temperature and
 * board-record collections are rebuilt through DispatcherHelper on the UI thread, while scalar
 * properties are set directly. Configuration writes and reads report a step counter "(n/15)" in
 * ReadStatu, and rejected monitoring packets raise TaskManager.errIndex. Two helpers at the end
 * give bounds-checked reads, so the replies that use them yield zero or empty text when the
 * payload is short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorlaTec.Abstract;
using LorlaTec.Interface;
using LorlaTec.Common;
using System.Windows;
using LorlaTec.Model;
using LorlaTec.Service;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Panuon.UI.Silver;
using LorlaTec.ViewModel.Monitoring;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using LorlaTec.Model.Setting;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class HS013_PC_232_BP_HC_DATA_V11 : RS232Protocal// 232主机B  
    {
        /// <summary>
        /// Dispatches on _rpack.cmd. Almost every branch first requires Bytes to be non-null (0x63
        /// only looks at num), and most read num as the device's status, where non-zero means
        /// error. Offsets are read with plain indexing, so a payload shorter than a branch expects
        /// throws IndexOutOfRangeException; only 0x44 and 0xA1 catch that themselves, and 0x68
        /// rethrows it unchanged. The success and error flags are pulsed by thread-pool tasks, so
        /// this method returns without waiting for them.
        /// </summary>
        public override void AnalyseData(RecivePack _rpack)
        {
            byte cmd = _rpack.cmd;
            switch (cmd)
            {
                // 0x63 reply: a num of 9 is reported as a fault notice, and any other num as a
                // one-second success flash. RestoreStatus runs in both cases before the feedback.
                case 0x63:
                    if (_rpack.num == 9)
                    {
                        GlobalMaster.RestoreStatus();
                        // CheckBeginInvokeOnUI runs the callback at once if already on the UI
                        // thread and queues it otherwise, so Notice.Show always runs on the UI
                        // thread.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            Notice.Show(GlobalMaster.GetStringResourceByKey(new string[] { "Toggle", "Fault" }), ResourceManager.Current.GetStringResourceByKey("SoftwareSetting"), 3, MessageBoxIcon.Error);
                        });
                    }
                    else
                    {
                        GlobalMaster.RestoreStatus();
                        // The flash runs on a thread-pool task: it raises ShowSuccess, blocks that
                        // worker for 1000 ms, then lowers it, so AnalyseData returns at once while
                        // the flag stays up for about a second. The same pattern, with 2000 ms for
                        // ShowErr and ShowUnSup, recurs in the branches below.
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0x00 reply is accepted only with at least 20 bytes; shorter or null payloads are
                // ignored without RestoreStatus.
                case 0x00:
                    if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                    {
                        GlobalMaster.RestoreStatus();
                        // The whole payload is decoded as ASCII, then NUL padding and every space
                        // are removed. Example: bytes for "AB 12" followed by NULs give "AB12".
                        var _version = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        BmsInstance.OldProtocol = _version;
                    }
                    break;
                // 0x90 passes the first payload byte to InitPACKS before RestoreStatus; the
                // payload needs at least one byte, since only null is checked.
                case 0x90:
                    if (_rpack.Bytes != null)
                    {
                        BmsInstance.InitPACKS(_rpack.Bytes[0]);
                        GlobalMaster.RestoreStatus();
                    }
                    break;
                // 0x42 analog reply. Its values are stored for the pack chosen by
                // BmsInstance.SelectPack, in MonitoringData[SelectPack - 1], so SelectPack is
                // 1-based and must be within the list; the sender's adr is only recorded in
                // CurrentAdr.
                case 0x42:
                    if (_rpack.Bytes != null)
                    {
                        // 解析
                        PACKAnalog analogData = PACKAnalog(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                        // Only packs[0] is read. A null result or a missing first pack goes to the
                        // else branch below, which logs and counts the packet as dropped.
                        if (analogData != null && analogData.packs[0] != null)
                        {
                            // Sums all cell voltages in the packet's raw units, to check them
                            // against the reported pack total before anything is stored.
                            double verifyVol = 0;
                            BmsInstance.CurrentAdr = _rpack.adr;
                            foreach (var item in analogData.packs[0].SingleBatteryVoltages)
                            {
                                verifyVol += item;
                            }
                            // Rejects the packet when the cell sum is outside 80% to 120% of
                            // PackAllVoltage. Example: a total of 52000 gives bounds 41600 and
                            // 62400; 16 cells of 3250 sum to 52000 and pass, while a sum of 40000
                            // is dropped. The return leaves AnalyseData at once, so nothing from
                            // this packet is stored and RestoreStatus is not called.
                            if (verifyVol < analogData.packs[0].PackAllVoltage * 0.8|| verifyVol > analogData.packs[0].PackAllVoltage * 1.2)
                            {
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    // Logging of dropped packets happens only when SysConfig.Log
                                    // is true; the error count below is raised either way.
                                    LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                }
                                // errIndex counts dropped monitoring packets; the same counter is
                                // raised for the length error below and for failed 0x44 replies.
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                return;
                            }
                            // 根据包号存储到列表中
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogData.packs[0].PackAllVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogData.packs[0].PackCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogData.packs[0].SOH;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogData.packs[0].SOC;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogData.packs[0].Cycles;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogData.packs[0].PackRemainingCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogData.packs[0].PackFullyCapacity;
                            // The independent voltage and current use the same divisors as the
                            // pack total and pack current above.
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogData.packs[0].IndependentVoltage / 1000d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogData.packs[0].IndependentCurrent / 100d;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analogData.packs[0].AllFullyCapacity;
                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analogData.packs[0].AllRemainingCapacity;

                            // The cell list and cell statistics are refreshed only when the packet
                            // reports at least one cell; with zero cells the previous list and
                            // min/max values stay.
                            if (analogData.packs[0].BatteryNum > 0)
                            {
                                // SingleBatteries is rebuilt on the UI thread because views bind
                                // to it. The callback reads analogData and BmsInstance.SelectPack
                                // when it runs, not when it is queued.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // When cells already exist, their Alarm and IsBalanced values,
                                    // which the 0x44 reply writes, are saved before Clear so the
                                    // rebuild keeps them. They are carried over only if the old
                                    // list had at least as many entries as the new cell count;
                                    // otherwise every new cell gets alarm 0 and not balanced.
                                    // Example: 16 old and 16 new cells keep their flags, while 15
                                    // old and 16 new reset all of them.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        var balance = new ObservableCollection<bool>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                        {
                                            alarms.Add(item.Alarm);
                                            balance.Add(item.IsBalanced);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        // Index is 1-based for display, and voltage is the raw
                                        // value from the packet, not divided by 1000 like the pack
                                        // total.
                                        for (int i = 0; i < analogData.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new Model.Monitoring.SingleBatteryVoltage(
                                                    Index: i + 1,
                                                    voltage: analogData.packs[0].SingleBatteryVoltages[i],
                                                    alarm: analogData.packs[0].BatteryNum <= alarms.Count() ? alarms[i] : 0,
                                                    isBalanced: analogData.packs[0].BatteryNum <= balance.Count() ? balance[i] : false));
                                        }
                                    }
                                    else
                                    {
                                        // First fill: cells are created with only index and
                                        // voltage, without alarm or balance arguments.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                        for (int i = 0; i < analogData.packs[0].BatteryNum; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(
                                                new Model.Monitoring.SingleBatteryVoltage(
                                                    Index: i + 1,
                                                    voltage: analogData.packs[0].SingleBatteryVoltages[i]));
                                        }
                                    }
                                });
                                // Max and Min are taken on this thread from the packet's array,
                                // not from the rebuilt collection, so they are set before the
                                // queued UI rebuild runs.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogData.packs[0].SingleBatteryVoltages.Max();
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogData.packs[0].SingleBatteryVoltages.Min();
                                // Array.IndexOf returns the first match, so ties report the lowest
                                // cell, and +1 makes the index 1-based. Example: voltages {3300,
                                // 3350, 3350, 3310} give max 3350 at cell 2, min 3300 at cell 1
                                // and a difference of 50.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                            }
                            // Temperatures are rebuilt the same way on the UI thread, and only
                            // when the packet reports at least one sensor.
                            if (analogData.packs[0].TemperatureNum > 0)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    // Only each old entry's Alarm is saved, and it is reused by
                                    // position when i is below the old count, else 0. Unlike the
                                    // cell list, a shorter old list still passes on the alarms it
                                    // has.
                                    if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                    {
                                        var alarms = new ObservableCollection<PACKData.AlarmEnum>();
                                        foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures)
                                        {
                                            alarms.Add(item.Alarm);
                                        }
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogData.packs[0].TemperatureNum; i++)
                                        {
                                            // The last two readings are labelled as the MOS and
                                            // ENV sensors and all earlier ones are numbered from
                                            // 1. Example: TemperatureNum 6 gives headers 1 to 4,
                                            // then MOS, then ENV. With TemperatureNum 1 the single
                                            // reading is labelled ENV; with 2 they are MOS and
                                            // ENV.
                                            if (i < analogData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(
                                                        name: ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        temperature: Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        alarm: i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == analogData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(
                                                        name: ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        temperature: Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        alarm: i < alarms.Count() ? alarms[i] : 0));
                                            }
                                            else if (i == analogData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(
                                                        name: ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        temperature: Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        alarm: i < alarms.Count() ? alarms[i] : 0));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // First fill: same labels and conversion as above, without
                                        // alarm arguments.
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                        for (int i = 0; i < analogData.packs[0].TemperatureNum; i++)
                                        {
                                            if (i < analogData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(
                                                        name: ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1).ToString(),
                                                        temperature: Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogData.packs[0].TemperatureNum - 2)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(
                                                        name: ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        temperature: Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                            else if (i == analogData.packs[0].TemperatureNum - 1)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(
                                                    new Model.Monitoring.TemperatureInfo(
                                                        name: ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        temperature: Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                            }
                                        }
                                    }
                                });
                            }

                            // CurrentMonitoringData is set to the slot just filled, and
                            // RestoreStatus runs only for a packet that passed the checks.
                            BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                            GlobalMaster.RestoreStatus();
                        }
                        else
                        {
                            // Reached when PACKAnalog returns null or no first pack; the packet is
                            // dropped and counted in errIndex.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex += 1;
                        }
                    }
                    break;
                // 0x44 alarm and status reply. The decode runs inside try, so a malformed payload
                // or an out-of-range SelectPack is logged and counted in errIndex instead of
                // thrown.
                case 0x44:
                    if (_rpack.Bytes != null)
                    {
                        try
                        {
                            PACKAlarms alarmData = new PACKAlarms(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            if (alarmData != null && alarmData.packs[0] != null)
                            {
                                // VAlarm takes the pack total-voltage alarm. The two equalisation
                                // bytes are passed together to BalancedStatus2Array, and the
                                // result is read by cell index below.
                                BmsInstance.VAlarm = alarmData.packs[0].PACKAllVoltage;
                                bool[] arr = BalancedStatus2Array(new byte[] { alarmData.packs[0].EqualisationStates1, alarmData.packs[0].EqualisationStates2 });
                                // Per-cell alarms and balance flags are applied only when the cell
                                // list built by the last 0x42 reply has exactly as many entries as
                                // this reply's alarm array; on any mismatch they are skipped. A
                                // 0x42 reply therefore has to fill the list first, and the values
                                // written here are what the next 0x42 rebuild carries over.
                                if (alarmData.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmData.packs[0].SingleBatteryAlarms.Length)
                                {
                                    for (int i = 0; i < alarmData.packs[0].SingleBatteryAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmData.packs[0].SingleBatteryAlarms[i];
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = arr[i];
                                    }
                                }

                                // Temperature alarms follow the same rule: they are applied only
                                // when the count matches the Temperatures list exactly.
                                if (alarmData.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmData.packs[0].TemperatureAlarms.Length)
                                {
                                    for (int i = 0; i < alarmData.packs[0].TemperatureAlarms.Length; i++)
                                    {
                                        BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmData.packs[0].TemperatureAlarms[i];
                                    }
                                }

                                // Each flag masks one bit and compares the result to turn it into
                                // a bool. Example: ProtectStates2 0x81 sets FullyCharge because
                                // bit 7 (0x80) is set.
                                BmsInstance.PackStates.FullyCharge = ((alarmData.packs[0].ProtectStates2 & 0x80) == 0x80);// 满充状态 7
                                BmsInstance.PackStates.BTStatus = ((alarmData.packs[0].ProtectStates3 & 0x01) == 1);// 蓝牙模块
                                BmsInstance.PackStates.WIFIStatus = ((alarmData.packs[0].ProtectStates3 & 0x02) == 0x02);// WIFI
                                // InstructionsStates bits used here: bit 0 Limit, bit 1 charge
                                // MOS, bit 2 discharge MOS, bit 5 ACin and bit 7 heater enable.
                                BmsInstance.PackStates.UpdateChargeMOSState((alarmData.packs[0].InstructionsStates & 0x02) == 0x02);
                                BmsInstance.PackStates.UpdateDisChargeMOSState((alarmData.packs[0].InstructionsStates & 0x04) == 0x04);
                                BmsInstance.PackStates.UpdateHeaterEnable((alarmData.packs[0].InstructionsStates & 0x80) == 0x80);
                                BmsInstance.PackStates.ACin = (alarmData.packs[0].InstructionsStates & 0x20) == 0x20;// ACin          
                                BmsInstance.PackStates.Limit = (alarmData.packs[0].InstructionsStates & 0x01) == 1; //放电输入  1：有 0：无
                                // ControlStates bits differ in sense: bit 6 (system lock) and bit
                                // 0 (beeper) are enabled when set, while bit 5 (LED alarm) and bit
                                // 4 (limit) are enabled when clear. Example: ControlStates 0x30
                                // turns both LED alarm and limit off.
                                BmsInstance.PackStates.UpdateSystemLockEnable((alarmData.packs[0].ControlStates & 0x40) == 0x40);// 系统锁止 6
                                // Charge and discharge flags come from the current stored by the
                                // last 0x42 reply, not from this packet: positive means charging,
                                // negative discharging, and exactly zero sets both false.
                                BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarmData.packs[0].ControlStates & 0x20) == 0x20));                                    
                                BmsInstance.PackStates.UpdateLimitEnable(!((alarmData.packs[0].ControlStates & 0x10) == 0x10)); // 限流使能 4
                                BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmData.packs[0].ControlStates & 0x01) == 0x01); // 蜂鸣器报警使能 0

                                // Fault, protection and warning texts are stored per pack at index
                                // SelectPack - 1 and then copied to the Current properties below.
                                BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(
                                    alarmData.packs[0].ErrStates,
                                    alarmData.packs[0].ErrStates2
                                    );
                                BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(
                                    alarmData.packs[0].ProtectStates1,
                                    alarmData.packs[0].ProtectStates2,
                                    alarmData.packs[0].InstructionsStates,
                                    alarmData.packs[0].ProtectStates3
                                    );
                                BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(
                                    alarmData.packs[0].AlarmStates1,
                                    alarmData.packs[0].AlarmStates2
                                    );
                                BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                // DefaultStatus makes this copy happen once: the first 0x44 reply
                                // after it is set writes the inverted bit 3 of ControlStates into
                                // system config "0x99_0809", then the flag is cleared so later
                                // replies leave that setting alone.
                                if (DefaultStatus)
                                {
                                    var screen = GlobalMaster.GetSystemConfig("0x99_0809");
                                    screen.BValue = !((alarmData.packs[0].ControlStates & 0x08) == 0x08);
                                    DefaultStatus = false;
                                }
                               
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // A null alarm object or one without a first pack counts as a
                                // failed parse; RestoreStatus is not called.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                                {
                                    LogHelper.WriteLog("解析44命令失败,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the constructor, the bit helpers or the indexing
                            // above end here; the reply is dropped and counted like a failed
                            // parse.
                            if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log == true)
                            {
                                LogHelper.WriteLog("解析44命令失败,丢弃，" + ex);
                            }
                            BootStrapper.Resolve<TaskManager>().errIndex++;
                        }
                    }
                    break;
                // 0xC1: the software version is the first 20 bytes as ASCII with NULs and spaces
                // removed. The payload must have at least 20 bytes, or GetString throws.
                case 0xC1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var _version = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                        BmsInstance.SoftWareVersion = _version.ToString();
                    }
                    break;
                // 0xC6 splits the payload: the last 10 bytes are the hardware version and
                // everything before them the software version. Example: 32 bytes give bytes 0 to
                // 21 and 22 to 31. With fewer than 10 bytes the length turns negative and
                // GetString throws.
                case 0xC6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var l = _rpack.Bytes.Length - 10;
                        var _version = Encoding.ASCII.GetString(_rpack.Bytes, 0, l).Replace("\0", "").Replace(" ", "");
                        var _vers = Encoding.ASCII.GetString(_rpack.Bytes, l, 10).Replace("\0", "").Replace(" ", "");
                        BmsInstance.PACESoftWareVersion = _version.ToString();
                        BmsInstance.HardwareVersion = _vers.ToString();
                    }
                    break;
                // 0xC2: len is half of InfoLen. Positions 0 to 19 form BMSInfo, and positions 20
                // to len - 1 form PACKInfo, which is set only when len exceeds 20 (Acp). Example:
                // InfoLen 80 gives len 40, so 20 characters each. The payload is decoded as ASCII
                // and read one character at a time, so len must not exceed the decoded length or
                // Substring throws.
                case 0xC2:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        int len = _rpack.InfoLen / 2;
                        bool Acp = false;
                        int len1 = len - 20;
                        string bmsInfoStr = string.Empty;
                        string pcbInfoStr = string.Empty;
                        for (int i = 0; i < len; i++)
                        {
                            if (i <= 19)
                            {
                                var content = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                bmsInfoStr += content;
                            }
                            else
                            {
                                Acp = true;
                                if ((i - 20) < len1)
                                {
                                    var content = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    pcbInfoStr += content;
                                }
                            }
                        }
                        // NULs and spaces are removed only after both parts are collected, so the
                        // 20-character split is by position in the raw text.
                        bmsInfoStr = bmsInfoStr.Replace("\0", "").Replace(" ", "");
                        // Without characters past position 19, PACKInfo keeps its previous value
                        // while BMSInfo is always replaced.
                        if (Acp)
                        {
                            pcbInfoStr = pcbInfoStr.Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACKInfo = pcbInfoStr;
                        }
                        BmsInstance.BMSInfo = bmsInfoStr;
                    }
                    break;
                // 0xA1: one stored board record per reply. An empty payload marks the end of the
                // record download by clearing IsReadBoardRecords, and so do a null payload or any
                // exception while decoding, in which case the partial record is dropped.
                case 0xA1:
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                // This break leaves the switch from inside the if block, so an
                                // empty payload stores nothing.
                                break;

                            }
                            try
                            {
                                // index walks the payload one byte at a time; every field below is
                                // read in this fixed order, and the optional trailing fields are
                                // read only while bytes remain.
                                var recordDatas = _rpack.Bytes;
                                Model.SinglePackData data = new Model.SinglePackData();
                                // PackNo is fixed at 1 for board records.
                                data.PackNo = 1;
                                int index = 0;
                                //1、数据时间
                                data.DataTime = (((((((((
                                    (recordDatas[index++] + 2000) + "")
                                    + "-") + recordDatas[index++])
                                    + "-") + recordDatas[index++])
                                    + " ") + recordDatas[index++])
                                    + ":") + recordDatas[index++]) + ":" + recordDatas[index++];
                                // Records are numbered from 1 by the count already in BoardData;
                                // the count is read here, before the record is added on the UI
                                // thread below.
                                data.Index = BmsInstance.BoardData.Count + 1;
                                //2、单体电压
                                int cellNum = recordDatas[index++];
                                for (int i = 0; i < cellNum; i++)
                                {
                                    data.SingleBMSVoltages.Add((UInt16)(((recordDatas[index++] << 8) + recordDatas[index++])));
                                }
                                //3、温度
                                int temNum = recordDatas[index++];
                                for (int i = 0; i < temNum; i++)
                                {
                                    double temVal = ((UInt16)(((recordDatas[index++] << 8) + recordDatas[index++])) - 2730) / 10.0;
                                    data.Temperatures.Add(temVal);
                                }
                                //4、电流
                                int curVal1 = (recordDatas[index++] << 8) + recordDatas[index++];
                                data.Current = (short)(curVal1) / 100.0;
                                //5、总电压
                                int volVal = (recordDatas[index++] << 8) + recordDatas[index++];
                                data.TotalVoltage = (ushort)volVal / 1000.0;
                                //6、剩余容量
                                int remainVal = ((UInt16)((recordDatas[index++] << 8) + recordDatas[index++]) * 10);
                                data.RemainingCapacity = remainVal;
                                //7、满充容量
                                int fullVal = (UInt16)((recordDatas[index++] << 8) + recordDatas[index++]) * 10;
                                data.FullCapacity = fullVal;
                                //8、SOC
                                double soc = Math.Round((double)data.RemainingCapacity / (double)data.FullCapacity * 100, 0);
                                if (soc > 100)
                                {
                                    soc = 100;
                                }
                                if (soc < 0)
                                {
                                    soc = 0;
                                }
                                data.SOC = soc;
                                // Five status bytes are required; state53 is optional and stays 0
                                // when the record ends here. Each Count() check requires the byte
                                // at index to exist.
                                byte state4E = recordDatas[index++];
                                byte state4F = recordDatas[index++];
                                byte state50 = recordDatas[index++];
                                byte state51 = recordDatas[index++];
                                byte state52 = recordDatas[index++];
                                byte state53 = 0;
                                if (recordDatas.Count() >= (index + 1))
                                {
                                    state53 = recordDatas[index++];
                                }
                                //11、预留
                                index++; index++;
                                // The fault, status and reason bytes that follow are each read
                                // only if present and stay 0 otherwise.
                                byte state53H = 0;
                                if (recordDatas.Count() >= (index + 1))
                                {
                                    state53H = recordDatas[index++];
                                }
                                byte state5F = 0;
                                if (recordDatas.Count() >= (index + 1))
                                {
                                    state5F = recordDatas[index++];
                                }
                                byte state60 = 0;
                                if (recordDatas.Count() >= (index + 1))
                                {
                                    state60 = recordDatas[index++];
                                }
                                byte state64 = 0;
                                if (recordDatas.Count() >= (index + 1))
                                {
                                    state64 = recordDatas[index++];
                                }
                                // The 32-bit big-endian capacities, in units of 10, replace the
                                // 16-bit values read earlier when they are present. SOC is
                                // computed again below from the final values.
                                if (recordDatas.Count() >= (index + 4))
                                {
                                    // Each 32-bit value is assembled big-endian as an int before
                                    // the multiplication by 10, so a top byte of 0x80 or more
                                    // makes it negative. Example: 00 00 13 88 is 5000, stored as
                                    // 50000.
                                    data.RemainingCapacity = ((recordDatas[index++] << 24) | (recordDatas[index++] << 16) | (recordDatas[index++] << 8) | (recordDatas[index++])) * 10.0;
                                }
                                if (recordDatas.Count() >= (index + 4))
                                {
                                    data.FullCapacity = ((recordDatas[index++] << 24) | (recordDatas[index++] << 16) | (recordDatas[index++] << 8) | (recordDatas[index++])) * 10.0;
                                }
                                if (recordDatas.Count() >= (index + 4))
                                {
                                    // DesignCapacity is set only from this optional field; a
                                    // record without it keeps whatever the new SinglePackData
                                    // started with.
                                    data.DesignCapacity = ((recordDatas[index++] << 24) | (recordDatas[index++] << 16) | (recordDatas[index++] << 8) | (recordDatas[index++])) * 10.0;
                                }
                                // This second SOC pass uses the same rounding and clamping as the
                                // first one, now on the capacities that may have been replaced by
                                // the 32-bit fields.
                                data.SOC = Math.Max(0, Math.Min(100, Math.Round((double)data.RemainingCapacity / (double)data.FullCapacity * 100, 0)));

                                //2、解析单体电压
                                data.SingleMaxVoltage = data.SingleBMSVoltages.Max();
                                data.SingleMinVoltage = data.SingleBMSVoltages.Min();
                                data.SingleVoltageDiff = data.SingleMaxVoltage - data.SingleMinVoltage;
                                //4、故障信息
                                data.ErrMsg = GetFaultStr(state50, state53H, state5F);
                                //5、保护状态
                                data.ProtectMsg = GetProtectStr(state4E, state4F, state53);
                                //6、告警状态
                                data.WarnningMsg = GetAlarmStr(state51, state52);
                                //7、记录原因
                                data.RecordReason = GetStatusStr(state60, state64);
                                // While the record grid's columns are not yet generated, a
                                // GenBoardColumn message carries this record's cell and
                                // temperature counts; the flag itself is not changed here.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send<DynamicBMSTEM>(new DynamicBMSTEM(data.SingleBMSVoltages.Count(), data.Temperatures.Count()), "GenBoardColumn");
                                }
                                //8、存储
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
                    }
                    break;
                // 0xB1 device clock: six bytes become "yyyy-MM-dd HH:mm:ss", the first byte plus
                // 2000 and the other five zero-padded to two digits. Example: a fifth byte of 7
                // gives "07". The payload must have at least six bytes.
                case 0xB1:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var bmsTime = _rpack.Bytes;
                        string dateTime = string.Empty;
                        dateTime += (bmsTime[0] + 2000).ToString();
                        dateTime += "-";
                        dateTime += bmsTime[1].ToString("D2");
                        dateTime += "-";
                        dateTime += bmsTime[2].ToString("D2");
                        dateTime += " ";
                        dateTime += bmsTime[3].ToString("D2");
                        dateTime += ":";
                        dateTime += bmsTime[4].ToString("D2");
                        dateTime += ":";
                        dateTime += bmsTime[5].ToString("D2");

                        BmsInstance.BMSTime = dateTime;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // Write acknowledgement for configuration step 1 of 15. Every write and read reply
                // below follows one pattern: a non-zero num clears ShowExecuting and shows ShowErr
                // for two seconds, and ReadStatu shows the step either way, so the counter
                // advances even when the device reports an error.
                case 0xD0://保护配置参数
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
                // 0xD1 read reply fills FormCfg1[0]: an enable byte (any non-zero value is true),
                // three big-endian 16-bit values in thousandths for warning, protection and
                // recovery, then one delay byte multiplied by 100. The payload is parsed even when
                // num reports an error.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[0].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        // Example: 0x0E 0x42 is 3650, shown as "3.650"; a delay byte of 20 is
                        // shown as "2000".
                        BmsInstance.FormCfg1[0].SetWarnningValue((Math.Round(Num / 1000.0, 3)).ToString("F3"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[0].SetProtectValue((Math.Round(Num1 / 1000.0, 3)).ToString("F3"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[0].SetProtectionRecoveryValue((Math.Round(Num2 / 1000.0, 3)).ToString("F3"));
                        byte Num3 = arg[pos++];
                        BmsInstance.FormCfg1[0].SetProtectionDelayValue((Num3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 2 of 15.
                case 0xD2://保护配置参数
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
                // 0xD3 fills FormCfg1[1] with the same layout and scaling as 0xD1, shown as step
                // 2.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(2/15)";
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[1].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[1].SetWarnningValue((Math.Round(Num / 1000.0, 3)).ToString("F3"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[1].SetProtectValue((Math.Round(Num1 / 1000.0, 3)).ToString("F3"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[1].SetProtectionRecoveryValue((Math.Round(Num2 / 1000.0, 3)).ToString("F3"));
                        byte Num3 = arg[pos++];
                        BmsInstance.FormCfg1[1].SetProtectionDelayValue((Num3 * 100).ToString());
                    }
                    break;
                // 0xD4 acknowledges step 4 while 0xD6 below is step 3; the step numbers follow the
                // order of the exchange, not the command codes.
                case 0xD4://保护配置参数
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
                // 0xD5 fills FormCfg1[2] with the 0xD1 layout, shown as step 4.
                case 0xD5://保护配置参数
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[2].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[2].SetWarnningValue((Math.Round(Num / 1000.0, 3)).ToString("F3"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[2].SetProtectValue((Math.Round(Num1 / 1000.0, 3)).ToString("F3"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[2].SetProtectionRecoveryValue((Math.Round(Num2 / 1000.0, 3)).ToString("F3"));
                        byte Num3 = arg[pos++];
                        BmsInstance.FormCfg1[2].SetProtectionDelayValue((Num3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 3 of 15.
                case 0xD6://保护配置参数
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
                // 0xD7 fills FormCfg1[3] with the 0xD1 layout, shown as step 3.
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
                        BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(3/15)";
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg1[3].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[3].SetWarnningValue((Math.Round(Num / 1000.0, 3)).ToString("F3"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[3].SetProtectValue((Math.Round(Num1 / 1000.0, 3)).ToString("F3"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg1[3].SetProtectionRecoveryValue((Math.Round(Num2 / 1000.0, 3)).ToString("F3"));
                        byte Num3 = arg[pos++];
                        BmsInstance.FormCfg1[3].SetProtectionDelayValue((Num3 * 100).ToString());
                    }
                    break;
                // Write acknowledgement for step 5 of 15.
                case 0xD8://保护配置参数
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
                // 0xD9 fills BmsCfgs[0]: an enable byte, two big-endian 16-bit values passed to
                // SetValue unscaled, then a byte multiplied by 100. Example: a last byte of 5
                // gives 500.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.BmsCfgs[0].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.BmsCfgs[0].Configs[0].SetValue(Num);
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.BmsCfgs[0].Configs[1].SetValue(Num1);
                        byte Num3 = arg[pos++];
                        BmsInstance.BmsCfgs[0].Configs[2].SetValue(Num3 * 100);
                    }
                    break;
                // Write acknowledgement for step 6 of 15.
                case 0xDA://保护配置参数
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
                // 0xDB fills BmsCfgs[2] like 0xD9, but the two 16-bit values are signed and stored
                // as absolute values.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.BmsCfgs[2].IsEnable = (arg[pos++] != 0);
                        // Example: 0xFF 0x38 is -200 as Int16 and is stored as 200; 0x00 0xC8 is
                        // 200 and stays 200.
                        Int16 Num = (Int16)(((arg[pos++] << 8) + arg[pos++]));

                        BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(Num));
                        Int16 Num1 = (Int16)(((arg[pos++] << 8) + arg[pos++]));

                        BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(Num1));
                        byte Num3 = arg[pos++];
                        BmsInstance.BmsCfgs[2].Configs[2].SetValue(Num3 * 100);
                    }
                    break;
                // Write acknowledgement for step 9 of 15.
                case 0xDC://保护配置参数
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
                // 0xDD carries two forms in one reply: FormCfg2[0] and then FormCfg2[2], each with
                // warning, protection and recovery values. FormCfg2[2] has no enable byte of its
                // own and copies FormCfg2[0]'s.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[0].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        // Temperature thresholds: the raw value divided by 10 and rounded to two
                        // decimals, minus 273, formatted with two decimals. Example: 0x0C 0x9F is
                        // 3231, giving 323.1 - 273, shown as "50.10".
                        BmsInstance.FormCfg2[0].SetWarnningValue(((Math.Round(Num / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[0].SetProtectValue(((Math.Round(Num1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[0].SetProtectionRecoveryValue(((Math.Round(Num2 / 10.0, 2)) - 273).ToString("F2"));
                        BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                        UInt16 Num3 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[2].SetWarnningValue(((Math.Round(Num3 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num4 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[2].SetProtectValue(((Math.Round(Num4 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num5 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[2].SetProtectionRecoveryValue(((Math.Round(Num5 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 10 of 15.
                case 0xDE://保护配置参数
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
                // 0xDF fills FormCfg2[1] and then FormCfg2[3] in the same way as 0xDD; FormCfg2[3]
                // shares FormCfg2[1]'s enable flag.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[1].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[1].SetWarnningValue(((Math.Round(Num / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[1].SetProtectValue(((Math.Round(Num1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[1].SetProtectionRecoveryValue(((Math.Round(Num2 / 10.0, 2)) - 273).ToString("F2"));


                        BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                        UInt16 Num3 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[3].SetWarnningValue(((Math.Round(Num3 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num4 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[3].SetProtectValue(((Math.Round(Num4 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num5 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[3].SetProtectionRecoveryValue(((Math.Round(Num5 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // Write acknowledgement for step 7 of 15.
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
                // 0xE3 has no enable byte: one signed 16-bit value is stored as its absolute value
                // in BmsCfgs[2].Configs[3], then a byte multiplied by 25 goes into Configs[4].
                // Example: a byte of 4 gives 100.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;

                        Int16 Num1 = (Int16)(((arg[pos++] << 8) + arg[pos++]));

                        BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(Num1));
                        byte Num3 = arg[pos++];
                        BmsInstance.BmsCfgs[2].Configs[4].SetValue(Num3 * 25);
                    }
                    break;
                // Write acknowledgement for step 11 of 15.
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
                // 0xE5 reads only the first byte, multiplied by 25, into BmsCfgs[2].Configs[5];
                // extra bytes are ignored.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        byte Num3 = arg[pos];

                        BmsInstance.BmsCfgs[2].Configs[5].SetValue(Num3 * 25);
                    }
                    break;
                // Write acknowledgement for step 13 of 15.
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
                // 0xA0 fills BmsCfgs[3]: Configs[2] gets the first 16-bit value divided by 1000
                // and Configs[3] the second unscaled. Example: 0x0D 0x7A is 3450, giving 3.45.
                case 0xA0:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(13/15)";
                            byte[] arg = _rpack.Bytes;
                            int pos = 0;
                            UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue((Num / 1000.0));
                            UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(Num1);

                        }
                    }
                    break;
                // Write acknowledgement for step 12 of 15.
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
                // 0xB6 fills Configs[0] and Configs[1] of BmsCfgs[3] with the same scaling as
                // 0xA0, shown as step 12.
                case 0xB6:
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(12/15)";
                            byte[] arg = _rpack.Bytes;
                            int pos = 0;
                            UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue((Num / 1000.0));
                            UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(Num1);

                        }
                    }
                    break;
                // Write acknowledgement for step 8 of 15.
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
                // 0xAF fills BmsCfgs[1]: a 16-bit value divided by 1000, a 16-bit value unscaled
                // and one byte unscaled, shown as step 8.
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
                            BmsInstance.ReadStatu = ResourceManager.Current.GetStringResourceByKey("Reading") + "(8/15)";
                            byte[] arg = _rpack.Bytes;
                            int pos = 0;
                            UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue((Num / 1000.0));
                            UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(Num1);
                            byte Num2 = (byte)(arg[pos++]);
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(Num2);

                        }
                    }
                    break;
                // Write acknowledgement for step 14 of 15.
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
                // 0xE1 fills FormCfg2[4] with an enable byte and three temperature thresholds
                // converted as in 0xDD.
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
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[4].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[4].SetWarnningValue(((Math.Round(Num / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[4].SetProtectValue(((Math.Round(Num1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[4].SetProtectionRecoveryValue(((Math.Round(Num2 / 10.0, 2)) - 273).ToString("F2"));

                        }
                    break;
                // 0xE6 acknowledges the last write: ShowExecuting is cleared at once, not only on
                // error, and ReadStatu is emptied to end the progress text.
                case 0xE6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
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
                // 0xE7 is the last read: it clears the progress the same way, then fills
                // FormCfg2[6] and after it FormCfg2[5], which copies FormCfg2[6]'s enable flag.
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
                        BmsInstance.ReadStatu = "";
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        BmsInstance.FormCfg2[6].IsEnable = (arg[pos++] != 0);
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[6].SetWarnningValue(((Math.Round(Num / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num1 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[6].SetProtectValue(((Math.Round(Num1 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num2 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[6].SetProtectionRecoveryValue(((Math.Round(Num2 / 10.0, 2)) - 273).ToString("F2"));


                        BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                        UInt16 Num3 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[5].SetWarnningValue(((Math.Round(Num3 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num4 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[5].SetProtectValue(((Math.Round(Num4 / 10.0, 2)) - 273).ToString("F2"));
                        UInt16 Num5 = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.FormCfg2[5].SetProtectionRecoveryValue(((Math.Round(Num5 / 10.0, 2)) - 273).ToString("F2"));
                    }
                    break;
                // 0xA6: the capacity fields start at offset 6, after six single bytes that are
                // read one by one. Each is a big-endian 32-bit value multiplied by 10 and written
                // to SystemCfgs[5]. Example: 00 01 86 A0 is 100000, stored as 1000000.
                case 0xA6:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        UInt16 Num1 = (UInt16)(arg[pos++]);
                        UInt16 Num2 = (UInt16)(arg[pos++]);
                        UInt16 Num3 = (UInt16)(arg[pos++]);
                        UInt16 Num4 = (UInt16)(arg[pos++]);
                        UInt16 Num5 = (UInt16)(arg[pos++]);
                        UInt16 Num6 = (UInt16)(arg[pos++]);
                        // The bytes are combined as an int before the conversion to double, so a
                        // top byte of 0x80 or more gives a negative value.
                        double NumCapacity = ((arg[pos++] << 24) | (arg[pos++] << 16) | (arg[pos++] << 8) | (arg[pos++]));

                        BmsInstance.SystemCfgs[5].Configs[0].SetValue = NumCapacity * 10;
                        double NumFull = ((arg[pos++] << 24) | (arg[pos++] << 16) | (arg[pos++] << 8) | (arg[pos++]));

                        BmsInstance.SystemCfgs[5].Configs[1].SetValue = NumFull * 10;
                        double NumDesign = ((arg[pos++] << 24) | (arg[pos++] << 16) | (arg[pos++] << 8) | (arg[pos++]));

                        BmsInstance.SystemCfgs[5].Configs[2].SetValue = NumDesign * 10;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });

                    }
                    break;
                // 0xED stores one big-endian 16-bit value unscaled in SystemCfgs[3].Configs[0],
                // then flashes success.
                case 0xED:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        UInt16 Num = (UInt16)(((arg[pos++] << 8) + arg[pos++]));
                        BmsInstance.SystemCfgs[3].Configs[0].SetValue = Num;
                        Task.Factory.StartNew(() =>
                        {
                            BmsInstance.ShowSuccess = true;
                            Thread.Sleep(1000);
                            BmsInstance.ShowSuccess = false;
                        });
                    }
                    break;
                // 0xEB: exactly three bytes give the CAN protocol, the RS485 protocol and the
                // mode; any other length sets all three to -1.
                case 0xEB://如果主控发送查询CAN协议列表
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        byte[] arg = _rpack.Bytes;
                        int pos = 0;
                        if (arg.Length == 3)
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = arg[pos++];
                            BmsInstance.ProtocolSetting.RS485Protocol = arg[pos++];
                            BmsInstance.ProtocolSetting.Mode = arg[pos++];
                        }
                        else
                        {
                            BmsInstance.ProtocolSetting.CanProtocol = -1;
                            BmsInstance.ProtocolSetting.RS485Protocol = -1;
                            BmsInstance.ProtocolSetting.Mode = -1;
                        }
                    }
                    break;
                // 0x60: a CAN count and that many protocol serials, then an RS485 count and its
                // serials. Items are appended to the lists, not replacing earlier entries. Each
                // loop also stops at the end of the payload, and the stored counts are the
                // announced ones even if fewer serials arrived. Example: 02 01 03 01 07 gives CAN
                // serials 1 and 3 and RS485 serial 7.
                case 0x60:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arg = _rpack.Bytes;
                        int pos = 0;
                        byte CANCount = arg[pos++];
                        BmsInstance.CANProtocolNumber = CANCount;
                        for (int t = 0; t < CANCount && pos < arg.Length; t++)
                        {
                            BmsInstance.CANProtocolList.Add(new ProtocolItem(arg[pos++]));
                        }
                        // ReadByteAt yields a count of 0 when the payload ends before the RS485
                        // count, so nothing is added to that list.
                        byte _485Count = ReadByteAt(arg, pos++);
                        BmsInstance.RS485ProtocolNumber = _485Count;
                        for (int t = 0; t < _485Count && pos < arg.Length; t++)
                        {
                            BmsInstance.RS485ProtocolList.Add(new ProtocolItem(arg[pos++]));
                        }
                    }
                    break;
                // 0x61 names the protocols that the lists already hold. PACKCOMMAND[0] equal to 0
                // selects plain ASCII names, PACKCOMMAND[1] equal to 1 targets the RS485 list and
                // anything else the CAN list, and the reply is ignored unless its count equals
                // PACKCOMMAND[2].
                case 0x61:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arg = _rpack.Bytes;
                        int pos = 0;
                        byte CANCount = arg[pos++];
                        bool isFirmWare = _rpack.PACKCOMMAND[0] == 0;
                        if (CANCount == _rpack.PACKCOMMAND[2])
                        {
                            ObservableCollection<ProtocolItem> collection = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                            for (int t = 0; t < CANCount && pos < arg.Length; t++)
                            {
                                // Each entry is a serial byte followed by a NUL-terminated name;
                                // the terminator is consumed, so pos ends on the next serial.
                                byte indexProtocol = arg[pos++];
                                string name = "";
                                if (isFirmWare)
                                {
                                    // ASCII names are collected one byte at a time until a NUL or
                                    // the end of the payload.
                                    while (pos < arg.Length)
                                    {
                                        string str = Encoding.ASCII.GetString(arg, pos++, 1);
                                        if (str == "\0")
                                        {
                                            break;
                                        }
                                        name += str;
                                    }
                                   
                                }
                                else
                                {
                                    // 如果是APP
                                    List<byte> list = new List<byte>();
                                    while (pos < arg.Length)
                                    {
                                        byte b = arg[pos++];
                                        if (b == 0)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            list.Add(b);
                                        }
                                    }
                                    // The name bytes are turned into hex text: a first byte from
                                    // 0xE0 to 0xEF makes it start with "E", and such names are
                                    // decoded as UTF-8, all others as GB2312. Example: a name
                                    // starting with byte 0x41 gives hex "41..." and uses GB2312.
                                    // An empty name gives "".
                                    var str = BitConverter.ToString(list.ToArray()).Replace("-", "");
                                    if (str.StartsWith("E"))
                                    {
                                        name = System.Text.Encoding.UTF8.GetString(list.ToArray());
                                    }
                                    else
                                    {
                                        name = System.Text.Encoding.GetEncoding("GB2312").GetString(list.ToArray());
                                    }

                                }

                                // Only the first entry whose ProtocolSerial matches is renamed;
                                // serials not in the list are skipped.
                                var p = collection.FirstOrDefault(n => n.ProtocolSerial == indexProtocol);
                                if (p != null)
                                {
                                    p.ProtocolName = name;
                                }
                            }
                        }
                    }
                    break;
                // 0x62 turns the active CAN and RS485 serials into positions in the two lists,
                // which is what ProtocolSetting holds. A serial not found in its list leaves the
                // previous position unchanged. Mode becomes -2 in both branches, and a length
                // other than 2 also sets both protocols to -1.
                case 0x62:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        var arg = _rpack.Bytes;
                        int pos = 0;
                        if (arg.Length == 2)
                        {
                            var can = arg[pos++];
                            for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                            {
                                if (BmsInstance.CANProtocolList[i].ProtocolSerial == can)
                                {
                                    BmsInstance.ProtocolSetting.CanProtocol = i;
                                    break;
                                }
                            }
                            var _485 = arg[pos++];
                            for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                            {
                                if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == _485)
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
                // 0x64 wireless module status. Instead of RestoreStatus, this group zeroes the
                // selected pack's entry in TaskManager.communication and sets Analysed; the pack
                // index comes from SerialConnectViewModel.SelectPack.
                case 0x64://蓝牙和WIFI 通用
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
                            // Reading byte 0 needs at least one byte; every later field uses
                            // ReadByteAt and ReadAsciiField, so a short reply yields zeros and
                            // empty strings instead of throwing.
                            byte[] arg = _rpack.Bytes;
                            int pos = 0;
                            // Byte 0 = 1 means the data is supported. Otherwise byte 0 tells
                            // "unsupported" (0) from an error.
                            if (arg[pos++] == 1)
                            {
                                byte Num1 = ReadByteAt(arg, pos++);
                                // Status bytes 0 to 4 select a localized text; any other value is
                                // shown as "Unknown".
                                switch (Num1)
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
                                // The MAC field is six bytes; a shorter remainder is copied as far
                                // as it goes and the rest stays zero, and pos moves by 6 either
                                // way. Example: 0A 1B 2C 3D 4E 5F gives "0A1B2C3D4E5F".
                                byte[] mac = new byte[6];
                                if (pos < arg.Length)
                                {
                                    Array.Copy(_rpack.Bytes, pos, mac, 0, Math.Min(6, arg.Length - pos));
                                }
                                string strmac = BitConverter.ToString(mac).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = strmac;
                                pos += 6;

                                // Length-prefixed fields follow: each length byte gives the number
                                // of ASCII bytes, which are read, stripped of NULs and spaces, and
                                // skipped. Order: name, account, one plain numeric byte, SSID,
                                // password. Example: 03 41 42 43 reads "ABC" and moves pos by 4.
                                byte Num2 = ReadByteAt(arg, pos++);
                                string name = ReadAsciiField(_rpack.Bytes, pos, Num2).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = name;
                                pos += Num2;

                                byte Num3 = ReadByteAt(arg, pos++);
                                string accout = ReadAsciiField(_rpack.Bytes, pos, Num3).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = accout;
                                pos += Num3;

                                byte Num4 = ReadByteAt(arg, pos++);
                                // This byte is shown as its decimal value and has no length
                                // prefix.
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = Num4.ToString();

                                byte Num5 = ReadByteAt(arg, pos++);
                                string ssid = ReadAsciiField(_rpack.Bytes, pos, Num5).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = ssid;
                                pos += Num5;

                                byte Num6 = ReadByteAt(arg, pos++);
                                string password = ReadAsciiField(_rpack.Bytes, pos, Num6).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = password;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (arg[0] == 0)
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
                // 0x66 uses the same header and status rules as 0x64 and returns one
                // length-prefixed SSID into SystemCfgs[9].
                case 0x66://蓝牙和WIFI 通用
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
                            byte[] arg = _rpack.Bytes;
                            int pos = 0;
                            if (arg[pos++] == 1)
                            {
                                byte Num2 = ReadByteAt(arg, pos++);
                                string ssid = ReadAsciiField(_rpack.Bytes, pos, Num2).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = ssid;

                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (arg[0] == 0)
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
                // 0x67: the status is byte 5 (0 success, 1 unsupported, anything else error) and
                // the sub-code is the big-endian pair at bytes 3 and 4. Reading bytes 3 to 5 needs
                // at least six bytes, and sub-codes 0xF04 and 0xF05 also read byte 8.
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
                        }
                        else
                        {
                            byte[] arg = _rpack.Bytes;
                            if (arg[5] == 0)
                            {
                                switch ((arg[3] << 8) + arg[4])
                                {
                                    case 0xF03:
                                        Task.Factory.StartNew(() =>
                                        {
                                            BmsInstance.ShowSuccess = true;
                                            Thread.Sleep(1000);
                                            BmsInstance.ShowSuccess = false;
                                        });
                                        break;
                                    case 0xF04:
                                        // A byte 8 above 0 is stored with the " dbm*(-1)" suffix,
                                        // so 70 becomes "70 dbm*(-1)"; 0 stores an error text and
                                        // shows ShowErr.
                                        if (arg[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = arg[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("BlueToothName") + ResourceManager.Current.GetStringResourceByKey("HasErr"); ;
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    case 0xF05:
                                        if (arg[8] > 0)
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = arg[8] + " dbm*(-1)";
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowSuccess = true;
                                                Thread.Sleep(1000);
                                                BmsInstance.ShowSuccess = false;
                                            });
                                        }
                                        else
                                        {
                                            BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey("SSID") + ResourceManager.Current.GetStringResourceByKey("HasErr"); ;
                                            Task.Factory.StartNew(() =>
                                            {
                                                BmsInstance.ShowErr = true;
                                                Thread.Sleep(2000);
                                                BmsInstance.ShowErr = false;
                                            });
                                        }
                                        break;
                                    // Any other sub-code is treated as an error even with status
                                    // 0.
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
                            else if (arg[5] == 1)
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
                    break;
                // 0x68 pass-through reply: bytes 2 and 3 are the big-endian sub-code, byte 4 the
                // result, bytes 5 and 6 the big-endian length used by the variable-length text
                // fields, and data starts at byte 7. Besides the counter reset and Analysed, it
                // sets IsPassThrough and zeroes TimeOutTimes for the selected pack. The catch
                // rethrows unchanged, so exceptions reach the caller.
                case 0x68:
                    try
                    {
                        if (_rpack.Bytes != null)
                        {
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            byte[] _data = _rpack.Bytes;
                            byte result = _data[4];
                            string info = "";
                            int length = (_data[5] << 8) | _data[6];
                            switch ((_data[2] << 8) | _data[3])
                            {
                                // Bytes 7 to 12 and 14 to 18 are single flags turned into
                                // localized text, with 1 meaning the positive state; byte 8 is
                                // shown as a number and byte 13 is not read.
                                case 0x500://设备信息查询控制
                                    BmsInstance.DMParameter.GpsSignal = _data[7] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Signal = _data[8].ToString();
                                    BmsInstance.DMParameter.SimCard = _data[9] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Valid") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetworkReg = _data[10] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.Tcp = _data[11] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Successful") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ServerTimeOut = _data[12] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.NetWork = _data[14] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_None");
                                    BmsInstance.DMParameter.ModuleStatus = _data[15] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.GpsStatus = _data[16] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Restarting") : ResourceManager.Current.GetStringResourceByKey("DM_Normal");
                                    BmsInstance.DMParameter.SimStatus = _data[17] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    BmsInstance.DMParameter.ModuleSwitch = _data[18] == 1 ? ResourceManager.Current.GetStringResourceByKey("DM_Yes") : ResourceManager.Current.GetStringResourceByKey("DM_No");
                                    break;

                                case 0x502:
                                    // Fixed fields: 40 bytes of address at offset 7 and 6 bytes of
                                    // port at offset 47, joined with ":". NUL padding is not
                                    // removed here, unlike the 0x64 fields.
                                    var ip = ReadAsciiField(_data, 7, 40);
                                    var port = ReadAsciiField(_data, 47, 6);
                                    BmsInstance.DMParameter.ReadIp = ip + ":" + port;
                                    break;

                                case 0x503:
                                    // Big-endian 16-bit value at bytes 7 and 8; 0x505 below reads
                                    // the same position.
                                    BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (_data[7] << 8) | _data[8];
                                    break;

                                case 0x505:
                                    BmsInstance.DMParameter.ReadMileage = (_data[7] << 8) | _data[8];
                                    break;

                                case 0x506:
                                    // The length comes from bytes 5 and 6, and ReadAsciiField
                                    // clips it to the payload, so an overstated length reads only
                                    // what arrived. Example: length 30 with 27 bytes in all reads
                                    // the 20 bytes after offset 7.
                                    BmsInstance.DMParameter.ReadICCID = ReadAsciiField(_data, 7, length);
                                    break;

                                case 0x507:
                                    BmsInstance.DMParameter.ReadGpsService = ReadAsciiField(_data, 7, length);
                                    break;

                                case 0x509:
                                    BmsInstance.DMParameter.ReadConfigInfo = ReadAsciiField(_data, 7, length);
                                    break;

                                case 0x50B:
                                    // A single byte stored as its numeric value.
                                    BmsInstance.DMParameter.ReadLoggingTime = _data[7];
                                    break;

                                case 0x50C:
                                    BmsInstance.DMParameter.ReadCommandData = ReadAsciiField(_data, 7, length);
                                    break;

                                case 0x50F:
                                    var ip1 = ReadAsciiField(_data, 7, 40);
                                    var port1 = ReadAsciiField(_data, 47, 6);
                                    BmsInstance.DMParameter.ReadOtherIp = ip1 + ":" + port1;
                                    break;

                                case 0x511:
                                    // Two big-endian 32-bit values at bytes 7 to 10 and 11 to 14.
                                    BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (int)((_data[7] << 24) + (_data[8] << 16) + (_data[9] << 8) + _data[10]);
                                    BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (int)((_data[11] << 24) + (_data[12] << 16) + (_data[13] << 8) + _data[14]);
                                    break;

                                case 0x513:
                                    BmsInstance.DMParameter.ReadAPN = ReadAsciiField(_data, 7, length);
                                    break;

                                case 0x580:
                                    BmsInstance.DMParameter.ReadBluetoothCommandData = ReadAsciiField(_data, 7, length);
                                    break;

                                // 0x581 maps the result byte to the text used in the failure
                                // notice: 0 gives the success text, 1 to 5 fixed error names, and
                                // other values leave info empty. For every other sub-code info
                                // stays empty.
                                case 0x581:
                                    BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = ReadAsciiField(_data, 7, length);
                                    switch (result)
                                    {
                                        case 0x00:
                                            info = ResourceManager.Current.GetStringResourceByKey("ReadParameterSuccessful");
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


                            // A notice is shown for every 0x68 reply whatever its sub-code, a
                            // success notice only when the result byte is 0; ShowExecuting is
                            // cleared afterwards.
                            if (result == 0x00)
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionSuccess"), ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Success);
                                });
                            }
                            else
                            {
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    Notice.Show(ResourceManager.Current.GetStringResourceByKey("ExecutionFailed") + " " + info, ResourceManager.Current.GetStringResourceByKey("Execute"), 3, MessageBoxIcon.Error);
                                });
                            }
                            BmsInstance.ShowExecuting = false;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    break;
                // 0x80 MCU status: byte 0 of 0 reads as external clock and any other value as
                // internal, byte 1 of 0 as normal and anything else abnormal, then a big-endian
                // 16-bit operating time shown as a decimal string.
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
                        }
                        else
                        {
                            var byteArr = _rpack.Bytes;
                            int index = 0;

                            string MCUClock = byteArr[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("external") : ResourceManager.Current.GetStringResourceByKey("internal");
                            string WatchDTOrd = byteArr[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey("normal") : ResourceManager.Current.GetStringResourceByKey("abnormal");
                            UInt16 HTime = (UInt16)(((byteArr[index++] << 8) + byteArr[index++]));

                            BmsInstance.MCUFreqClockType = MCUClock;
                            BmsInstance.AbnormalStatusOfMCU = WatchDTOrd;
                            BmsInstance.InternalMCUOperatingTime = ((int)HTime).ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                    }
                    break;
                // 0xFF: with num 0, more than 25 bytes and a first byte of 0xE5, the first 25
                // bytes are compared with the fixed table; a match flashes success and any
                // difference shows the error flag. Any other payload shows nothing.
                case 0xFF:
                    if (_rpack.Bytes != null)
                    {
                        GlobalMaster.RestoreStatus();
                        if (_rpack.num == 0)
                        {
                            byte[] arg = _rpack.Bytes;
                            if (arg.Length > 25 && arg[0] == 0xE5)
                            {
                                byte[] str = new byte[] { 0xE5, 0xA4, 0x8D, 0xE4, 0xBD, 0x8D, 0xE5, 0xAF, 0x84, 0xE5, 0xAD, 0x98, 0xE5, 0x99, 0xA8, 0xE7, 0x9A, 0x84, 0xE5, 0x80, 0xBC, 0xE6, 0x98, 0xAF, 0x3A };
                                if (arg.Take(25).SequenceEqual(str))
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
                // Any other command is handled as a plain acknowledgement: num 0 flashes success
                // and any other value shows the error flag, each after RestoreStatus.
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

        /// <summary>
        /// Returns the byte at pos, or 0 when pos is outside the array, so callers can advance pos
        /// past the end of a short reply without throwing. A missing length byte therefore reads as
        /// 0, and the field it would size is read as empty.
        /// </summary>
        private static byte ReadByteAt(byte[] data, int pos)
        {
            return pos >= 0 && pos < data.Length ? data[pos] : (byte)0;
        }

        /// <summary>
        /// Decodes up to length ASCII bytes from pos, clipped to the end of data. A pos outside the
        /// array or a length of 0 or less gives an empty string. Example: with 10 bytes, pos 7 and
        /// length 6 decode bytes 7 to 9 only. NULs are kept; callers strip them where needed.
        /// </summary>
        private static string ReadAsciiField(byte[] data, int pos, int length)
        {
            if (pos < 0 || pos >= data.Length || length <= 0)
            {
                return string.Empty;
            }
            return Encoding.ASCII.GetString(data, pos, Math.Min(length, data.Length - pos));
        }
    }
}
