/*
 * Decodes replies from a battery management board received over the serial link and pushes their
 * values into the shared BmsInstance model, the TaskManager counters and the screen. AnalyseData
 * is the single entry point: it switches on the reply's command byte, and most branches check that
 * a payload exists, call GlobalMaster.RestoreStatus, read big-endian fields at fixed offsets and
 * store scaled values in monitoring data, parameter pages or system settings. Monitoring replies
 * (0x42 for cells and temperatures, 0x44 for alarms and states) update the entry of the pack
 * picked by the 1-based SelectPack. A 0x44 reply applies per-cell and per-temperature alarms only
 * after an earlier 0x42 has built row lists of matching length. Parameter replies come in
 * write/read pairs that also advance a "k/15" progress text. User feedback comes from background
 * tasks that raise ShowSuccess, ShowErr or ShowUnSup and lower it again after a sleep.
 */
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using LorlaTec.Common;
using LorlaTec.Model.Monitoring;
using LorlaTec.Protocols;
using LorlaTec.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using LorlaTec.Model;
using System.Collections.ObjectModel;
using LorlaTec.Model.Setting;
using LorlaTec.ViewModel.Monitoring;
using LorlaTec.Interface;
using Panuon.UI.Silver;
using System.Windows;
using Autofac;
using System.Threading;
using System.Windows.Documents;
using System.Security.Policy;

namespace LorlaTec.Protocols._232Protocol
{
    public partial class OT009_XH_UART_HS001_V12 : Abstract.RS232Protocal
    {
        /// <summary>
        /// Commands of the replies, as the case comments give them.
        /// </summary>
        private static class CmdConsts
        {
            /// <summary>
            /// A 0x63 reply with a num of exactly 9 makes AnalyseData reset the selected pack's
            /// communication and timeout counters and warn the user. Any other num is handled as
            /// success, with RestoreStatus and a one-second success flag.
            /// </summary>
            public const byte SET_PACK_COMMAND = 0x63;
            /// <summary>
            /// For command 0x00, AnalyseData decodes the payload as ASCII only when it holds at
            /// least 20 bytes; a shorter or null payload changes nothing and does not restore the
            /// status.
            /// </summary>
            public const byte READ_OLD_PROTOCOL = 0x00;
            /// <summary>
            /// For 0x90, the first payload byte is handed to BmsInstance.InitPACKS as the pack
            /// count before the status is restored.
            /// </summary>
            public const byte READ_PACK_COUNT = 0x90;
            /// <summary>
            /// A 0x42 reply carries cell voltages, temperatures, current, capacities, SOC and SOH
            /// for the selected pack. The frame is rejected when the sum of its cell voltages is
            /// more than 20 % away from the reported pack total.
            /// </summary>
            public const byte READ_PACK_ANOLOG_INFO = 0x42;
            /// <summary>
            /// A 0x44 reply carries alarm, protection, balance and control bits. Its per-cell and
            /// per-temperature arrays are applied only when their lengths equal the row lists an
            /// earlier 0x42 built, so the 0x42 reply has to be handled first.
            /// </summary>
            public const byte READ_PACK_ALARM_INFO = 0x44;
            /// <summary>
            /// 0xC1 carries a 20-byte ASCII software version. 0xC6 carries a software version
            /// followed by a 10-byte hardware version in the last ten payload bytes.
            /// </summary>
            public const byte READ_SOFTWARE_VERSION = 0xC1;
            public const byte READ_SOFTWARE_VERSION2 = 0xC6;
            /// <summary>
            /// For 0xC2, the first 20 characters become BMSInfo and any characters after them
            /// become PACKInfo.
            /// </summary>
            public const byte READ_VERSION_INFORMATION = 0xC2;
            /// <summary>
            /// Each 0xA1 reply carries one stored record. An empty payload, a null payload or a
            /// record that fails to decode ends record reading by clearing IsReadBoardRecords.
            /// </summary>
            public const byte READ_BOARD_RECORDS = 0xA1;
            /// <summary>
            /// The 0xB1 reply holds six bytes: the year as an offset from 2000, then month, day,
            /// hour, minute and second.
            /// </summary>
            public const byte READ_TIME = 0xB1;
            /// <summary>
            /// The WRITE_/READ_ pairs, together with the 0xD2–0xDF cases written as bare numbers in
            /// AnalyseData, form a fifteen-step sequence. Each write reply only reports progress or
            /// an error, and each read reply fills one parameter page.
            /// </summary>
            public const byte WRITE_SPACE = 0xD0;
            public const byte READ_SPACE = 0xD1;
            /// <summary>
            /// The SPALCE_6 to SPALCE_C pairs do not follow progress order. 0xE2/0xE3 is step 7,
            /// 0xE4/0xE5 step 11, 0xA8/0xA0 step 13, 0xB5/0xB6 step 12, 0xAE/0xAF step 8 and
            /// 0xE0/0xE1 step 14. 0xE6/0xE7 finishes the sequence by clearing the progress text.
            /// </summary>
            public const byte WRITE_SPALCE_6 = 0xE2;
            public const byte READ_SPALCE_6 = 0xE3;
            public const byte WRITE_SPALCE_7 = 0xE4;
            public const byte READ_SPALCE_7 = 0xE5;
            /// <summary>
            /// In this pair the write command 0xA8 is numerically larger than its read command
            /// 0xA0, unlike the other pairs, where the read code is the write code plus one.
            /// </summary>
            public const byte WRITE_SPALCE_8 = 0xA8;
            public const byte READ_SPALCE_8 = 0xA0;
            public const byte WRITE_SPALCE_9 = 0xB5;
            public const byte READ_SPALCE_9 = 0xB6;
            public const byte WRITE_SPALCE_A = 0xAE;
            public const byte READ_SPALCE_A = 0xAF;
            public const byte WRITE_SPALCE_B = 0xE0;
            public const byte READ_SPALCE_B = 0xE1;
            public const byte WRITE_SPALCE_C = 0xE6;
            public const byte READ_SPALCE_C = 0xE7;
            /// <summary>
            /// 0xA6 returns three big-endian 16-bit counts, each multiplied by 10, for
            /// SystemCfgs[5]. The status is restored and success is flashed without looking at num.
            /// </summary>
            public const byte READ_SPALCE_D = 0xA6;
            /// <summary>
            /// 0x80 returns the clock source, an MCU state byte and a 16-bit running time. Like the
            /// 0x64 to 0x68 replies, it clears the TaskManager counters instead of calling
            /// RestoreStatus.
            /// </summary>
            public const byte FREQ_OP = 0x80;
            /// <summary>
            /// 0xFF is handled only when num is nonzero, the reverse of the check most other cases
            /// make. Success is judged by comparing the start of the payload with a fixed 25-byte
            /// sequence.
            /// </summary>
            public const byte FREQ_OP2 = 0xFF;
        }

        /// <summary>
        /// Language keys of the texts this protocol shows, each named as its key.
        /// </summary>
        private static class LocalizationConsts
        {
            /// <summary>
            /// Each key is the constant's own name, obtained through nameof, so renaming a constant
            /// also changes the resource key that is looked up. YouNeedToDial is looked up with "0"
            /// appended, so the key actually read is YouNeedToDial0.
            /// </summary>
            public const string abnormal = nameof(abnormal);
            public const string BlueToothName = nameof(BlueToothName);
            public const string Connecting = nameof(Connecting);
            public const string DistributionNetwork = nameof(DistributionNetwork);
            /// <summary>
            /// The DM_ keys are the texts the 0x68 reply writes into DMParameter for the status
            /// bytes of register 0x0500. A byte of 1 selects Valid, Successful, Yes or Restarting;
            /// any other value selects None, No or Normal.
            /// </summary>
            public const string DM_No = nameof(DM_No);
            public const string DM_None = nameof(DM_None);
            public const string DM_Normal = nameof(DM_Normal);
            public const string DM_Restarting = nameof(DM_Restarting);
            public const string DM_Successful = nameof(DM_Successful);
            public const string DM_Valid = nameof(DM_Valid);
            public const string DM_Yes = nameof(DM_Yes);
            /// <summary>
            /// Execute, ExecutionSuccess and ExecutionFailed form the notice shown after every 0x68
            /// reply. ExecutionFailed is followed by a space and the error text that register
            /// 0x0581 may set.
            /// </summary>
            public const string Execute = nameof(Execute);
            public const string ExecutionFailed = nameof(ExecutionFailed);
            public const string ExecutionSuccess = nameof(ExecutionSuccess);
            /// <summary>
            /// external, normal and abnormal are chosen by the first two bytes of a 0x80 reply. The
            /// opposite clock text uses the literal key "internal", which is not among these
            /// constants.
            /// </summary>
            public const string external = nameof(external);
            public const string HasErr = nameof(HasErr);
            public const string normal = nameof(normal);
            /// <summary>
            /// Connection-state texts that the 0x64 reply puts into SystemCfgs[8].Configs[0].
            /// </summary>
            public const string Offline = nameof(Offline);
            public const string Online = nameof(Online);
            /// <summary>
            /// Reading and Writing prefix the "(k/15)" progress text that the parameter replies
            /// store in ReadStatu.
            /// </summary>
            public const string Reading = nameof(Reading);
            public const string ReadParameterSuccessful = nameof(ReadParameterSuccessful);
            public const string SoftwareSetting = nameof(SoftwareSetting);
            /// <summary>
            /// SSID and BlueToothName are followed by HasErr when a 0x67 reply for register 0x0F05
            /// or 0x0F04 carries a value byte of 0.
            /// </summary>
            public const string SSID = nameof(SSID);
            public const string Unbound = nameof(Unbound);
            public const string Writing = nameof(Writing);
            public const string YouNeedToDial = nameof(YouNeedToDial);
        }

        /// <summary>
        /// Index in SystemCfgs of the pages GenSystemSettingPack builds, in the order it adds them; each name is
        /// used by the commands of its own page.
        /// </summary>
        private enum SystemSetType
        {
            /// <summary>
            /// Values 8 to 11 equal the SystemCfgs indexes that AnalyseData writes: 8 for the 0x64
            /// fields, 9 for the 0x66 string, and 10 and 11 for the 0x67 readings of registers
            /// 0x0F04 and 0x0F05.
            /// </summary>
            电流设置 = 1,
            循环次数 = 6,
            系统版本 = 8,
            B35信息 = 9,
            BlueName查询 = 10,
            ssid查询 = 11,
            连接wifi = 12,
        }

        /// <summary>
        /// Handles one received reply. It switches on _rpack.cmd, reads _rpack.Bytes at fixed
        /// big-endian offsets, and writes the results into BmsInstance, its configuration pages or
        /// the TaskManager. _rpack.num is read as the board's result code, where nonzero usually
        /// means an error. A null Bytes makes most cases do nothing. Outside 0x00, 0x44, 0xA1, 0xEB
        /// and 0x62, payloads are indexed without a length check, so each case expects the full
        /// layout described in its comments.
        /// </summary>
        public override void AnalyseData(Interface.RecivePack _rpack)
        {
            var cmd = _rpack.cmd;
            switch (cmd)
            {
                case CmdConsts.SET_PACK_COMMAND: // 0x63_包解析地址命令
                    {
                        // Only a num of exactly 9 is a refusal. In that case the status is not
                        // restored; instead the selected pack's communication and timeout counters
                        // are cleared, the reply is marked as analysed and a warning notice is
                        // shown. Any other num restores the status and shows the success flag for
                        // one second.
                        if (_rpack.num != 9)
                        {
                            GlobalMaster.RestoreStatus();
                            // This pattern is used throughout the method: a background task raises
                            // a flag, sleeps on a pool thread and lowers the flag again. The flag
                            // stays up 1000 ms for success and 2000 ms for errors, and the caller
                            // is not blocked.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        else
                        {
                            // These counters are indexed by SerialConnectViewModel.SelectPack. The
                            // monitoring cases instead index MonitoringData with
                            // BmsInstance.SelectPack - 1.
                            BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            BootStrapper.Resolve<TaskManager>().Analysed = true;
                            BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                            
                            // CheckBeginInvokeOnUI runs the call at once when already on the UI
                            // thread and otherwise queues it there, so the notice is created on
                            // the UI thread whichever thread delivers the reply.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                // The message text is looked up through GlobalMaster and the title
                                // through ResourceManager.Current. The notice stays for 3 and uses
                                // the warning icon.
                                Notice.Show(GlobalMaster.GetStringResourceByKey(LocalizationConsts.YouNeedToDial + "0"), ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.SoftwareSetting), 3, MessageBoxIcon.Warning);
                            });
                        }
                        break;
                    }
                case CmdConsts.READ_OLD_PROTOCOL://00
                    {
                        // With fewer than 20 bytes, OldProtocol keeps its old value and
                        // RestoreStatus is skipped, so the request still counts as pending.
                        if (_rpack.Bytes != null && _rpack.Bytes.Length >= 20)
                        {
                            GlobalMaster.RestoreStatus();
                            // The whole payload is decoded as ASCII, and every NUL and every space
                            // is removed, including spaces inside the text. "AB 12" followed by
                            // two NULs becomes "AB12".
                            BmsInstance.OldProtocol = Encoding.ASCII.GetString(_rpack.Bytes, 0, _rpack.Bytes.Length).Replace("\0", "").Replace(" ", "");
                        }
                        break;
                    }
                case CmdConsts.READ_PACK_COUNT://0x90_读PACK数量
                    {
                        if (_rpack.Bytes != null)
                        {
                            // The first byte is the pack count. RestoreStatus runs only after
                            // InitPACKS returns, so a throwing InitPACKS leaves the status
                            // unrestored.
                            BmsInstance.InitPACKS(_rpack.Bytes[0]);
                            GlobalMaster.RestoreStatus();
                        }
                        break;
                    }
                case CmdConsts.READ_PACK_ANOLOG_INFO://0x42.读模拟量信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            // PACKAnalog splits the payload using the reply's address and InfoLen.
                            // Only packs[0] is used below, and it is stored as the data of the
                            // pack selected by BmsInstance.SelectPack.
                            PACKAnalog analogData = new(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                            // The test that decides is packs[0]: when it is null, the else branch
                            // at the end of this case logs the reply and counts it in errIndex.
                            if (analogData != null && analogData.packs[0] != null)
                            {
                                // Sanity check: the sum of the cell voltages must lie between 80 %
                                // and 120 % of the reported pack voltage. For a pack voltage of
                                // 52000 the accepted sum is 41600 to 62400. Sixteen cells of 3250
                                // (sum 52000) pass, while cells summing to 30000 make the frame be
                                // dropped.
                                double allbatteryvoltage = 0;
                                // CurrentAdr is set before the check, so it reflects the address
                                // of the last decoded 0x42 reply even when that reply is rejected.
                                BmsInstance.CurrentAdr = _rpack.adr;
                                foreach (var item in analogData.packs[0].SingleBatteryVoltages)
                                {
                                    allbatteryvoltage += item;
                                }
                                if ((allbatteryvoltage < (analogData.packs[0].PackAllVoltage * 0.8)) || (allbatteryvoltage > (analogData.packs[0].PackAllVoltage * 1.2)))
                                {
                                    if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                    {
                                        LogHelper.WriteLog("解析42命令失败，总电压有误,丢弃");
                                    }
                                    BootStrapper.Resolve<TaskManager>().errIndex += 1;
                                    // This break leaves the switch. None of the monitoring fields
                                    // below are written, RestoreStatus is not called, and errIndex
                                    // records the rejected frame.
                                    break;
                                }
                                // Every field goes into the entry for the 1-based
                                // BmsInstance.SelectPack, hence the - 1. Voltages are divided by
                                // 1000 and currents by 100: a raw pack voltage of 52000 becomes
                                // 52.0 and a raw current of -1250 becomes -12.5. The sign of the
                                // current is kept, and it later decides the charge and discharge
                                // flags of 0x44.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllVoltage = analogData.packs[0].PackAllVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent = analogData.packs[0].PackCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOH = analogData.packs[0].SOH;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectSOC = analogData.packs[0].SOC;
                                // SOH, SOC, cycle count and the capacities are stored as received,
                                // without scaling.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Cycles = analogData.packs[0].Cycles;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].RemainingCapacity = analogData.packs[0].PackRemainingCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].FullCapacity = analogData.packs[0].PackFullyCapacity;
                                // The independent voltage and current use the same scaling as the
                                // pack values: divide by 1000 and by 100.
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentVoltage = analogData.packs[0].IndependentVoltage / 1000.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].IndependentCurrent = analogData.packs[0].IndependentCurrent / 100.0;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllFullCapacity = analogData.packs[0].AllFullyCapacity;
                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].AllRemainCapacity = analogData.packs[0].AllRemainingCapacity;

                                // Cell rows are rebuilt only when the reply reports at least one
                                // cell. With zero cells, the previous rows, extremes and voltage
                                // difference stay as they were.
                                if (analogData.packs[0].BatteryNum > 0)
                                {
                                    // SingleBatteries is rebuilt on the UI thread because it is an
                                    // ObservableCollection that raises change events. The
                                    // statements after this block run without waiting for it.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count > 0)
                                        {
                                            // Alarm and balance states come from 0x44 replies, not
                                            // from this one. They are copied out before Clear and
                                            // written back into the rebuilt rows, so the rows keep
                                            // them until the next 0x44 arrives.
                                            ObservableCollection<PACKData.AlarmEnum> cachedAlarms = new();
                                            ObservableCollection<bool> cachedBalance = new();
                                            foreach (var item in BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries)
                                            {
                                                cachedAlarms.Add(item.Alarm);
                                                cachedBalance.Add(item.IsBalanced);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear();
                                            // Cached states are reused only when the new cell
                                            // count is no larger than the number of cached rows;
                                            // otherwise every row starts with alarm 0 and not
                                            // balanced. With 16 old rows and 16 new cells each row
                                            // keeps its state. With 8 old rows and 16 new cells
                                            // all 16 start afresh.
                                            for (int i = 0; i < analogData.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new(
                                                    i + 1,
                                                    (double)analogData.packs[0].SingleBatteryVoltages[i],
                                                    (PACKData.AlarmEnum)(analogData.packs[0].BatteryNum <= cachedAlarms.Count ? cachedAlarms[i] : 0),
                                                    analogData.packs[0].BatteryNum <= cachedBalance.Count ? cachedBalance[i] : false,
                                                    false));
                                            }
                                        }
                                        else
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Clear(); // 在添加之前先清除集合
                                            // When the list is empty, as on the first reply, rows
                                            // are created from just their 1-based number and
                                            // voltage.
                                            for (int i = 0; i < analogData.packs[0].BatteryNum; i++)
                                            {
                                                BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Add(new(
                                                    i + 1,
                                                    (double)analogData.packs[0].SingleBatteryVoltages[i]));
                                            }
                                        }
                                    });
                                    // The extremes are taken from the reply's own array, not from
                                    // the rows being rebuilt on the UI thread, so they do not
                                    // depend on when that rebuild runs.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage = analogData.packs[0].SingleBatteryVoltages.Max();
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage = analogData.packs[0].SingleBatteryVoltages.Min();
                                    // Array.IndexOf returns the first matching position, so ties
                                    // go to the lowest cell, and + 1 makes the number 1-based. For
                                    // voltages 3300, 3310 and 3290, the maximum 3310 is cell 2,
                                    // the minimum 3290 is cell 3, and VoltageDifference is 20.
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleIndex = Array.IndexOf(analogData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleIndex = Array.IndexOf(analogData.packs[0].SingleBatteryVoltages, BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage) + 1;
                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].VoltageDifference = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MaxSingleBatteryVoltage - BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].MinSingleBatteryVoltage;
                                }
                                //推送温度值
                                if (analogData.packs[0].TemperatureNum > 0)
                                {
                                    // Temperature rows are rebuilt the same way on the UI thread.
                                    // The last two readings are labelled as the MOS sensor and the
                                    // environment sensor, and all earlier readings as numbered
                                    // probes. With six readings, indexes 0 to 3 become probes 1 to
                                    // 4, index 4 is MOS and index 5 is environment.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        if (BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count > 0)
                                        {
                                            ObservableCollection<PACKData.AlarmEnum> cachedAlarms = new();
                                            // Unlike the cell rows, alarms here are reused per
                                            // index: new row i takes the cached alarm when i is
                                            // below the old row count and 0 otherwise.
                                            for (int i = 0; i < BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count; i++)
                                            {
                                                cachedAlarms.Add(BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm);
                                            }
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear(); // 在添加之前先清除集合
                                            for (int i = 0; i < analogData.packs[0].TemperatureNum; i++)
                                            {
                                                // The conversion subtracts 2730, scales by 0.1 and
                                                // rounds to one decimal: a raw 2980 gives (2980 -
                                                // 2730) * 0.1 = 25.0, and a raw 2700 gives -3.0.
                                                if (i < analogData.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                        Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < cachedAlarms.Count() ? cachedAlarms[i] : 0)));
                                                }
                                                else if (i == analogData.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new(
                                                        ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < cachedAlarms.Count() ? cachedAlarms[i] : 0)));
                                                }
                                                else if (i == analogData.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new(
                                                        ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1),
                                                        (PACKData.AlarmEnum)(i < cachedAlarms.Count() ? cachedAlarms[i] : 0)));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On an empty list, rows are created without an alarm
                                            // argument, with the same labels and conversion as the
                                            // branch above.
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Clear();
                                            for (int i = 0; i < analogData.packs[0].TemperatureNum; i++)
                                            {
                                                if (i < analogData.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new(
                                                        ResourceManager.Current.GetStringResourceByKey("TemperatureHeader") + (i + 1),
                                                        Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analogData.packs[0].TemperatureNum - 2)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new(
                                                        ResourceManager.Current.GetStringResourceByKey("MOSTemperatureHeader"),
                                                        Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                                else if (i == analogData.packs[0].TemperatureNum - 1)
                                                {
                                                    BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Add(new(
                                                        ResourceManager.Current.GetStringResourceByKey("ENVTemperatureHeader"),
                                                        Math.Round((analogData.packs[0].Temperatures[i] - 2730) * 0.1, 1)));
                                                }
                                            }
                                        }
                                    });
                                }
                                // CurrentMonitoringData is pointed at the selected pack's entry,
                                // and the status restored, only for frames that passed the voltage
                                // check.
                                BmsInstance.CurrentMonitoringData = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1];
                                GlobalMaster.RestoreStatus();
                            }
                            else
                            {
                                // Reached when packs[0] is null. Logging depends on the Log
                                // setting, but errIndex is incremented either way.
                                if (BootStrapper.Resolve<ConfigManager>().SysConfig.Log)
                                {
                                    LogHelper.WriteLog("解析42命令失败，数据长度有误,丢弃");
                                }
                                BootStrapper.Resolve<TaskManager>().errIndex += 1;
                            }

                        }
                        break;
                    }
                case CmdConsts.READ_PACK_ALARM_INFO://0x44.读告警信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            try
                            {
                                // The decode sits in a try block. When the PACKAlarms constructor
                                // or any access below throws, the error is logged if logging is
                                // on, errIndex is incremented, and the rest of this reply is
                                // skipped without restoring the status.
                                PACKAlarms alarmData = new(_rpack.Bytes, _rpack.adr, _rpack.InfoLen);
                                if (alarmData != null && alarmData.packs[0] != null)
                                {
                                    BmsInstance.VAlarm = alarmData.packs[0].PACKAllVoltage;
                                    // The two equalisation words are merged by
                                    // BalancedStatus2Array into an array read per cell index.
                                    // Entry i sets IsBalanced of cell row i below.
                                    var equalisation = BalancedStatus2Array([alarmData.packs[0].EqualisationStates1, alarmData.packs[0].EqualisationStates2]);
                                    // Per-cell alarms are written only when the reply carries
                                    // exactly as many entries as the rows built by the last 0x42.
                                    // A mismatch, or a 0x44 that arrives before any 0x42, leaves
                                    // the rows untouched and raises no error.
                                    if (alarmData.packs[0].SingleBatteryAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries.Count == alarmData.packs[0].SingleBatteryAlarms.Length)
                                    {
                                        for (int i = 0; i < alarmData.packs[0].SingleBatteryAlarms.Length; i++)
                                        {
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].Alarm = alarmData.packs[0].SingleBatteryAlarms[i];
                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SingleBatteries[i].IsBalanced = equalisation[i];
                                        }
                                    }
                                    // Temperature alarms follow the same exact-length rule against
                                    // the temperature rows built by the last 0x42.
                                    if (alarmData.packs[0].TemperatureAlarms != null && BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures.Count == alarmData.packs[0].TemperatureAlarms.Length)
                                    {
                                        for (int i = 0; i < alarmData.packs[0].TemperatureAlarms.Length; i++)
                                        {

                                            BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].Temperatures[i].Alarm = alarmData.packs[0].TemperatureAlarms[i];
                                        }
                                    }
                                    //setsome
                                    BmsInstance.PackStates.FullyCharge = (alarmData.packs[0].ProtectStates2 & (0x80)) == 0x80;
                                    // Each flag is one bit of a status byte, tested with a mask.
                                    // FullyCharge, set just above, is bit 7 (0x80) of
                                    // ProtectStates2. Here bits 0 and 1 of ProtectStates3 give
                                    // BTStatus and WIFIStatus.
                                    BmsInstance.PackStates.BTStatus = (alarmData.packs[0].ProtectStates3 & 0x01) == 0x01;
                                    BmsInstance.PackStates.WIFIStatus = (alarmData.packs[0].ProtectStates3 & 0x02) == 0x02;
                                    // From InstructionsStates: bit 1 (0x02) is the charge MOS, bit
                                    // 2 (0x04) the discharge MOS, bit 7 (0x80) the heater, bit 5
                                    // (0x20) ACin and bit 0 (0x01) Limit.
                                    BmsInstance.PackStates.UpdateChargeMOSState((alarmData.packs[0].InstructionsStates & 0x02) == 0x02);
                                    BmsInstance.PackStates.UpdateDisChargeMOSState((alarmData.packs[0].InstructionsStates & 0x04) == 0x04);
                                    BmsInstance.PackStates.UpdateHeaterEnable((alarmData.packs[0].InstructionsStates & 0x80) == 0x80);
                                    BmsInstance.PackStates.ACin = (alarmData.packs[0].InstructionsStates & 0x20) == 0x20;
                                    BmsInstance.PackStates.Limit = (alarmData.packs[0].InstructionsStates & 0x01) == 0x01;
                                    // In ControlStates, bit 6 (0x40) drives the system lock and
                                    // bit 0 the beep alarm. Bits 5 and 4 are inverted, so a
                                    // cleared bit means enabled. ControlStates 0x41, for example,
                                    // gives lock on, beep on, LED alarm enabled and limit enabled.
                                    BmsInstance.PackStates.UpdateSystemLockEnable((alarmData.packs[0].ControlStates & 0x40) == 0x40);
                                    // The charge and discharge direction comes from the sign of
                                    // SelectCurrent as stored by the last accepted 0x42, not from
                                    // this reply. A current of exactly 0 sets both flags to false.
                                    BmsInstance.PackStates.NomalChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent > 0;
                                    BmsInstance.PackStates.NomalDisChargeCurrent = BmsInstance.MonitoringData[BmsInstance.SelectPack - 1].SelectCurrent < 0;
                                    BmsInstance.PackStates.UpdateLEDAlarmEnable(!((alarmData.packs[0].ControlStates & 0x20) == 0x20));
                                    BmsInstance.PackStates.UpdateLimitEnable(!((alarmData.packs[0].ControlStates & 0x10) == 0x10));
                                    BmsInstance.PackStates.UpdateBeepAlarmEnable((alarmData.packs[0].ControlStates & 0x01) == 0x01);
                                    //保存状态信息
                                    BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1] = GetFaultStr(alarmData.packs[0].ErrStates, alarmData.packs[0].ErrStates2);
                                    // Fault, protection and warning texts are kept per pack at
                                    // index SelectPack - 1, and the Current* properties below copy
                                    // the selected pack's texts. The protection text here takes
                                    // four status inputs; the 0xA1 record passes three.
                                    BmsInstance.ProtectionState[BmsInstance.SelectPack - 1] = GetProtectStr(alarmData.packs[0].ProtectStates1, alarmData.packs[0].ProtectStates2, alarmData.packs[0].InstructionsStates, alarmData.packs[0].ProtectStates3);
                                    BmsInstance.WarnningState[BmsInstance.SelectPack - 1] = GetAlarmStr(alarmData.packs[0].AlarmStates1, alarmData.packs[0].AlarmStates2);
                                    BmsInstance.CurrentMalfunctionState = BmsInstance.MalfunctionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentProtectionState = BmsInstance.ProtectionState[BmsInstance.SelectPack - 1];
                                    BmsInstance.CurrentWarnningState = BmsInstance.WarnningState[BmsInstance.SelectPack - 1];
                                    // DefaultStatus makes this a one-shot. Only the first decoded
                                    // 0x44 after the flag is set copies the inverted bit 3 (0x08)
                                    // of ControlStates into system config "0x99_0809". Clearing
                                    // the flag leaves that setting alone on later replies.
                                    if (DefaultStatus)
                                    {
                                        GlobalMaster.GetSystemConfig("0x99_0809").BValue = !((alarmData.packs[0].ControlStates & 0x08) == 0x08);
                                        DefaultStatus = false;
                                    }
                                    GlobalMaster.RestoreStatus();
                                }
                                else
                                {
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
                    }
                case CmdConsts.READ_SOFTWARE_VERSION://0xC1读BMS_根差分固件_软件版本号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Exactly the first 20 bytes are decoded, so the payload needs at
                            // least 20 bytes, and NULs and spaces are stripped afterwards. The
                            // status is restored before decoding, so a short payload throws after
                            // RestoreStatus has already run.
                            string tmpSoft = Encoding.ASCII.GetString(_rpack.Bytes, 0, 20).Replace("\0", "").Replace(" ", "");
                            BmsInstance.SoftWareVersion = tmpSoft;
                        }
                        break;
                    }
                case CmdConsts.READ_SOFTWARE_VERSION2://0xC6读BMS_差分固件_软件版本号
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last 10 bytes are the hardware version and everything before
                            // them is the software version. A 30-byte payload gives bytes 0–19 for
                            // PACESoftWareVersion and 20–29 for HardwareVersion, so the payload
                            // needs at least 10 bytes.
                            int lenFireOff = _rpack.Bytes.Length - 10;
                            string tmpSoft = Encoding.ASCII.GetString(_rpack.Bytes, 0, lenFireOff).Replace("\0", "").Replace(" ", "");
                            BmsInstance.PACESoftWareVersion = tmpSoft;
                            string tmpHard = Encoding.ASCII.GetString(_rpack.Bytes, lenFireOff, 10).Replace("\0", "").Replace(" ", "");
                            BmsInstance.HardwareVersion = tmpHard;
                        }
                        break;
                    }
                case CmdConsts.READ_VERSION_INFORMATION://0xC2读BMS_固件信息
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Half of InfoLen is taken as the number of payload characters to use.
                            // Characters 0 to 19 form BMSInfo, and characters from 20 up to that
                            // count form PACKInfo. With InfoLen 80 the count is 40, giving 20
                            // characters to each.
                            int infoLen = _rpack.InfoLen / 2;
                            bool flag = false;
                            int len2 = infoLen - 20;
                            byte[] bytes2 = new byte[Math.Max(len2, 0)];
                            string tmpinfo1 = string.Empty;
                            string tmpinfo2 = string.Empty;
                            for (int i = 0; i < infoLen; i++)
                            {
                                // Each step decodes the whole payload as ASCII and takes character
                                // i. Substring throws if i reaches the decoded length, so this
                                // relies on InfoLen / 2 not exceeding the payload length.
                                if (i <= 19)
                                {
                                    var tmp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                    tmpinfo1 += tmp;
                                }
                                else
                                {
                                    flag = true;
                                    if (i - 20 < len2)
                                    {
                                        var tmp = Encoding.ASCII.GetString(_rpack.Bytes).Substring(i, 1);
                                        tmpinfo2 += tmp;
                                    }
                                }
                            }
                            tmpinfo1 = tmpinfo1.Replace("\0", "").Replace(" ", "");
                            // flag is set only when the count exceeds 20. A reply of 20 characters
                            // or fewer updates BMSInfo and leaves the previous PACKInfo in place.
                            if (flag)
                            {
                                tmpinfo2 = tmpinfo2.Replace("\0", "").Replace(" ", "");
                                BmsInstance.PACKInfo = tmpinfo2;
                            }
                            BmsInstance.BMSInfo = tmpinfo1;
                        }
                        break;
                    }
                case CmdConsts.READ_BOARD_RECORDS://0xA1读取数据
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // An empty payload signals the end of the records: after
                            // RestoreStatus, reading stops by clearing IsReadBoardRecords. A null
                            // payload, handled by the outer else, and any decode exception stop
                            // reading the same way.
                            if (_rpack.Bytes.Length == 0)
                            {
                                BmsInstance.IsReadBoardRecords = false;
                                break;
                            }
                            try
                            {
                                var numq = _rpack.Bytes;
                                // Record layout, read in order with a running index: six time
                                // bytes; a cell count and that many 16-bit cell voltages; a
                                // temperature count and that many 16-bit temperatures; a 32-bit
                                // current; 16-bit total voltage, remaining capacity and full
                                // capacity; five status bytes; then optional trailing bytes.
                                SinglePackData rtmp = new SinglePackData();
                                rtmp.PackNo = 1;
                                int index = 0;
                                string time = string.Empty;
                                // The year is an offset from 2000, and no field is zero-padded, so
                                // a month byte of 3 appears as "3" where the 0xB1 reply would show
                                // "03".
                                time += (numq[index++] + 2000).ToString();
                                time += "-";
                                time += numq[index++].ToString();
                                time += "-";
                                time += numq[index++].ToString();
                                time += " ";
                                time += numq[index++].ToString();
                                time += ":";
                                time += numq[index++].ToString();
                                time += ":";
                                time += numq[index++].ToString();
                                rtmp.DataTime = time;
                                // Index is the next position in BoardData, counted here before the
                                // row is added on the UI thread.
                                rtmp.Index = BmsInstance.BoardData.Count() + 1;
                                int count = numq[index++];
                                for (int i = 0; i < count; i++)
                                {
                                    // Cell voltages are stored raw from big-endian 16-bit pairs,
                                    // without scaling: bytes 0C E4 give 3300.
                                    double tmp = (numq[index++] << 8) + numq[index++];
                                    rtmp.SingleBMSVoltages.Add(tmp);
                                }
                                int count1 = numq[index++];
                                for (int i = 0; i < count1; i++)
                                {
                                    int tmp = (numq[index++] << 8) + numq[index++];
                                    // Temperatures use the same 2730 offset as the monitoring view
                                    // but divide by 10 without rounding, so a raw 2985 gives 25.5.
                                    double tmp2 = ((double)tmp - 2730) / 10;
                                    rtmp.Temperatures.Add(tmp2);
                                }
                                // The current's four big-endian bytes are reversed before
                                // BitConverter.ToInt32, which reads in the machine's byte order
                                // (little-endian on x86 and x64). Bytes FF FF FB 2E give -1234,
                                // and Current becomes -12.34.
                                double tmp1 = BitConverter.ToInt32([numq[index + 3], numq[index + 2], numq[index + 1], numq[index]], 0);
                                rtmp.Current = tmp1 / 100;
                                index += 4;
                                // Total voltage is divided by 1000, while both capacities are
                                // multiplied by 10, so a raw capacity of 4000 becomes 40000.
                                rtmp.TotalVoltage = (double)((numq[index++] << 8) + numq[index++]) / 1000;
                                rtmp.RemainingCapacity = (double)((numq[index++] << 8) + numq[index++]) * 10;
                                rtmp.FullCapacity = (double)((numq[index++] << 8) + numq[index++]) * 10;
                                // SOC is remaining over full capacity as a rounded percentage,
                                // clamped to 0–100: 40000 over 100000 gives 40, and a remaining
                                // capacity above the full capacity is cut to 100.
                                double soc = Math.Round(rtmp.RemainingCapacity / rtmp.FullCapacity * 100, 0);
                                if (soc > 100)
                                    soc = 100;
                                if (soc < 0)
                                    soc = 0;
                                rtmp.SOC = soc;
                                // These five status bytes are read unconditionally. protect1 and
                                // protect2 go to GetProtectStr, bms to GetFaultStr, and can and
                                // chk to GetAlarmStr.
                                var protect1 = numq[index++];
                                var protect2 = numq[index++];
                                var bms = numq[index++];
                                var can = numq[index++];
                                var chk = numq[index++];
                                // Each optional byte is read only when the payload still holds a
                                // byte at the current index, that is, when index + 1 is at most
                                // the length. Otherwise the byte stays 0, so shorter records still
                                // decode.
                                byte cmdState = 0;
                                if (numq.Count() >= index + 1)
                                {
                                    cmdState = numq[index++];
                                }
                                // The two bytes after cmdState are passed over without being read.
                                // The index moves past them even when the payload is shorter, and
                                // in that case all later optional bytes stay 0.
                                index++;
                                index++;
                                byte end = 0;
                                if (numq.Count() >= index + 1)
                                {
                                    end = numq[index++];
                                }
                                byte fan = 0;
                                if (numq.Count() >= index + 1)
                                {
                                    fan = numq[index++];
                                }
                                byte reason1 = 0;
                                if (numq.Count() >= index + 1)
                                {
                                    reason1 = numq[index++];
                                }
                                byte reason2 = 0;
                                if (numq.Count() >= index + 1)
                                {
                                    reason2 = numq[index++];
                                }
                                // Max and Min need at least one cell voltage. A record with a cell
                                // count of 0 throws here and ends reading through the catch below.
                                rtmp.SingleMaxVoltage = rtmp.SingleBMSVoltages.Max();
                                rtmp.SingleMinVoltage = rtmp.SingleBMSVoltages.Min();
                                rtmp.SingleVoltageDiff = rtmp.SingleMaxVoltage - rtmp.SingleMinVoltage;
                                // GetFaultStr and GetProtectStr get three inputs here, while the
                                // 0x44 reply passes two and four. The optional bytes that
                                // defaulted to 0 enter these texts as 0.
                                rtmp.ErrMsg = GetFaultStr(bms, end, fan);
                                rtmp.ProtectMsg = GetProtectStr(protect1, protect2, cmdState);
                                rtmp.WarnningMsg = GetAlarmStr(can, chk);
                                rtmp.RecordReason = GetStatusStr(reason1, reason2);
                                // Until isGenedSaveRecordsCloumn is set, each record sends the
                                // "GenBoardColumn" message with its cell and temperature counts.
                                // This case never sets that flag itself.
                                if (!BmsInstance.isGenedSaveRecordsCloumn)
                                {
                                    Messenger.Default.Send(new DynamicBMSTEM(rtmp.SingleBMSVoltages.Count(), rtmp.Temperatures.Count()), "GenBoardColumn");
                                }
                                // The row is added on the UI thread, and "ScrollLast1" is sent
                                // after it in the same call, so a receiver already finds the new
                                // row in BoardData.
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    BmsInstance.BoardData.Add(rtmp);
                                    Messenger.Default.Send(new object(), "ScrollLast1");
                                });
                            }
                            catch (Exception)
                            {
                                // Any exception while decoding, such as an index past the end of a
                                // truncated record, drops the record and stops reading.
                                BmsInstance.IsReadBoardRecords = false;
                            }
                        }
                        else
                        {
                            BmsInstance.IsReadBoardRecords = false;
                        }
                        break;
                    }
                case CmdConsts.READ_TIME://0xB1读取日期时间
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            var numq = _rpack.Bytes;
                            string time = string.Empty;
                            // Six bytes: the year as an offset from 2000, then month, day, hour,
                            // minute and second, each padded to two digits with "D2", so a minute
                            // byte of 7 shows as "07". The payload needs all six bytes.
                            time += (numq[0] + 2000).ToString();
                            time += "-";
                            time += numq[1].ToString("D2");
                            time += "-";
                            time += numq[2].ToString("D2");
                            time += " ";
                            time += numq[3].ToString("D2");
                            time += ":";
                            time += numq[4].ToString("D2");
                            time += ":";
                            time += numq[5].ToString("D2");
                            BmsInstance.BMSTime = time;
                            // The success flag is raised after BMSTime is set, for one second.
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPACE: //0xD0 写开始保护电压
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // Write replies carry nothing to parse. A nonzero num hides the
                            // executing indicator and shows the error for two seconds. In either
                            // case ReadStatu advances to the "Writing(1/15)" text, so a failed
                            // step does not stop the progress display.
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "1/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPACE: //0xD1 读开始保护电压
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
                            // Read replies set the progress text before parsing, and they parse
                            // the payload even when num is nonzero and the error is being shown.
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "1/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // FormCfg1 layout, 8 bytes: an enable byte (nonzero means enabled);
                            // warning, protection and recovery values as big-endian 16-bit numbers
                            // divided by 1000 and formatted with three decimals; and a delay byte
                            // multiplied by 100. Bytes 0D 48 give "3.400", and a delay byte of 5
                            // gives "500".
                            BmsInstance.FormCfg1[0].IsEnable = revbuf[index++] != 0;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[0].SetWarnningValue(Math.Round(tmp / 1000.0, 3).ToString("F3"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[0].SetProtectValue(Math.Round(tmp1 / 1000.0, 3).ToString("F3"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[0].SetProtectionRecoveryValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            int tmp3 = revbuf[index++];
                            BmsInstance.FormCfg1[0].SetProtectionDelayValue((tmp3 * 100).ToString());

                        }
                        break;
                    }
                // 0xD2 and 0xD3 cover the second FormCfg1 page at progress step 2. Their layout
                // and scaling match 0xD1, with the results stored in FormCfg1[1].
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "2/15");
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
                                    Thread.Sleep(2000);
                                    BmsInstance.ShowErr = false;
                                });
                            }
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "2/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Same 8-byte layout as 0xD1, stored in FormCfg1[1].
                            BmsInstance.FormCfg1[1].IsEnable = revbuf[index++] != 0;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[1].SetWarnningValue(Math.Round(tmp / 1000.0, 3).ToString("F3"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[1].SetProtectValue(Math.Round(tmp1 / 1000.0, 3).ToString("F3"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[1].SetProtectionRecoveryValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            int tmp3 = revbuf[index++];
                            BmsInstance.FormCfg1[1].SetProtectionDelayValue((tmp3 * 100).ToString());
                        }
                        break;
                    }
                // 0xD4/0xD5 are progress step 4 although they fill FormCfg1[2], while 0xD6/0xD7
                // are step 3 and fill FormCfg1[3]. The step text follows the command, not the page
                // index.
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "4/15");
                        }
                        break;
                    }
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "4/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Same 8-byte layout as 0xD1, stored in FormCfg1[2].
                            BmsInstance.FormCfg1[2].IsEnable = revbuf[index++] != 0;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[2].SetWarnningValue(Math.Round(tmp / 1000.0, 3).ToString("F3"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[2].SetProtectValue(Math.Round(tmp1 / 1000.0, 3).ToString("F3"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[2].SetProtectionRecoveryValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            int tmp3 = revbuf[index++];
                            BmsInstance.FormCfg1[2].SetProtectionDelayValue((tmp3 * 100).ToString());
                        }
                        break;
                    }
                case 0xD6: //写均衡控制参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "3/15");
                        }
                        break;
                    }
                case 0xD7: //读均衡控制参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "3/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Same 8-byte layout as 0xD1, stored in FormCfg1[3].
                            BmsInstance.FormCfg1[3].IsEnable = revbuf[index++] != 0;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[3].SetWarnningValue(Math.Round(tmp / 1000.0, 3).ToString("F3"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[3].SetProtectValue(Math.Round(tmp1 / 1000.0, 3).ToString("F3"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg1[3].SetProtectionRecoveryValue(Math.Round(tmp2 / 1000.0, 3).ToString("F3"));
                            int tmp3 = revbuf[index++];
                            BmsInstance.FormCfg1[3].SetProtectionDelayValue((tmp3 * 100).ToString());

                        }
                        break;
                    }
                case 0xD8: //写放电控制参数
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
                            // Step 5 of the write sequence; as with the other write replies,
                            // nothing is parsed.
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "5/15");
                        }
                        break;
                    }
                case 0xD9: //读放电控制参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "5/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            //放电过流开启
                            BmsInstance.BmsCfgs[0].IsEnable = revbuf[index++] != 0;
                            //总放电过流报警阈值
                            int DischargeProtectionChange_1 = (revbuf[index++] << 8) + revbuf[index++];
                            // BmsCfgs[0] takes the enable byte, then two big-endian 16-bit
                            // thresholds passed to the numeric SetValue without scaling, then a
                            // delay byte. These pages use numeric setters, unlike the string
                            // setters of the FormCfg pages.
                            BmsInstance.BmsCfgs[0].Configs[0].SetValue(DischargeProtectionChange_1);
                            //总放电过流保护阈值
                            int DischargeProtectionChange_2 = (revbuf[index++] << 8) + revbuf[index++]; 
                            BmsInstance.BmsCfgs[0].Configs[1].SetValue(DischargeProtectionChange_2);
                            //过流保护延迟
                            int DischargeProtectionChange_3 = revbuf[index++]; 
                            // A delay byte of 3 becomes 300.
                            BmsInstance.BmsCfgs[0].Configs[2].SetValue(DischargeProtectionChange_3 * 100);
                        }
                        break;
                    }
                case 0xDA: //写充电控制函数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "6/15");
                        }
                        break;
                    }
                case 0xDB: //读充电控制函数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "6/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            //充電過流開啓
                            BmsInstance.BmsCfgs[2].IsEnable = revbuf[index++] != 0;
                            //總充電過流報警閥值
                            short ChargeProtectionChange_1 = (short)((revbuf[index++] << 8) + revbuf[index++]);
                            // The charge thresholds are read as signed 16-bit values and stored as
                            // magnitudes: bytes FF 38 give -200 and store 200, and bytes 00 C8
                            // store 200 as well.
                            BmsInstance.BmsCfgs[2].Configs[0].SetValue(Math.Abs(ChargeProtectionChange_1));
                            //總充電過流保護閥值
                            short ChargeProtectionChange_2 = (short)((revbuf[index++] << 8) + revbuf[index++]);
                            BmsInstance.BmsCfgs[2].Configs[1].SetValue(Math.Abs(ChargeProtectionChange_2));
                            //過流保護延遲
                            int ChargeProtectionChange_3 = revbuf[index++];
                            // The charge delay byte is scaled by 500, not by the 100 used for
                            // discharge, so a byte of 2 becomes 1000.
                            BmsInstance.BmsCfgs[2].Configs[2].SetValue(ChargeProtectionChange_3 * 500);
                        }
                        break;
                    }
                case 0xDC: //写电流阈值及倍数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "9/15");
                        }
                        break;
                    }
                case 0xDD: //读电流阈值及倍数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "9/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // One enable byte serves two pages: FormCfg2[0] takes it and
                            // FormCfg2[2] copies it. Each page gets warning, protection and
                            // recovery values, each a 16-bit value divided by 10, reduced by 273
                            // and formatted with two decimals. Bytes 0C A8 (3240) give "51.00".
                            // The payload is 13 bytes.
                            BmsInstance.FormCfg2[0].IsEnable = revbuf[index++] != 0;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[0].SetWarnningValue((Math.Round(tmp / 10.0, 2) - 273).ToString("F2"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[0].SetProtectValue((Math.Round(tmp1 / 10.0, 2) - 273).ToString("F2"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[0].SetProtectionRecoveryValue((Math.Round(tmp2 / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[2].IsEnable = BmsInstance.FormCfg2[0].IsEnable;
                            int tmp3 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[2].SetWarnningValue((Math.Round(tmp3 / 10.0, 2) - 273).ToString("F2"));
                            int tmp4 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[2].SetProtectValue((Math.Round(tmp4 / 10.0, 2) - 273).ToString("F2"));
                            int tmp5 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[2].SetProtectionRecoveryValue((Math.Round(tmp5 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case 0xDE: //写BMS环境温度阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "10/15");
                        }
                        break;
                    }
                case 0xDF: //读BMS环境温度阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "10/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Same 13-byte layout as 0xDD. FormCfg2[1] is filled first and
                            // FormCfg2[3] second, with FormCfg2[3] copying the enable state.
                            BmsInstance.FormCfg2[1].IsEnable = revbuf[index++] != 0;
                            int tmp3 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[1].SetWarnningValue((Math.Round(tmp3 / 10.0, 2) - 273).ToString("F2"));
                            int tmp4 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[1].SetProtectValue((Math.Round(tmp4 / 10.0, 2) - 273).ToString("F2"));
                            int tmp5 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[1].SetProtectionRecoveryValue((Math.Round(tmp5 / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[3].IsEnable = BmsInstance.FormCfg2[1].IsEnable;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[3].SetWarnningValue((Math.Round(tmp / 10.0, 2) - 273).ToString("F2"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[3].SetProtectValue((Math.Round(tmp1 / 10.0, 2) - 273).ToString("F2"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[3].SetProtectionRecoveryValue((Math.Round(tmp2 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_6: //0xE2 写差分板高低温度阈值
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
                            // Step 7 of the write sequence.
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "7/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_6: //0xE3 读差分板高低温度阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "7/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;

                            // Six bytes. First, a signed 16-bit value stored as its magnitude and
                            // a byte multiplied by 50, for BmsCfgs[2] entries 3 and 4. Then the
                            // same pair for BmsCfgs[0] entries 3 and 4. A byte of 4 becomes 200.
                            short HighTemperatureWarningChange = (short)((revbuf[index++] << 8) + revbuf[index++]);
                            BmsInstance.BmsCfgs[2].Configs[3].SetValue(Math.Abs(HighTemperatureWarningChange));
                            int HighTemperatureProtectionChange = revbuf[index++];
                            BmsInstance.BmsCfgs[2].Configs[4].SetValue(HighTemperatureProtectionChange * 50);


                            short LowTemperatureWarningChange = (short)((revbuf[index++] << 8) + revbuf[index++]);
                            BmsInstance.BmsCfgs[0].Configs[3].SetValue(Math.Abs(LowTemperatureWarningChange));
                            int LowTemperatureProtectionChange = revbuf[index++];
                            BmsInstance.BmsCfgs[0].Configs[4].SetValue(LowTemperatureProtectionChange * 50);
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_7: //0xE4 写差分板MOS管高温阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "11/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_7: //0xE5 读差分板MOS管高温阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "11/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;

                            // A single byte multiplied by 25, so 8 becomes 200, stored in
                            // BmsCfgs[2].Configs[5].
                            int temperature = revbuf[index++];
                            BmsInstance.BmsCfgs[2].Configs[5].SetValue(temperature * 25);
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_8: //0xA8 写通讯控制参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "13/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_8: //0xA0 读通讯控制参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "13/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Two big-endian 16-bit values: the first is divided by 1000.0 (2500
                            // gives 2.5), and the second is stored unscaled.
                            int GyroscopeOverrunWarningChange = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.BmsCfgs[3].Configs[2].SetValue(GyroscopeOverrunWarningChange/1000.0);
                            int OffsetuerWarningChange = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.BmsCfgs[3].Configs[3].SetValue(OffsetuerWarningChange);
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_9: //0xB5 写零点磁力回滞控制阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "12/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_9: //0xB6 读零点磁力回滞控制阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "12/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Same scaling as the 0xA0 reply: the first 16-bit value is divided by
                            // 1000.0 and the second is kept as read, for BmsCfgs[3] entries 0 and
                            // 1.
                            int MagneticForceSetValue = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.BmsCfgs[3].Configs[0].SetValue(MagneticForceSetValue / 1000.0);
                            int MagneticResetValue = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.BmsCfgs[3].Configs[1].SetValue(MagneticResetValue);
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_A: //0xAE 写均衡控制阈值   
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "8/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_A: //0xAF 读均衡控制阈值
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "8/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Five bytes: a 16-bit value divided by 1000.0, a 16-bit value
                            // unscaled, and a single byte unscaled, for BmsCfgs[1] entries 0 to 2.
                            int BalancingStartCurrentChange = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.BmsCfgs[1].Configs[0].SetValue(BalancingStartCurrentChange / 1000.0);
                            int BalancingCurrentChange = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.BmsCfgs[1].Configs[1].SetValue(BalancingCurrentChange);
                            byte BalancingVoltageDifference = revbuf[index++];
                            BmsInstance.BmsCfgs[1].Configs[2].SetValue(BalancingVoltageDifference);
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_B: //0xE0 写定时校正参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Writing) + "({0})", "14/15");
                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_B: //0xE1 读定时校正参数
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
                            BmsInstance.ReadStatu = string.Format(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Reading) + "({0})", "14/15");
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // FormCfg2[4] takes one enable byte and three temperatures with the
                            // same minus-273 conversion as 0xDD, 7 bytes in all.
                            BmsInstance.FormCfg2[4].IsEnable = revbuf[index++] != 0;
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[4].SetWarnningValue((Math.Round(tmp1 / 10.0, 2) - 273).ToString("F2"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[4].SetProtectValue((Math.Round(tmp2 / 10.0, 2) - 273).ToString("F2"));
                            int tmp3 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[4].SetProtectionRecoveryValue((Math.Round(tmp3 / 10.0, 2) - 273).ToString("F2"));
                        }
                        break;
                    }
                case CmdConsts.WRITE_SPALCE_C: //0xE6 写差分板高低温度回差
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // 0xE6 ends the write sequence. The executing indicator is cleared at
                            // once whatever num is, and the progress text is emptied instead of
                            // advancing to 15/15.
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
                    }
                case CmdConsts.READ_SPALCE_C: //0xE7 读差分板高低温度回差
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            // The last read step also clears the executing indicator and the
                            // progress text first. Its error task only raises and lowers ShowErr.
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
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Thirteen bytes: an enable byte and three temperatures for
                            // FormCfg2[6] first, then three temperatures for FormCfg2[5], which
                            // copies the enable state.
                            BmsInstance.FormCfg2[6].IsEnable = revbuf[index++] != 0;
                            int tmp = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[6].SetWarnningValue((Math.Round(tmp / 10.0, 2) - 273).ToString("F2"));
                            int tmp1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[6].SetProtectValue((Math.Round(tmp1 / 10.0, 2) - 273).ToString("F2"));
                            int tmp2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[6].SetProtectionRecoveryValue((Math.Round(tmp2 / 10.0, 2) - 273).ToString("F2"));
                            BmsInstance.FormCfg2[5].IsEnable = BmsInstance.FormCfg2[6].IsEnable;
                            int tmp3 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[5].SetWarnningValue((Math.Round(tmp3 / 10.0, 2) - 273).ToString("F2"));
                            int tmp4 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[5].SetProtectValue((Math.Round(tmp4 / 10.0, 2) - 273).ToString("F2"));
                            int tmp5 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.FormCfg2[5].SetProtectionRecoveryValue((Math.Round(tmp5 / 10.0, 2) - 273).ToString("F2"));

                        }
                        break;
                    }
                case CmdConsts.READ_SPALCE_D: //0xA6 读工作寿命参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Three big-endian 16-bit counts, each multiplied by 10 before going
                            // to SystemCfgs[5]: bytes 00 64 (100) give 1000. num is not checked,
                            // and success is flashed whenever a payload is present.
                            int SetCycles_1 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.SystemCfgs[5].Configs[0].SetValue = SetCycles_1 * 10;
                            int SetCycles_2 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.SystemCfgs[5].Configs[1].SetValue = SetCycles_2 * 10;
                            int SetCycles_3 = (revbuf[index++] << 8) + revbuf[index++];
                            BmsInstance.SystemCfgs[5].Configs[2].SetValue = SetCycles_3 * 10;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xED: //写工作寿命参数
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            int BCJSXC = (revbuf[index++] << 8) + revbuf[index++];//占位返回
                            // The 16-bit value goes unscaled into SystemCfgs[3].Configs[0], and
                            // success is flashed without checking num.
                            BmsInstance.SystemCfgs[3].Configs[0].SetValue = BCJSXC;
                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case 0xEB://写上下位机协议类型
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] revbuf = _rpack.Bytes;
                            int index = 0;
                            // Exactly three bytes set the CAN protocol, the RS-485 protocol and
                            // the mode, in that order. Any other length sets all three to -1.
                            if (revbuf.Length == 3)
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = revbuf[index++];
                                BmsInstance.ProtocolSetting.RS485Protocol = revbuf[index++];
                                BmsInstance.ProtocolSetting.Mode = revbuf[index++];
                            }
                            else
                            {
                                BmsInstance.ProtocolSetting.CanProtocol = -1;
                                BmsInstance.ProtocolSetting.RS485Protocol = -1;
                                BmsInstance.ProtocolSetting.Mode = -1;
                            }
                        }
                        break;
                    }
                case 0x60: //读协议列表
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] result = _rpack.Bytes;
                            int index = 0;
                            // Layout: the CAN count, that many CAN protocol serials, the RS-485
                            // count, then that many RS-485 serials. Bytes 02 01 03 01 05 give CAN
                            // serials 1 and 3 and RS-485 serial 5. Entries are appended to the
                            // existing lists, which this case does not clear.
                            byte CanProtocolNumber = result[index++];
                            BmsInstance.CANProtocolNumber = CanProtocolNumber; 
                            for (int i = 0; i < CanProtocolNumber; i++)
                            {
                                BmsInstance.CANProtocolList.Add(new(result[index++]));
                            }

                            byte rs485ProtocolNumber = result[index++];
                            BmsInstance.RS485ProtocolNumber = rs485ProtocolNumber;
                            for (int i = 0; i < rs485ProtocolNumber; i++)
                            {
                                BmsInstance.RS485ProtocolList.Add(new(result[index++]));
                            }
                        }
                        break;
                    }
                case 0x61: //读协议名称
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] result = _rpack.Bytes;
                            int index = 0;

                            byte num = result[index++];
                            // The request bytes kept in PACKCOMMAND steer decoding. Byte 0 selects
                            // the text format, byte 1 the list (1 for RS-485, anything else CAN),
                            // and byte 2 the expected entry count. Names are applied only when the
                            // reply's count equals byte 2.
                            bool isunicode = _rpack.PACKCOMMAND[0] == 0; // 是否是unicode编码
                            if (num == _rpack.PACKCOMMAND[2])
                            {
                                var selectProtocolList = _rpack.PACKCOMMAND[1] == 1 ? BmsInstance.RS485ProtocolList : BmsInstance.CANProtocolList;
                                for (int i = 0; i < num; i++)
                                {
                                    // Each entry is a protocol serial byte followed by its name,
                                    // ended by a zero byte or by the end of the payload.
                                    var protocolNumber = result[index++];
                                    string protocolName = "";
                                    if (isunicode)
                                    {
                                        // When byte 0 is 0, the name is read one byte at a time as
                                        // ASCII, stopping before the zero byte.
                                        while (index < result.Length)
                                        {
                                            var tmp = Encoding.ASCII.GetString(result, index++, 1);
                                            if (tmp == "\0") break;
                                            protocolName += tmp;
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the name bytes are collected up to the zero
                                        // byte, and the encoding is then chosen from the first
                                        // byte.
                                        List<byte> gbkBytes = new List<byte>();
                                        while (index < result.Length)
                                        {
                                            var b = result[index++];
                                            if (b == 0x00) break; // 终止循环，不添加到列表
                                            gbkBytes.Add(b);
                                        }
                                        var str = BitConverter.ToString(gbkBytes.ToArray()).Replace("-", "");
                                        // The hex text starts with "E" when the first byte is
                                        // 0xE0–0xEF, the lead byte of a three-byte UTF-8
                                        // character. Such names are decoded as UTF-8 and all
                                        // others as GB2312. An empty name takes the GB2312 path
                                        // and gives an empty string.
                                        if (str.StartsWith("E"))
                                        {
                                            // 是unicode编码
                                            protocolName = Encoding.UTF8.GetString(gbkBytes.ToArray());
                                        }
                                        else
                                        {
                                            // 是gbk编码
                                            protocolName = Encoding.GetEncoding("GB2312").GetString(gbkBytes.ToArray());
                                        }
                                    }
                                    // The name goes to the entry whose serial matches, taken from
                                    // the lists 0x60 filled. A serial not in the list is skipped,
                                    // so 0x60 has to be handled before 0x61.
                                    var tmp1 = selectProtocolList.FirstOrDefault(n => n.ProtocolSerial == protocolNumber);
                                    if (tmp1 != null)
                                    {
                                        tmp1.ProtocolName = protocolName;
                                    }
                                }
                            }
                        }
                        break;
                    }
                case 0x62: //设置协议类型
                    {
                        if (_rpack.Bytes != null)
                        {
                            GlobalMaster.RestoreStatus();
                            byte[] result = _rpack.Bytes;
                            int index = 0;
                            // A 2-byte reply holds the CAN and RS-485 serials now selected. Each
                            // serial is turned into its position in the matching list: with CAN
                            // serials 1 and 3, a reply byte of 3 sets CanProtocol to 1. A serial
                            // that is not found leaves that property unchanged. Mode becomes -2 in
                            // both branches, and any other length sets both protocols to -1.
                            if (result.Length == 2)
                            {

                                byte CAN = result[index++];
                                for (int i = 0; i < BmsInstance.CANProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.CANProtocolList[i].ProtocolSerial == CAN)
                                    {
                                        BmsInstance.ProtocolSetting.CanProtocol = i;
                                        break;
                                    }
                                }
                                byte r485 = result[index++];
                                for (int i = 0; i < BmsInstance.RS485ProtocolList.Count(); i++)
                                {
                                    if (BmsInstance.RS485ProtocolList[i].ProtocolSerial == r485)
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
                    }
                //发送自定义的modbus报文
                case 0x64:
                    {
                        if (_rpack.Bytes != null)
                        {
                            // Like 0x66, 0x67, 0x68 and 0x80, this case clears the communication
                            // counter and sets Analysed instead of calling RestoreStatus. A
                            // nonzero num flashes the error and returns from AnalyseData at once,
                            // skipping the final break.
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
                            byte[] result = _rpack.Bytes;
                            int index = 0;
                            var exe = result[index++];
                            // The first byte is 1 when the command executed. Otherwise the same
                            // byte is 0 for unsupported and any other value for an error.
                            if (exe == 1)
                            {
                                var v = result[index++];
                                // The status byte after the execution flag maps 0 to 4 onto
                                // Offline, DistributionNetwork, Connecting, Online and Unbound.
                                // Any other value shows the fixed text "Unknown".
                                switch (v)
                                {
                                    case 0:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Offline);
                                        break;
                                    case 1:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DistributionNetwork);
                                        break;
                                    case 2:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Connecting);
                                        break;
                                    case 3:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Online);
                                        break;
                                    case 4:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Unbound);
                                        break;
                                    default:
                                        BmsInstance.SystemCfgs[8].Configs[0].SetStrValue = "Unknown";
                                        break;
                                }
                                // Six bytes are shown as uppercase hex without separators: bytes
                                // 0A 1B 2C 3D 4E 5F give "0A1B2C3D4E5F".
                                byte[] bytes = new byte[6];
                                Array.Copy(result, index, bytes, 0, 6);
                                string tmpmac = BitConverter.ToString(bytes).Replace("-", "");
                                BmsInstance.SystemCfgs[8].Configs[1].SetStrValue = tmpmac;
                                index += 6;
                                // The rest of the layout is a length-prefixed ASCII string for
                                // Configs[2], another for Configs[3], a single byte shown as its
                                // decimal value in Configs[4], and two more length-prefixed
                                // strings for Configs[5] and Configs[6]. Each prefix is one byte,
                                // and NULs and spaces are stripped after decoding.
                                var tmpsLen = result[index++];
                                var tmps = Encoding.ASCII.GetString(_rpack.Bytes, index, tmpsLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[2].SetStrValue = tmps;
                                index += tmpsLen;
                                var tmppLen = result[index++];
                                var tmpp = Encoding.ASCII.GetString(_rpack.Bytes, index, tmppLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[3].SetStrValue = tmpp;
                                index += tmppLen;
                                // This byte is a value, not a length: it is shown as a number and
                                // no text is read for it before the next prefix.
                                var tmpstrenLen = result[index++];
                                BmsInstance.SystemCfgs[8].Configs[4].SetStrValue = tmpstrenLen.ToString();
                                var tmpptwLen = result[index++];
                                var tmpptw = Encoding.ASCII.GetString(_rpack.Bytes, index, tmpptwLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[5].SetStrValue = tmpptw;
                                index += tmpptwLen;
                                var tmpserLen = result[index++];
                                var tmpser = Encoding.ASCII.GetString(_rpack.Bytes, index, tmpserLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[8].Configs[6].SetStrValue = tmpser;

                                // Success is flashed only once all seven fields are stored; an
                                // exception while decoding leaves the fields read so far in place.
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (exe == 0)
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
                    }
                //发送自定义的modbus报文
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
                                return;
                            }
                            byte[] result = _rpack.Bytes;
                            int index = 0;
                            var exe = result[index++];
                            // On success the payload is one length byte followed by that many
                            // ASCII characters, stored in SystemCfgs[9].Configs[0]. A flag of 0
                            // means unsupported and any other flag an error, as in 0x64.
                            if (exe == 1)
                            {
                                var tmpsLen = result[index++];
                                var tmps = Encoding.ASCII.GetString(_rpack.Bytes, index, tmpsLen).Replace("\0", "").Replace(" ", "");
                                BmsInstance.SystemCfgs[9].Configs[0].SetStrValue = tmps;
                                Task.Factory.StartNew(() =>
                                {
                                    BmsInstance.ShowSuccess = true;
                                    Thread.Sleep(1000);
                                    BmsInstance.ShowSuccess = false;
                                });
                            }
                            else
                            {
                                if (exe == 0)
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
                    }
                case 0x67://透传信息窗口返回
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
                                return;
                            }
                            byte[] result = _rpack.Bytes;
                            // Byte 5 is the result: 0 for success, 1 for unsupported, anything
                            // else an error. On success, bytes 3 and 4 form the big-endian
                            // register, so 256 * 0x0F + 0x03 is register 0x0F03, which only
                            // flashes success.
                            if (result[5] == 0)
                            {

                                switch ((result[3] << 8) + result[4])
                                {
                                    case (256 * 0X0F + 0X03): { Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; }); break; }
                                    case (256 * 0X0F + 0X04):
                                        {
                                            // Byte 8 is shown with the suffix " dbm*(-1)", so 65
                                            // reads "65 dbm*(-1)". A value of 0 is shown as the
                                            // Bluetooth name label plus the error text and flashes
                                            // the error.
                                            if (result[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = result[8] + " dbm*(-1)";
                                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[10].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.BlueToothName) + ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.HasErr);
                                                Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; }); 
                                            }
                                            break;
                                        }
                                    case (256 * 0X0F + 0X05):
                                        {
                                            // Same rule for register 0x0F05: the value goes into
                                            // SystemCfgs[11], with the SSID label on a value of 0.
                                            if (result[8] > 0)
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = result[8] + " dbm*(-1)";
                                                Task.Factory.StartNew(() => { BmsInstance.ShowSuccess = true; Thread.Sleep(1000); BmsInstance.ShowSuccess = false; });
                                            }
                                            else
                                            {
                                                BmsInstance.SystemCfgs[11].Configs[1].SetStrValue = ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.SSID) + ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.HasErr);
                                                Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; });
                                            }
                                            break;
                                        }

                                    // Any other register is treated as an error, even though byte
                                    // 5 reported success.
                                    default: { Task.Factory.StartNew(() => { BmsInstance.ShowErr = true; Thread.Sleep(2000); BmsInstance.ShowErr = false; }); break; }
                                }
                            }
                            else if (result[5] == 1)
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

                    }
                case 0x68://DM站I2C 透传模式写入
                    {
                        try
                        {
                            if (_rpack.Bytes != null)
                            {
                                BootStrapper.Resolve<TaskManager>().communication[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;
                                BootStrapper.Resolve<TaskManager>().Analysed = true;
                                // Unlike the other modem replies, this one also sets IsPassThrough
                                // and clears the timeout counter. num is not checked.
                                BootStrapper.Resolve<TaskManager>().IsPassThrough = true;
                                BootStrapper.Resolve<TaskManager>().TimeOutTimes[BootStrapper.Resolve<SerialConnectViewModel>().SelectPack] = 0;                                
                                byte[] result = _rpack.Bytes;
                                // Header: bytes 2–3 are the big-endian register, byte 4 the result
                                // code, and bytes 5–6 the big-endian data length. Data starts at
                                // byte 7.
                                ushort commandEcho = result[4];
                                string tip = "";
                                int dataLen = ((result[5] << 8) | result[6]);
                                switch ((result[2] << 8) | result[3])
                                {
                                    case (256 * 0x05 + 0x00):
                                        {
                                            // Register 0x0500: bytes 7 to 18, except byte 13, are
                                            // flags where 1 picks the first text. Byte 8 is the
                                            // only one shown as a number.
                                            var GpsSignal = result[7] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Valid) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_None);
                                            var Signal = result[8].ToString();
                                            var SimCard = result[9] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Valid) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_None);
                                            var NetworkReg = result[10] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Successful) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_None);
                                            var Tcp = result[11] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Successful) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_None);
                                            var ServerTimeOut = result[12] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Yes) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_None);
                                            var NetWork = result[14] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Yes) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_None);
                                            var ModuleStatus = result[15] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Restarting) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Normal);
                                            var GpsStatus = result[16] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Restarting) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Normal);
                                            var SimStatus = result[17] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Yes) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_No);
                                            var ModuleSwitch = result[18] == 1 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_Yes) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.DM_No);
                                            BmsInstance.DMParameter.GpsSignal = GpsSignal;
                                            BmsInstance.DMParameter.Signal = Signal;
                                            BmsInstance.DMParameter.SimCard = SimCard;
                                            BmsInstance.DMParameter.NetworkReg = NetworkReg;
                                            BmsInstance.DMParameter.Tcp = Tcp;
                                            BmsInstance.DMParameter.ServerTimeOut = ServerTimeOut;
                                            BmsInstance.DMParameter.NetWork = NetWork;
                                            BmsInstance.DMParameter.ModuleStatus = ModuleStatus;
                                            BmsInstance.DMParameter.GpsStatus = GpsStatus;
                                            BmsInstance.DMParameter.SimStatus = SimStatus;
                                            BmsInstance.DMParameter.ModuleSwitch = ModuleSwitch;
                                            break;
                                        }
                                    case (256 * 0x05 + 0x02):
                                        {
                                            // The address and port are fixed-width fields of 40
                                            // and 6 bytes at offsets 7 and 47, joined with a colon
                                            // without stripping NULs. Register 0x050F reads its
                                            // second address the same way.
                                            var curIp = Encoding.ASCII.GetString(result, 7, 40) ?? "";
                                            var curPort = Encoding.ASCII.GetString(result, 47, 6) ?? "";
                                            BmsInstance.DMParameter.ReadIp = curIp + ":" + curPort;
                                            break;
                                        }
                                    case (256 * 0x05 + 0x03):
                                        {
                                            // A big-endian 16-bit value at bytes 7–8: 01 F4 gives
                                            // 500. Register 0x0505 uses the same layout for
                                            // ReadMileage.
                                            BmsInstance.DMParameter.ReadSatelliteNumOfBoard = (result[7] << 8) + result[8];
                                            break;
                                        }
                                    case (256 * 0x05 + 0x04):
                                        {

                                            // Registers 0x0504, 0x0508 and 0x050A store nothing;
                                            // only the result notice after this switch reports
                                            // them.
                                            break;
                                        }
                                    case (256 * 0x05 + 0x05):
                                        {
                                            BmsInstance.DMParameter.ReadMileage = (result[7] << 8) + result[8];
                                            break;
                                        }
                                    case (256 * 0x05 + 0x06):
                                        {
                                            // The text registers decode dataLen bytes from offset
                                            // 7 as ASCII, so the payload has to hold 7 + dataLen
                                            // bytes.
                                            BmsInstance.DMParameter.ReadICCID = Encoding.ASCII.GetString(result, 7, dataLen) ?? "";
                                            break;
                                        }
                                    case (256 * 0x05 + 0x07):
                                        {
                                            BmsInstance.DMParameter.ReadGpsService = Encoding.ASCII.GetString(result, 7, dataLen) ?? "";
                                            break;
                                        }
                                    case (256 * 0x05 + 0x08):
                                        {
                                            break;
                                        }
                                    case (256 * 0x05 + 0x09):
                                        {
                                            BmsInstance.DMParameter.ReadConfigInfo = Encoding.ASCII.GetString(result, 7, dataLen) ?? "";
                                            break;
                                        }
                                    case (256 * 0x05 + 0x0A):
                                        {

                                            break;
                                        }
                                    case (256 * 0x05 + 0x0B):
                                        {
                                            // A single byte at offset 7.
                                            BmsInstance.DMParameter.ReadLoggingTime = result[7];
                                            break;
                                        }
                                    case (256 * 0x05 + 0x0C):
                                        {
                                            BmsInstance.DMParameter.ReadCommandData = Encoding.ASCII.GetString(result, 7, dataLen) ?? "";
                                            break;
                                        }
                                    case (256 * 0x05 + 0x0F):
                                        {
                                            var otherIp = Encoding.ASCII.GetString(result, 7, 40) ?? "";
                                            var otherPort = Encoding.ASCII.GetString(result, 47, 6) ?? "";
                                            BmsInstance.DMParameter.ReadOtherIp = otherIp + ":" + otherPort;
                                            break;
                                        }
                                    case (256 * 0x05 + 0x11):
                                        {
                                            // Two 32-bit big-endian values at bytes 7–10 and
                                            // 11–14: 00 00 01 2C gives 300.
                                            BmsInstance.DMParameter.ReadOverallDataReportingFrequency = (result[7] << 24) + (result[8] << 16) + (result[9] << 8) + result[10];
                                            BmsInstance.DMParameter.ReadMonomerDataReportingFrequency = (result[11] << 24) + (result[12] << 16) + (result[13] << 8) + result[14];
                                            break;
                                        }
                                    case (256 * 0x05 + 0x13):
                                        {
                                            BmsInstance.DMParameter.ReadAPN = Encoding.ASCII.GetString(result, 7, dataLen)?? "";
                                            break;
                                        }
                                    case (256 * 0x05 + 0x80):
                                        {
                                            BmsInstance.DMParameter.ReadBluetoothCommandData = Encoding.ASCII.GetString(result, 7, dataLen) ?? "";
                                            break;
                                        }
                                    case (256 * 0x05 + 0x81):
                                        {
                                            BmsInstance.DMParameter.ReadUpgradeBluetoothFirmware = Encoding.ASCII.GetString(result, 7, dataLen) ?? "";
                                            // Only register 0x0581 fills tip, turning result codes
                                            // 1 to 5 into fixed error texts. Code 0 gives the
                                            // read-success text, which the success notice below
                                            // does not use.
                                            tip = commandEcho switch
                                            {
                                                0=>ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.ReadParameterSuccessful),
                                                1 => "CHKSUM ERROR",
                                                2 => "WRITE FLASH ERROR",
                                                3 => "FLASH ADDRESS ERROR",
                                                4 => "UPDATA ERROR",
                                                5 => "OTHER ERROR",
                                                _ => ""
                                            };
                                            break;
                                        }
                                }

                                // The notice depends only on the result code: 0 shows success, and
                                // anything else shows failure with tip appended, which is empty
                                // for every register except 0x0581. ShowExecuting is cleared
                                // afterwards in both cases.
                                if (commandEcho == 0)
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.ExecutionSuccess), ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Execute), 3, MessageBoxIcon.Success);
                                    });
                                }
                                else
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                    {
                                        Notice.Show(ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.ExecutionFailed) + " " + tip, ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.Execute), 3, MessageBoxIcon.Warning);
                                    });
                                }
                                BmsInstance.ShowExecuting = false;
                            }
                        }
                        catch (Exception)
                        {
                            // Exceptions, such as one from a payload shorter than its register's
                            // layout, are passed on unchanged to the caller.
                            throw;
                        }
                        break;
                    }
                case CmdConsts.FREQ_OP: //0x80_获取主控时钟类型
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
                                return;
                            }
                            byte[] result = _rpack.Bytes;
                            int index = 0;
                            // A byte 0 of 0 means the external clock and anything else internal. A
                            // byte 1 of 0 means normal and anything else abnormal. Bytes 2–3 are a
                            // big-endian 16-bit running time shown as a decimal string, so 01 2C
                            // gives "300".
                            BmsInstance.MCUFreqClockType = result[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.external) : ResourceManager.Current.GetStringResourceByKey("internal");
                            BmsInstance.AbnormalStatusOfMCU = result[index++] == 0 ? ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.normal) : ResourceManager.Current.GetStringResourceByKey(LocalizationConsts.abnormal);
                            int tmp = (result[index++] << 8) + result[index++];
                            BmsInstance.InternalMCUOperatingTime = tmp.ToString();

                            Task.Factory.StartNew(() =>
                            {
                                BmsInstance.ShowSuccess = true;
                                Thread.Sleep(1000);
                                BmsInstance.ShowSuccess = false;
                            });
                        }
                        break;
                    }
                case CmdConsts.FREQ_OP2: //0xFF_修改时钟分配
                    {
                        // This case is handled only when num is nonzero, the opposite of the check
                        // in the other cases, and RestoreStatus comes first.
                        if (_rpack.Bytes != null && _rpack.num != 0)
                        {
                            GlobalMaster.RestoreStatus();

                            byte[] result = _rpack.Bytes;
                            int index = 0;
                            // A first byte other than 0xE5 is an error. With 0xE5, the reply
                            // succeeds only if it is longer than 25 bytes and its first 25 bytes
                            // equal the fixed sequence below. An 0xE5 reply of 25 bytes or fewer
                            // shows no indicator at all.
                            if (result[index++] == 0xe5)
                            {
                                if (result.Length > 25)
                                {
                                    byte[] tmpb = new byte[] {0xe5, 0xa4, 0x8d, 0xe4, 0xbd, 0x8d, 0xe5, 0xaf, 0x84, 0xe5, 0xad, 0x98,
                                        0xe5, 0x99, 0xa8, 0xe7, 0x9a, 0x84, 0xe5, 0x80, 0xbc, 0xe6, 0x98, 0xaf, 0x3a };
                                    // Take(25) limits the comparison to the prefix, so any bytes
                                    // after the first 25 do not affect the result.
                                    if (result.Take(25).SequenceEqual(tmpb))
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
                        break;
                    }
                default:
                    {
                        // Any other command is treated as a plain acknowledgement. After
                        // RestoreStatus, a num of 0 flashes success for one second and a nonzero
                        // num flashes the error for two seconds. A null payload does nothing and
                        // leaves the status unrestored.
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
}
